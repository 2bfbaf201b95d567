/*
 * Homing projectile: onInit scales its hit radius, model size, speed, lifetime and pierce count
 * from the skill's props. A split copy (divide prop set and a skip role passed in) gets zero
 * pierce and the divide multipliers. A DOTween tween then serves as the per-frame update loop.
 * Each update turns the heading toward the current target, sweeps ahead for opposite-layer roles
 * and spends pierce on new hit frames. It retargets when the target dies or is hit. The object is
 * destroyed when no target is left, pierce drops below zero, or the tween completes.
 */
using UnityEngine;

using CommonCode;
using DG.Tweening;

using System.Collections.Generic;

namespace JalmeDex
{
	/// <summary>
	/// 追踪
	/// </summary>
	public class Game_CastObj_FlyLock : Game_CastObj
	{

		//飞行时间
		[SerializeField]
		float _flyTime = 5;

		//飞行速度
		[SerializeField]
		float _flySpeed = 100f;

		[SerializeField]
		float _checkSize = 0.2f;

		//重新寻找目标半径
		[SerializeField]
		float _recheckRadius = 50f;

	 
		[SerializeField]
		RefGameObject _fxPfb;

		Game_Fx _fx;

		void OnDisable()
		{
			if(_fx)
				_fx.end();
		}

		/// <summary>
		/// 计算转弯弧度
		/// </summary>
		/// <param name="dis"></param>
		/// <returns></returns>
		float calRadRotOnDis(float dis)
		{
			// Returns the turn rate in radians per second fed to RotateTowards: 14.13 below 3
			// units, 3.14 beyond 18, and in between a linear fall from 10.99 to 3.14. For example,
			// a distance of 10.5 gives dif 7.5 and say 0.5, so 10.99 - 3.925 = 7.065.
			float min = 3;
			float max = 18;
			if (dis < min)
			{
				return 14.13f;
			}
			else if (dis > max)
			{
				return 3.14f;
			}
			else
			{
				float dif = dis - min;

				float len = (max - min);
				var say = dif / len;

				var val = 10.99f - (say * 7.85f);

				return val;
			}
		}

		/// <summary>
		/// Maps a role's instance ID to the moveTime of its last hit, so the same role is not hit
		/// again within 0.2 seconds.
		/// </summary>
		Dictionary<int, float> _hitList = new Dictionary<int, float>(8);

