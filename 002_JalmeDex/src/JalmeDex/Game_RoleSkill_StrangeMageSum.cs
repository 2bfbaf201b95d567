/*
 * Runs a charged action skill for a role: an optional ready phase that loops a clip and reports
 * progress, then the main attack clip, optional replays of its tail, an optional end clip and a
 * wait, after which the cooldown restarts. use() starts coAction through _role.action. canUse, use
 * and coCdReset together keep the skill blocked while rSummonRoleCount is above zero, because the
 * cooldown is only reset once that count drops to zero. stopAction removes the progress widget and
 * hint arrow that coAction may have created, and both paths raise the "end" event.
 */
using CommonCode;
using Spine;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace JalmeDex
{
    public class Game_RoleSkill_StrangeMageSum : Game_RoleSkill
    {
        [Header("------")]
        [SerializeField] protected string _readyClipName;
        /// <summary>
        /// Base charge duration in seconds. coAction scales it by (1 + ready_x), and a value of
        /// 0.01 or less turns the ready phase off.
        /// </summary>
        [SerializeField] protected float _readyTime;
        [SerializeField] protected bool _useHintArrow;
        [SerializeField] protected string _clipName;
        [SerializeField] protected string _endClip;
        /// <summary>
        /// Fraction of the attack clip's duration at which the first replay starts, e.g. 0.8 on a
        /// 1.2 s clip waits 0.96 s.
        /// </summary>
        [SerializeField] protected float _repeatEndTime;
        /// <summary>
        /// Fraction of the clip each replay restarts from. It also sets the interval between
        /// replays.
        /// </summary>
        [SerializeField] protected float _repeatFromTime;
        [SerializeField] protected bool _reTargetOnEnd;
        [SerializeField] protected bool _reTargetOnRepeat;
        /// <summary>
        /// When true, the getWaitTime pause after the skill ends is skipped.
        /// </summary>
        [SerializeField] protected bool _atkSpdAsCd;
        [SerializeField] protected bool _noReadyStatus;
        /// <summary>
        /// When true, this skill is passed to reTarget when a new target is picked during replays.
        /// </summary>
        [SerializeField] protected bool _checkInRepeat;
        [SerializeField] protected bool _dontChangeDir;
        [Header("-audio-")]
        [SerializeField] private Game_RoleAudio _sndShout;

        private bool _aiMode;
        /// <summary>
        /// Fraction from 0 to 1 of the ready phase done. It is set to -1 once charging finishes and
        /// to 0 by stopAction.
        /// </summary>
        private float _readyAmount;

        private Ui_3dWorld_Cell _uiReadyStatus;
        private Game_Fx _hintArrow;

        protected void Update()
        {
            updateCd();
        }

        public override bool isActionSkill()
        {
            return true;
        }

        /// <summary>
        /// Form-type variants bypass every check. The disableActionSkill property only blocks when
        /// this is not the role's base skill.
        /// </summary>
        public override bool canUse()
        {
            if (getFormType() != eRoleSkill_FormType.none)
                return true;
            if (_role.rBaseSkill != this && Ex.getProp(_role.getFData(), eRolePropType.disableActionSkill, _role) > 0.5f)
                return false;
            // A new cast is refused while rSummonRoleCount is above zero, matching coCdReset,
            // which holds the cooldown until it reaches zero.
            if (rSummonRoleCount > 0)
                return false;
            if (!isCdOK())
                return false;
            if (!isManaOk())
                return false;

            return true;
        }

        public override bool use(bool isKeyDown = true, params object[] msgData)
        {
            if(getFormType() != eRoleSkill_FormType.none)
            {
                if (!_role.action(this))
                    return false;

                return true;
            }

            // With a ready phase, key down starts the charge and key release ends it.
            if (this.rNeedReady)
            {
                if (isKeyDown)
                {
                    var target = (_role.rAi != null) ? _role.rAi.rwTarget : null;
                    // A first message value of "AIMode" marks an AI-issued cast, which is passed
                    // on to checkUseCondition.
                    string t = CommonCode.Ex.getVal<string>(msgData, 0, "");
                    if (t == "AIMode")
                        _aiMode = true;
                    else
                        _aiMode = false;
                    if (!checkUseCondition(target, _aiMode))
                        return false;

                    if (!_role.action(this, target))
                        return false;
                }
                else
                {
                    // Releasing the key stops the action only when the zCd property is zero or
                    // less, and a release always returns false.
                    if (Ex.getProp(rRunData, eRoleSkillPropType.zCd) <= 0)
                        _role.actionStop(this);
                    return false;
                }
            }
            else
            {
                // Without a ready phase, only key down casts.
                if (!isKeyDown)
                    return false;
                var target = (_role.rAi != null) ? _role.rAi.rwTarget : null;
                string t = CommonCode.Ex.getVal<string>(msgData, 0, "");
                if (t == "AIMode")
                    _aiMode = true;
                else
                    _aiMode = false;
                if (!checkUseCondition(target, _aiMode))
                    return false;

                if (!_role.action(this, target))
                    return false;
            }

            return true;
        }
        /// <summary>
        /// Rebuilds the skill duration from the ready, main and end clips before calculateSkillSpd
        /// derives the speed, so it must run before the main clip is played.
        /// </summary>
        private void setSkillSpd(string baseAin)
        {
            resetSkillDuration();
            addAniDurInSkillDur(_role, _readyClipName);
            addAniDurInSkillDur(_role, baseAin);
            addAniDurInSkillDur(_role, _endClip);

            calculateSkillSpd();
        }

        /// <summary>
        /// True only when a ready clip name is set and _readyTime exceeds 0.01 s.
        /// </summary>
        protected bool rNeedReady =>
            _readyClipName.Length > 0 &&
            _readyTime > 0.01f;
        
        public override float getReadyAmount()
        {
            return this._readyAmount;
        }

        public override IEnumerator coAction(Game_Role target)
        {
            float totalReadyTime;
            float readyImpulseCount;
            if (rNeedReady)
            {
                // For example, _readyTime 2 with ready_x 0.5 gives a 3 s charge. readyImpulse is
                // floored at 0.1 s.
                float extReadyX = Ex.getProp(rRunData, eRoleSkillPropType.ready_x);
                float readyImpulse = Ex.getProp(rRunData, eRoleSkillPropType.readyImpulse);
                readyImpulse = CommonCode.Ex.max(readyImpulse, 0.1f);
                float readyTime = this._readyTime + this._readyTime * extReadyX;
                totalReadyTime = readyTime;
                _readyAmount = 0;

                readyImpulseCount = readyImpulse;
                if (readyTime > 0)
                {
                   fireEvts("ready", _role, target, this);

                    if (_useHintArrow)
                    {
                        var ins = GameObject.Instantiate(Vals.Inst._hintArrow.loaded, _role.rTrans.position, Quaternion.identity);
                        _hintArrow = ins.GetComponent<Game_Fx>();
                        Game_ExFunc.showHintArrow(_hintArrow, _role.rTrans.position, target, readyTime);
                    }

                    while (readyTime > 0)
                    {
                        _role.changeAni(this._readyClipName, true);

                        // Each frame subtracts the game delta, so _readyAmount climbs from 0
                        // toward 1. For example, 1.5 s into a 3 s charge it is 0.5.
                        readyTime -= Glb.rGameDTime;
                        _readyAmount = (totalReadyTime - readyTime) / totalReadyTime;

                        if (_role.rMisc._uiReadyStatus != null && !_noReadyStatus)
                        {
                            if (_uiReadyStatus == null)
                            {
                                // The progress widget is created on the first charged frame and
                                // follows the role's transform.
                                _uiReadyStatus = GameObject.Instantiate(_role.rMisc._uiReadyStatus).GetComponent<Ui_3dWorld_Cell>();
                                _uiReadyStatus.rwBaseTrans = _role.rTrans;
                            }
                            _uiReadyStatus.onMsg("msg_setProgress", 1 - (readyTime / this._readyTime));
                        }
                        // The impulse counter counts down by the frame delta. When it runs out it
                        // is refilled and a "readyImpulse" skill event is sent, so events fire
                        // about every readyImpulse seconds of charging.
                        if(readyImpulseCount > 0)
                        {
                            readyImpulseCount -= Glb.rGameDTime;

                        }else
                        {
                            readyImpulseCount = readyImpulse;
                            _role.notify("msg_on_skillEvt", _role, target, this, "readyImpulse");
                        }

                        yield return null;
                    }
                }
                // -1 tells getReadyAmount callers that charging has finished.
                this._readyAmount = -1;
                if (_uiReadyStatus != null)
                {
                    _uiReadyStatus.onMsg("ok");
                    Ex_GameObject.safeDestory(_uiReadyStatus.gameObject);
                }
                if(_hintArrow != null)
                {
                    _hintArrow.end();
                    _hintArrow = null;
                }
            }
            // Mana is taken only after the ready phase completes, just before the attack runs.
            this.costMana();

            if (target != null && !_dontChangeDir)
                _role.faceTo(target);

            Ex.fmod_play(_sndShout, _role);
            fireEvts("run", _role, target, this);
            _role.notify("msg_on_skillEvt", _role, target, this, "run");
            // Falls back to the role's base attack animation when no clip name is set.
            string baseAni = _clipName.Length > 0 ? _clipName : _role.getBaseAni(eAniTypeBase.attack);
            setSkillSpd(baseAni);
            var dur = this.playAniWithEvts(_role, baseAni, target);
            // The main clip's time scale is kept so that replays and the end clip play at the same
            // speed.
            float trackScale = getAniScale();

            int repeatTimes = Ex.getPropInt(rRunData, eRoleSkillPropType.repeat);
            if (repeatTimes > 0)
            {
                // The two ready-phase variables are reused here: readyImpulseCount becomes the gap
                // between replays and totalReadyTime the wait after the last one. With dur 1.2,
                // end 0.8 and from 0.3, this waits 0.96 s, then 0.6 s between replays and 0.84 s
                // after the last.
                float toEndTime = this._repeatEndTime * dur;
                readyImpulseCount = (this._repeatEndTime - this._repeatFromTime) * dur;
                totalReadyTime = (1.0f - this._repeatFromTime) * dur;

                yield return new WaitForSeconds(toEndTime);

                for (int i = 0; i < repeatTimes; ++i)
                {
                    //重新取目标
                    if (this._reTargetOnRepeat && _role.rAi != null)
                    {
                        // The loop stops early when retargeting leaves no target or when the clip
                        // cannot be started.
                        _role.rAi.reTarget(this._checkInRepeat ? this : null);
                        target = _role.rAi.rwTarget;
                        if(target == null)
                            break;
                    }

                    var track = _role.changeAni(baseAni, false);
                    if (track == null)
                        break;

                    track.TimeScale = trackScale;
                    // Starting the clip at _repeatFromTime of its length replays only its tail.
                    track.TrackTime = track.Animation.Duration * (_repeatFromTime);
                    // Each replay track forwards its Spine events. A name such as "hit4#15" fires
                    // the "hit4" event and notifies with the full name.
                    track.Event += (TrackEntry trackEntry, Spine.Event e) =>
                    {
                        // ex: hit4#15，以此hit4和#15为例
                        var tagAndID = e.Data.Name.Split('#');
                        fireEvts(tagAndID[0], _role, target, this);
                        _role.notify("msg_on_skillEvt", _role, target, this, e.Data.Name);
                    };
                    if (i < repeatTimes - 1)
                        yield return new WaitForSeconds(readyImpulseCount);
                    else
                        yield return new WaitForSeconds(totalReadyTime);
                }
            }
            else
                yield return new WaitForSeconds(dur);

            fireEvts("done", _role, target, this);
            _role.notify("msg_on_skillEvt", _role, target, this, "done");
            // The end-clip wait divides by the time scale, so a scale of 2 halves it.
            if (_endClip.isNotNull())
            {
                var track = _role.changeAni(_endClip, false);
                track.TimeScale = trackScale;
                yield return new WaitForSeconds(track.Animation.Duration / track.TimeScale);
            }

            if (target != null && !_dontChangeDir)
                _role.faceTo(target);

            if (_reTargetOnEnd && _role.rAi != null)
                _role.rAi.reTarget();
            fireEvts("end", _role, target, this);
            _role.notify("msg_on_skillEvt", _role, target, this, "end");
            // Clearing the animation leaves the role without a skill clip during the extra wait.
            if (!_atkSpdAsCd && getWaitTime() > 0)
            {
                _role.changeAni("");
                yield return new WaitForSeconds(getWaitTime());
            }
            // The cooldown reset runs as a separate coroutine so it can wait for summons after the
            // action itself has finished.
            StartCoroutine(this.coCdReset());
        }

        private IEnumerator coCdReset()
        {
            // Checks each frame until rSummonRoleCount reaches zero. Until then the cooldown has
            // not restarted and canUse refuses the skill.
            while (rSummonRoleCount > 0)
            {
                yield return null;
            }

            this.cdReset();
        }

        /// <summary>
        /// Removes the hint arrow and progress widget the ready phase may have left, and raises the
        /// "end" event with isCancel.
        /// </summary>
        public override void stopAction(bool isCancel)
        {
            if (_hintArrow != null)
            {
                _hintArrow.end();
                _hintArrow = null;
            }
            _readyAmount = 0;
            fireEvts("end", _role, null, this, isCancel);
            _role.notify("msg_on_skillEvt", _role, null, this, "end");
            if(_uiReadyStatus != null)
                Ex_GameObject.safeDestory(_uiReadyStatus.gameObject);
        }
    }
}
