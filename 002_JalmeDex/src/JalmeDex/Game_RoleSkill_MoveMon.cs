/*
 * A two-step action skill that places a marker effect and later calls it back, moving the roles
 * near it. The first use, while no marker exists, plays the go sound and start clip and places a
 * scaled effect on the terrain under the role, with no mana or cooldown cost. The second use pays
 * both, plays the end clip, shrinks the marker away over the move time and moves each role hit in
 * its radius to a random distance from its center. A normal stopAction keeps the marker; a cancel
 * or destroy ends it.
 */
using System;
using System.Collections;
using CommonCode;
using DG.Tweening;
using UnityEngine;

namespace JalmeDex
{
    public class Game_RoleSkill_MoveMon : Game_RoleSkill
    {
        [Header("------")] [SerializeField] private string _clipStart;
        [SerializeField] private string _clipEnd;

        [SerializeField] private RefGameObject _fxPfb;

        [SerializeField] private float _moveTime;

        [SerializeField] private ValMinMax _disOffset;

        [Header("-audio-")] [SerializeField] private Game_RoleAudio _sndGo;

        [SerializeField] private Game_RoleAudio _sndBack;

        [SerializeField] private Game_RoleAudio _sndShout;

        /// <summary>
        /// Marker from the first use: null means the next use places one, non-null means the next
        /// use calls it back.
        /// </summary>
        private Game_Fx _fx;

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

            if (isKeyDown)
            {
                var target = _role.rAi != null ? _role.rAi.rwTarget : null;
                if (target == null) return false;

                return _role.action(this, target);
            }

            return false;
        }

        private void setSkillSpd()
        {
            resetSkillDuration();
            addAniDurInSkillDur(_role, _clipStart);
            addAniDurInSkillDur(_role, _clipEnd);
            calculateSkillSpd();
        }

        public override IEnumerator coAction(Game_Role target)
        {
            fireEvts("run", _role, target, this);
            _role.notify("msg_on_skillEvt", _role, target, this, "run");
            if (_fx == null)
            {
                Ex.fmod_play(_sndGo, _role);
                yield return new WaitForSeconds(playAniWithEvts(_role, _clipStart, null, null));

                _fx = Instantiate(_fxPfb.loaded, _role.rTrans.position.fitOnTerrain(), Quaternion.identity)
                    .GetComponent<Game_Fx>();
                _fx.rTrans.aoeScale(this);
            }
            else
            {
                costMana();
                cdReset();
                Ex.fmod_play(_sndBack, _role);

                yield return new WaitForSeconds(playAniWithEvts(_role, _clipEnd, null, null));

                var checkPos = _fx.transform.position;
                // The tween clears _fx only when the shrink ends, so checkArea below can still
                // read the marker's position.
                _fx.transform.DOScale(Vector3.zero, _moveTime).SetEase(Ease.InQuint).OnComplete(() =>
                {
                    _fx.end();
                    _fx = null;
                });
                var radius = Ex.getProp(rRunData, eRoleSkillPropType.radius);
                // Raising the center leaves distances on the ground unchanged, because the height
                // part of each direction is zeroed and the final spot is fitted to the terrain.
                checkPos.y += radius * 4;
                Action<Game_Role, Game_Role[]> hitCb = (hitOne, hitList) =>
                {
                    hitOne.freeze(this, eRoleFreezeType.forceEx, true, this);
                    // Every hit role is frozen first; only one whose force affector is this skill
                    // is moved.
                    if (hitOne.rForceAffector != this) return;
                    var dir = hitOne.rTrans.position - checkPos;
                    dir.y = 0;
                    // Each role is set a random _disOffset distance from the center along its own
                    // line from it: with a range of 3 to 5 and a draw of 4, a role 8 away is
                    // pulled in to 4 and one 2 away is pushed out to 4.
                    var targetPos = checkPos + dir.normalized * _disOffset.RandVal;
                    targetPos = checkPos.findLineBlockedPos(targetPos);
                    hitOne.rTrans.DOMove(targetPos.fitOnTerrain(), _moveTime).SetEase(Ease.InQuint).OnComplete(() =>
                    {
                        // The freeze is lifted and on-hit buffs are applied only once the move
                        // tween ends.
                        hitOne.freeze(this, eRoleFreezeType.forceEx, false, this);
                        callBuffsOnHit(hitOne);
                    });
                };
                checkArea(_role, Ex.getProp(rRunData, eRoleSkillPropType.radius), _fx.transform.position, null, hitCb);
            }

            stopAction(false);
        }

        private void OnDestroy()
        {
            if (_fx != null)
            {
                _fx.end();
                _fx = null;
            }
        }

        public override void stopAction(bool isCancel)
        {
            if (isCancel && _fx != null)
            {
                _fx.end();
                _fx = null;
            }

            fireEvts("end", _role, null, this, isCancel);
            _role.notify("msg_on_skillEvt", _role, null, this, "end");
        }
    }
}
