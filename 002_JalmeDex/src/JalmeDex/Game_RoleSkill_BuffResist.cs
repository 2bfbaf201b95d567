/*
 * A hold-to-use skill that, while held, writes a resist value for each space-separated tag in _tag
 * into the role's rwBuffResistByTag and drains mana each frame. Releasing the key or running out
 * of mana ends the loop, and stopAction then zeroes those tags. Destroying the component while it
 * has a role also calls stopAction. In passive mode the tags are written once in init, and canUse
 * always refuses. With reflect set, the skill is registered on the role through addCell while
 * active and removed through removeCell at stop.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using FMODUnity;
using UnityEngine;
using UnityEngine.Serialization;

namespace JalmeDex
{
// Buff抵抗
	public class Game_RoleSkill_BuffResist : Game_RoleSkill
	{
		[SerializeField, Header("------")] bool _isPassive; // 被动标记

		/// <summary>
		/// Picks the value written per tag: 2 when set, otherwise 1.
		/// </summary>
		[SerializeField] bool _keepSelfBuff; // 保持自身Buff
		/// <summary>
		/// Split on single spaces, so two adjacent spaces produce an empty tag entry.
		/// </summary>
		[SerializeField] string _tag; // 抵抗Tag
		[SerializeField] string _clipName; // 动画名

		// 反射
		[SerializeField] bool reflect;
		[SerializeField] CommonCode.RefGameObject _reflectHitFxPfb; // 反射命中效果
		[SerializeField] CommonCode.RefGameObject _reflectFlyFxPf; // 反射飞行效果
		[SerializeField] CommonCode.RefGameObject _reflectEndFxPf; // 反射结束效果
		[SerializeField] AnimationCurve _flySpeedCurve; // 飞行速度曲线
		[SerializeField] float _flyTime; // 飞行时间
		[SerializeField] string _reflectEvt; // 反射事件

		[SerializeField, Header("-audio-")]
		Game_RoleAudio _sndShoot;

		[SerializeField] Game_RoleAudio _sndHit;

		/// <summary>
		/// True from the start of coAction until key release or empty mana; while true, canUse
		/// skips the mana and CD checks.
		/// </summary>
		bool _keepAction;

		public override bool isActionSkill()
		{
			return !_isPassive;
		}

		// 技能CD计时
		protected void Update()
		{
			this.updateCd();
		}

		public override void init(Game_Role role)
		{
			base.init(role);
			if (this._isPassive) addResistTags();
		}

		// 使用判断
		public override bool canUse()
		{
			if (this._isPassive) return false;
			if (this.getFormType() != eRoleSkill_FormType.none) return true;

			if (!_keepAction)
			{
				if (!this.isManaOk()) return false;
				if (!this.isCdOK()) return false;
			}

			return true;
		}

		// 释放
		public override bool use(bool isKeyDown = true, params object[] msgData)
		{
			if (this._isPassive) return true;

			if (this.getFormType() != eRoleSkill_FormType.none)
			{
				if (!this._role.action(this)) return false;
				return true;
			}

			// A message starting the action can still follow, since execution falls through to the
			// key check.
			if (CommonCode.Ex.getVal(msgData, 0, "").Contains("endSkill")) _role.actionStop(this);
			if (isKeyDown) return this._role.action(this, this._role.rAi != null ? this._role.rAi.rwLockTarget : null);

			// Key up: the coAction loop sees this on its next frame, exits and calls stopAction.
			_keepAction = false;
			return false;
		}

		void addResistTags()
		{
			var tags = this._tag.Split(' ');
			foreach (var tag in tags)
			{
				int oldVal = 0;
				if (this._role.rwBuffResistByTag.TryGetValue(tag, out oldVal))
				{
					// An existing 1 is never replaced; 0 or 2 becomes 1 or 2. Example: with
					// _keepSelfBuff set and another source already holding 1, the tag stays 1.
					if (oldVal != 1) this._role.rwBuffResistByTag[tag] = _keepSelfBuff ? 2 : 1;
				}
				else
				{
					this._role.rwBuffResistByTag.Add(tag, _keepSelfBuff ? 2 : 1);
				}
			}
		}

		// 协程
		public override IEnumerator coAction(Game_Role target)
		{
			this._keepAction = true;
			if (reflect) this._role.addCell(this);
			addResistTags();

			this.fireEvts("run", this._role, null, this);
			this._role.notify("msg_on_skillEvt", this._role, null, this, "run");

			this._role.changeAni(this._clipName, true);

			while (this._keepAction)
			{
				if (this.isManaOk())
				{
					// Mana is drained by frame delta time, so the cost scales with how long the
					// key is held.
					this.costMana(CommonCode.Glb.rGameDTime);
				}
				else
				{
					// Running out of mana ends the hold loop, which then calls stopAction.
					this._keepAction = false;
					break;
				}

				this.fireEvts("press", this._role, null, this);
				this._role.notify("msg_on_skillEvt", this._role, null, this, "press");
				yield return null;
			}

			// Reached both on release and on empty mana, and always reported as a cancel.
			this.stopAction(true);
		}

		public override void stopAction(bool isCancel)
		{
			var tags = this._tag.Split(' ');
			foreach (var tag in tags)
			{
				int oldVal = 0;
				if (this._role.rwBuffResistByTag.TryGetValue(tag, out oldVal))
				{
					// Every positive value is reset to 0, whichever source wrote it. Tags that are
					// absent are not added.
					if (oldVal > 0) this._role.rwBuffResistByTag[tag] = 0;
				}
			}

			if (reflect) this._role.removeCell(this);

			this.cdReset();
			this.fireEvts("end", this._role, null, this, isCancel);
			this._role.notify("msg_on_skillEvt", this._role, null, this, "end");
		}

		void OnDestroy()
		{
			// The role check keeps the cleanup from touching a role that was never set by init.
			if (this._role) stopAction(true);
		}
	}
}