		public override void onInit()
		{
			Ex_GameObject.to(this.gameObject, false);
			Vector3 dir = _exData.getVal(0, Vector3.up);

			rTrans.right = dir;

			//技能属性
			float size = Ex.getProp(_skill.rRunData, eRoleSkillPropType.size);
			float speed = Ex.getProp(_skill.rRunData, eRoleSkillPropType.speed_x);

			Game_Role skipRole = _exData.getVal(1, (Game_Role)null);
			bool isDivide = false;
			if (Ex.getPropInt(_skill.rRunData, eRoleSkillPropType.divide) > 0 && skipRole != null)
			{
				isDivide = true;
			}

			//命中攻击范围
			rwCurPierce = Ex.getPropInt(_skill.rRunData, eRoleSkillPropType.pierce);
			if (isDivide)
			{
				//分裂后不再穿透
				rwCurPierce = 0;
			}

			// With the default 0.2 and a size prop of 0.5, the sweep radius is 0.3 before any
			// divide multiplier.
			float checkSize = _checkSize * (1f + size);

			if (isDivide)
			{
				//分裂后检查范围扩大
				checkSize *= Vals.Inst._exVals._divideCheckSize;
			}

			//飞行速度
			float speedFactor = 1 + speed;

			//模型大小
			float scale = 1;
			scale *= (1f + size);

			if (isDivide)
			{
				//分裂后模型大小
				scale *= Vals.Inst._exVals._divideScale;
			}
			_trans.localScale *= scale;
			//最大飞行时间
			float flyTime = _flyTime * (1 - speed);

			//自动追踪最近的敌人
			Vector3 targetPos = _target.rCenterPos;

			//转弯弧度 
			float rad = this.calRadRotOnDis((targetPos - _trans.position).magnitude);

			RefGameObject fxOutPfb = _skill.getRepFx(_fxPfb);
			_fx = Game_ExFunc.instFx(fxOutPfb.loaded, _trans.position).GetComponent<Game_Fx>();
			if (_fx != null)
			{
				_fx.transform.parent = _trans;
				_fx.transform.localScale = Vector3.one;
				_fx.transform.localPosition = Vector3.zero;
				_fx.transform.localEulerAngles = Vector3.zero;
			}
			var layer = Game_ExFunc.getOppositeLayerE(_caster);

			float moveTime = 0;
			Tweener lifeTween = null;
			// The tweened value is never read. The setter serves only as a per-update callback,
			// and motion is driven by Glb.rGameDTime, while the tween's duration bounds the
			// lifetime.
			lifeTween = DOTween.To(() => 0f, val =>
			{
				Ex_GameObject.to(this.gameObject, true);
				moveTime += Glb.rGameDTime;

				float move = _flySpeed * speedFactor * Glb.rGameDTime;
				if (_target != null && _target.rIsAlive)
				{
					targetPos = _target.rCenterPos;
				}
				else
				{
					_target = getTargetInNewRange(rTrans.position, _caster, _skill, skipRole);
					if (_target == null)
					{
						lifeTween?.Kill();
						// Unity's overloaded null check, which is true once the component has been
						// destroyed.
						if (this != null)//组件已死
						{
							Ex_GameObject.safeDestory(this.gameObject);

						}
						return;
					}
				}
				var disVec = targetPos - _trans.position;
				// Turns by at most rad * deltaTime radians per update. The large magnitude limit
				// lets dir take the unit length of the normalized target direction.
				dir = Vector3.RotateTowards(dir, disVec.normalized, rad * Glb.rGameDTime, 10000f);
				rTrans.right = dir;

				Vector3 nextPos = _trans.position + dir * move;

				// Sweeps a radius of checkSize from the current position along dir for this
				// update's move distance.
				Game_Role[] roleList = _skill.getTargetListByForward(layer, _trans.position, checkSize, dir, move);
				if (roleList.Length > 0)
				{
					for (int i = 0; i < roleList.Length; i++)
					{
						if (rwCurPierce >= 0)
						{
							Game_Role role = roleList[i];
							if (role != skipRole)
							{
								int hitId = role.GetInstanceID();

								//避免同帧重复击中
								float hitTime = _hitList.getVal(hitId, -1);
								// Example: a role hit at moveTime 1.0 is skipped at 1.15 and hit
								// again at 1.25.
								if (hitTime > 0 && moveTime - hitTime < .2f)
								{
									continue;
								}
								_hitList[hitId] = moveTime;

								onHit(this, role.rHitPos, role);
								// Pierce is spent at most once per frame, so several roles hit in
								// the same frame cost one pierce.
								if (rIsNewHitFrame)
								{
									rwCurPierce--;
									lastHitFrame = Time.frameCount;
								}
								if (rwCurPierce < 0)
								{
									lifeTween?.Kill();
									if (this != null)
									{
										Ex_GameObject.safeDestory(gameObject);
									}
									return;

								}
								else if (role == _target)
								{
									// Hitting the locked target switches to the closest other role
									// within 10000 units, and the turn rate is recomputed for the
									// new distance.
									_target = _skill.getRole_closest(nextPos, layer, 10000f, role);
									if (_target == null)
									{
										lifeTween?.Kill();
										if (this != null)//组件已死
										{
											Ex_GameObject.safeDestory(this.gameObject);
										}
										return;
									}
									targetPos = _target.rCenterPos;
									rad = this.calRadRotOnDis((targetPos - _trans.position).magnitude);
								}
								// Handles one role per update and returns without moving, so the
								// projectile holds position on a frame when it hits.
								return;
							}
						}
					}
				}

				_trans.position = nextPos;

			}, 1f, flyTime).SetEase(Ease.Linear).OnComplete(() =>
			{
				if (this != null)// 已删除
				{
					Ex_GameObject.safeDestory(gameObject);
				}
			}).SetDelay(Random.Range(0f, 0.2f));

			// Registered so the tween can be killed along with the object's other life tweens.
			rLifeTweenList.Add(lifeTween);
		}

		public Game_Role getTargetInNewRange(Vector3 checkPos, Game_Role role, Game_RoleSkill skill, Game_Role skipRole = null)
		{
			if (role == null || skill == null)
			{
				return null;
			}

			// Raises the origin by 8 and sweeps downward twice the raised height. For example, y =
			// 0 starts at 8 and reaches -8.
			checkPos.y += 8;

			var layer = Game_ExFunc.getOppositeLayerE(role);
			Game_Role[] roleList = _skill.getTargetListByForward(layer, checkPos, _recheckRadius, Vector3.down, checkPos.y * 2f);
			if (roleList.Length > 0)
			{
				// Returns the first alive, non-stealth, non-skipped role in list order, not the
				// nearest one.
				foreach (var _c in roleList)
				{
					if (_c == null || !_c.rIsAlive || _c.rwStealth)
					{
						continue;
					}
					if (skipRole != null && skipRole == _c)
					{
						continue;
					}

					return _c;
				}
			}

			return null;
		}

	}
}
