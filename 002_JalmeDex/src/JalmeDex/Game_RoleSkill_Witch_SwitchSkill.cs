/*
 * Drives a state cycle between a normal form and three special forms (angry, recovery, defense),
 * each described by a StateCommonCfg indexed by its enum value. Start queues one special state and
 * keeps the other two in _remainState. Update counts down _waitTimeStamp, shows a ready effect
 * near its end, keeps bone-attached effects in place and reapplies the recovery buff. canUse opens
 * only once the countdown reaches zero. Each coAction either enters the queued special state or
 * returns to normal and draws the next one, and the role stays stealthed while the switch runs.
 */
using System;
using System.Collections;
using CommonCode;
using Spine.Unity;
using UnityEngine;

namespace JalmeDex
{
	/// <summary>
	/// The array holding these is indexed by (int)enStateType, so its order must match the enum
	/// values. _evtIn and _evtOut are attached in Start.
	/// </summary>
	[Serializable]
	public class StateCommonCfg
	{
		[SerializeField] public string _skin;
		public string _clipIn;
		public string _aniStand;
		public string _aniMove;
		public string _aniAtk;
		public string _aniHitPush;
		public string _envID;
		public RefGameObject _pfbFxReady;
		public RefGameObject _pfbFxInPot;
		public RefGameObject _pfbFxTransition;
		public string _fxEvtStart;
		public string _fxEvtEnd;
		public Action _evtIn;
		public Action _evtOut;
	}

	/// <summary>
	/// 魔女切换技能
	/// </summary>
	public class Game_RoleSkill_Witch_SwitchSkill : Game_RoleSkill
	{
		[Header("------")]
		[SerializeField] private StateCommonCfg[] _stateCommonCfgs;
		[SerializeField] private float _offsetTime = 0f;
		[SerializeField] private float _waitTimeNormal = 5f;
		[SerializeField] private float _waitTimeOther = 12f;

		[Header("Red State")] 
		[SerializeField] private RefGameObject _pfbSkillBase;
		[SerializeField] private float _changeScale;

		[Header("Green State")] 
		[SerializeField] private string _clipReadyLoop;
		[SerializeField] private RefGameObject _pfbBuffRecovery;

		[Header("Blue State")] 
		[SerializeField] private RefGameObject _pfbSkillDisableBase;

		/// <summary>
		/// Holds the two special states that are not current or queued. getNextState swaps the
		/// state being left back into this pool.
		/// </summary>
		private enStateType[] _remainState = new enStateType[2];
		private float _waitTimeStamp;
		private enStateType _currentState;
		private enStateType _nextState;

		private bool _hasMakeHintFx;

		private Game_RoleComp_Spine _aniComp;

		/// <summary>
		/// This is false only between inDefense and outDefense. While false, the switch action
		/// waits for all summons to die.
		/// </summary>
		private bool _isSummonAllDead = true;

		private const float _addBbuffInv = 1f;
		private float _addBuffStamp;
		private GameObject _exBbuff;
		
		private Game_Fx _fxReady;
		private Game_Fx _fxInPot;
		private const string _bonePot = "guozi_shui_pt";
		private const string _boneWaist = "duzi";

		private bool _addExBuff = false;
		
		
		protected void Update()
		{
			if (_role == null || _role.rIsAlive == false)
			{
				endAllFx();
				return;
			}
			updateFx(_fxReady,_boneWaist);
			updateFx(_fxInPot,_bonePot);

			if (_waitTimeStamp > 0f)
			{
				_waitTimeStamp -= Glb.rGameDTime;

				// Below 2.1 s the ready effect is spawned, and makeFxReady keeps it to one
				// instance. Below 1.1 s the hint runs once per countdown, because coAction resets
				// _hasMakeHintFx.
				if (_waitTimeStamp < 2.1f)
				{
					makeFxReady();
				}

				if (_waitTimeStamp < 1.1f && _hasMakeHintFx == false)
				{
					_hasMakeHintFx = true;
					makeHintFx(_nextState);
				}
			}

			if (_addExBuff)
			{
				// While inactive the stamp is held at -1, so the first frame after recovery starts
				// applies the buff at once, then again every second.
				if (_addBuffStamp < 0)
				{
					_role.addBuff(_exBbuff, _role, this);
					_addBuffStamp = _addBbuffInv;
				}
				else
				{
					_addBuffStamp -= Glb.rGameDTime;
				}
			}
			else
			{
				_addBuffStamp = -1;
			}
		}

		public override bool isActionSkill()
		{
			return true;
		}

		public override bool canUse()
		{
			if (_waitTimeStamp > 0f)
			{
				return false;
			}
			return true;
		}

		public override bool use(bool isKeyDown = true, params object[] msgData)
		{
			if (isKeyDown)
			{
				if (!_role.action(this))
				{
					return false;
				}

				// Stealth is enabled only after _role.action accepts the skill. stopAction turns
				// it off.
				toStealth(true);
				return true;
			}
			else
			{
				return false;
			}
		}

