/*
 * Action skill that strikes a target found relative to a reference role, either the target itself
 * or, in summon mode, the own-team summon nearest to that reference. canUse and use gate the skill
 * and hand it to _role.action with the AI's current target. coAction then checks a minimum
 * distance and runs an optional charged ready phase with progress UI and a hint arrow. After that
 * it spends cooldown and mana and plays the pre, main and end clips with run, done and end events.
 * _readyAmount carries ready progress for getReadyAmount, and stopAction removes the ready-phase
 * visuals.
 */
namespace JalmeDex
{
    using UnityEngine;
    using System.Collections.Generic;
    using System.Collections;
    using CommonCode;
    using Spine;
    using Spine.Unity;

    public class Game_RoleSkill_JumpToTarget : Game_RoleSkill
    {
        private enum Relationship
        {
            near,
            far,
        }

        [HeaderAttribute("------")]
        [SerializeField]
        protected string _readyClipName;

        [SerializeField]
        protected float _readyTime;

        [SerializeField]
        [TooltipAttribute("释放技能前置动作")]
        protected string _preClipName;

        [SerializeField]
        private eRoleType _targetRoleType = eRoleType.player;

        /// <summary>
        /// Selects the struck role: summon mode switches it to the nearest own summon, and any
        /// other value keeps the target passed to coAction.
        /// </summary>
        [SerializeField]
        private eRoleType _realRoleType = eRoleType.summon;

        [SerializeField]
        private float _minDis = 6;

        [SerializeField]
        protected bool _useHintArrow;

        [SerializeField]
        protected string _clipName;

        [SerializeField]
        protected string _endClip;

        [SerializeField]
        protected bool _reTargetOnEnd;
        [SerializeField]
        protected bool _reTargetOnRepeat;

        [SerializeField]
        protected bool _atkSpdAsCd;

        [SerializeField]
        protected bool _noReadyStatus; 

        [SerializeField]
        protected bool _dontChangeDir = false;

        [HeaderAttribute("-audio-")]
        [SerializeField]
        private Game_RoleAudio _sndShout;

        [SerializeField]
        private Relationship _relation;

        [SerializeField]
        private RefGameObject _fxOnRealTarget;

        private bool _aiMode;
        private float _readyAmount;
        private Ui_3dWorld_Cell _uiReadyStatus;
		private Game_Fx _hintArrow;
		protected void Update()
        {
        	// With _atkSpdAsCd, the base cooldown is rewritten every frame before updateCd as 1
        	// over the smaller of the role's attack speed and the skill's atkSpdMin; for example 2
        	// and 1.5 give 1/1.5, about 0.67 seconds.
        	if (_atkSpdAsCd && _role != null)
			{
				float MaxAtkSpd = Ex.getProp(_role.getFData(), eRolePropType.atkSpd, _role);
				float MinAtkSpd = Ex.getProp(rRunData, eRoleSkillPropType.atkSpdMin);
				Ex.setProp(rBaseData, eRoleSkillPropType.cd, 1f / Mathf.Min(MaxAtkSpd, MinAtkSpd));
			}
            updateCd();
        }

        public override bool isActionSkill()
		{
			return true;
		}
		
        public override bool canUse()
        {
            if (getFormType() != eRoleSkill_FormType.none)
            {
                return true;
            }
            // The role's base skill ignores disableActionSkill; other skills are blocked when it
            // is above 0.5.
            if (_role.rBaseSkill != this && Ex.getProp(_role.getFData(), eRolePropType.disableActionSkill, _role) > 0.5f)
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
            switch (_realRoleType)
            {
                case eRoleType.player:
                default:
                    break;
                case eRoleType.summon:
                    // Summon mode needs at least one summon on the role's team, since coAction
                    // redirects the strike to one.
                    if (Game_ExFunc.getRoleTeam(_role, eRoleType.summon).Count < 1)
                    {
                        return false;
                    }
                    break;
            }

            return true;
        }

