/*
 * Launches a homing projectile fx at a target. The creation clip's event named _creatCastEvt
 * triggers CreatCast, which spawns the fx from the pool, or instantiates it, at a bone or the
 * attack position. CreatCast then starts coTarget, which steers the fx toward the target's hit
 * point each frame and checks for a hit every _checkSize seconds. coAction waits out the creation
 * clip and loops _clipLoop while the fx exists, for at most _lifeTime seconds. It then ends the
 * fx, plays the stop clip and calls stopAction. A configured buff on the target can raise speed
 * and size by its overlap level, blended over _changeTime.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;

namespace JalmeDex
{
	// 追踪目标魔法弹
	public class Game_RoleSkill_CastTrack : Game_RoleSkill
	{
		// 追踪目标buff数据
		[System.Serializable]
		protected class CheckTargetBuffData
		{
			public bool _isEnable;
			public CommonCode.RefGameObject _checkBuff;
			/// <summary>
			/// Added per overlap level of the checked buff, to the speed and to the radius
			/// respectively.
			/// </summary>
			public float _addSpeed;
			public float _addRadius;
			/// <summary>
			/// Seconds to blend to new values. At 0 no blend starts, so only the correction made at
			/// launch takes effect.
			/// </summary>
			public float _changeTime;
		}

		static IEnumerable _boneList = Const._boneList;

		[SerializeField, Header("------")] string _clipCreatCast;
		[SerializeField] string _clipLoop;
		[SerializeField] string _clipStop;
		/// <summary>
		/// Animation event name that triggers CreatCast; other event names are ignored.
		/// </summary>
		[SerializeField] string _creatCastEvt; // producer(1)-外发
		/// <summary>
		/// Preferred spawn bone; if it is empty or missing, the first present bone in _castBone is
		/// used, otherwise rAtkPos.
		/// </summary>
		[SerializeField] protected string _boneName;
		[SerializeField] protected string[] _castBone;
		[SerializeField] CommonCode.RefGameObject _fxCast;
		[SerializeField] CommonCode.RefGameObject _fxHit;
		[SerializeField] float _baseFlySpeed;
		[SerializeField] float _rotationSpeed;
		/// <summary>
		/// Upper bound in seconds on how long coAction waits for the fx.
		/// </summary>
		[SerializeField] float _lifeTime;
		[SerializeField] float _delayFlyTime;
		/// <summary>
		/// Used as the interval in seconds between hit checks, not as a size.
		/// </summary>
		[SerializeField] float _checkSize = 0.2f;
		[SerializeField] Game_RoleSkill_CastTrack.CheckTargetBuffData _checkBuffData; // 受buff影响状态范围与速度增减参数
		[SerializeField] bool _targetThePlayer;

		[SerializeField, Header("-audio-")]
		Game_RoleAudio _sndShout;

		bool _aiMode;
		bool _keepAction;
		/// <summary>
		/// The live projectile. CreatCast refuses to spawn a second one while this is set.
		/// </summary>
		Game_Fx _castFx;
		Game_Role _target;
		protected IEnumerator _coTarget;

		public override bool isActionSkill()
		{
			return true;
		}

		// 技能CD计时
		protected void Update()
		{
			this.updateCd();
		}

		// 使用判断
		public override bool canUse()
		{
			if (this.getFormType() != eRoleSkill_FormType.none) return true;
			// 玩家被禁止行动技能状态判断
			if (this._role.getFData().getProp(eRolePropType.disableActionSkill, this._role) > 0.5f) return false;
			if (!this.isCdOK()) return false;
			if (!this.isManaOk()) return false;
			return true;
		}

		// 释放
		public override bool use(bool isKeyDown = true, params object[] msgData)
		{
			if (this.getFormType() != eRoleSkill_FormType.none)
			{
				if (!this._role.action(this)) return false;
				return true;
			}

			if (isKeyDown)
			{
				var target = this._role.rAi != null ? this._role.rAi.rwTarget : null;
				if (target == null) return false;
				return this._role.action(this, target);
			}

			this._keepAction = false;
			return false;
		}

		// 协程
		public override IEnumerator coAction(Game_Role target)
		{
			this._keepAction = true;
			// The player is targeted only when configured and a player exists; otherwise the
			// passed target is used.
			if (this._targetThePlayer && GameRolesManager.rwPlayer != null)
				this._target = GameRolesManager.rwPlayer;
			else
				this._target = target;

			// Waits the seconds returned by playAniWithEvts, which receives CreatCast as its event
			// callback.
			yield return new WaitForSeconds(playAniWithEvts(this._role, this._clipCreatCast, null, CreatCast));

			if (CommonCode.Ex.isNull(this._creatCastEvt))
			{
				CreatCast(this._creatCastEvt);
			}

			this.fireEvts("run", this._role, target, this);
			this._role.notify("msg_on_skillEvt", this._role, target, this, "run");

			// 替换消耗蓝条方式
			this.costMana(-1);

			float time = 0;
			// 检测是否有技能动作
			if (CommonCode.Ex.isNotNull(this._clipLoop))
			{
				this._role.changeAni(this._clipLoop, true);
			}

			// 开始
			time = this._lifeTime;
			// Ends early once the fx is gone, for example after a hit or after the target dies.
			while (time > 0 && this._castFx)
			{
				time -= CommonCode.Glb.rGameDTime;
				yield return null;
			}

			// Lifetime expired with the fx still flying, so it is ended here.
			if (this._castFx != null)
			{
				CastFlyEnd();
			}

			if (CommonCode.Ex.isNotNull(this._clipStop))
			{
				yield return new WaitForSeconds(playAniWithEvts(this._role, this._clipStop, null, null));
			}

			// Reported as a cancel even on a normal finish.
			this.stopAction(true);
		}

		protected void CreatCast(string evt)
		{
			if (evt != this._creatCastEvt) return;
			if (this._castFx != null) return;
			// Any earlier homing coroutine is stopped before a new one starts.
			if (this._coTarget != null) StopCoroutine(this._coTarget);
			var posDis = calPosAndDisVec(this._target);
			var pos = posDis.pos;
			var dir = posDis.dis;
			var fxCfg = getRepFx(this._fxCast);
			var objCast = SingletonUnity<fx_tool_pool>.Instance.getFx(fxCfg, pos);
			var go = objCast != null ? objCast : UnityEngine.Object.Instantiate(fxCfg.loaded, pos, Quaternion.identity);
			this._castFx = go.GetComponent<Game_Fx>();
			this._castFx.setDir(dir.normalized);
			// Visual scale equals the radius property. Example: radius 1.5 gives a scale of 1.5 on
			// every axis.
			this._castFx.transform.localScale = Vector3.one * Ex.getProp(this.rRunData, eRoleSkillPropType.radius, true);
			this._coTarget = this.coTarget();
			StartCoroutine(this._coTarget);
		}

		/// <summary>
		/// Derived classes may override this to change the spawn point and launch direction; the
		/// second value is a direction.
		/// </summary>
		protected virtual (Vector3 pos, Vector3 dis) calPosAndDisVec(Game_Role target)
		{
			var pos = this._role.rAtkPos;
			var dir = Vector3.zero;
			if (this._role != null)
			{
				if (CommonCode.Ex.isNotNull(this._boneName) && this._role.hasBone(this._boneName))
				{
					pos = this._role.getBonePos(this._boneName);
				}
				else
				{
					for (int i = 0; i < this._castBone.Length; i++)
					{
						if (this._role.hasBone(this._castBone[i]))
						{
							pos = this._role.getBonePos(this._castBone[i]);
							break;
						}
					}
				}
			}

			// The launch direction is the role's facing, not the line to the target.
			dir = this._role.rwDir;
			return (pos, dir);
		}

		protected IEnumerator coTarget()
		{
			if (this._delayFlyTime > 0)
				yield return new WaitForSeconds(this._delayFlyTime);
			else
				yield return null;

			var flySpeed = this._baseFlySpeed;
			var radius = Ex.getProp(this.rRunData, eRoleSkillPropType.radius, true);
			// Buff correction applied once before flight starts.
			CheckBuffRefreshCastInfo(ref flySpeed, ref radius); // 参数修正

			var endFlySpeed = flySpeed;
			var endRadius = radius;
			var changeTime = this._checkBuffData._changeTime;
			var curChangeTime = 0f;

			// 朝向目标且没到达
			var curDir = this._role.rwDir;
			var checkInv = this._checkSize;
			while (true)
			{
				if (this._castFx == null)
				{
					break;
				}

				// A target that is missing, dead or fake-killed ends the fx at once.
				if (this._target == null || !this._target.rIsAlive || this._target.rwFakeKill)
				{
					TargetDiedCastFlyEnd();
					yield break;
				}

				yield return null;

				var dFlySpeed = flySpeed;
				var dRadius = radius;
				// Target values are recomputed every frame, so buff stacks gained mid-flight
				// change the goal.
				CheckBuffRefreshCastInfo(ref endFlySpeed, ref endRadius); // 参数修正

				// A new blend starts only when none is running and the goal differs.
				if (curChangeTime <= 0 && changeTime > 0)
				{
					if (endFlySpeed != flySpeed || endRadius != radius)
					{
						curChangeTime = changeTime;
					}
				}

				if (curChangeTime > 0)
				{
					curChangeTime -= CommonCode.Glb.rGameDTime;
					// Linear blend. Example: speed 5 toward 8, changeTime 1, curChangeTime 0.75
					// gives 5 + 3 × 0.25 = 5.75.
					dFlySpeed += (endFlySpeed - flySpeed) * (changeTime - curChangeTime) / changeTime;
					dRadius += (endRadius - radius) * (changeTime - curChangeTime) / changeTime;
					if (curChangeTime <= 0)
					{
						flySpeed = endFlySpeed;
						radius = endRadius;
					}
				}

				// 改变状态参数时改变大小
				var newScale = Vector3.one * dRadius;
				this._castFx.transform.localScale = newScale;

				var toDir = (this._target.rHitPos - this._castFx.rTrans.position);
				// Turns only when more than 3° off, at most _rotationSpeed radians per second.
				if (Vector3.Angle(curDir.normalized, toDir.normalized) > 3)
				{
					curDir = Vector3.RotateTowards(curDir, toDir, this._rotationSpeed * CommonCode.Glb.rGameDTime, 0);
				}

				var dis = dFlySpeed * CommonCode.Glb.rGameDTime;
				if (checkInv > 0)
					checkInv -= CommonCode.Glb.rGameDTime;
				// A hit test runs only when the interval has elapsed, so short hops between checks
				// are not tested.
				if (checkInv <= 0)
				{
					// 检测前方
					if (HitCheck(curDir, dRadius, dis))
					{
						// 击中返回
						CastHitEnd();
					}

					checkInv = this._checkSize;
				}

				// Moves by this frame's distance and points the fx's right axis along its travel.
				this._castFx.transform.position += curDir.normalized * dis;
				this._castFx.transform.right = curDir;
			}
		}

		protected void CheckBuffRefreshCastInfo(ref float endFlySpeed, ref float endRadius)
		{
			// When the check is disabled or the target is gone, the passed values stay unchanged.
			if (this._checkBuffData == null || !this._checkBuffData._isEnable) return;
			if (this._target == null || !this._target.rIsAlive) return;

			var buff = this._target.hasBuff(this._checkBuffData._checkBuff.rResName);
			if (buff == null) return;

			// Example: base speed 6, overlap 3, _addSpeed 1 gives 9; radius 1 with _addRadius 0.2
			// gives 1.6. Without the buff, the values stay as they are.
			endFlySpeed = this._baseFlySpeed + buff.rOverlapLv * this._checkBuffData._addSpeed;
			endRadius = Ex.getProp(this.rRunData, eRoleSkillPropType.radius, true) + buff.rOverlapLv * this._checkBuffData._addRadius;
		}

		protected void TargetDiedCastFlyEnd()
		{
			this.CastFlyEnd();
		}

		protected void CastFlyEnd()
		{
			// With no fx nothing happens, so repeated calls from coAction and stopAction are
			// harmless.
			if (this._castFx == null) return;
			if (this._coTarget != null) StopCoroutine(this._coTarget);
			this._castFx.selfEnd();
		}

		protected void CastHitEnd()
		{
			if (this._castFx == null) return;
			if (this._coTarget != null) StopCoroutine(this._coTarget);
			this._castFx.selfEnd();
		}

		protected bool HitCheck(Vector3 dir, float radius, float len)
		{
			var targetList = getTargetListByForward(this._role.getOppositeLayerE(), this._castFx.transform.position,
				radius, dir, len);
			var hit = false;
			if (targetList.Length != 0)
			{
				for (int i = 0; i < targetList.Length; i++)
				{
					// Only the tracked target counts; other roles in the path are ignored.
					if (targetList[i] == null || targetList[i] != this._target) continue;
					onHit(this._role, targetList[i], this, 0f, this._castFx.transform.position, this._fxHit);
					hit = true;
				}
			}

			return hit;
		}

		public override void stopAction(bool isCancel)
		{
			// Any fx still alive is ended before the CD resets.
			this.CastFlyEnd();
			this.cdReset();
			this.fireEvts("end", this._role, null, this, isCancel);
			this._role.notify("msg_on_skillEvt", this._role, null, this, "end");
		}
	}
}
