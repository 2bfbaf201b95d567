/*
 * Casts a channeled area effect. After an optional start clip, an AOE fx is spawned at the caster,
 * the target, or the first cast bone the role has. The fx slides along the terrain toward the
 * target's hit position at _flySpd times (1 + speed_x), for atkDis divided by that speed in
 * seconds. Every _checkInv seconds, scaled by animation speed with a 0.1 s floor, it pays mana and
 * hits living roles inside radius but outside the inner ring. Key release or an AI timeout
 * received through onMsg clears _keepAction. With _cantStop the caster ignores damage and is
 * stealthed until stopAction, which also ends the fx, resets the cooldown and kills the timeout
 * tween.
 */
using System.Collections;
using CommonCode;
using DG.Tweening;
using UnityEngine;

namespace JalmeDex
{
	public class Game_RoleSkill_HoldArea : Game_RoleSkill
	{
		[SerializeField]
		private string[] _castBone;

		[SerializeField]
		private string _clipStart;

		[SerializeField]
		private string _clipName;

		[SerializeField]
		private string _clipStop;

		[SerializeField]
		private float _checkInv = 1.0f;

		[SerializeField]
		private eChooseTarget _fxPosStart;

		[SerializeField]
		private float _flySpd = 3.0f;

		[SerializeField]
		private RefGameObject _fxPfb;

		[SerializeField]
		private float _ringInner;

		[SerializeField]
		private bool _cantStop;

		[SerializeField]
		protected bool _reTargetOnEnd;

		[Header("-audio-")]
		[SerializeField]
		private Game_RoleAudio _sndHit;

		//runtime
		private Game_Fx _fx;

		/// <summary>
		/// Negative means no AI timeout; onMsg sets it when the first argument equals this object's
		/// name.
		/// </summary>
		private float _aiTimeOut = -1;
		private DG.Tweening.Tween _aiTween;

		private bool _keepAction;

		public override bool isActionSkill()
		{
			return true;
		}

		protected void Update()
		{
			updateCd();
		}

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

			if (!isManaOk(-1f))
			{
				return false;
			}

			return true;
		}

		public override bool use(bool isKeyDown = true, params object[] msgData)
		{
			if (getFormType() != eRoleSkill_FormType.none)
			{
				if (!_role.action(this, null))
				{
					return false;
				}

				return true;
			}

			if (isKeyDown)
			{
				var target = (_role.rAi != null) ? _role.rAi.rwTarget : null;
				if (target == null)
				{
					return false;
				}

				return _role.action(this, target);
			}
			else
			{
				_keepAction = false;
			}

			return false;
		}

		public override object onMsg(params object[] rawData)
		{
			// Unity's overloaded null check catches a destroyed component that still receives
			// messages.
			if (this == null)
			{
				return null;
			}

			var subMsg = rawData.getVal(0, "");

			//자신만 처리
			if (subMsg.Equals(name))
			{
				_aiTimeOut = rawData.getVal(1, -1f);
			}

			return null;
		}

		/// <summary>
		/// Goes through use(false), which clears _keepAction when the form type is none.
		/// </summary>
		private void aiTimeOutStop()
		{
			use(false);
			return;
		}