        public override bool use(bool isKeyDown = true, params object[] msgData)
        {
            if (getFormType() != eRoleSkill_FormType.none)
            {
                if (!_role.action(this, null, false)) {
                    return false;
                }
                return true;
            }

            // With a ready clip, key down starts the action, while key up calls actionStop when
            // zCd is not positive; key up always returns false.
            if (rNeedReady)
            {
                if (isKeyDown)
                {
                    var target = _role.rAi != null ? _role.rAi.rwTarget : null;
                    // A first message argument of AIMode marks the call as coming from the AI, and
                    // that flag is passed to checkUseCondition.
                    if (Ex.getVal<string>(msgData, 0, "") == "AIMode")
                    {
                        _aiMode = true;
                    }
                    else
                    {
                        _aiMode = false;
                    }
                    if (!checkUseCondition(target, _aiMode, true))
                    {
                        return false;
                    }
                    if (!_role.action(this, target, false)) {
                        return false;
                    }
                }
                else
                {
                	if (Ex.getProp(rRunData, eRoleSkillPropType.zCd) <= 0)
					{
                    	_role.actionStop(this);
					}
                    return false;
                }
                return true;
            }
            
            // Without a ready phase, only key down does anything.
            if (!isKeyDown)
            {
                return false;
            }
            {
                var target = _role.rAi != null ? _role.rAi.rwTarget : null;
                if (Ex.getVal<string>(msgData, 0, "") == "AIMode")
                {
                    _aiMode = true;
                }
                else
                {
                    _aiMode = false;
                }
                if (!checkUseCondition(target, _aiMode, true))
                {
                    return false;
                }
                if (!_role.action(this, target, false)) {
                    return false;
                }
            }
            return true;
        }
        private void setSkillSpd(string baseAin)
        {
            // The skill duration is rebuilt as the sum of the ready, main and end clips before
            // calculateSkillSpd runs.
            resetSkillDuration();
            addAniDurInSkillDur(_role, _readyClipName);
            addAniDurInSkillDur(_role, baseAin);
            addAniDurInSkillDur(_role, _endClip);

            calculateSkillSpd();
        }

        protected bool rNeedReady
        {
            // Needs a non-empty ready clip and a ready time above 0.01 seconds.
            get { return _readyClipName.Length > 0  && _readyTime > 0.01f; }
        }
        
