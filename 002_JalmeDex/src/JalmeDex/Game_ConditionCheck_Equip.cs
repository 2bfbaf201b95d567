/*
 * Checks whether a chosen role wears equipment whose sub type matches configured words, slot by
 * slot. ICheckRoleCondition picks the caster or the other role by _roleCheck. It then requires
 * every entry of _equipConditionList when _vaildCount is 0, or a set number of entries otherwise.
 * checkEquip reads the role's equip string for the entry's slot and resolves its sub type through
 * the item prefab.
 */
using CommonCode;
using UnityEngine;

namespace JalmeDex
{
    public class Game_ConditionCheck_Equip : MonoBehaviour, IGame_ConditionCheck_Role
    {
        [SerializeField] eRoleCheck _roleCheck;
        [SerializeField] int _vaildCount;
        [SerializeField] equipCondition[] _equipConditionList;

        static eItemEquipType[] _weaponPositionList = { eItemEquipType.hand_one, eItemEquipType.hand_other, };
        public eRoleCheck IChooseRole()
        {
            return _roleCheck;
        }

        public bool ICheckRoleCondition(Game_Role one, Game_Role another)
        {
            var role = _roleCheck == eRoleCheck.caster_is_self ? one : another;
            if (role == null)
                return false;
            var equips = role.rEquips;
            if (equips == null)
                return false;
            
            // Zero means all conditions must match, so an empty list passes.
            if (_vaildCount == 0)
                return hasAll(equips);
            else
                return hasParts(equips);
            
        }

        bool hasAll(string[] equips)
        {
            foreach (var equip in _equipConditionList)
            {
                if (!checkEquip(equips, equip))
                    return false;
            }
            return true;
        }

        bool hasParts(string[] equips)
        {
            // Returns as soon as enough matches are found. With 3 conditions and _vaildCount 2, it
            // returns true on the second match, and false if fewer than 2 match.
            int count = _equipConditionList.Length.min(_vaildCount);
            foreach (var equip in _equipConditionList)
            {
                if (checkEquip(equips, equip))
                {
                    if ((--count) == 0)
                        return true;
                }
            }
            return false;
        }

        bool checkEquip(string[] equips, equipCondition equip)
        {
            // Two-handed conditions are checked against the hand_one slot, because rEquips is
            // indexed by slot number.
            if(equip._position == eItemEquipType.hand_two)
            {
                equip._position = eItemEquipType.hand_one;
            }
            var equipData = equips[(int)equip._position];
            if (equipData == null)
                return false;
            // Element 0 of the item data is the item id, and element 1 is the save text that
            // getSubType reads.
            var itemData = equipData.toItemData();
            var pfb = Game_Item.getPfb(itemData[0]) as Game_ItemEquip;
            var targetEquipSubType = Game_ItemEquip_Save.loadStr(itemData[1]).getSubType(pfb);
            if (targetEquipSubType.isNull())
                return false;
            return equip._type.hasMatchWords(targetEquipSubType, ' ');
        }
    }
}
