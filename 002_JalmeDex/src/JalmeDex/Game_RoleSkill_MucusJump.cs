/*
 * An action skill in which the role jumps several times around its target and leaves a mucus area
 * at each landing. coAction pays cooldown and mana, lays landing points evenly around the target,
 * and runs coJump for each one as a nested coroutine. coJump waits for an animation event, carries
 * the role along an arc, spawns an area and passes it to the role's mucus passive skill, then
 * waits for the clip to end. stopAction halts a jump in flight and puts the role back on the
 * terrain.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using CommonCode;
using UnityEngine;

namespace JalmeDex
{
    public class Game_RoleSkill_MucusJump : Game_RoleSkill
    {
        [Header("------")] [SerializeField] private string _clipName;

        [SerializeField] private RefGameObject _mucuesSkillPfb;

        [SerializeField] private RefGameObject _mucuesPfb;

        [Header("-audio-")] [SerializeField] private Game_RoleAudio _sndShout;

        [SerializeField] private float _jumpTime = 0.33f;


        private bool _aiMode = false;

        private Vector3[] _jumpPoss;

        /// <summary>
        /// The jump in progress; canUse refuses while this is set.
        /// </summary>
        private IEnumerator _coJump;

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
            // The action-skill ban doesn't apply when this is the role's base skill.
            if (_role.rBaseSkill != this)
                if (Ex.getProp(_role.getFData(), eRolePropType.disableActionSkill, _role) > 0.5f)
                    return false;
            if (_coJump != null) return false;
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

            if (!isKeyDown) return false;

            var target = _role.rAi != null ? _role.rAi.rwTarget : null;

            // The first message argument picks AI mode, which is passed on to the use-condition
            // check.
            if (msgData.getVal(0, "") == "AIMode")
                _aiMode = true;
            else
                _aiMode = false;

            if (!checkUseCondition(target, _aiMode, true)) return false;

            if (!_role.action(this, target)) return false;
            return true;
        }

        private void setSkillSpd()
        {
            resetSkillDuration();
            addAniDurInSkillDur(_role, _clipName);
            calculateSkillSpd();
        }

        public override IEnumerator coAction(Game_Role target)
        {
            if (target != null) _role.faceTo(target);
            cdReset();
            costMana();
            Ex.fmod_play(_sndShout, _role);
            fireEvts("run", _role, target, this);
            _role.notify("msg_on_skillEvt", _role, target, this, "run");
            setSkillSpd();

            var radius = Ex.getProp(rRunData, eRoleSkillPropType.radius);
            var repeatTimes = Ex.getPropInt(rRunData, eRoleSkillPropType.repeat).max(1);
            var initDir = target != null ? target.rwDir : Vector3.zero;
            // Points sit at half the radius around the target: with repeat 4 and radius 6, each is
            // 3 units from the target and 90 degrees from the one before, starting along the
            // target's direction.
            var rotAngle = 360f / repeatTimes;
            if (repeatTimes > 0)
            {
                _jumpPoss = new Vector3[repeatTimes];
                for (int i = 0; i < repeatTimes; i++)
                {
                    try
                    {
                        // The target is checked before each jump; losing it cancels the rest of
                        // the sequence.
                        if (target == null || !target.rIsAlive || target.rwFakeKill)
                        {
                            stopAction(true);
                            yield break;
                        }

                        if (i > 0) initDir = initDir.rotateY(rotAngle);
                        _jumpPoss[i] = target.rTrans.position + initDir * radius / 2;
                        if (!Game_ExFunc.checkStandPosValid(_jumpPoss[i]))
                            _jumpPoss[i] = Game_ExFunc.findMovePos(_jumpPoss[i], _role.rTrans.position);
                    }
                    catch (Exception e)
                    {
                        CommonCode.Ex.logError(e.ToString());
                    }

                    // Yielding the enumerator runs the jump as a nested coroutine, so the next
                    // point is worked out only after this jump ends.
                    yield return _coJump = coJump(_jumpPoss[i]);
                }
            }

            stopAction(false);
        }

        private IEnumerator coJump(Vector3 jumpPos)
        {
            var start = false;
            var end = false;
            var te = _role.changeAni(_clipName);
            te.TimeScale = getAniScale();
            te.Event += (trackEntry, e) =>
            {
                var splits = e.Data.Name.Split('#');
                if (splits[0] == "tiao") start = true;
            };
            te.End += (trackEntry) => { end = true; };
            while (!start) yield return null;

            // Jump time shrinks as animation speed rises: 0.33 seconds at a scale of 1.5 becomes
            // 0.22.
            var jumpTime = _jumpTime / getAniScale();
            jumpPos = Game_ExFunc.fitOnTerrainNear(jumpPos, 1f);

            var selfPos = _role.rTrans.position;
            var disVec = jumpPos - selfPos;
            // The arc rises by a quarter of the jump length times the curve value: an 8-unit jump
            // climbs up to 2 units times that value.
            var jumpHeight = disVec.magnitude * 0.25f;
            var timeStamp = 0f;
            var divVal = 1f / jumpTime;
            while (timeStamp < jumpTime)
            {
                // Freezing, death or a missing role stops the jump where it is and clears the
                // handle.
                if (_role == null || _role.rFreezeStatus != eRoleFreezeType.none || !_role.rIsAlive)
                {
                    _coJump = null;
                    yield break;
                }

                var rate = timeStamp * divVal;

                var curPos = selfPos + disVec * rate;

                curPos.y += jumpHeight * Vals.Inst._curves._defCurve.Evaluate(rate);

                _role.rTrans.position = curPos;

                timeStamp += Glb.rGameDTime;


                yield return null;
            }

            // Sets the exact landing point, since the rate on the last frame stays below 1.
            _role.rTrans.position = jumpPos;


            var addparSkill =
                (Game_RoleSkill_RunInMucus)_role.hasPassiveSkill(_mucuesSkillPfb.rResName);
            var r = Ex.getProp(rRunData, eRoleSkillPropType.radius);
            var obj = Game_ExFunc.instFx(_mucuesPfb.loaded, jumpPos, r)
                .GetComponent<Game_CastObj_CheckAreaWithAddBuff>();
            obj.init(_role, null, this, _role.rwDir);
            addparSkill.addArea(obj);

            fireEvts("done", _role, null, this);
            _role.notify("msg_on_skillEvt", _role, null, this, "done");
            while (!end) yield return null;
            _coJump = null;
        }

        public override void stopAction(bool isCancel)
        {
            if (_coJump != null)
            {
                StopCoroutine(_coJump);
                _coJump = null;
                // A jump stopped in midair would leave the role off the ground, so it is put back
                // on the terrain.
                _role.rTrans.position = Game_ExFunc.fitOnTerrain(_role.rTrans.position);
            }

            fireEvts("end", _role, null, this, isCancel);
            _role.notify("msg_on_skillEvt", _role, null, this, "end");
        }
    }
}
