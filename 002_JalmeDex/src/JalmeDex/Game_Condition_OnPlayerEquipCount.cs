/*
 * On update messages, counts the owner's equipped items whose subtype matches a word in
 * _wpSubType, subtracts _countStart, and passes when at least one remains. It can also write the
 * surplus into the skill's base power. Results are cached for _checkInv seconds.
 */
using CommonCode; using System.Collections; using System.Collections.Generic; using UnityEngine; using System;
namespace JalmeDex {
	/** 基于检测角色当前装备 - (能量器合体) */
	public class Game_Condition_OnPlayerEquipCount : IGame_Condition
	{
		[SerializeField] string _wpSubType; //武器的子类型
		[SerializeField] bool _countPowerToSkill; //能量合体增加技能强度
		[SerializeField] int _countStart;
		[SerializeField] float _checkInv = 0.5f; //检测间隔
		Game_RoleSkill _skill;
		float _lastCheckTime; //间隔检测逻辑
		bool _lastCheckRes;
		public override bool isRt() {return true;}
		public override void init(params object[] data) {
			_skill = this.GetComponent<Game_RoleSkill>();
		}
		public override bool isOk(params object[] data) {
			var msgKey = Ex.getVal<string>(data,0,"msg_generic");
			if(msgKey!="msg_on_update") 
				return false;

			// Between checks, the last result is returned without recounting or changing the
			// power.
			if(Time.realtimeSinceStartup - _lastCheckTime<_checkInv) //间隔检测
				return _lastCheckRes;
			_lastCheckTime = Time.realtimeSinceStartup;
			
			var equips = _skill.rRole.rEquips;
			var item0 = equips[0];
			var item1 = equips[1];
			//判断Power
			int countPower = 0;
			foreach(var item in equips) {
				if(item.isNull()) continue;
				var itemData = Ex.toItemData(item);
				var cfg = Game_Item.getPfb(itemData[0]) as Game_ItemEquip;
				var sub = Game_ItemEquip_Save.loadStr(itemData[1]).getSubType(cfg);
				if(sub.isNotNull() && _wpSubType.hasMatchWords(sub,' '))
					countPower++;
			}

			// For example, 3 matching items with _countStart 1 leaves 2, which passes and sets
			// power to 1. A result below 1 fails and resets the power to 0.
			countPower = countPower - _countStart;
			if(countPower<1) { //合体
				if(_countPowerToSkill) { //能量合体增加技能强度
					_skill.rBaseData.setProp(eRoleSkillPropType.power, 0);
				}	
				_lastCheckRes = false;
				return false;
			}

			if(_countPowerToSkill) { //能量合体增加技能强度
				_skill.rBaseData.setProp(eRoleSkillPropType.power, (--countPower));
			}	
			_lastCheckRes = true;

			return true;
		}
	}
}
