/*
 * Filters on where a skill came from and what the condition owner has equipped. Skill checks run
 * against the mother skill when one exists. They can require the main attack skill, or the owner's
 * base skill, or a source equipment whose subtype contains a tag. Separately, the owner's
 * equipment can be scanned for a subtype match, optionally limited to certain equip slots.
 */
using CommonCode;
using UnityEngine;

namespace JalmeDex
{
    /**
    * @brief 装备相关
    */
    public class ReciveMsgCondition_Equip : ReciveMsgCondition
    {
        [SerializeField]
        bool _isWeaponSkill;        // 是武器技能
        [SerializeField]
        bool _isBaseSkill;          // 是武器技能而且是普通攻击	
        [SerializeField]
        string _skillEquipTag;      // 技能来源装备的标签
        [SerializeField]
        string _wpSubType;          // 武器装备标签
        [SerializeField]
        eItemEquipType[] _equipType;        // 装备位置
        protected override bool OnCheck(Game_Role caster, Game_Role target, Game_RoleSkill skill, params object[] exData)
        {
            if (skill != null)
            {
                // A derived skill is judged by its mother skill, so tags and main-attack tests
                // follow the originating skill.
                var vMotherSkill = skill.rwMotherSkill ? skill.rwMotherSkill : skill;
                if (_isWeaponSkill)
                {
                    if (_isBaseSkill)
                    {
                        // Passes if the mother skill is its owner's main attack skill or the
                        // incoming skill is this condition owner's base skill. It fails only when
                        // both tests fail.
                        if (vMotherSkill != vMotherSkill.rRole.rMainAttckSkill && skill != _role.rBaseSkill)
                            return false;
                    }
                    else
                    {
                        if (vMotherSkill != vMotherSkill.rRole.rMainAttckSkill)
                            return false;
                    }
                }
                if (CommonCode.Ex.isNotNull(_skillEquipTag))
                {
                    if (vMotherSkill.rwFromItemData == null)
                        return false;
                    // Only the first entry of the source item data is used to look up the
                    // equipment prefab whose subtype is matched.
                    if (!CommonCode.Ex.containWords((Game_Item.getPfb(vMotherSkill.rwFromItemData[0]) as Game_ItemEquip).rSubType, _skillEquipTag))
                        return false;
                }
            }
            else
            {
                // Without a skill, any skill-based filter that is configured fails outright.
                if (_isWeaponSkill)
                    return false;
                if (CommonCode.Ex.isNotNull(_skillEquipTag))
                    return false;
            }

            if (CommonCode.Ex.isNotNull(_wpSubType))
            {
                var vEquips = _role.rEquips;
                bool bHasFind = false;
                foreach (var itemEquip in vEquips)
                {
                    if (CommonCode.Ex.isNull(itemEquip))
                        continue;
                    // Item data supplies the prefab key at index 0 and the saved equip string at
                    // index 1. The subtype is resolved from the saved data plus the prefab.
                    var vData = itemEquip.toItemData();
                    var vEquipPfb = Game_Item.getPfb(vData[0]) as Game_ItemEquip;
                    var vEquipData = Game_ItemEquip_Save.loadStr(vData[1]);
                    var vSubType = vEquipData.getSubType(vEquipPfb);
                    if (CommonCode.Ex.isNotNull(vSubType))
                    {
                        if (CommonCode.Ex.hasMatchWords(_wpSubType, vSubType))
                        {
                            // An empty or null slot list accepts any slot. Otherwise the equip
                            // prefab's slot must be listed.
                            if (_equipType == null || _equipType.Length == 0
                                || CommonCode.Ex.findIndex(_equipType, val => val == vEquipPfb.rEquipType) >= 0)
                            {
                                bHasFind = true;
                                break;
                            }
                        }
                    }
                }
                // The check fails if no equipped item matched both the subtype and the slot
                // filter.
                if (!bHasFind)
                    return false;
            }

            return true;
        }
    }
}
