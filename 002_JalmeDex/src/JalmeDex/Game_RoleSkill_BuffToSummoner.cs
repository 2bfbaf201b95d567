/*
 * Applies a list of buff prefabs to the role's summoner every _timeInv seconds. The buffs go
 * straight onto the summoner, or, when a radius is set, only if the summoner is found inside that
 * radius around this object. use toggles a mana-draining loop, coBuffArea, on and off. With
 * _alwaysOn, Start launches coBuffArea_always instead, which costs no mana, and use refuses to
 * toggle it. Both loops stop when the role dies, or when the summoner is null or dead. Both call
 * buff_affect on their first running frame and then once per interval.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Serialization;

namespace JalmeDex
{
	// 给召唤师上buff的技能（暂时只有检索目标的区域类）
	public class Game_RoleSkill_BuffToSummoner : Game_RoleSkill
	{
		/// <summary>
		/// timeStamp starts at 0, so the first buff lands at once. Example: _timeInv 1 and delta
		/// 0.02 put the next buff about 50 frames later.
		/// </summary>
		[SerializeField] float _timeInv = 1f; // 检测时间间隔
		[SerializeField, Header("------")] CommonCode.RefGameObject[] _addBuffs; // 添加buff
		[SerializeField] bool _alwaysOn; // 是否常驻（不消耗蓝条）
		[SerializeField] string _clip; // 动作名
		/// <summary>
		/// When set, a failed checkUseCondition skips that tick's buffs and events.
		/// </summary>
		[SerializeField] bool _checkConditionEachAdd; // 是否每次加buff都检测条件

		/// <summary>
		/// Non-null means a loop is running. isActived reports this, and use uses it as the toggle
		/// state.
		/// </summary>
		IEnumerator _coBuffArea;
		Transform _trans;
		/// <summary>
		/// The first buff_affect skips the clip and the "run" event; later calls do both.
		/// </summary>
		bool _isFirstActive = true;

		public override bool isActionSkill()
		{
			return false;
		}

		// 使用判断
		public override bool canUse()
		{
			if (this.getFormType() != eRoleSkill_FormType.none) return true;
			// Mana is checked only when starting, so a running loop can always be switched off.
			if(this._coBuffArea == null)
			{
				if (!this.isManaOk()) return false;
			}

			if (this._role == null) return false;
			CommonCode.Ex.log($"给召唤师加buff：{this._role.rwSummoner}", Color.yellow);
			if (this._role.rwSummoner == null || !this._role.rwSummoner.rIsAlive) return false;

			return true;
		}

		// 释放
		public override bool use(bool isKeyDown = true, params object[] msgData)
		{
			if (this.getFormType() != eRoleSkill_FormType.none)
			{
				Ex.setProp(rBaseData, eRoleSkillPropType.atkDis, 1000, false);
				if (!this._role.action(this)) return false;
				return true;
			}

			if (!isKeyDown) return false;
			// Key up is ignored, and an always-on loop cannot be toggled by input.
			if (this._alwaysOn) return false;

			// A second press fires "end" and stops the loop; a first press starts it.
			if (this._coBuffArea != null)
			{
				this.fireEvts("end", this._role, null, this);
				this.StopCoroutine(this._coBuffArea);
				this._coBuffArea = null;
			}
			else
			{
				this.StartCoroutine(this._coBuffArea = coBuffArea());
			}

			return true;
		}

		public override bool isActived()
		{
			return this._coBuffArea != null;
		}

		void buff_affect()
		{
			// 检测条件
			if (this._checkConditionEachAdd)
			{
				if (!checkUseCondition(null,false)) return;
			}
			
			this._role.notify("msg_on_castSkill", this._role, this._role.rAi != null ? this._role.rAi.rwTarget : null, this, this._role.rwDir);
			// 检测是否有技能动作
			if (CommonCode.Ex.isNotNull(this._clip))
			{
				if(!this._isFirstActive)
				{
					// One-shot clip; on completion the role returns to its default animation.
					this._role.changeAni(this._clip, false).Complete += e =>
					{
						this._role.changeAni();
					};
				}
			}

			if (this._isFirstActive)
			{
				this._isFirstActive = false;
			}
			else
			{
				this.fireEvts("run", this._role, null, this);
			}

			var target = this._role.rwSummoner;
			var radius = Ex.getProp(this.rRunData, eRoleSkillPropType.radius, true);
			// A radius under 0.1 skips the area query and buffs the summoner directly.
			if (radius < 0.1f)
			{
				// 直接给召唤师上buff
				var power = Ex.getPropInt(this.rRunData, eRoleSkillPropType.power, true);
				float exBuffTime = Ex.getProp(this.rRunData, eRoleSkillPropType.buff_time, true);
				foreach (var addBuff in this._addBuffs)
				{
					// Unloaded references are skipped; a null summoner aborts the remaining buffs.
					if (addBuff.loaded == null) continue;
					if (target == null) return;
					target.addBuff(addBuff.loaded, this._role, this, power, exBuffTime);
				}
			}
			else
			{
				// 计算范围
				var power = Ex.getPropInt(this.rRunData, eRoleSkillPropType.power, true);
				float exBuffTime = Ex.getProp(this.rRunData, eRoleSkillPropType.buff_time, true);
				// The filter admits only the summoner, so other roles in range are never buffed.
				checkArea(this._role, radius, this._trans.position,
					hitOne =>
					{
						if (hitOne == null) return false;
						if (hitOne != target) return false; // 只对召唤师进行效果判断
						return true;
					}, (hitOne, hitList) =>
					{
						foreach (var addBuff in this._addBuffs)
						{
							if (addBuff.loaded == null) continue;
							hitOne.addBuff(addBuff.loaded, this._role, this, power, exBuffTime);
						}
					});
			}
		}

		IEnumerator coBuffArea()
		{
			this.fireEvts("ready", this._role, null, this);
			yield return null;

			var timeStamp = 0f;
			while (true)
			{
				// 是否存活判断
				if (!this._role.rIsAlive) break;
				if (this._role.rwSummoner == null) break;
				if (!this._role.rwSummoner.rIsAlive) break;

				// 检测时间
				if (this.isManaOk(CommonCode.Glb.rGameDTime))
				{
					this.costMana(CommonCode.Glb.rGameDTime);
					if (timeStamp > 0)
					{
						timeStamp -= CommonCode.Glb.rGameDTime;
					}
					else
					{
						timeStamp = this._timeInv;
						this.buff_affect();
					}
				}
				else
				{
					// Clearing the handle lets canUse require mana again and the next use start a
					// new loop.
					this.fireEvts("end", this._role, null, this);
					this._coBuffArea = null;
					break;
				}

				yield return null;
			}
		}

		IEnumerator coBuffArea_always()
		{
			this.fireEvts("ready", this._role, null, this);
			yield return null;

			var timeStamp = 0f;
			while (true)
			{
				// 是否存活判断
				if (!this._role.rIsAlive) break;
				if (this._role.rwSummoner == null) break;
				if (!this._role.rwSummoner.rIsAlive) break;

				// 检测时间
				if (timeStamp > 0)
				{
					timeStamp -= CommonCode.Glb.rGameDTime;
				}
				else
				{
					timeStamp = this._timeInv;
					this.buff_affect();
				}

				yield return null;
			}
		}

		void Awake()
		{
			// Cached transform used as the area centre in buff_affect.
			this._trans = this.transform;
		}

		void Start()
		{
			// Because the handle is set here, isActived reports true for always-on skills.
			if (this._alwaysOn) StartCoroutine(this._coBuffArea = coBuffArea_always());
		}
	}
}
