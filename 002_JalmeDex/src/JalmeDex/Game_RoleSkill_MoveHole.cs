/*
 * Moves a role from its hole to another free hole taken from the shared hole list. coAction pays
 * cooldown and mana and claims a new hole at once. It then plays an optional start clip with an
 * effect and hides the role. After the move time it places the role on the terrain at the new
 * hole, shows it again and plays an optional end clip. Destroying the skill frees the role's hole.
 */
using System.Collections;
using System.Collections.Generic;
using CommonCode;
using UnityEngine;

namespace JalmeDex
{
    public class Game_RoleSkill_MoveHole : Game_RoleSkill
    {
        [Header("------")] [SerializeField] private string _clipStart;
        [SerializeField] private RefGameObject _startPfb;
        [SerializeField] private string _clipEnd;
        [SerializeField] private RefGameObject _endPfb;

        [SerializeField] private float _moveTime;
        [Header("-audio-")] [SerializeField] private Game_RoleAudio _sndHit;

        [SerializeField] private Game_RoleAudio _sndShout;

        protected void Update()
        {
            updateCd();
        }

        public override bool isActionSkill()
        {
            return true;
        }

        public override bool canUse()
        {
            // A form type other than none skips the action-skill ban, cooldown and mana checks.
            if (getFormType() != eRoleSkill_FormType.none) return true;
            if (Ex.getProp(_role.getFData(), eRolePropType.disableActionSkill, _role) > 0.5f) return false;
            if (!isCdOK()) return false;
            if (!isManaOk()) return false;
            return true;
        }

        public override bool use(bool isKeyDown = true, params object[] msgData)
        {
            if (getFormType() != eRoleSkill_FormType.none)
            {
                if (!_role.action(this, null)) return false;
                return true;
            }

            // Only a key press with an AI target starts the action; a key release always returns
            // false.
            if (isKeyDown)
            {
                var target = _role.rAi != null ? _role.rAi.rwTarget : null;
                if (target == null) return false;

                return _role.action(this, target);
            }

            return false;
        }

        private void OnDestroy()
        {
            Game_RoleSkill_MoleBossHole.updateHole(_role);
        }

        public override IEnumerator coAction(Game_Role target)
        {
            cdReset();
            costMana();
            fireEvts("run", _role, target, this);
            _role.notify("msg_on_skillEvt", _role, null, this, "run");
            // The hole is claimed before any waiting, so other users of the hole list can't draw
            // it in the meantime.
            var newHold = Game_RoleSkill_MoleBossHole.moveNewHole(_role);
            if (_clipStart.isNotNull())
            {
                if (_startPfb.loaded != null)
                    Instantiate(getRepFx(_startPfb).loaded, _role.transform.position, Quaternion.identity);

                var ted = _role.changeAni(_clipStart);
                yield return new WaitForSeconds(ted.Animation.Duration);
                // The role is hidden only when a start clip is set; without one it stays visible
                // through the move wait.
                _role.disappear(true);
            }

            yield return new WaitForSeconds(_moveTime);
            if (newHold != null)
                _role.rTrans.position = newHold.gameObject.transform.position.fitOnTerrain();

            // Shown again whether or not it was hidden, so the role always ends visible at its new
            // spot.
            _role.disappear(false);
            if (_clipEnd.isNotNull())
            {
                if (_endPfb.loaded != null)
                    Instantiate(getRepFx(_endPfb).loaded, _role.transform.position, Quaternion.identity);
                var ted = _role.changeAni(_clipEnd);
                yield return new WaitForSeconds(ted.Animation.Duration);
            }

            stopAction(false);
        }

        public override void stopAction(bool isCancel)
        {
            // A cancel can arrive while the role is hidden, so it is shown again here.
            if (isCancel) _role.disappear(false);
            fireEvts("end", _role, null, this, isCancel);
            _role.notify("msg_on_skillEvt", _role, null, this, "end");
        }
    }
}
