/*
 * Activates every idle trap of the caster within range at once, giving each a buff first. Outside
 * the form path, use fills the shared _traps list through checkTrapCondition and only starts the
 * action if it is non-empty; the animation event then walks that list, and stopAction spends mana
 * and cooldown after the clip's duration.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using CommonCode;

namespace JalmeDex
{
    public class Game_RoleSkill_TriggerAllTrap : Game_RoleSkill
    {
        [SerializeField] string _clipName = null;
        [SerializeField] RefGameObject _addBuffPfb;
        /// <summary>
        /// Rebuilt on every key press; it holds only the traps found by the latest check.
        /// </summary>
        List<Game_Role> _traps = new List<Game_Role>();

        public override bool isActionSkill()
        {
            return true;
        }

        protected virtual void Update()
        {
            updateCd();
        }

        public override bool canUse()
        {
            // In a non-none form the skill counts as usable without the disable, cooldown or mana
            // checks.
            if (getFormType() != eRoleSkill_FormType.none) return true;
            // -------------------
            if (_role.getFData().getProp(eRolePropType.disableActionSkill, _role) > 0.5) return false;
            if (!isCdOK()) return false;
            if (!isManaOk()) return false;

            return true;
        }

        public override bool use(bool isKeyDown = true, params object[] msgData)
        {
            if (getFormType() != eRoleSkill_FormType.none)
            {
                if (!_role.action(this)) return false;
                return true;
            }

            // -------------------
            if (isKeyDown == false) return false;

            checkTrapCondition();
            if (_traps.Count < 1) return false;

            return _role.action(this);
        }

        void setSkillSpd()
        {
            resetSkillDuration();
            addAniDurInSkillDur(_role, _clipName);
            calculateSkillSpd();
        }

        public override IEnumerator coAction(Game_Role target)
        {
            // update skill dur and spd
            setSkillSpd();

            // invoke actionskill start event
            fireEvts("run", _role, target, this);
            _role.notify("msg_on_skillEvt", _role, target, this, "run");

            // With no clip set no event fires, so no trap is activated, yet stopAction still
            // spends mana and cooldown.
            if (Ex.isNotNull(_clipName))
            {
                // start ani

                float dur = playAniWithEvts(_role, _clipName, null, key =>
                {
                    switch (key)
                    {
                        case "ji_fang":
                            {
                                foreach (var trap in _traps)
                                {
                                    // The buff is added before the trap is activated, and only
                                    // when its prefab is loaded; activation passes the trap AI's
                                    // own current target.
                                    if (_addBuffPfb.loaded)
                                    {
                                        // The number of collected traps is passed to the buff, so
                                        // every trap in this cast receives the same value.
                                        trap.addBuff(_addBuffPfb.loaded, _role, this, 0, 0, true, false, _traps.Count);
                                    }
                                    ((Game_RoleAi_Trap)trap.rAi).trap_active(trap.rAi.rwTarget);
                                }
                            }
                            break;
                    }
                });

                yield return new WaitForSeconds(dur);
            }

            // end skill
            stopAction();
        }

        public override void stopAction(bool isCancel = false)
        {
            costMana();

            cdReset();

            // invoke actionskill end event
            fireEvts("end", _role, null, this, isCancel);
            _role.notify("msg_on_skillEvt", _role, null, this, "end");
        }

        void checkTrapCondition()
        {
            _traps.Clear();

            // Without a main attack skill the list stays empty and use fails with no hint.
            if (_role.rMainAttckSkill == null) return;//Catcher＝null!!

            var portalList = _role.rMainAttckSkill.getTotemTrapPortalList();
            if (portalList.Count == 0)
            {
                Game_ExFunc.popHintMsg("hint_noTarget", _role.rHitPos, default, default, _role);
                return;
            }

            float radius = rRunData.getProp(eRoleSkillPropType.radius);
            // Squared lengths are compared to skip a square root: radius 4 gives 16, so a trap
            // offset (3, 0, 2), squared length 13, is kept while one at (4, 0, 1), 17, is not.
            radius = radius * radius;

            LinkedListNode<Game_Role> node = portalList.First;
            Vector3 roleP = _role.rTrans.position;
            while (node != null)
            {
                Game_Role check = node.Value;
                // Already active traps are skipped so only idle ones are triggered.
                if (check == null || check.rMisc._roleType != eRoleType.trap || check.transform.GetComponent<Game_RoleAi_Trap>().risActive)
                {
                    node = node.Next;
                    continue;
                }
                var otherPos = check.rTrans.position.fitOnTerrain();
                if (!otherPos.checkStandPosValid())
                {
                    // Advancing before check.del() keeps the walk going from the next node; traps
                    // on ground that fails the stand check are deleted instead of triggered.
                    node = node.Next;
                    check.del();
                    continue;
                }
                Vector3 vec = otherPos - roleP;
                // Height is ignored so range is measured on the ground plane.
                vec.y = 0;
                if (vec.sqrMagnitude < radius)
                {
                    _traps.Add(check);
                }
                node = node.Next;
            }
            if (_traps.Count < 1)
            {
                Game_ExFunc.popHintMsg("hint_outOfRange", _role.rHitPos, default, default, _role);
                return;
            }
        }
    }
}
