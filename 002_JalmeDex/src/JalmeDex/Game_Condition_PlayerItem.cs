/*
 * Every entry in _equipConditionList names an equip slot and a space-separated list of subtypes.
 * isOk passes only when the item in each named slot has a subtype matching that list.
 */
using CommonCode; using System.Collections; using System.Collections.Generic; using UnityEngine; using System;
namespace JalmeDex {
	/// <summary>
	/// One required slot plus the allowed subtype words for it.
	/// </summary>
	[Serializable]
    public class equipCondition {
        public eItemEquipType _position;
        public string _type;
	}
	/** 基于检测角色当前装备Item */
	public class Game_Condition_PlayerItem : IGame_Condition
	{
		[Header("此脚本用于区分不同装备位上装备，武器均对应主手位")]
		[SerializeField] equipCondition[] _equipConditionList;
		[SerializeField] bool _isRt;
		Game_Role _role;
		public override bool isRt() {return _isRt;}
		public override bool isOk(params object[] data) {
			var equips = _role.rEquips;
			foreach(var v in _equipConditionList) {
				// The two-hand position is rewritten to one-hand in the stored entry itself, so
				// later calls see the rewritten value.
				if(v._position == eItemEquipType.hand_two)
					v._position = eItemEquipType.hand_one;
				// The position's integer value is used as the index into the equipment array.
				var itemEquipStr = equips[(int)v._position];
				if(itemEquipStr==null) return false;
				var itemData = Ex.toItemData(itemEquipStr);
				var cfg = Game_Item.getPfb(itemData[0]) as Game_ItemEquip;
				var sub = Game_ItemEquip_Save.loadStr(itemData[1]).getSubType(cfg);
				// An item without a subtype fails, just like a subtype that is not listed.
				if( !sub.isNotNull() || !v._type.hasMatchWords(sub,' '))
					return false;
			}
			return true;
		}
	}
}