		public override IEnumerator coAction(Game_Role target)
		{
			_keepAction = true;
			if (_cantStop)
			{
				_role.rwIgnoreDamage = true;
				_role.rwStealth = true;
			}

			if (_clipStart.isNotNull())
			{
				var trackEntry = _role.changeAni(_clipStart, false, false);
				yield return new WaitForSeconds(trackEntry.Animation.Duration);
			}

			if (_aiTimeOut > 0f)
			{
				// The stored tween is nulled by stopAction, so a callback that still arrives
				// afterwards does nothing.
				_aiTween = CommonCode.Ex.delayCall(_aiTimeOut, () =>
				{
					if (_aiTween == null)
					{
						return;
					}

					aiTimeOutStop();
				});
			}

			_role.changeAni(_clipName, true, true);
			yield return null;

			// A dead or missing target is replaced by an AI search; with no AI this would fail.
			if (target == null || !target.rIsAlive)
			{
				target = _role.rAi.glbSearchTarget();
			}
			if (target == null)
			{
				stopAction(false);
				yield break;
			}

			var startPos = _fxPosStart == eChooseTarget.pick_caster ? _role.rCenterPos : target.rCenterPos;
			// The first listed bone the role actually has overrides the start position.
			if (_castBone != null && _castBone.Length > 0)
			{
				for (var i = 0; i < _castBone.Length; ++i)
				{
					if (_role.hasBone(_castBone[i]))
					{
						startPos = _role.getBonePos(_castBone[i]);
						break;
					}
				}
			}
			var speed_x = Ex.getProp(rRunData, eRoleSkillPropType.speed_x);
			var atkDis = Ex.getProp(rRunData, eRoleSkillPropType.atkDis);
			// Example: atkDis 6, _flySpd 3 and speed_x 0 give 2 s of travel.
			var flyTime = atkDis / (_flySpd * (1.0f + speed_x));
			var endPos = target.rHitPos;
			var shootDir = endPos - startPos;
			// Flattening keeps the fx moving horizontally; fitOnTerrain then snaps each step to
			// the ground.
			shootDir.y = 0;
			shootDir.Normalize();
			_role.rwDir = shootDir;

			fireEvts("run", _role, target, this);
			_role.notify("msg_on_skillEvt", _role, target, this, "run");

			//fx
			var radius = Ex.getProp(rRunData, eRoleSkillPropType.radius);
			if (_fxPfb.loaded != null)
			{
				_fx = Game_ExFunc.instFxAOE(getRepFx(_fxPfb).loaded, radius, Game_ExFunc.fitOnTerrain(startPos, float.MinValue));
			}

			if (_fx == null)
			{
				stopAction(false);
				yield break;
			}

			calculateSkillSpd();

			var checkStamp = 0f;
			while (_keepAction && flyTime > 0f)
			{
				var dist = shootDir * _flySpd * (1.0f + speed_x) * Time.smoothDeltaTime;
				var nextPos = _fx.rTrans.position + dist;
				nextPos = Game_ExFunc.fitOnTerrain(nextPos, float.MinValue);
				_fx.rTrans.position = nextPos;

				flyTime -= Time.smoothDeltaTime;
				// The fx moves every frame, but hits and mana only happen on frames where the
				// countdown has run out.
				if (checkStamp > 0f)
				{
					checkStamp -= Glb.rGameDTime;
					yield return null;
				}
				else
				{
					// Example: _checkInv 1 at animation scale 4 gives 0.25 s; at scale 20 it gives
					// 0.05 s, raised to 0.1 s.
					checkStamp = _checkInv / getAniScale();
					checkStamp = checkStamp.max(0.1f);

					if (!isManaOk(-1f))
					{
						break;
					}

					costMana(-1f);
					_role.notify("msg_on_castSkill", _role, (_role.rAi != null) ? _role.rAi.rwTarget : null, this, _role.rwDir);

					var checkPos = nextPos;
					// The inner-ring test uses only horizontal distance, so this raised height
					// does not affect it.
					checkPos.y += radius * 4.0f;
					var innerSize = radius * _ringInner;
					var sqrInnerSize = innerSize * innerSize;

					//내부 지름만큼 제외
					var isCheckOK = new System.Func<Game_Role, bool>(hitOne =>
					{
						if (hitOne == null || !hitOne.rIsAlive)
						{
							return false;
						}

						// _ringInner of 0.1 or below disables the hole. Example: radius 4 and
						// _ringInner 0.5 skip roles within 2 units horizontally.
						if (_ringInner > 0.1f)
						{
							var innerDir = hitOne.rTrans.position - checkPos;
							innerDir.y = 0f;
							if (innerDir.sqrMagnitude < sqrInnerSize)
							{
								return false;
							}
						}

						return true;
					});

					var onHit = new System.Action<Game_Role, Game_Role[]>((hitOne, hitList) =>
					{
						Ex.fmod_play(_sndHit, _role, Vector3.zero);

						// Damage per role depends on how many roles the same check hit.
						var inputVal = getOverlapDamage(hitList.Length);
						var hitDir = hitOne.rTrans.position - checkPos;

						Game_RoleSkill.onHit(_role, hitOne, this, inputVal, hitDir);
					});
					checkArea(_role, radius, nextPos, isCheckOK, onHit, true);
					yield return null;
				}
			}


			//end
			if (_fx != null)
			{
				_fx.end();
				_fx = null;
			}

			fireEvts("end", _role, null, this);
			_role.notify("msg_on_skillEvt", _role, null, this, "end");

			if (_clipStop.isNotNull())
			{
				var trackEntry = _role.changeAni(_clipStop, false, false);
				yield return new WaitForSeconds(trackEntry.Animation.Duration);
			}

			stopAction(false);

			// Retargeting happens after stopAction, so the AI picks a new target only once the
			// skill has fully ended.
			if (this._reTargetOnEnd && _role.rAi != null)
			{
				_role.rAi.reTarget(null);
			}
		}

		/// <summary>
		/// Also ends the fx and kills the timeout tween if the object is destroyed mid-channel.
		/// </summary>
		private void OnDestroy()
		{
			if (_fx != null)
			{
				_fx.end();
				_fx = null;
			}

			if (_aiTween != null)
			{
				_aiTween.Kill();
				_aiTween = null;
			}
		}

		public override void stopAction(bool isCancel)
		{
			if (_fx != null)
			{
				_fx.end();
				_fx = null;
			}

			// Undoes the invulnerability and stealth set at the start of coAction.
			if (_cantStop)
			{
				_role.rwIgnoreDamage = false;
				_role.rwStealth = false;
			}

			cdReset(true);
			fireEvts("end", _role, null, this, isCancel);
			_role.notify("msg_on_skillEvt", _role, null, this, "end");

			// Killing the tween stops a pending timeout from stopping a later use.
			if (_aiTween != null)
			{
				_aiTween.Kill();
				_aiTween = null;
			}
		}

		[Header("------")]
		private static System.Collections.IEnumerable _boneList = Const._boneList;
	}
}
