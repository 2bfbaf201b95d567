/*
 * Checks the owner's two hand slots for a required weapon layout, and can then require an equipped
 * item with a matching subtype. The layout is judged by comparing the slot strings, and the slot
 * state by null.
 */
using CommonCode; using System.Collections; using System.Collections.Generic; using UnityEngine; using System;
namespace JalmeDex {
	/** 基于检测角色当前装备 */
	public class Game_Condition_PlayerEquip : IGame_Condition
	{
		[SerializeField] bool _isRt;
		[SerializeField] eEquipWpStatus _wpStatus = eEquipWpStatus.one_hand; //武器状态判定
		[SerializeField] string _wpSubType; //武器的子类型
		[SerializeField] soltStatu _slotStatu;// 装备是否为空
		[SerializeField] eItemEquipType[] _checkEquipType; // 可以给定想要监测的装备类型
		Game_Role _role;
		public override bool isRt() {return _isRt;}
		/// <summary>
		/// noEmpty needs a non-null slot string, Empty needs null, and any other setting passes.
		/// </summary>
		public bool checkSlotStatu(string equipStr) {
			switch (_slotStatu) {
				case soltStatu.noEmpty:
					return equipStr != null;
				case soltStatu.Empty:
					return equipStr == null;
				case soltStatu.anyStatu:
				default:
					return true;
			}
		}
		public override bool isOk(params object[] data) {
			var equips = _role.rEquips;
			var item0 = equips[0];
			var item1 = equips[1];
			// two_hand needs both slot strings to be equal, while one_hand and other_hand need
			// them to differ. Each then checks the slot state of the slot it names.
			switch(_wpStatus) {
				case eEquipWpStatus.one_hand: //单手持武器
					if(item0==item1) return false; //不是单手	
					if(!checkSlotStatu(item0)) return false; // 装备状态
				break;
				case eEquipWpStatus.other_hand: //副手手持武器
					if(item1==item0) return false;
					if(!checkSlotStatu(item1)) return false; // 装备状态
				break;
				case eEquipWpStatus.two_hand: //双手持武器
					if(item0!=item1) return false; //是双手
					if(!checkSlotStatu(item0)) return false; // 装备状态
				break;
				// Reads the first slot's config and requires it to be a one-hand or two-hand equip
				// type.
				case eEquipWpStatus.oneAndTwo: //单手持武器或双手持武器
					if(item0.isNull()) return false;
					var item0_ = Ex.toItemData(item0);
					if(item0_.Length==0) return false;				
					var item0Cfg = Game_Item.getPfb(item0_[0]) as Game_ItemEquip;
					if(item0Cfg==null) return false;
					if(item0Cfg.rEquipType!=eItemEquipType.hand_one 
						&& item0Cfg.rEquipType!=eItemEquipType.hand_two) return false;
					if(!checkSlotStatu(item0)) return false; // 装备状态
				break;
			}

			if(_wpSubType.isNotNull()) {
				// With no equip types listed, every equipped item counts. The first item whose
				// subtype matches a word in _wpSubType makes the condition pass.
				foreach(var item in equips) {
					if(item.isNull()) continue;
					var itemData = Ex.toItemData(item);
					var cfg = Game_Item.getPfb(itemData[0]) as Game_ItemEquip;
					if(_checkEquipType==null || _checkEquipType.Length == 0 || _checkEquipType.contains<eItemEquipType>(cfg.rEquipType)) {
						var sub = Game_ItemEquip_Save.loadStr(itemData[1]).getSubType(cfg);
						if(sub.isNotNull() && _wpSubType.hasMatchWords(sub,' '))
							return true;
					}
				}
				return false;
			}

			return true;
		}
	}
}