		private void Start()
		{
			_aniComp = _role.rAniComp;
			_currentState = enStateType.normal;
			// The first switch comes after _offsetTime plus the normal wait, for example 0 + 5 = 5
			// s.
			_waitTimeStamp = _offsetTime + _waitTimeNormal;

			_stateCommonCfgs[(int)enStateType.angry]._evtIn += inAngry;
			_stateCommonCfgs[(int)enStateType.angry]._evtOut += outAngry;
			
			_stateCommonCfgs[(int)enStateType.recovery]._evtIn += inRecovery;
			_stateCommonCfgs[(int)enStateType.recovery]._evtOut += outRecovery;

			_stateCommonCfgs[(int)enStateType.defense]._evtIn += inDefense;
			_stateCommonCfgs[(int)enStateType.defense]._evtOut += outDefense;
			
			enStateType[] remain = {enStateType.angry, enStateType.recovery, enStateType.defense };
			// Unity's integer Random.Range excludes its upper bound, so this is 0 or 1 and the
			// first state is angry or recovery, never defense. For example, 1 queues recovery and
			// leaves [angry, defense] in the pool.
			int randomID = UnityEngine.Random.Range(0, 2);

			int j = 0;
			for (int i = 0; i < 3; i++)
			{
				if (randomID == i)
				{
					_nextState = remain[i];
				}
				else
				{
					this._remainState[j++] = remain[i];
				}
			}
		}

		public override IEnumerator coAction(Game_Role target)
		{
			if (_currentState == enStateType.normal)
			{
				StateCommonCfg cfg = getCommonCfg(_nextState);
				makeFxBomb();
				setDefaultAni(cfg);
				setLightAndSmoke(cfg);
				cfg._evtIn?.Invoke();
				fireEvts(cfg._skin,_role,null,this);

				// Recovery first holds its ready loop for 2 s, then plays the entry clip.
				if (_nextState == enStateType.recovery)
				{
					_role.changeAni(_clipReadyLoop);
					yield return new WaitForSeconds(2f);
				}
				
				yield return new WaitForSeconds(playAniWithEvts(_role, cfg._clipIn));
				changeSkin(cfg._skin);
				fireEvts(cfg._fxEvtStart,_role,null,this);
				makeFxChangeSkin(cfg._pfbFxTransition);
				makeFxInPot(cfg._pfbFxInPot);
				// The special state then lasts _waitTimeOther seconds before the next switch is
				// allowed.
				_waitTimeStamp = _waitTimeOther;
				_hasMakeHintFx = false;
				

				_currentState = _nextState;
				_nextState = enStateType.normal;
			}
			else
			{
				endFxInPot();
				StateCommonCfg currentCfg = getCommonCfg(_currentState);
				currentCfg._evtOut?.Invoke();
				fireEvts(currentCfg._fxEvtEnd,_role,null,this);
				
				StateCommonCfg nextCfg = getCommonCfg(_nextState);
				setDefaultAni(nextCfg);
				setLightAndSmoke(nextCfg);
				changeSkin(nextCfg._skin);
				_waitTimeStamp = _waitTimeNormal;
				_hasMakeHintFx = false;

				// getNextState must run before _currentState is overwritten, so the state being
				// left goes into the pool. For example, leaving angry with pool [recovery,
				// defense] and draw 1 returns defense and leaves [recovery, angry].
				enStateType next2Current = getNextState(_currentState);
				_currentState = _nextState;
				_nextState = next2Current;
				_role.changeAni("");
				yield return new WaitForSeconds(0.2f);
			}

			// Setting the countdown to -1 halts Update's timer. canUse therefore passes again as
			// soon as the summons are dead and this action ends.
			if (_isSummonAllDead == false)
			{
				_role.changeAni("");
				_waitTimeStamp = -1;
				yield return null;
				while (checkSummonAllDead() == false)
				{
					yield return null;
				}
			}
			
			stopAction(false);
		}
		
		public override void stopAction(bool isCancel = false)
		{
			toStealth(false);
			_role.notify("msg_on_skillEvt", _role, null, this, "end");			
		}

		private StateCommonCfg getCommonCfg(enStateType state)
		{
			return _stateCommonCfgs[(int) state];
		}

		private void changeSkin(string skin)
		{
			_role.rAni.skeleton.SetSkin(skin);
		}

		/// <summary>
		/// Only the fields that are set overwrite the first animation slot. Empty fields keep
		/// whatever the previous state wrote.
		/// </summary>
		private void setDefaultAni(StateCommonCfg cfg)
		{
			if (cfg._aniAtk.isNotNull())
			{
				_aniComp._attack[0] = cfg._aniAtk;
			}
			if (cfg._aniStand.isNotNull())
			{
				_aniComp._stand[0] = cfg._aniStand;
			}
			if (cfg._aniMove.isNotNull())
			{
				_aniComp._move[0] = cfg._aniMove;
			}
			
			if (cfg._aniHitPush.isNotNull())
			{
				_aniComp._hitPush = cfg._aniHitPush;
			}
		}

