/*
 * Throws an object out along a direction and brings it back to its caster, hitting opposite-layer
 * roles on both legs. Each leg is a DOTween whose eased value sets the position: first outward
 * from the start toward the end point, then from the end point back toward the caster's current
 * centre. Both legs share _hitList and moveTime, so a role struck near the turn is not struck
 * again until _checkTime has passed.
 */
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using Sirenix.OdinInspector;
using Spine.Unity;
using CommonCode;

namespace JalmeDex
{
	public class Game_CastObj_FlyBack : Game_CastObj
	{
		[SerializeField] private float _flyTime = 3f;
		[SerializeField] private float _checkSize = 0.5f;
		[SerializeField] private float _checkTime = 1f;
		[SerializeField] private AnimationCurve _startCurve;
		[SerializeField] private AnimationCurve _backCurve;
		private Dictionary<int, float> _hitList = new Dictionary<int, float>(8);

		public override void onInit()
		{
			var skipRole = _exData.getVal<Game_Role>(1);
			bool isDivide = false;
			if (Ex.getPropInt(_skill.rRunData, eRoleSkillPropType.divide, true) > 0 && skipRole != null)
			{
				isDivide = true;
			}

			float sizeF = Ex.getProp(_skill.rRunData, eRoleSkillPropType.size, true);
			float speedF = Ex.getProp(_skill.rRunData, eRoleSkillPropType.speed_x, true);
			float checkSize = _checkSize * (1f + sizeF);
			if (isDivide)
			{
				checkSize *= Vals.Inst._exVals._divideCheckSize;
			}

			var scaleRatio = 1f + sizeF;
			if (isDivide)
			{
				scaleRatio *= Vals.Inst._exVals._divideScale;
			}
			_trans.localScale *= scaleRatio;
			var dir = _exData.getVal(0, Vector3.up);
			var alignDir = dir;
			alignDir.y = 0;
			alignDir.Normalize();
			_trans.right = alignDir;

			var startPos = _trans.position;
			var endPos = startPos + dir * _skill.getFlyDis();
			var disVec = endPos - startPos;
			// Each leg lasts half the flight time, shortened by speed_x: _flyTime 3 with speed_x
			// 0.2 gives 1.2 s per leg.
			var flyTimeHalf = _flyTime * (1 - speedF) * 0.5f;
			var checkLayer = _caster.getOppositeLayerE();
			float moveTime = 0f;
			_hitList.Clear();

			Tweener lifeTween = null;
			lifeTween = DOTween.To(() => 0, val =>
			{
				moveTime += Glb.rGameDTime;
				var nextPos = startPos + disVec * val;

				var diff = nextPos - _trans.position;
				var disLen = diff.magnitude;
				// Sweeps from the current position along dir for the length of this frame's step,
				// so a long step still catches roles lying between the old and new positions.
				var targetList = _skill.getTargetListByForward(checkLayer, _trans.position, checkSize, dir, disLen);
				if (targetList.Length != 0)
				{
					for (int i = 0; i < targetList.Length; i++)
					{
						Game_Role one = targetList[i];
						var id = one.GetInstanceID();
						var hitTime = _hitList.getVal(id, -1f);
						if (hitTime > 0 && moveTime - hitTime < _checkTime) continue;

						_hitList[id] = moveTime;
						onHit(this, one.rHitPos, one);
					}
				}

				_trans.position = nextPos;
			}, 1f, flyTimeHalf).SetEase(_startCurve).OnComplete(() =>
			{
				// Without a caster there is no return point, so the object ends at the turn.
				if (_caster == null)
				{
					selfEnd();
					return;
				}

				var backPos = _caster.rCenterPos;

				// The value runs from 1 to 0: at 1 the position is the end point and at 0 it is
				// the caster's centre. The centre is re-read each frame, so the return follows a
				// moving caster and keeps the last known spot if the caster is lost.
				lifeTween = DOTween.To(() => 1, val =>
				{
					moveTime += Glb.rGameDTime;
					if (_caster != null)
					{
						backPos = _caster.rCenterPos;
					}

					var nextPos = backPos + (endPos - backPos) * val;
					var diff = nextPos - _trans.position;
					var disLen = diff.magnitude;
					var targetList = _skill.getTargetListByForward(checkLayer, _trans.position, checkSize, dir, disLen);
					if (targetList.Length != 0)
					{
						for (int i = 0; i < targetList.Length; i++)
						{
							Game_Role one = targetList[i];
							var id = one.GetInstanceID();
							var hitTime = _hitList.getVal(id, -1f);
							if (hitTime > 0 && moveTime - hitTime < _checkTime) continue;

							_hitList[id] = moveTime;
							onHit(this, one.rHitPos, one);
						}
					}

					_trans.position = nextPos;
				}, 0f, flyTimeHalf).SetEase(_backCurve).OnComplete(() =>
				{
					selfEnd();
				});
				rLifeTweenList.Add(lifeTween);
			});
			rLifeTweenList.Add(lifeTween);
		}
	}
}
