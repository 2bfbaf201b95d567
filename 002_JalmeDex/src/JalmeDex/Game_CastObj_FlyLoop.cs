/*
 * Flies along a fixed line from the spawn point toward a point getFlyDis ahead and repeats the
 * tween forever. Position along the line comes from the tween value shaped by _speedCurve. Each
 * update sweeps for opposite-layer roles, giving each role a _checkTime cooldown between hits. A
 * static list caps live instances at _maxNum: a new one evicts the oldest by calling its
 * OnDestroy. An optional beam effect marks the line between the two endpoints.
 */
using UnityEngine;

using CommonCode;
using DG.Tweening;

using System.Collections.Generic;

namespace JalmeDex
{
	/// <summary>
	/// 对指针指向的方向飞行
	/// Date:2020/5/12
	/// </summary>
	public class Game_CastObj_FlyLoop : Game_CastObj
	{
		[SerializeField]
		int _maxNum = 0;
		/// <summary>
		/// Shared by all instances. Entries leave only when evicted in onInit.
		/// </summary>
		static LinkedList<Game_CastObj_FlyLoop> _thisList = new LinkedList<Game_CastObj_FlyLoop>();

		[SerializeField]
		float _flyTime = 3;

		[SerializeField]
		float _checkSize = 0.5f;

		[SerializeField]/// <summary>
		///间隔多少时间才检查一次
		/// </summary>
		float _checkTime = 1;

		[SerializeField]
		AnimationCurve _speedCurve;

		[SerializeField]
		RefGameObject _hintLineFxPfb;

		Game_Fx_Beam _hintLineFx;

		public void OnDestroy()
		{
			selfEnd();
			if (_hintLineFx)
			{
				Ex_GameObject.safeDestory(_hintLineFx.gameObject);
			}
			foreach (var one in rLifeTweenList)
			{
				one.Kill();
			}
			DOTween.Kill(transform);
			Glb.gcRemove(gameObject);
		}



		Dictionary<int, float> _hitList = new Dictionary<int, float>(8);

		public override void onInit()
		{
			// With the default _maxNum of 0, any existing instance is evicted when a new one
			// starts. With 2, a third evicts the first.
			if (_thisList.First != null && _thisList.Count >= _maxNum)
			{
				var one = _thisList.First.Value;

				_thisList.RemoveFirst();

				if (one != null)
				{
					// Calls the teardown directly: it ends the object, removes the hint line and
					// kills its tweens.
					one.OnDestroy();
				}

			}
			_thisList.AddLast(this);

			Game_Role skipRole = _exData.getVal(1, (Game_Role)null);
			bool isDivide = false;
			if (Ex.getPropInt(_skill.rRunData, eRoleSkillPropType.divide) > 0 && skipRole != null)//分裂后ex=2
			{
				isDivide = true;
			}

			//技能属性
			float size = Ex.getProp(_skill.rRunData, eRoleSkillPropType.size);
			float speedFactor = Ex.getProp(_skill.rRunData, eRoleSkillPropType.speed_x);

			//命中攻击范围
			float checkSize = _checkSize * (1f + size);
			if (isDivide)
			{
				//分裂后检查范围扩大
				checkSize *= Vals.Inst._exVals._divideCheckSize;
			}

			//模型大小
			float scale = 1;
			scale *= 1f + size;
			if (isDivide)
			{
				//分裂后模型大小
				scale *= Vals.Inst._exVals._divideScale;
			}
			_trans.localScale *= scale;

			Vector3 dir = _exData.getVal(0, Vector3.up);

			Vector3 dir2 = dir;
			// The facing is flattened onto the XZ plane, while the path still uses the unflattened
			// dir.
			dir2.y = 0;
			dir2.Normalize();
			_trans.right = dir2;

			Vector3 startPos = _trans.position;
			Vector3 castCenterPos = startPos + dir * _skill.getFlyDis();
			Vector3 disVec = castCenterPos - startPos;

			// Each loop lasts half of the scaled fly time. For example, 3 * (1 - 0.2) = 2.4 gives
			// 1.2 seconds per loop.
			float flyTime = _flyTime * (1 - speedFactor);
			float flyTime2 = flyTime * 0.5f;

			if (_hintLineFxPfb.loaded)
			{
				_hintLineFx = Game_ExFunc.instFx(_hintLineFxPfb.loaded, Vector3.zero).GetComponent<Game_Fx_Beam>();
				_hintLineFx.rPosList.Add(startPos);
				_hintLineFx.rPosList.Add(castCenterPos);
				_hintLineFx.beamPos();
			}

			var checkLayer = Game_ExFunc.getOppositeLayerE(_caster);

			float moveTime = 0;
			Tweener lifeTween = null;
			lifeTween = DOTween.To(() => 0f, val =>
			{
				moveTime += Glb.rGameDTime;
				Vector3 centerPos = startPos + disVec * val;
				// The sweep length is the distance to this update's target point along the line,
				// checked in the direction of dir.
				float fromDis = (centerPos - _trans.position).magnitude;

				Game_Role[] roleList = _skill.getTargetListByForward(checkLayer, _trans.position, checkSize, dir, fromDis);
				if (roleList.Length > 0)
				{
					for (int i = 0; i < roleList.Length; i++)
					{
						var one = roleList[i];
						int hitId = one.GetInstanceID();

						//避免同帧重复击中
						float hitTime = _hitList.getVal(hitId, -1);
						// With _checkTime 1, a role hit at moveTime 2.0 can be hit again from 3.0.
						if (hitTime > 0 && moveTime - hitTime < _checkTime)
						{
							continue;
						}
						_hitList[hitId] = moveTime;
						onHit(this, one.rHitPos, one);
					}
				}

				_trans.position = centerPos;

			}, 1f, flyTime2).SetEase(_speedCurve).SetLoops(-1);



			rLifeTweenList.Add(lifeTween);
		}

	}
}
