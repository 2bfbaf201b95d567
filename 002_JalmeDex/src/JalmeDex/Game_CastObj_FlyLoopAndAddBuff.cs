/*
 * A looping line projectile like the plain loop variant that also applies buffs to every role it
 * hits. Live instances sit in a static list that is pruned of destroyed entries on each init and
 * capped at _maxNum by evicting the oldest. When _isBuffLevelUseCount is set, the buff level
 * equals the list's count. That level shortens the fly time when _isBuffLevelChangeFlyTime is set
 * and is passed to each applied buff.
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
	public class Game_CastObj_FlyLoopAndAddBuff : Game_CastObj
	{
		[SerializeField]
		int _maxNum = 0;
		/// <summary>
		/// Shared by all instances. Its count can serve as the buff level.
		/// </summary>
		static List<Game_CastObj_FlyLoopAndAddBuff> _thisList = new List<Game_CastObj_FlyLoopAndAddBuff>();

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

		[SerializeField]
		protected RefGameObject[] _addBuffs;//增加的buff


		[SerializeField]
		protected bool _isBuffLevelUseCount;//是否buff等级使用施放上限来进行调整，否不用

		[SerializeField]
		protected bool _isBuffLevelChangeFlyTime;//根据buff等级更改飞行时间 
		[SerializeField]
		protected float _addFlyTime;//每等级飞行时间增加值
		/// <summary>
		/// Each level subtracts _addFlyTime from _flyTime. For example, 3 - 0.5 * 2 = 2 at level 2,
		/// then the value is passed with 1f through the final max call.
		/// </summary>
		private float rCurFlyTime//飞行时间
		{
			get
			{
				float flyTime = _flyTime;
				if (_isBuffLevelChangeFlyTime)
				{
					flyTime -= _addFlyTime * rBuffLevel;
				}
				return CommonCode.Ex.max(flyTime, 1f);
			}

		}
		int _buffLevel = 0;
		/// <summary>
		/// When the flag is on, the level is the current instance count, including this one once it
		/// is added. Otherwise _buffLevel stays 0, since nothing else in this class assigns it.
		/// </summary>
		public int rBuffLevel//使用  静态中id个数就是当前等级
		{
			get
			{
				
				if (_isBuffLevelUseCount)
				{
					_buffLevel = _thisList.Count;
				}
				return _buffLevel;
			}
		}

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
			Game_ExFunc.removeNull(_thisList);
			// Null entries are removed first, so destroyed instances do not count toward the cap.
			if (_thisList.Count > 0 && _thisList.Count >= _maxNum)
			{
				var one = _thisList[0];

				_thisList.RemoveAt(0);

				if (one!=null)
				{
					one.OnDestroy();
				}
			}
			_thisList.Add(this);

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
			dir2.y = 0;
			dir2.Normalize();
			_trans.right = dir2;

			Vector3 startPos = _trans.position;
			Vector3 castCenterPos = startPos + dir * _skill.getFlyDis();
			Vector3 disVec = castCenterPos - startPos;

			// Read after this instance was added, so the first live instance sees level 1 when
			// counting is on.
			float flyTime = rCurFlyTime * (1 - speedFactor);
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
						if (hitTime > 0 && moveTime - hitTime < _checkTime)
						{
							continue;
						}
						_hitList[hitId] = moveTime;
						onHit(this, one.rHitPos, one);
						// Each hit that passes the cooldown both deals damage and applies the
						// buffs.
						onAddBuff(one);
					}
				}

				_trans.position = centerPos;

			}, 1f, flyTime2).SetEase(_speedCurve).SetLoops(-1);



			rLifeTweenList.Add(lifeTween);
		}

		/// <summary>
		/// Applies each loaded buff with the skill's buff_time duration and power value. When the
		/// level is above 0, an existing buff of the same name is removed first, so it is re-added
		/// at the current level. The level is re-read for each buff, so it reflects the instance
		/// count at hit time.
		/// </summary>
		public void onAddBuff(Game_Role target)
		{
			if (target == null || !target.rIsAlive)
			{
				return;
			}

			//buff属性
			float durTime = Ex.getProp(_skill.rRunData, eRoleSkillPropType.buff_time);
			int damage = Ex.getPropInt(_skill.rRunData, eRoleSkillPropType.power);

			//添加buff
			foreach (var one in _addBuffs)
			{
				if (one.loaded)
				{
					if (rBuffLevel > 0)
					{
						if (target.hasBuff(one.rResName))
						{
							target.delBuff(one.rResName);
						}
					}
					target.addBuff(one.loaded, _caster, _skill, damage, durTime, true,false, rBuffLevel);
				}
			}
		}

	}
}
