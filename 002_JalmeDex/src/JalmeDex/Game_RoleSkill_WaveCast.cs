/*
 * Runs an action skill that sends repeated waves at the AI's current target or at the caster. use
 * checks the target and the range, then passes the skill to _role.action. coAction plays the start
 * clip and then, while _keepAction holds, spawns one cast object per wave interval and pays mana
 * for each wave. The loop ends when use(false) clears _keepAction, when mana runs short, or when
 * the AI timeout set through onMsg calls use(false). All cast objects send their hits through one
 * shared delegate into onHit.
 */
using System;
using System.Collections;
using CommonCode;
using DG.Tweening;
using UnityEngine;

namespace JalmeDex
{
	/// <summary>
	/// 召唤波动技能
	/// </summary>
	public class Game_RoleSkill_WaveCast : Game_RoleSkill
	{
		public override bool isActionSkill()
		{
			return true;
		}
		[Header("------")]
		[SerializeField] private eChooseTarget _chooseTarget = eChooseTarget.pick_target;
		[SerializeField] private string _clipStart;
		[SerializeField] private string _clipName;
		[SerializeField] private string _clipStop;

		[SerializeField] private bool _chaseTarget;
		[SerializeField] private RefGameObject _castPfb;
		[SerializeField] private float _waveInv;
		[SerializeField] private float _firstDelay;

		protected void Update()
		{
			updateCd();
		}

		//-1无限的
		float _aiTimeOut = -1;
		/// <summary>
		/// Any form type other than none skips every check. Otherwise the skill is refused if the
		/// disableActionSkill property is above 0.5, if the cooldown is not ready, or if there is
		/// not enough mana.
		/// </summary>
		public override bool canUse()
		{
			if (getFormType() != eRoleSkill_FormType.none)
			{
				return true;
			}
			if (Ex.getProp(_role.getFData(false), eRolePropType.disableActionSkill, _role) > 0.5f)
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

			if (isKeyDown)
			{
				//要有目标区属性
				Game_Role target = _role.rAi != null ? _role.rAi.rwTarget : null;
				if (target==null)
				{
					return false;
				}
				bool ischeck = false;
				// The string "AIMode" in the first message slot is passed as the third argument of
				// isPosInRange. Any other value, or an empty message, passes false.
				if (msgData.getVal<string>(0, "")=="AIMode")
				{
					ischeck = true;
				}
				if (!isPosInRange(target,true,ischeck))
				{
					// The out-of-range popup is shown only when the hint key is not locked. The
					// key is checked with a 3 second lock time so the hint is not repeated every
					// frame.
					if (!"hint_outOfRange".isLocked(3f))
					{
						Game_ExFunc.popHintMsg("hint_outOfRange", _role.rHitPos, default, default, _role);
					}
					return false;
				}
				return _role.action(this, target);
			}
			else
			{
				// Releasing the key only clears the flag. The running coAction sees it at its next
				// check, leaves the wave loop and plays the stop clip.
				_keepAction = false;
				return false;
			}
	 	}
		
		/// <summary>
		/// A message whose first element equals this component's name sets the AI timeout from the
		/// second element, or -1 if it is missing. coAction only arms the timeout for values above
		/// zero.
		/// </summary>
		public override object onMsg(params object[] rawData)
		{
			if (this == null)
				return null;

			if (rawData.getVal<string>(0, "").Equals(name))
			{
				_aiTimeOut = rawData.getVal<float>(1, -1f);
			}
			return null;
		}

		void aiTimeOutStop()
		{
			use(false);
		}

		/// <summary>
		/// The skill duration is rebuilt from the start and stop clips before the speed is
		/// calculated, so it must run before any clip is played.
		/// </summary>
		void setSkillSpd()
		{
			resetSkillDuration();
			addAniDurInSkillDur(_role,_clipStart);
			addAniDurInSkillDur(_role,_clipStop);
			calculateSkillSpd();
		}

		Tweener _aiTween;

		/// <summary>
		/// Killing the tween here keeps its callback from calling use on a destroyed component.
		/// </summary>
		void OnDestroy()
		{
			if (_aiTween != null)
			{
				_aiTween.Kill();
				_aiTween = null;
			}
		}

