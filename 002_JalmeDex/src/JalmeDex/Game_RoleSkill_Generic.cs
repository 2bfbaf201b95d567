/*
 * Runs a general action skill. A use request passes form, cooldown, mana and target checks and
 * hands the skill to the role's action, which then drives coAction. coAction has an optional
 * charge-up with a progress widget and a hint arrow, the main clip with optional repeats that
 * replay its tail, an optional end clip and a trailing wait. Along the way it fires ready, run,
 * done and end events both to listeners and to the role. stopAction clears the charge-up visuals
 * when the action is cut short, and Update ties the cooldown to attack or cast speed when
 * _atkSpdAsCd is set.
 */
namespace JalmeDex;

using System.Collections;
using System;
using UnityEngine;
using CommonCode;
using static CommonCode.Glb;
using static CommonCode.Ex;
using static CommonCode.Ex_GameObject;


public class Game_RoleSkill_Generic: Game_RoleSkill {

	[Header("------")]
	[SerializeField]protected string _readyClipName;
	[SerializeField]protected float _readyTime;
	[SerializeField]protected bool _useHintArrow;

	[SerializeField]protected string _clipName;
	[SerializeField]protected string _endClip;
	[SerializeField]protected float _repeatEndTime;
	[SerializeField]protected float _repeatFromTime;

	[SerializeField]protected bool _reTargetOnEnd;
	[SerializeField]protected bool _reTargetOnRepeat;
	[SerializeField]protected bool _atkSpdAsCd;
	[SerializeField]protected bool _noReadyStatus;
	[SerializeField]protected bool _checkInRepeat;
	[SerializeField]protected bool _dontChangeDir;

	//-audio-

	[Header("-audio-")]
	[SerializeField]Game_RoleAudio _sndShout;

	Ui_3dWorld_Cell _uiReadyStatus;
	Game_Fx _hintArrow;

	protected void Update() {
		if (_atkSpdAsCd && _role != null) {
			// Cast speed is used unless the skill scales its animation with attack speed.
			eRolePropType atkSpdType = _aniScaleType == eRoleSkill_AniScaleType.use_atkSpd ? eRolePropType.atkSpd : eRolePropType.castSpd;
			var atkSpd = Ex.getProp(_role.getFData(), atkSpdType, _role);
			var atkSpdMax = Ex.getProp(rRunData, eRoleSkillPropType.atkSpdMin, true);
			// Cooldown becomes the reciprocal of the speed capped by the atkSpdMin property; speed
			// 2 with a cap of 1.5 gives 1 / 1.5, about 0.67 seconds.
			Ex.setProp(rBaseData, eRoleSkillPropType.cd, 1 / CommonCode.Ex.min(atkSpd, atkSpdMax), false);
		}
		updateCd();
	}
//重载函数
	public override bool isActionSkill() { return true; }
//重载函数
	public override bool canUse() {
		var curFormType = getFormType();
		// While a form type is active the skill is always usable, bypassing cooldown and mana.
		if (curFormType != eRoleSkill_FormType.none) return true;

		// The role's base skill ignores disableActionSkill; any other skill is blocked when that
		// value exceeds 0.5.
		if (_role.rBaseSkill != this && Ex.getProp(_role.getFData(), eRolePropType.disableActionSkill, _role) > 0.5f) return false;
		if (!isCdOK()) return false;
		if (!isManaOk()) return false;
		return true;
	}
//重载函数
	public override bool use(bool isKeyDown = true, params object[] msgData) {
		var curFormType = getFormType();
		if (curFormType != eRoleSkill_FormType.none) {
			if (!_role.action(this, null, _forceAction)) {
				return false;
			}
			return true;
        }
		// A charged skill starts on key down. On key release it stops the running action only when
		// the zCd property is zero or less, and release always returns false.
		if (rNeedReady) {
			if (isKeyDown) {
				var hitOne = _role.rAi != null ? _role.rAi.rwTarget : null;
				// A first message argument of "AIMode" switches the use condition check to AI mode
				// for this use.
				if (CommonCode.Ex.getVal<string>(msgData, 0, "") == "AIMode") {
					_aiMode = true;
				} else {
					_aiMode = false;
				}
				if (!checkUseCondition(hitOne, _aiMode, true, true)) {
					return false;
				}
				if (!_role.action(this, hitOne, _forceAction)) {
					return false;
				}
			} else {
				if (Ex.getProp(rRunData, eRoleSkillPropType.zCd, true) <= 0) {
					_role.actionStop(this);
				}
				return false;
			}
			return true;
		}

		//无蓄力，直接释放
		if (!isKeyDown) {
			return false;
		}
		{
			var hitOne = _role.rAi != null ? _role.rAi.rwTarget : null;
			if (CommonCode.Ex.getVal<string>(msgData, 0, "") == "AIMode") {
				_aiMode = true;
			} else {
				_aiMode = false;
			}
			if (!checkUseCondition(hitOne, _aiMode, true, true)) {
				return false;
			}
			if (!_role.action(this, hitOne, _forceAction)) {
				return false;
			}
		}
		return true;
	}
	