		private void setLightAndSmoke(StateCommonCfg cfg)
		{
			// A config without an environment ID leaves the lights and fog unchanged.
			if (cfg._envID.isNull())
			{
				return;
			}
			
			Game_LightMgr mgr = Glb<Game_LightMgr>.Inst;
			mgr.changeLightState(cfg._envID, true);
			mgr.changeFog(cfg._envID, 2.0f);
		}

		private void makeFxInPot(RefGameObject pfbFx)
		{
			if (pfbFx.loaded == null)
			{
				return;
			}

			Vector3 pos = _role.getBonePos(_bonePot);
			_fxInPot = GameObject.Instantiate(pfbFx.loaded, pos, Quaternion.identity).GetComponent<Game_Fx>();
		}

		private void endFxInPot()
		{
			if (_fxInPot != null)
			{
				_fxInPot.end();
			}
			_fxInPot = null;
		}

		private void makeFxChangeSkin(RefGameObject pfbFx)
		{
			if (pfbFx.loaded == null)
			{
				return;
			}

			GameObject.Instantiate(pfbFx.loaded, _role.rTrans.position, Quaternion.identity);
		}

		private void makeHintFx(enStateType state)
		{
		}

		/// <summary>
		/// Moves the effect to the bone each frame and copies only the skeleton's local y rotation
		/// onto it.
		/// </summary>
		private void updateFx(Game_Fx fx, string boneName)
		{
			if (fx == null)
			{
				return;
			}
			Vector3 pos = _role.getBonePos(boneName);
			fx.setPosWithOffset(pos);
			Vector3 euler = fx.rTrans.localEulerAngles;
			euler.y = _role.rSkTrans.localEulerAngles.y;
			fx.rTrans.localEulerAngles = euler;
		}

		private enStateType getNextState(enStateType currentState)
		{
			// Picks pool slot 0 when the roll is above 0.5, otherwise slot 1.
			int randomID = UnityEngine.Random.Range(0f, 1f) > 0.5f ? 0 : 1;
			enStateType nextState = _remainState[randomID];
			_remainState[randomID] = currentState;
			return nextState;
		}

		/// <summary>
		/// Opening stealth disables the role's collider and role checking. Closing it restores
		/// both.
		/// </summary>
		private void toStealth(bool open)
		{
			_role.rMisc._col.enabled = !open;
			_role.rMisc._isCheckRole = !open;
			_role.rwStealth = open;
		}

		private void inAngry()
		{
			_role.setTempBaseSkill(_pfbSkillBase.loaded, true, this);
		}

		private void outAngry()
		{
			_role.setTempBaseSkill(_pfbSkillBase.loaded, false, this);
		}

		private void inRecovery()
		{
			_addExBuff = true;
			_exBbuff = _pfbBuffRecovery.loaded;
		}

		private void outRecovery()
		{
			_addExBuff = false;
			_exBbuff = null;
		}
		
		private void inDefense()
		{
			fireEvts("summon",_role,null,this);
			_isSummonAllDead = false;
			_role.setTempBaseSkill(_pfbSkillDisableBase.loaded, true, this);
		}

		private void outDefense()
		{
			_isSummonAllDead = true;
			_role.setTempBaseSkill(_pfbSkillDisableBase.loaded, false, this);
		}

		/// <summary>
		/// Null entries are skipped, and an empty summon list counts as all dead.
		/// </summary>
		private bool checkSummonAllDead()
		{
			foreach (var item in rSummonRoleList)
			{
				if (item == null)
				{
					continue;
				}

				if (item.rIsAlive)
				{
					return false;
				}
			}
			
			return true;
		}

		/// <summary>
		/// Ends the pot effect and fires the current state's end event. Update calls this every
		/// frame while the role is missing or dead.
		/// </summary>
		private void endAllFx()
		{
			if (_fxInPot != null)
			{
				_fxInPot.end();
			}
			
			fireEvts(getCommonCfg(_currentState)._fxEvtEnd,_role,null,this);
		}

		/// <summary>
		/// Spawns the ready effect for the queued state only in the normal state and only if none
		/// exists yet.
		/// </summary>
		private void makeFxReady()
		{
			if (_role.rIsAlive == false)
			{
				return;
			}

			if (_currentState != enStateType.normal)
			{
				return;
			}
			
			if (_fxReady != null)
			{
				return;
			}

			GameObject pfbFx = getCommonCfg(_nextState)._pfbFxReady.loaded;
			if (pfbFx == null)
			{
				return;
			}
			_fxReady = GameObject.Instantiate(pfbFx, _role.getBonePos(_boneWaist), Quaternion.identity).GetComponent<Game_Fx>();
		}

		private void makeFxBomb()
		{
			if (_fxReady != null)
			{
				_fxReady.end();
			}
			_fxReady = null;
		}

	}
}