		private bool _keepAction=false;
		public override IEnumerator coAction(Game_Role target)
		{
			_keepAction = true;
			setSkillSpd();
			// The cast position is fixed here. It is refreshed each wave only when _chaseTarget is
			// set.
			Vector3 castPos=_chooseTarget== eChooseTarget.pick_caster? _role.rTrans.position: target.rTrans.position;
			_role.faceTo(castPos);
			Ex.fmod_play(_sndShout, _role);
			fireEvts("run",_role,target,this);
			_role.notify("msg_on_skillEvt", _role, target, this, "run");
			if (Ex.isNotNull(_clipStart))
			{
				yield return new WaitForSeconds(playAniWithEvts(_role, _clipStart));
			}
			
			if (_aiTimeOut > 0)
			{
				_aiTween=CommonCode.Ex.delayCall(_aiTimeOut, () =>
				{
					// stopAction and OnDestroy null this field, so a callback that fires after
					// them does nothing.
					if (_aiTween==null)
					{
						return;
					}
					aiTimeOutStop();
				});
			}
			
			_role.changeAni(_clipName);
			if (_firstDelay > 0.01f)
			{
				yield return new WaitForSeconds(_firstDelay);
			}
			RefGameObject castReplace = getRepFx(_castPfb);

			// One delegate serves both the hit event and the end event of every spawned cast
			// object.
			Action<Game_CastObj, Vector3, Game_Role, RefGameObject, float> hitFunc =
			delegate(Game_CastObj fly, Vector3 hitPos, Game_Role hitOne, RefGameObject stackPfb, float exDamage_x)
			{
				if (_role == null || this == null) return;
				if (hitOne != null)
				{
					//Game_RoleSkill_SingleHit单体攻击会有个击中方向(击中音效)。Buff的击中方向时默认为攻击方向
					Ex.fmod_play(_sndHit, _role);
					// castPos is a captured local, so the direction uses the cast position at the
					// moment of the hit, not at spawn time. A target standing exactly on that
					// point falls back to the role's facing.
					Vector3 atkDir = hitOne.rTrans.position - castPos;
					if (atkDir == Vector3.zero)
					{
						atkDir = _role.rwDir;
					}

					onHit(_role, hitOne, this, 0f, atkDir);
				}
			};

			float waveStamp = 0;
			// The first wave waits one scaled interval. For example, with _waveInv 0.6 and an
			// animation scale of 2, it waits 0.3 s.
			yield return new WaitForSeconds(_waveInv / getAniScale());
			//坑：技能被中断并不会调用技能的结束函数
			while (_keepAction)
			{
				if (_chaseTarget)
				{
					if (_chooseTarget== eChooseTarget.pick_caster)
					{
						castPos = _role.rTrans.position;
					} else if (target != null)
					{
						castPos = target.rTrans.position;
					}
				}

				while (waveStamp > 0)
				{
					waveStamp -= Glb.rGameDTime;
					yield return null;
				}

				// The checks come after the wait, so a key release during the wait stops the loop
				// before more mana is spent.
				if (!_keepAction || !isManaOk())
				{
					break;
				}
				costMana();
				_role.notify("msg_on_castSkill", _role, _role.rAi != null? _role.rAi.rwTarget : null, this, _role.rwDir);
				waveStamp = _waveInv / getAniScale();
				waveStamp = waveStamp.max(0.1f);

				castPos = castPos.fitOnTerrain();
				Game_CastObj cast = UnityEngine.Object.Instantiate(castReplace.loaded, castPos, Quaternion.identity).GetComponent<Game_CastObj>();
				// The hit handler is attached before init and the end handler after it.
				cast._evtHit += hitFunc;
				cast.init(_role,target,this);
				cast._evtEnd += hitFunc;
				_role.notify("msg_on_castObj", _role, target,this,cast);
				yield return null;
			}

			if (Ex.isNotNull(_clipStop))
			{
				yield return new WaitForSeconds(playAniWithEvts(_role, _clipStop));
			}
			// Both a normal end and a released key reach this call with isCancel true.
			stopAction(true);
			if (_reTargetOnEnd && _role.rAi != null)
			{
				//旧架构没有这个设置
				_role.rAi.reTarget();
			}
		}

		[SerializeField]
		protected bool _reTargetOnEnd = false;

		/// <summary>
		/// Resets the cooldown, fires the end event and disarms the AI timeout, so a later timeout
		/// cannot cancel a fresh cast.
		/// </summary>
		public override void stopAction(bool isCancel)
		{
			cdReset();
			fireEvts("end",_role,null,this,isCancel);
			_role.notify("msg_on_skillEvt", _role, null, this, "end");
			if (_aiTween != null)
			{
				_aiTween.Kill();
				_aiTween = null;
			}
		}

		[Header("-audio-")]
		[SerializeField] private Game_RoleAudio _sndHit;
		[SerializeField] private Game_RoleAudio _sndShout;
		
	}
}
