/*
 * Runs a channelled action skill against the AI's current target. It needs a free CD, enough mana
 * and no active disableActionSkill property before it can start. coAction plays the optional ready
 * clip and waits out its length. It then loops the middle clip for _time seconds, firing every
 * event name in _key every _checkInv seconds. Last it plays the optional end clip and calls
 * stopAction, which resets the CD and fires "end". Keyframe events in the ready and end clips are
 * split on '#' and forwarded as skill events.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;

namespace JalmeDex
{
	// 释放动作持续型技能（检索目标范围类）
	public class Game_RoleSkill_CastKeepGeneric : Game_RoleSkill
	{
		/// <summary>
		/// Seconds between event bursts. The first burst fires on the first loop frame. Example:
		/// _time 2 with _checkInv 0.5 gives about four bursts.
		/// </summary>
		[SerializeField] float _checkInv = 0.5f; // 检测时间间隔

		[SerializeField] string _clipReady; // 准备动作
		[SerializeField] string _clipName; // 中间动作
		[SerializeField] string _clipEnd; // 动作结束动作
		[SerializeField] string _key; // 事件名称
		[SerializeField] float _time; // 持续时间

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
				// Key down with no AI target fails without starting anything.
				if (target == null) return false;
				return this._role.action(this, target);
			}

			return false;
		}

		// 协程
		public override IEnumerator coAction(Game_Role target)
		{
			// 替换消耗蓝条方式
			this.costMana(-1f);

			this.fireEvts("run", this._role, target, this);
			this._role.notify("msg_on_skillEvt", this._role, target, this, "run");

			// 检测是否有技能动作
			if (CommonCode.Ex.isNotNull(this._clipReady))
			{
				var entry = this._role.changeAni(this._clipReady, false, false);
				entry.Event += (trackEntry, e) =>
				{
					// 检测是否有关键帧事件
					var val = e.Data.Name.Split('#');
					this.fireEvts(val[0], this._role, target, this, val);
					this._role.notify("msg_on_skillEvt", this._role, target, this, e.Data.Name);
				};
				// Waits the clip's full length before the middle phase begins.
				yield return new WaitForSeconds(entry.Animation.Duration);
			}

			// 检测是否有技能动作
			if (CommonCode.Ex.isNotNull(this._clipName))
			{
				this._role.changeAni(this._clipName, true, false);
			}

			float checkTimeStamp = 0;
			var timeStamp = this._time;
			// Counts down by frame delta time, so the duration follows game time.
			while (timeStamp > 0)
			{
				if (checkTimeStamp > 0)
				{
					checkTimeStamp -= CommonCode.Glb.rGameDTime;
				}
				else
				{
					checkTimeStamp = this._checkInv;
					if (CommonCode.Ex.isNotNull(this._key))
					{
						// Several event names can be listed, separated by spaces; each fires on
						// every burst.
						var keys = this._key.Split(' ');
						foreach (var key in keys)
						{
							this.fireEvts(key, this._role, target, this);
						}
					}
				}

				timeStamp -= CommonCode.Glb.rGameDTime;
				yield return null;
			}

			if (CommonCode.Ex.isNotNull(this._clipEnd))
			{
				var entry = this._role.changeAni(this._clipEnd, false, false);
				entry.Event += (trackEntry, e) =>
				{
					// 检测是否有关键帧事件
					var val = e.Data.Name.Split('#');
					this.fireEvts(val[0], this._role, target, this, val);
					this._role.notify("msg_on_skillEvt", this._role, target, this, e.Data.Name);
				};
				yield return new WaitForSeconds(entry.Animation.Duration);
			}

			// Reaching here means the channel ran its full course, so it is reported as not
			// cancelled.
			this.stopAction(false);
		}

		public override void stopAction(bool isCancel)
		{
			this.cdReset();
			this.fireEvts("end", this._role, null, this, isCancel);
			this._role.notify("msg_on_skillEvt", this._role, null, this, "end");
		}
	}
}
