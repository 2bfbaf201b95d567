/*
 * Moves a projectile in a straight line each game frame, sweeping ahead for opposite-layer roles
 * and hitting them until its pierce count runs out or its flight time ends. onInit reads the
 * skill's size, speed, pierce and divide properties to set hit width, scale and lifetime. The
 * motion runs inside a DOTween whose value is ignored; the tween only supplies the per-frame
 * callback and the duration. Ending by pierce kills the tween without completion, while ending by
 * time runs the end sequence in OnComplete.
 */
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using Spine.Unity;
using CommonCode;

namespace JalmeDex
{
	public class Game_CastObj_Fly : Game_CastObj
	{
		[SerializeField] private float _flySpeed = 100f;
		[SerializeField] private float _checkSize = 0.2f;
		[SerializeField] private float _checkTime = 1f;
		[SerializeField] private float randomDirOffset;
		[SerializeField] private RefGameObject _stackPfb;
		[SerializeField] private float _scaleFadeTime;
		[SerializeField] private float _noHitKeepTime;
		[SerializeField] private RefGameObject _noHitFx;
		[SerializeField] private string _endEvent = "";
		/// <summary>
		/// Maps a role's instance ID to the moveTime of its last hit, and a role is hit again only
		/// after _checkTime more seconds: a hit at 0.3 with _checkTime 1 allows the next hit at
		/// 1.3.
		/// </summary>
		private Dictionary<int, float> _hitList = new Dictionary<int, float>(8);
		private List<Game_Role> _resultList = new List<Game_Role>();

		public override void ResetCast()
		{
			base.ResetCast();
			_hitList.Clear();
		}
		
		public override void onInit()
		{
			var dir = _exData.getVal(0, Vector3.up);
			if (randomDirOffset > 0.0001f)
			{
				var dirOffset = UnityEngine.Random.Range(-randomDirOffset, randomDirOffset);
				dir = Quaternion.Euler(0, dirOffset, 0) * dir;
			}

			rTrans.right = dir;
			var skipRole = _exData.getVal<Game_Role>(1);
			bool isDivide = false;
			// A split copy needs both the divide property and a role to skip in slot 1. It gets
			// zero pierce and a size scaled by the divide values.
			if (Ex.getPropInt(_skill.rRunData, eRoleSkillPropType.divide, true) > 0 && skipRole != null)
			{
				isDivide = true;
			}

			float sizeF = Ex.getProp(_skill.rRunData, eRoleSkillPropType.size, true);
			float speedF = Ex.getProp(_skill.rRunData, eRoleSkillPropType.speed_x, true);
			int reflect = Ex.getPropInt(_skill.rRunData, eRoleSkillPropType.reflect, true);
			float disLen = _skill.getFlyDis();
			rwCurPierce = Ex.getPropInt(_skill.rRunData, eRoleSkillPropType.pierce, true);
			if (isDivide)
			{
				rwCurPierce = 0;
			}

			float checkSize = _checkSize * (1f + sizeF);
			if (isDivide)
			{
				checkSize *= Vals.Inst._exVals._divideCheckSize;
			}

			float speedFactor = 1f + speedF;

			var scaleRatio = 1f + sizeF;
			if (isDivide)
			{
				scaleRatio *= Vals.Inst._exVals._divideScale;
			}
			_trans.localScale *= scaleRatio;
			
			// Uses the same speed as the per-frame step, so the distance is covered when the time
			// runs out: 50 units at speed 100 with speed_x 0 gives 0.5 s.
			var lifeTime = disLen / (_flySpeed * (1f + speedF));

			var layer = _caster.getOppositeLayerE();
			float moveTime = 0f;
			float hitTime = 0f;
			Tweener lifeTween = null;
			float flyLen = 0f;
			var resPos = _trans.position;
			bool hasHit = false;
			lifeTween = DOTween.To(() => 0, val =>
			{
				if (_trans == null) return;

				moveTime += Glb.rGameDTime;
				flyLen = _flySpeed * speedFactor * Glb.rGameDTime;
				resPos = _trans.position + dir * flyLen;
				hasHit = false;
				_skill.getTargetListByForwardNonAlloc(ref _resultList, layer, _trans.position, checkSize, dir, flyLen);
				foreach (var one in _resultList)
				{
					if (rwCurPierce < 0)
					{
						break;
					}

					if (one == skipRole) continue;
					if (one == null || !one.rIsAlive)
					{
						continue;
					}

					var id = one.GetInstanceID();
					hitTime = _hitList.getVal(id, -1f);
					if (hitTime > 0 && moveTime - hitTime < _checkTime) continue;

					_hitList[id] = moveTime;

					onHit(this, _trans.position, one, _stackPfb);
					hasHit = true;
				}

				if (hasHit)
				{
					// Pierce drops once for each frame that has any hit, not once per role, so
					// with pierce 0 the first frame that hits anything ends the flight.
					if (--rwCurPierce < 0)
					{
						lifeTween?.Kill(false);
						endFxAndDestroy();
						if (_endEvent.isNotNull())
						{
							_skill.fireEvts(_endEvent, _caster, null, _skill, transform.position);
						}
					}
				}

				_trans.position = resPos;
				// When fading is on, a downward shot that reaches the ground completes the tween
				// early, so OnComplete runs at once.
				if (_scaleFadeTime > 0 && dir.y < 0 && resPos.y <= 0.01f) //落地
				{
					lifeTween.Complete();
				}
			}, 1f, lifeTime).SetEase(Ease.Linear).OnComplete(() =>
			{
				if (_caster)
				{
					_caster.notify("msg_on_flyEnd", _caster, _target, _skill, this);
				}

				System.Action onEnd = () =>
				{
					if (_noHitFx.loaded != null)
					{
						var fallFx = Instantiate(_skill.getRepFx(_noHitFx).loaded, transform.position, transform.rotation);
						fallFx.transform.localScale = transform.localScale;
						fallFx.transform.parent= transform.parent;
					}

					if (_scaleFadeTime > 0 && _trans != null)
					{
						_trans.DOScale(0F, _scaleFadeTime).OnComplete(() =>
						{
							if (!checkPoolFx())
							{
								selfEnd();
							}

							if (_endEvent.isNotNull())
							{
								_skill.fireEvts(_endEvent, _caster, null, _skill, transform.position);
							}
						});
					}
					else
					{
						if (!checkPoolFx())
						{
							selfEnd();
						}

						if (_endEvent.isNotNull())
						{
							_skill.fireEvts(_endEvent, _caster, null, _skill, transform.position);
						}
					}
				};

				// Keeps the object in place for _noHitKeepTime before the miss effect, the fade
				// and the end event.
				if (_noHitKeepTime > 0)
				{
					CommonCode.Ex.delayCall(this, _noHitKeepTime, onEnd);
				}
				else
				{
					onEnd();
				}
			});
			rLifeTweenList.Add(lifeTween);
		}
	}
}