	/// <summary>
	/// Skill duration is rebuilt from the ready, main and end clips before the speed is computed,
	/// so all three clips shape the playback speed.
	/// </summary>
	private void setSkillSpd(string baseAin) {
		resetSkillDuration();
		addAniDurInSkillDur(_role, _readyClipName);
		addAniDurInSkillDur(_role, baseAin);
		addAniDurInSkillDur(_role, _endClip);
		calculateSkillSpd();
	}

	bool _aiMode = false;

	/// <summary>
	/// Charging needs a ready clip name and a ready time above 0.01 seconds.
	/// </summary>
	protected bool rNeedReady { get { return _readyClipName.Length > 0 && _readyTime > 0.01f; } }

	/// <summary>
	/// Charge progress: runs from 0 to 1 during the ready phase, is -1 once it completes and 0
	/// after a stop.
	/// </summary>
	float _readyAmount = 0;
//重载函数
	public override float getReadyAmount() {
		return _readyAmount;
	}

//重载函数
	public override IEnumerator coAction(Game_Role target) {
		//前摇
		if (rNeedReady) {
			var timeScaleOffset = Ex.getProp(rRunData, eRoleSkillPropType.ready_x, true);
			var readyImpulse = Ex.getProp(rRunData, eRoleSkillPropType.readyImpulse, true);
			// The impulse interval is floored at 0.1 seconds.
			readyImpulse = CommonCode.Ex.max(readyImpulse, 0.1f);
			// ready_x stretches the charge: _readyTime 1 with ready_x 0.5 gives 1.5 seconds.
			var readyTime = _readyTime + _readyTime * timeScaleOffset;
			var totalReadyTime = readyTime;
			_readyAmount = 0; 
			var readyImpulseCount = readyImpulse;
			if (readyTime > 0) {
				fireEvts("ready", _role, target, this);
				_role.notify("msg_on_skillEvt", _role, target, this, "ready");

				if (_useHintArrow) {
					var arrNode = UnityEngine.Object.Instantiate(Vals.Inst._hintArrow.loaded, _role.rTrans.position, Quaternion.identity);
					_hintArrow = arrNode.GetComponent<Game_Fx>();
					Game_ExFunc.showHintArrow(_hintArrow, _role.rTrans.position, target, readyTime);
				}
			}
			// Each frame re-requests the ready clip, advances progress and counts down the impulse
			// timer; readyImpulse fires on the frame after the counter reaches zero, and the
			// counter then restarts at the full interval.
			while (readyTime > 0) {
				_role.changeAni(_readyClipName, true);
				readyTime -= rGameDTime;
				_readyAmount = (totalReadyTime - readyTime) / totalReadyTime;
				if (_role.rMisc._uiReadyStatus != null && !_noReadyStatus) {
					// The progress widget is created lazily on the first charge frame and follows
					// the role's transform.
					if (_uiReadyStatus == null) {
						_uiReadyStatus = ((GameObject)UnityEngine.Object.Instantiate(_role.rMisc._uiReadyStatus))
							.GetComponent<Ui_3dWorld_Cell>();
						_uiReadyStatus.rwBaseTrans = _role.rTrans;
					}
					_uiReadyStatus.onMsg("msg_setProgress", 1 - readyTime / totalReadyTime);
				}
				if (readyImpulseCount > 0) {
					readyImpulseCount -= rGameDTime;
				} else {
					readyImpulseCount = readyImpulse;
					_role.notify("msg_on_skillEvt", _role, target, this, "readyImpulse");
				}
				yield return null;
			}
			_readyAmount = -1;
			if (_uiReadyStatus != null) {
				_uiReadyStatus.onMsg("ok");
				CommonCode.Ex_GameObject.safeDestory(_uiReadyStatus.gameObject);
			}
			if (_hintArrow != null) {
				_hintArrow.end();
				_hintArrow = null;
			}
		}
		//run
		cdReset(true);
		costMana();
		if (target != null && !_dontChangeDir) {
			_role.faceTo(target);
		}

		Ex.fmod_play(_sndShout, _role);

		fireEvts("run", _role, target, this);
		_role.notify("msg_on_skillEvt", _role, target, this, "run");
		// An empty _clipName falls back to the role's base attack animation.
		var baseAni =  _clipName.Length > 0 ? _clipName : _role.getBaseAni(eAniTypeBase.attack);
		setSkillSpd(baseAni);
		
		float oneTime = playAniWithEvts(_role, baseAni, target);
		float trackScale = getAniScale();
		int repeatTimes = Ex.getPropInt(rRunData, eRoleSkillPropType.repeat, true);
		// Repeat timing is in fractions of one play. With oneTime 1 s, _repeatEndTime 0.8,
		// _repeatFromTime 0.3 and two repeats, it waits 0.8 s, restarts the clip at 30% and waits
		// 0.5 s, then restarts again and waits 0.7 s for the last pass to reach its end.
		if (repeatTimes > 0) {
			var loopTotalTime = _repeatEndTime * oneTime;
			var timeScaleOffset = (_repeatEndTime - _repeatFromTime)* oneTime;
			var loopEvtTime = (1 - _repeatFromTime)* oneTime;
			yield return new WaitForSeconds(loopTotalTime);

			for (int cnt0 = 0; cnt0 < repeatTimes; cnt0++) {
				// With retargeting on, the repeats stop early if the AI finds no target; a role
				// without AI keeps its current target.
				if (_reTargetOnRepeat) {
					if (_role.rAi != null) {
						_role.rAi.reTarget(_checkInRepeat ? this : null);
						target = _role.rAi.rwTarget;
						if (target == null) {
							break;
						}
					}
				}
				var track = _role.changeAni(baseAni, false);
				if (track == null) {
					break;
				}
				track.TimeScale = trackScale;
				track.TrackTime = track.Animation.Duration * _repeatFromTime;
				// Each repeated track forwards its animation events, using the text before '#' as
				// the event name. The lambda captures the target variable itself, so a later
				// retarget changes the target that these handlers report.
				track.Event += (trackEntry, evt) => {
					string evtName = evt.Data.Name;
					var types = evtName.Split('#');
					fireEvts(types[0], _role, target, this);
					_role.notify("msg_on_skillEvt", _role, target, this, evt.Data.Name);
				};
				if (cnt0 < repeatTimes - 1) {
					yield return new WaitForSeconds(timeScaleOffset);
				} else {
					yield return new WaitForSeconds(loopEvtTime);
				}
			}
		} else {
			yield return new WaitForSeconds(oneTime);
		}
		fireEvts("done", _role, target, this);
		_role.notify("msg_on_skillEvt", _role, target, this, "done");

		if (_endClip.isNotNull()) {
			var track = _role.changeAni(_endClip, false);
			track.TimeScale = trackScale;
			// The wait for the end clip is its duration divided by the shared time scale.
			yield return new WaitForSeconds(track.Animation.Duration / track.TimeScale);
		}

		if (target != null && !_dontChangeDir) {
			_role.faceTo(target);
		}
		if (_reTargetOnEnd) {
			if (_role.rAi != null) { _role.rAi.reTarget(null);}
		}

		fireEvts("end", _role, target, this);
		_role.notify("msg_on_skillEvt", _role, target, this, "end");

		// With _atkSpdAsCd the cooldown already sets the pace, so the extra idle wait is skipped.
		if (!_atkSpdAsCd && getWaitTime() > 0) {
			_role.changeAni("");
			yield return new WaitForSeconds(getWaitTime());
		}
    }
//重载函数
    public override void stopAction(bool isCancel) {
		// Clears the hint arrow and the progress widget, resets the charge progress and reports an
		// end event carrying the cancel flag.
		if (_hintArrow != null) {
			_hintArrow.end(); 
			_hintArrow = null;
		}
		_readyAmount = 0;
		fireEvts("end",  _role, null, this, isCancel);
		_role.notify("msg_on_skillEvt", _role, null, this, "end");
		if (_uiReadyStatus != null) CommonCode.Ex_GameObject.safeDestory(_uiReadyStatus.gameObject);
    }
}
