/*
 * Spinning projectile driven by a coroutine. onInit sets pierce, hit radius, speed factor and
 * scale from skill props, with divide adjustments for split copies. The coroutine pins the
 * projectile to a fixed height and flies it along a heading that sways around the Y and Z axes
 * within set angles. Speed ramps up to a maximum while attack sweeps each step's path. Flight ends
 * once the projectile is atkDis + 3 from the start or the caster dies, then selfEnd runs and
 * _endEvent fires. attack also ends the projectile early when pierce drops below zero.
 */
using UnityEngine;

using System.Collections;
using CommonCode;
using DG.Tweening;
using System;

namespace JalmeDex
{
	/// <summary>
	/// 飞行,可扩散
	/// </summary>
	public class Game_CastObj_FlyS : Game_CastObj
	{
		[SerializeField]
		float _heightOffset = 1;

		//初始飞行速度
		[SerializeField]
		float _flyInitSpeed;

		//飞行加速度
		[SerializeField]
		float _flyAcceleration;

		//最大飞行速度
		[SerializeField]
		float _flyMaxSpeed;

		//旋转速率
		[SerializeField]
		float _rotationSpeed;

		//Y轴旋转最大角度
		[SerializeField]
		float _rotationYTotal;

		//Z轴旋转最大角度
		[SerializeField]
		float _rotationZTotal;

		//碰撞范围
		[SerializeField]
		float _size = 2;

		/// <summary>
		/// 初始朝向
		/// </summary>
		Vector3 _initDir;

		Vector3 _dir;
		float _checkSize;

		/// <summary>
		/// 飞行距离
		/// </summary>
		float _flyDis;

		[SerializeField]
		string _endEvent = "";


		float _speedFactor = 0;
		public override void onInit()
		{
			Game_Role skipRole = _exData.getVal(1, (Game_Role)null);
			bool isDivide = false;
			if (Ex.getPropInt(_skill.rRunData, eRoleSkillPropType.divide) > 0 && skipRole != null)//分裂后ex=2
			{
				isDivide = true;
			}

			//技能属性
			float size = Ex.getProp(_skill.rRunData, eRoleSkillPropType.size);
			float speedFactor = Ex.getProp(_skill.rRunData, eRoleSkillPropType.speed_x);
			rwCurPierce = Ex.getPropInt(_skill.rRunData, eRoleSkillPropType.pierce);

			//命中攻击范围
			_checkSize = _size * (1f + size);
			// Movement uses 1 plus the speed prop. For example, 0.3 gives 1.3x the initial speed.
			_speedFactor = 1 + speedFactor;



			//模型大小
			float scale = 1;
			scale *= 1f + size;

			if (isDivide)
			{
				//分裂后投射物属性改变
				rwCurPierce = 0;
				//分裂后检查范围扩大
				_checkSize *= Vals.Inst._exVals._divideCheckSize;
				//分裂后模型大小
				scale *= Vals.Inst._exVals._divideScale;
			}

			rTrans.localScale *= scale;

			StartCoroutine(this.coHitCheck());
		}

		IEnumerator coHitCheck()
		{
			// Flight begins only after the current frame has finished.
			yield return new WaitForEndOfFrame();

			//初始飞行速度
			float flyVelocity = _flyInitSpeed * _speedFactor;

			//当前旋转速率
			float rotationYSpeed = _rotationSpeed * (UnityEngine.Random.Range(0, 10) > 4 ? 1 : -1);//使飞镖飞行开始只带有一股朝向
			float rotationZSpeed = _rotationSpeed;

			//已旋转总角度
			float rotationYEuler = 0f;
			float rotationZEuler = 0f;

			Vector3 startPos = rTrans.position;
			// Height is set absolutely to _heightOffset, not offset from the spawn height. The
			// distance check measures from this adjusted point.
			startPos.y = _heightOffset;
			rTrans.position = startPos;

			//初始朝向就是目标方向
			_initDir = _exData.getVal(0, Vector3.right);
			rTrans.right = _dir = _initDir;

			//飞行距离
			_flyDis = Ex.getProp(_skill.rRunData, eRoleSkillPropType.atkDis);

			while (Vector3.Distance(rTrans.position, startPos) < _flyDis + 3)   //飞行距离+3
			{
				if (_caster == null || !_caster.rIsAlive)
				{
					onEnd(this, rTrans.position);
					break;
				}
				//计算移动距离
				float flyLen = flyVelocity * Glb.rGameDTime;

				if (rwCurPierce >= 0)
				{
					//碰撞检测
					attack(flyLen);
				}

				rTrans.position += _dir.normalized * flyLen;

				// Rotates the heading about world Y, then world Z, by rate * deltaTime degrees.
				_dir = Quaternion.Euler(0, rotationYSpeed * Glb.rGameDTime, 0) * _dir;

				_dir = Quaternion.Euler(0f, 0f, rotationZSpeed * Glb.rGameDTime) * _dir;


				//累计旋转角度
				rotationYEuler += rotationYSpeed * Glb.rGameDTime;
				rotationZEuler += rotationZSpeed * Glb.rGameDTime;

				//最大旋转角度判断，达到镜像翻转
				if (Mathf.Abs(rotationYEuler) > Mathf.Abs(_rotationYTotal))
				{
					rotationYSpeed = -rotationYSpeed;
				}

				if (Mathf.Abs(rotationZEuler) > Mathf.Abs(_rotationZTotal))
				{
					rotationZSpeed = -rotationZSpeed;
				}


				rTrans.right = _dir;


				//逐渐加速
				if (flyVelocity < _flyMaxSpeed)
				{
					flyVelocity += Glb.rGameDTime * _flyAcceleration;
				}


				yield return null;
			}
			//停止移动

			this.selfEnd();

			//触发事件
			if (CommonCode.Ex.isNotNull(_endEvent))
			{
				_skill.fireEvts(_endEvent, _caster, null, _skill, transform.position);
			}

		}


		void attack(float flyLen)
		{
			Game_Role skipRole = _exData.getVal(1, (Game_Role)null);

			var layer = Game_ExFunc.getOppositeLayerE(_caster);

			// Sweeps the radius _checkSize from the current position along the facing for this
			// step's travel length.
			Game_Role[] roleList = _skill.getTargetListByForward(layer, _trans.position, _checkSize, rTrans.right, flyLen);
			if (roleList.Length > 0)
			{
				foreach (var _c in roleList)
				{
					if (rwCurPierce >= 0)
					{
						if (_c == null || !_c.rIsAlive)
						{
							continue;
						}
						if (skipRole != null && skipRole == _c)
						{
							continue;
						}

						this.onHit(this, rTrans.position, _c);
					}

					// Pierce is spent at most once per frame, however many roles are hit in it.
					if (rIsNewHitFrame)
					{
						rwCurPierce--;
						lastHitFrame = Time.frameCount;
					}

					// Once pierce runs out, selfEnd and the event fire once and the loop stops.
					if (rwCurPierce < 0)
					{
						this.selfEnd();

						//触发事件 例如分裂
						if (CommonCode.Ex.isNotNull(_endEvent))
						{
							_skill.fireEvts(_endEvent, _caster, null, _skill, base.transform.position);
						}

						break;
					}
				}
			}
		}
	}
}