        public override float getReadyAmount()
		{
			return _readyAmount;
		}
		
		
        public override IEnumerator coAction(Game_Role target)
        {
            var refTarget = target;
            // When the given target is missing or of the wrong type and the wanted type is player,
            // the level's player becomes the reference if one exists; for other types the given
            // target is kept, and a missing one ends the coroutine below.
            if (refTarget == null || refTarget.rMisc._roleType != _targetRoleType)
            {
                switch (_targetRoleType)
                {
                    default:
                        break;
                    case eRoleType.player:
                        if (Game_Level.rwInst.rPlayer != null)
                        {
                            refTarget = Game_Level.rwInst.rPlayer;
                        }
                        break;
                }
            }

            if (refTarget == null)
            {
                yield break;
            }
            // Squared distances avoid a square root: with _minDis 6 the limit is 36, so a
            // reference 5 units away (25) ends the coroutine before any cost is paid.
            var resDis = _role.rTrans.position - refTarget.rTrans.position;
            float dis = resDis.sqrMagnitude;
            if (dis < _minDis * _minDis)
            {
                yield break;
            }
            // Outside summon mode, target stays the passed value and refTarget only feeds the
            // distance check.
            switch (_realRoleType)
            {
                case eRoleType.player:
                default:
                    break;
                case eRoleType.summon:
                    // The search starts from the caster's own distance, so only a summon closer to
                    // the reference than the caster can become the target, and the closest one
                    // wins.
                    var list = Game_ExFunc.getRoleTeam(_role, eRoleType.summon);
                    foreach (var role in list)
                    {
                        var disVec = role.rTrans.position - refTarget.rTrans.position;
                        float temp = disVec.sqrMagnitude;
                        if (temp < dis)
                        {
                            dis = temp;
                            target = role;
                        }
                    }
                    // If no summon is closer, target keeps the passed value, and the coroutine
                    // goes on only if that is itself a summon.
                    if (target == null || target.rMisc._roleType != eRoleType.summon)
                    {
                        yield break;
                    }
                    break;
            }

            if (rNeedReady)
            {
                float ready_x = Ex.getProp(rRunData, eRoleSkillPropType.ready_x);//准备时间的倍数
                float readyImpulse = Ex.getProp(rRunData, eRoleSkillPropType.readyImpulse);
                // The period is clamped to at least 0.1 seconds; without the clamp, a zero period
                // would send the impulse notify on every frame.
                readyImpulse = Mathf.Max(readyImpulse, 0.1f);
                // The ready time grows by ready_x: a 2 second _readyTime with ready_x 0.5 charges
                // for 3 seconds.
                float readyTime = _readyTime + _readyTime * ready_x;
                float totalReadyTime = readyTime;
                _readyAmount = 0;
                float readyImpulseCount = readyImpulse;
                if (readyTime > 0)
                {
                    fireEvts("ready", _role, target, this);
                    if (_useHintArrow)
                    {
	                    var fxObj = GameObject.Instantiate(Vals.Inst._hintArrow.loaded, _role.rTrans.position, Quaternion.identity);
	                    _hintArrow = fxObj.GetComponent<Game_Fx>();
	                    Game_ExFunc.showHintArrow(_hintArrow, _role.rTrans.position, target, readyTime);
                    }
                }
                while (readyTime > 0f)
                {
                    _role.changeAni(_readyClipName, true, true);
                    readyTime -= Glb.rGameDTime;
                    // _readyAmount runs from 0 to 1 over the charge and is set to -1 once the
                    // charge ends.
                    _readyAmount = ((totalReadyTime - readyTime) / totalReadyTime);

                    if (_role.rMisc._uiReadyStatus != null && !_noReadyStatus)
                    {
                        // The progress cell is created once, follows the role's transform and is
                        // destroyed when the charge ends or the action stops.
                        if (_uiReadyStatus == null)
                        {
                            _uiReadyStatus = GameObject.Instantiate(_role.rMisc._uiReadyStatus).GetComponent<Ui_3dWorld_Cell>();
                            _uiReadyStatus.rwBaseTrans = _role.rTrans;
                        }
                        _uiReadyStatus.onMsg("msg_setProgress", 1 - readyTime / _readyTime);
                    }

                    // The countdown reloads and sends readyImpulse each time it runs out, so one
                    // notify goes out per impulse period.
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

                _readyAmount = -1f;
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

            // Cooldown and mana are spent only after the distance and target checks and any ready
            // phase have passed.
            cdReset(true);
            costMana();
            if (target != null && !_dontChangeDir)
            {
                _role.faceTo(target);
            }
            _sndShout.fmod_play(_role);

            fireEvts("run", _role, target, this);
            _role.notify("msg_on_skillEvt", _role, target, this, "run");

            if (_preClipName.isNotNull())
            {
                _role.changeAni(_preClipName, false, true);
                _role.rAni.timeScale = getAniScale();
                // The wait is the pre clip's length divided by the animation scale; for example, a
                // 1 second clip at scale 2 waits 0.5 seconds.
                float preAniDur = _role.getAniDuration(_preClipName) / getAniScale();
                yield return new WaitForSeconds(preAniDur);
            }

            // A null target ends the coroutine here, after costs and the run event but before the
            // main clip.
            if (target == null) { 
                yield break; 
            }
            if(_fxOnRealTarget.loaded != null)
            {
                GameObject.Instantiate(_fxOnRealTarget.loaded,target.rTrans.position.fitOnTerrain(), Quaternion.identity);
            }
            string ain = _clipName.Length > 0 ? _clipName : _role.getBaseAni(eAniTypeBase.attack);
            setSkillSpd(ain);
            float ainDuration = playAniWithEvts(_role, ain, target);
            // The scale is read after the main clip starts and is reused as the end clip's time
            // scale.
            float trackScale = getAniScale();
            yield return new WaitForSeconds(ainDuration);
            fireEvts("done", _role, target, this);
            _role.notify("msg_on_skillEvt", _role, target, this, "done");
            if (_endClip.isNotNull())
            {
            	TrackEntry endTrackEntry = _role.changeAni(_endClip, false, true);
            	endTrackEntry.TimeScale = trackScale;
            	yield return new WaitForSeconds(endTrackEntry.Animation.Duration / endTrackEntry.TimeScale);
            }
            if (target != null && !_dontChangeDir)
            {
                _role.faceTo(target);
            }
            // _reTargetOnEnd clears the AI target once the strike is over.
            if (_reTargetOnEnd && _role.rAi != null)
            {
                _role.rAi.reTarget(null);
            }
            fireEvts("end", _role, target, this);
            _role.notify("msg_on_skillEvt", _role, target, this, "end");
            // When _atkSpdAsCd is off, a positive wait time is held in the idle animation, which
            // keeps the coroutine running that much longer.
            if (!_atkSpdAsCd && getWaitTime() > 0)
			{
				// 播放待机动画
				_role.changeAni("", true, true);
				yield return new WaitForSeconds(getWaitTime());
			}
        }

        /// <summary>
        /// Ends a cancelled or finished action: removes the hint arrow and the ready UI, resets
        /// _readyAmount to 0 and fires end with isCancel.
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
