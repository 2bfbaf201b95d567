/*
 * An action skill whose casts alternate between a normal attack and a special one. Each Spine
 * event raised by the normal attack clip increments _castNum, and once the count reaches
 * _numberToSpecial the next coAction writes the special property overrides from rSPData into
 * rBaseData, runs specialAction and resets the count to 0. Both paths share the same shape: an
 * optional charge phase with progress reporting, then cooldown and mana payment, the attack clip
 * with event forwarding, an optional end clip and a trailing wait. use and canUse decide when
 * _role.action is asked to start a cast, and stopAction tears down the hint arrow and ready-status
 * UI that the charge phase may leave behind.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;

using Spine.Unity;
using UnityEngine;
using CommonCode;

namespace JalmeDex
{
    public class Game_RoleSkill_NumToGenSpecial : Game_RoleSkill
    {
        [Header("---normal---")]
        [SerializeField] protected string _readyClipName;
        /// <summary>
        /// Attack clip for normal casts; when empty the role's base attack animation is used
        /// instead.
        /// </summary>
        [SerializeField] protected string _clipName;
        [SerializeField] protected string _endClip;
        /// <summary>
        /// Base charge time in seconds; the normal charge phase runs only when this exceeds 0.01
        /// and _readyClipName is non-empty.
        /// </summary>
        [SerializeField] protected float _readyTime;
        /// <summary>
        /// Both repeat values are multiplied by the attack clip's length: playback starts at
        /// _repeatFromTime of the clip, and replays are scheduled from _repeatEndTime (see
        /// normalAction).
        /// </summary>
        [SerializeField] protected float _repeatEndTime;
        [SerializeField] protected float _repeatFromTime;

        [Header("---special---")]
        [SerializeField] protected string _spReadyClipName;
        /// <summary>
        /// Attack clip for special casts, with the same fallback to the base attack animation when
        /// empty.
        /// </summary>
        [SerializeField] protected string _spClipName;
        [SerializeField] protected string _spEndClip;
        [SerializeField] protected float _spReadyTime;
        [SerializeField] protected float _spRepeatEndTime;
        /// <summary>
        /// Only sets the starting offset of the special clip; the special cast has no replay loop.
        /// </summary>
        [SerializeField] protected float _spRepeatFromTime;
        /// <summary>
        /// Number of normal-clip Spine events needed before a cast turns special; because _castNum
        /// is never negative, 0 makes every cast special.
        /// </summary>
        [SerializeField] private int _numberToSpecial;
        /// <summary>
        /// Written over a clone of the default skill properties to build rSPData, which each
        /// special cast then copies into rBaseData.
        /// </summary>
        [SerializeField] private Game_RoleSkill_Property[] _spInitData;

        /// <summary>
        /// Event names passed to fireEvts at the special cast's ready, run, hit and end points; the
        /// matching _role.notify calls still send the plain "run" and "end" names, and hits notify
        /// with _spEvtFire.
        /// </summary>
        [SerializeField] private string _spEvtReady = "spReady";
        [SerializeField] private string _spEvtRun = "spRun";
        [SerializeField] private string _spEvtFire = "spFang";
        [SerializeField] private string _spEvtEnd = "spEnd";

        [Header("---common---")]
        [SerializeField] protected bool _useHintArrow = false;
        [SerializeField] protected bool _reTargetOnEnd = false;
        [SerializeField] protected bool _reTargetOnRepeat = false;
        /// <summary>
        /// When set, Update derives the cooldown from attack speed every frame and the trailing
        /// wait after the end event is skipped.
        /// </summary>
        [SerializeField] protected bool _atkSpdAsCd = false;
        [SerializeField] protected bool _noReadyStatus = false;
        /// <summary>
        /// Re-runs checkUseCondition before each replay of the normal clip and stops replaying as
        /// soon as it fails.
        /// </summary>
        [SerializeField] protected bool _checkInRepeat = false;
        [SerializeField] protected bool _dontChangeDir = false;

        [Header("-audio-")]
        [SerializeField] private Game_RoleAudio _sndShout;


        /// <summary>
        /// Remembered from the last use call, so the checks made between replays pass the same mode
        /// to checkUseCondition.
        /// </summary>
        private bool _aiMode = false;
        /// <summary>
        /// Counts Spine events from normal attack clips, not casts: a clip with two events adds 2
        /// per play, and every replay adds its own events.
        /// </summary>
        private int _castNum = 0;
        private Game_Fx _hintArrow;
        /// <summary>
        /// Charge progress from 0 to 1 while charging, -1 once a charge has finished and 0 after
        /// stopAction.
        /// </summary>
        private float _readyAmount = 0;
        private Ui_3dWorld_Cell _uiReadyStatus;
        private Game_RoleSkill_Property[] _spData;

        /// <summary>
        /// With _atkSpdAsCd set, the cd property is recomputed every frame as the reciprocal of the
        /// role's attack speed after it is combined with the atkSpdMin skill property through min;
        /// a resulting value of 2 gives a cd of 0.5. updateCd runs afterwards in every case, so it
        /// sees the fresh value.
        /// </summary>
        protected void Update()
        {
            if (_atkSpdAsCd)
            {
                if(_role != null)
                {
                    float atkSpd = _role.getFData().getProp(eRolePropType.atkSpd, _role);
                    float atkSpdMin = rRunData.getProp(eRoleSkillPropType.atkSpdMin);
                    rBaseData.setProp(eRoleSkillPropType.cd, (1 / atkSpd.min(atkSpdMin)), false);
                }
            }

            updateCd();
        }

        public override void init(Game_Role role)
        {
            base.init(role);
            // The cast counter restarts so a freshly initialised role begins with normal casts.
            _castNum = 0;
        }

        public override bool isActionSkill()
        {
            return true;
        }

        /// <summary>
        /// A form type other than none bypasses every check. Otherwise disableActionSkill above 0.5
        /// blocks the skill unless it is the role's base skill, and both cooldown and mana must
        /// pass.
        /// </summary>
        public override bool canUse()
        {
            if (getFormType() != eRoleSkill_FormType.none) return true;

            if (_role.rBaseSkill != this && (_role.getFData().getProp(eRolePropType.disableActionSkill, _role) > 0.5f))
            {
                return false;
            }
            if (!isCdOK())
            {
                return false;
            }
            if (!isManaOk())
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// With a form type the role is asked to act without a target. When either charge phase is
        /// configured the skill works as hold-to-charge: key down validates and starts the action,
        /// while key up calls actionStop only if the zCd property is at or below zero and always
        /// returns false. Without charging, key up is ignored. The branch depends on whether either
        /// charge is configured, not on which action the next cast will run.
        /// </summary>
        public override bool use(bool isKeyDown = true, params object[] msgData)
        {
            if (getFormType() != eRoleSkill_FormType.none)
            {
                if (!_role.action(this))
                {
                    return false;
                }
                return true;
            }

            if (rNeedReady || rNeedSPReady)
            {
                if (isKeyDown)
                {
                    // The target comes from the AI's current target and is null for roles without
                    // an AI.
                    var target = _role.rAi != null ? _role.rAi.rwTarget : null;

                    // Only a first msgData item equal to "AIMode" turns AI mode on; a missing item
                    // falls back to an empty string and turns it off.
                    if (msgData.getVal<string>(0, "") == "AIMode")
                    {
                        _aiMode = true;
                    }
                    else
                    {
                        _aiMode = false;
                    }

                    if (!checkUseCondition(target, _aiMode))
                    {
                        return false;
                    }
                    if (!_role.action(this, target))
                    {
                        return false;
                    }

                }
                else
                {
                    if (rRunData.getProp(eRoleSkillPropType.zCd) <= 0)
                    {
                        _role.actionStop(this);
                    }
                    return false;
                }
            }
            else
            {
                if (!isKeyDown)
                {
                    return false;
                }

                var target = _role.rAi != null ? _role.rAi.rwTarget : null;

                if (msgData.getVal<string>(0, "") == "AIMode")
                {
                    _aiMode = true;
                }
                else
                {
                    _aiMode = false;
                }

                if (!checkUseCondition(target, _aiMode))
                {
                    return false;
                }
                if (!_role.action(this, target))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Rebuilds the skill duration from the ready clip, the given attack clip and the end clip,
        /// taking the special clips once the count has reached the threshold, then lets
        /// calculateSkillSpd derive speed from that total. specialAction calls this before _castNum
        /// is reset and normalAction calls it before its clip raises any event, so the branch
        /// always matches the action that is running.
        /// </summary>
        private void setSkillSpd(string baseAin)
        {
            resetSkillDuration();
            if (_castNum >= _numberToSpecial)
            {
                addAniDurInSkillDur(_role, _spReadyClipName);
                addAniDurInSkillDur(_role, baseAin);
                addAniDurInSkillDur(_role, _spEndClip);
            }
            else
            {
                addAniDurInSkillDur(_role, _readyClipName);
                addAniDurInSkillDur(_role, baseAin);
                addAniDurInSkillDur(_role, _endClip);
            }

            calculateSkillSpd();
        }
        /// <summary>
        /// Built on first use, and again whenever the cached array is empty, by cloning the default
        /// skill property array from Vals.Inst and writing each _spInitData entry onto the clone.
        /// </summary>
        private Game_RoleSkill_Property[] rSPData
        {
            get
            {
                if(_spData == null || _spData.Length == 0)
                {
                    _spData = Vals.Inst._defSkillProps.Clone() as Game_RoleSkill_Property[];
                    for(int i = 0; i < _spInitData.Length; ++i)
                    {
                        _spData.setProp(_spInitData[i]._type, _spInitData[i]._val, true);
                    }
                }

                return _spData;
            }
        }

        /// <summary>
        /// A charge needs a clip name and a time above 0.01 seconds.
        /// </summary>
        protected bool rNeedReady
        {
            get { return _readyClipName.Length > 0 && _readyTime > 0.01f; }
        }

        protected bool rNeedSPReady
        {
            get { return _spReadyClipName.Length > 0 && _spReadyTime > 0.01f; }
        }

        public override float getReadyAmount()
        {
            return _readyAmount;
        }

        /// <summary>
        /// The threshold is checked once at the start of each cast. A special cast writes every
        /// rSPData entry into rBaseData before running, and _castNum returns to 0 only after
        /// specialAction has finished. A normal cast, when rSPData is non-empty, writes each
        /// rStartData entry back into rBaseData, replacing values that an earlier special cast
        /// overwrote.
        /// </summary>
        public override IEnumerator coAction(Game_Role target)
        {
            if (_castNum >= _numberToSpecial)
            {
                if (rSPData.Length > 0)
                {
                    for (int i = 0; i < rSPData.Length; i++)
                    {
                        rBaseData.setProp(rSPData[i]._type, rSPData[i]._val, true);
                    }
                }

                yield return specialAction(target);
                _castNum = 0;
            }
            else
            {
                if (rSPData.Length > 0)
                {
                    for (int i = 0; i < rStartData.Length; i++)
                    {
                        rBaseData.setProp(rStartData[i]._type, rStartData[i]._val, true);
                    }
                }

                yield return normalAction(target);
            }
        }

        IEnumerator normalAction(Game_Role target)
        {
            if (rNeedReady)
            {
                float readyXRatio = rRunData.getProp(eRoleSkillPropType.ready_x);
                float readyImpulse = rRunData.getProp(eRoleSkillPropType.readyImpulse);
                readyImpulse = readyImpulse.max(0.1f);

                // The charge length is scaled by ready_x: _readyTime 1 with ready_x 0.5 gives 1.5
                // seconds.
                float readyTime = _readyTime + (_readyTime * readyXRatio);
                float totalReadyTime = readyTime;
                _readyAmount = 0;
                float readyImpulseCount = readyImpulse;
                // The ready event and hint arrow appear only for a positive scaled time; ready_x
                // of -1 or lower gives 0 or less, so the whole wait loop is skipped even though
                // use still treats the skill as charge-enabled.
                if (readyTime > 0)
                {
                    fireEvts("ready", _role, target, this);

                    if (_useHintArrow)
                    {
                        // The arrow is spawned at the role and shown toward the target for the
                        // charge duration; it is ended after the charge or in stopAction.
                        GameObject fxArrow = GameObject.Instantiate(Vals.Inst._hintArrow.loaded, _role.rTrans.position, Quaternion.identity);
                        _hintArrow = fxArrow.GetComponent<Game_Fx>();
                        Game_ExFunc.showHintArrow(_hintArrow, _role.rTrans.position, target, readyTime);
                    }
                }
                while (readyTime > 0)
                {
                    // The ready clip is requested with looping on every frame, keeping it playing
                    // for the whole charge.
                    _role.changeAni(_readyClipName, true);

                    readyTime -= Glb.rGameDTime;
                    // Elapsed fraction of the scaled charge: with 1.5 seconds in total, 0.75
                    // seconds in gives 0.5.
                    _readyAmount = (totalReadyTime - readyTime) / totalReadyTime;

                    if (_role.rMisc._uiReadyStatus != null && !_noReadyStatus)
                    {
                        // The progress UI is created once per charge and attached to the role's
                        // transform, and only when the role supplies a template and _noReadyStatus
                        // is off.
                        if (_uiReadyStatus == null)
                        {
                            _uiReadyStatus = GameObject.Instantiate(_role.rMisc._uiReadyStatus).GetComponent<Ui_3dWorld_Cell>();
                            _uiReadyStatus.rwBaseTrans = _role.rTrans;
                        }
                        _uiReadyStatus.onMsg("msg_setProgress", 1 - readyTime / _readyTime);
                    }

                    // Countdown for periodic "readyImpulse" notifications: it is reloaded on the
                    // frame after it reaches zero, so a 0.5 second period notifies roughly every
                    // 0.5 seconds plus one frame.
                    if (readyImpulseCount > 0)
                    {
                        readyImpulseCount -= Glb.rGameDTime;
                    }
                    else
                    {
                        readyImpulseCount = readyImpulse;
                        _role.notify("msg_on_skillEvt", _role, target, this, "readyImpulse");
                    }

                    yield return null;
                }

                // -1 marks the charge as finished, as opposed to the 0 that stopAction leaves.
                _readyAmount = -1;
                if (_uiReadyStatus != null)
                {
                    _uiReadyStatus.onMsg("ok");
                    _uiReadyStatus.gameObject.safeDestory();
                }

                if (_hintArrow != null)
                {
                    _hintArrow.end();
                    _hintArrow = null;
                }
            }

            // Cooldown starts and mana is spent only after any charge phase has run to its end.
            cdReset();
            costMana();

            if (target != null && !_dontChangeDir)
            {
                _role.faceTo(target);
            }

            Ex.fmod_play(_sndShout, _role, Vector3.zero);
            fireEvts("run", _role, target, this);
            _role.notify("msg_on_skillEvt", _role, target, this, "run");


            string baseAni = _clipName.Length > 0 ? _clipName : _role.getBaseAni(eAniTypeBase.attack);
            setSkillSpd(baseAni);

            var addAni = _role.changeAni(baseAni, false);

            // Without a playable clip the cast ends through stopAction as not cancelled.
            if (addAni == null)
            {
                stopAction(false);
                yield break;
            }

            var trackScale = getAniScale();
            addAni.TimeScale = trackScale;

            // Playback starts partway into the clip: _repeatFromTime 0.2 on a 1 second clip starts
            // it at 0.2 seconds.
            addAni.TrackTime = addAni.Animation.Duration * _repeatFromTime;

            // Every Spine event on this track entry fires the part of its name before the first
            // '#' through fireEvts, notifies with the full name, and moves _castNum toward the
            // special cast.
            addAni.Event += delegate (Spine.TrackEntry trackEntry, Spine.Event e)
            {
                string[] spTmp = e.Data.Name.Split('#');
                fireEvts(spTmp[0], _role, target, this);
                ++_castNum;

                _role.notify("msg_on_skillEvt", _role, target, this, e.Data.Name);
            };

            // Full clip length in seconds at the applied time scale, not the remainder after
            // _repeatFromTime; a 1 second clip at scale 2 gives 0.5.
            var duration = addAni.Animation.Duration / addAni.TimeScale;

            // The repeat property counts extra plays after the first one.
            int repeatTimes = rRunData.getPropInt(eRoleSkillPropType.repeat);

            if (repeatTimes > 0)
            {

                // The three intervals reuse the charge variable names: the first replay waits
                // _repeatEndTime of the clip, replays are spaced by (_repeatEndTime -
                // _repeatFromTime), and the last one gets (1 - _repeatFromTime) so it can play to
                // the end. With duration 1, from 0.2, end 0.8 and repeat 2, the waits are 0.8, 0.6
                // and 0.8 seconds.
                float repeatEndTime = _repeatEndTime * duration;
                float readyImpulseCount = (_repeatEndTime - _repeatFromTime) * duration;
                float totalReadyTime = (1 - _repeatFromTime) * duration;
                float readyTime = (1 - _repeatEndTime) * duration;
                yield return new WaitForSeconds(repeatEndTime);
                for (int i = 0, iCase = repeatTimes; i < iCase; ++i)
                {
                    // target is a captured variable, so retargeting here also changes the target
                    // that handlers attached to earlier plays will report.
                    if (_reTargetOnRepeat && _role.rAi != null)
                    {
                        _role.rAi.reTarget(null);
                        target = _role.rAi.rwTarget;
                    }
                    // When the check fails, the current play is given (1 - _repeatEndTime) of the
                    // clip to finish, and then replaying stops.
                    if (_checkInRepeat && !checkUseCondition(target, _aiMode))
                    {
                        yield return new WaitForSeconds(readyTime);
                        break;
                    }

                    // Each replay restarts the clip at the same offset and time scale and attaches
                    // its own event handler.
                    addAni = _role.changeAni(baseAni, false);
                    if (addAni == null)
                    {
                        break;
                    }
                    addAni.TimeScale = trackScale;

                    addAni.TrackTime = addAni.Animation.Duration * _repeatFromTime;

                    addAni.Event += delegate (Spine.TrackEntry trackEntry, Spine.Event e)
                    {
                        string[] spTmp = e.Data.Name.Split('#');
                        fireEvts(spTmp[0], _role, target, this);
                        ++_castNum;

                        _role.notify("msg_on_skillEvt", _role, target, this, e.Data.Name);
                    };

                    if (i < repeatTimes - 1)
                    {
                        yield return new WaitForSeconds(readyImpulseCount);
                    }
                    else
                    {
                        yield return new WaitForSeconds(totalReadyTime);
                    }


                }
            }
            else
            {
                yield return new WaitForSeconds(duration);
            }

            fireEvts("done", _role, target, this);
            _role.notify("msg_on_skillEvt", _role, target, this, "done");

            // The end clip plays at the attack's time scale, and the cast waits for its full
            // length.
            if (_endClip.isNotNull())
            {
                addAni = _role.changeAni(_endClip, false);
                addAni.TimeScale = trackScale;

                yield return new WaitForSeconds(addAni.Animation.Duration / addAni.TimeScale);
            }

            if (target != null && !_dontChangeDir)
            {
                _role.faceTo(target);
            }

            // Retargeting on end happens only after the end clip, so the final facing still uses
            // the old target.
            if (_reTargetOnEnd && _role.rAi != null)
            {
                _role.rAi.reTarget(null);
            }

            fireEvts("end", _role, target, this);
            _role.notify("msg_on_skillEvt", _role, target, this, "end");

            // The trailing wait clears the animation with an empty name and then idles for
            // getWaitTime seconds; it is skipped when the cooldown comes from attack speed.
            if (!_atkSpdAsCd && getWaitTime() > 0)
            {
                _role.changeAni("", true);
                yield return new WaitForSeconds(getWaitTime());
            }
        }

        /// <summary>
        /// Mirrors normalAction, using the special clips, charge time and event names, but has no
        /// replay loop and waits one full clip length. Its handler fires _spEvtFire for every Spine
        /// event whatever the event's name and leaves _castNum untouched, so the special clip never
        /// counts toward the next special cast.
        /// </summary>
        IEnumerator specialAction(Game_Role target)
        {
            if (rNeedSPReady)
            {
                float readyXRatio = rRunData.getProp(eRoleSkillPropType.ready_x);
                float readyImpulse = rRunData.getProp(eRoleSkillPropType.readyImpulse);
                readyImpulse = readyImpulse.max(0.1f);

                float readyTime = _spReadyTime + (_spReadyTime * readyXRatio);
                float totalReadyTime = readyTime;
                _readyAmount = 0;
                float readyImpulseCount = readyImpulse;
                if (readyTime > 0)
                {
                    fireEvts(_spEvtReady, _role, target, this);

                    if (_useHintArrow)
                    {
                        GameObject fxArrow = GameObject.Instantiate(Vals.Inst._hintArrow.loaded, _role.rTrans.position, Quaternion.identity);
                        _hintArrow = fxArrow.GetComponent<Game_Fx>();
                        Game_ExFunc.showHintArrow(_hintArrow, _role.rTrans.position, target, readyTime);
                    }
                }
                while (readyTime > 0)
                {
                    _role.changeAni(_spReadyClipName, true);

                    readyTime -= Glb.rGameDTime;
                    _readyAmount = (totalReadyTime - readyTime) / totalReadyTime;

                    if (_role.rMisc._uiReadyStatus != null && !_noReadyStatus)
                    {
                        if (_uiReadyStatus == null)
                        {
                            _uiReadyStatus = GameObject.Instantiate(_role.rMisc._uiReadyStatus).GetComponent<Ui_3dWorld_Cell>();
                            _uiReadyStatus.rwBaseTrans = _role.rTrans;
                        }
                        // Progress here is measured against the unscaled _spReadyTime, while
                        // _readyAmount uses the scaled total.
                        _uiReadyStatus.onMsg("msg_setProgress", 1 - readyTime / _spReadyTime);
                    }

                    if (readyImpulseCount > 0)
                    {
                        readyImpulseCount -= Glb.rGameDTime;
                    }
                    else
                    {
                        readyImpulseCount = readyImpulse;
                        _role.notify("msg_on_skillEvt", _role, target, this, "readyImpulse");
                    }

                    yield return null;
                }

                _readyAmount = -1;
                if (_uiReadyStatus != null)
                {
                    _uiReadyStatus.onMsg("ok");
                    _uiReadyStatus.gameObject.safeDestory();
                }

                if (_hintArrow != null)
                {
                    _hintArrow.end();
                    _hintArrow = null;
                }
            }

            cdReset();
            costMana();

            if (target != null && !_dontChangeDir)
            {
                _role.faceTo(target);
            }

            Ex.fmod_play(_sndShout, _role, Vector3.zero);
            // fireEvts receives the configurable run name, but the notify on the next line sends
            // the fixed "run".
            fireEvts(_spEvtRun, _role, target, this);
            _role.notify("msg_on_skillEvt", _role, target, this, "run");


            string baseAni = _spClipName.Length > 0 ? _spClipName : _role.getBaseAni(eAniTypeBase.attack);
            setSkillSpd(baseAni);

            var addAni = _role.changeAni(baseAni, false);

            if (addAni == null)
            {
                stopAction(false);
                yield break;
            }

            var trackScale = getAniScale();
            addAni.TimeScale = trackScale;

            addAni.TrackTime = addAni.Animation.Duration * _spRepeatFromTime;

            addAni.Event += delegate (Spine.TrackEntry trackEntry, Spine.Event e)
            {
                fireEvts(_spEvtFire, _role, target, this);

                _role.notify("msg_on_skillEvt", _role, target, this, _spEvtFire);
            };

            var duration = addAni.Animation.Duration / addAni.TimeScale;

            yield return new WaitForSeconds(duration);

            fireEvts("done", _role, target, this);
            _role.notify("msg_on_skillEvt", _role, target, this, "done");

            if (_spEndClip.isNotNull())
            {
                addAni = _role.changeAni(_spEndClip, false);
                addAni.TimeScale = trackScale;

                yield return new WaitForSeconds(addAni.Animation.Duration / addAni.TimeScale);
            }

            if (target != null && !_dontChangeDir)
            {
                _role.faceTo(target);
            }

            if (_reTargetOnEnd && _role.rAi != null)
            {
                _role.rAi.reTarget(null);
            }

            fireEvts(_spEvtEnd, _role, target, this);
            _role.notify("msg_on_skillEvt", _role, target, this, "end");

            if (!_atkSpdAsCd && getWaitTime() > 0)
            {
                _role.changeAni("", true);
                yield return new WaitForSeconds(getWaitTime());
            }
        }

        /// <summary>
        /// Ends any hint arrow, sets _readyAmount to 0, reports "end" with no target together with
        /// the isCancel flag, and destroys the progress UI. It also runs when an attack clip cannot
        /// be played, with isCancel false.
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

            if (_uiReadyStatus != null)
            {
                _uiReadyStatus.gameObject.safeDestory();
            }
        }
    }
}
