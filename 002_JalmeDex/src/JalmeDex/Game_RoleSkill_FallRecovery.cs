/*
 * An action skill that lands the role, keeps it in a looping pose until its health recovers, then
 * stands it back up. If the role has a target and its current spot is not a valid standing place,
 * the skill first flies it toward a reachable point on the line to that target. It then plays the
 * start clip and switches to the loop clip. While health stays below 99%, it fires the `_key`
 * events every `_checkInv` seconds. Finally it plays the stop clip and an optional wait, then
 * calls `stopAction`. Cooldown and mana are charged only in `stopAction`, at the end of the skill.
 */
using UnityEngine;
using System.Collections;
using CommonCode;
using FMODUnity;

namespace JalmeDex
{
    public class Game_RoleSkill_FallRecovery : Game_RoleSkill
    {
        [Header("------")]
        [SerializeField]
        private string _clipStart;
        [SerializeField]
        private string _clipLoop;
        [SerializeField]
        private string _clipStop;
        [SerializeField]
        private float _checkInv = 1f;
        [SerializeField]
        private string _key;

        [SerializeField]
        private Game_RoleAudio _sndFall;
        [SerializeField]
        private Game_RoleAudio _sndUp;


        public override bool isActionSkill()
        {
            return true;
        }
        protected void Update()
        {
            updateCd();
        }

        /// <summary>
        /// A non-none form type skips every other check; otherwise the disableActionSkill property
        /// counts as set above 0.5.
        /// </summary>
        public override bool canUse()
        {
            var curForm = getFormType();
            if (curForm != eRoleSkill_FormType.none) return true;

            if (Ex.getProp(_role.getFData(), eRolePropType.disableActionSkill, _role) > 0.5f)
            {
                return false;
            }
            if (!isCdOK()) return false;
            if (!isManaOk()) return false;
            if (!checkUseCondition()) return false;
            return true;
        }

        /// <summary>
        /// With a form type, the action starts with no target; otherwise it needs a key press and
        /// an AI target that passes `checkUseCondition`.
        /// </summary>
        public override bool use(bool isKeyDown = true, params System.Object[] msgData)
        {
            var curForm = getFormType();
            if (curForm != eRoleSkill_FormType.none)
            {
                if (!_role.action(this, null))
                {
                    return false;
                }
                return true;
            }

            if (!isKeyDown) return false;
            var player = _role.rAi != null ? _role.rAi.rwTarget : null;
            if (player == null) return false;
            if (!checkUseCondition(player)) return false;
            return _role.action(this, player);
        }

        /// <summary>
        /// Only the start and stop clips are added to the skill duration; the loop clip runs for as
        /// long as the health wait lasts.
        /// </summary>
        private void setSkillSpeed()
        {
            resetSkillDuration();

            addAniDurInSkillDur(_role, _clipStart);
            addAniDurInSkillDur(_role, _clipStop);

            // 自动计算技能速度
            calculateSkillSpd();
        }

        public override IEnumerator coAction(Game_Role target)
        {
            // This is the role's own position snapped to terrain, so the approach flight runs only
            // when the role is standing somewhere invalid.
            var targetPos = Game_ExFunc.fitOnTerrain(_role.rTrans.position);
            setSkillSpeed();

            //移动到目标位置
            if (target != null && !Game_ExFunc.checkStandPosValid(targetPos))
            {
                // A random height between the x and y of `_flyHeight`, used as the height the role
                // climbs toward during the approach.
                var flyHeight = _role.rMisc._flyHeight.x.rand(_role.rMisc._flyHeight.y);

                // The destination is the reachable point on the line from the target back toward
                // the role.
                var targetPosValid = Game_ExFunc.findLineBlockedPos(target.transform.position, _role.rTrans.position);

                var disVec = targetPosValid - _role.rTrans.position;
                disVec.y = 0;
                _role.rwDir = disVec.normalized;
                // The loop stops once the remaining horizontal gap fits in one frame's step; for
                // example, speed 5 and dt 0.02 give a 0.1 step.
                var moveLen = _role.getMoveSpd() * Glb.rGameDTime;
                while (disVec.sqrMagnitude > moveLen * moveLen)
                {
                    disVec = targetPosValid - _role.rTrans.position;
                    disVec.y = 0;
                    _role.rwDir = disVec.normalized;
                    moveLen = _role.getMoveSpd(true) * Glb.rGameDTime;
                    var movePos = _role.rTrans.position + _role.rwDir * moveLen;
                    movePos = Game_ExFunc.fitOnTerrain(movePos);
                    // Each frame closes a dt-sized fraction of the gap to flyHeight, so height
                    // eases in; for example, y 0, flyHeight 3 and dt 0.02 rise 0.06.
                    var heightLen = (flyHeight - _role.rTrans.position.y) * Glb.rGameDTime;
                    movePos.y = _role.rTrans.position.y + heightLen;
                    _role.rTrans.position = movePos;
                    yield return null;
                }
            }

            //起飞
            var totalAniDur = playAniWithEvts(_role, _clipStart, null, (key) =>
                      {
                          // The fall sound plays only on the clip's "shihua" event.
                          if (key == "shihua")
                          {
                              Ex.fmod_play(_sndFall, _role);
                          }
                      }, null);
            yield return new WaitForSeconds(totalAniDur);

            //待机
            _role.changeAni(_clipLoop);

            // 之后，检查是否回满血
            var checkInvStamp = -1f;
            // The stamp starts at -1, so the first check after one frame fires the events
            // immediately; later firings are `_checkInv` apart.
            while (getHPRate() < 0.99f)
            {
                yield return null;
                if (checkInvStamp > 0)
                {
                    checkInvStamp -= Glb.rGameDTime;
                    continue;
                }

                checkInvStamp = _checkInv;
                fireEvts(_key, _role, null, this);
            }

            //落下
            totalAniDur = playAniWithEvts(_role, _clipStop);
            Ex.fmod_play(_sndUp, _role);
            yield return new WaitForSeconds(totalAniDur);
            // An optional extra pause with the animation cleared before the skill ends.
            if (getWaitTime() > 0)
            {
                _role.changeAni("");
                yield return new WaitForSeconds(getWaitTime());
            }

            stopAction();
        }

        /// <summary>
        /// Current health divided by maximum health; 0.99 or above ends the loop.
        /// </summary>
        private float getHPRate()
        {
            return Ex.getProp(_role.getFData(), eRolePropType.rtHp, _role) / Ex.getProp(_role.getFData(), eRolePropType.hp, _role);
        }

        /// <summary>
        /// Applies cooldown and mana here for both normal ends and cancels, then fires and
        /// broadcasts the "end" events.
        /// </summary>
        public override void stopAction(bool isCancel = false)
        {
            cdReset();
            costMana();
            fireEvts("end", _role, null, this, isCancel);
            _role.notify("msg_on_skillEvt", _role, null, this, "end");
        }
    }
}
