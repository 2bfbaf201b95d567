/*
 * Applies one equipped item's stat bonuses to a role's base and level property sets.
 * CalPlayerBaseProperties walks three sources in turn: the item's own property mods, its rune
 * entries and its rolled random properties, passing each value to Ex.mod with the bActive flag.
 * Direct stats such as hp and atk are scaled by Vals.funcFactor and a base multiplier, and random
 * properties by a per-property multiplier; both multipliers are 1 plus any bonus from
 * Season2.S2PlayerEffectAddListener. An extra percentage from global role-condition data, keyed by
 * the item's subtype, is added to non-replace mods.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CommonCode;

namespace JalmeDex
{
    public class RtEquipUtil
    {
        // 缓存：字符串名称 -> 具体类型
        private static readonly Dictionary<string, eRolePropType> _propTypeCache =
            Enum.GetValues(typeof(eRolePropType)).Cast<eRolePropType>()
            .ToDictionary(e => e.ToString(), e => e);
        
        /// <summary>
        /// Looks up a table built once from every eRolePropType name; matching is exact and
        /// case-sensitive, and an unknown name returns false.
        /// </summary>
        public static bool TryGetRolePropType(string name, out eRolePropType propType)
        {
            return _propTypeCache.TryGetValue(name, out propType);
        }
        

        // 计算随机属性总倍率
        private static float CalPlayerItemRandPMul(Game_Role role, eItemEquipType equipType,string id)
        {
            // Starts at 1, so a missing bonus leaves values unchanged; a bonus of 0.2 gives 1.2.
            float rate = 1;
            var addData = Season2.S2PlayerEffectAddListener.GetAddData(role);
            if (addData != null)
            {
                rate += addData.GetRpWeightMulAdd(equipType, id);
            }

            return rate;
        }

        //计算基础属性总倍率
        public static float CalPlayerItemBasePMul(Game_Role role, eItemEquipType equipType)
        {
            float rate = 1;
            var addData = Season2.S2PlayerEffectAddListener.GetAddData(role);
            if (addData != null)
            {
                rate += addData.GetEquipBasePWeightMulAdd(equipType);
            }

            return rate;
        }

        public static float CalRandomPSkillMul(Game_Role role, Game_ItemEquip equip,string randomPId)
        {
            return RtEquipUtil.CalPlayerItemRandPMul(role, equip.rEquipType,randomPId);
        }

        /// <summary>
        /// 计算角色基础属性加成（主角和同伴使用）
        /// </summary>
        /// <param name="role"></param>
        /// <param name="equip">装备信息</param>
        /// <param name="itemSave"></param>
        /// <param name="bActive">是否激活（如果数值依赖于等级属性，直接重算没有激活的属性用的是基础等级数值）</param>
        public static void CalPlayerBaseProperties(Game_Role role, Game_ItemEquip equip,
            Game_ItemEquip_Save itemSave, bool bActive)
        {
            var baseps = role.rBaseData;
            var lvps = role.rLvData;
            var u = role;
            float uLv = u.rExPower;
            // Stays 0 unless the item has a subtype, and 0 turns off the extra-percentage step
            // below.
            float extraMul = 0.0f;
            float itemPMul = CalPlayerItemBasePMul(role, equip.rEquipType);
            var equipSubID = itemSave.getSubType(equip);
            if (CommonCode.Ex.isNotNull(equipSubID))
            {
                var key = $"itemProp_x";
                // Only the first space-separated token of the subtype is passed as the condition
                // argument, with 0 as the default.
                extraMul = Game_GlbRtData.rGlbRoleConditionData(role, key, equipSubID.Split(' ')[0], 0f);
            }
            
            //角色装备
            foreach (Game_Role_PropMod cur in itemSave.getRoleDataMod(equip))
            {
                var prop = cur._prop._type;
                switch (prop)
                {
                    //直接附加类属性
                    case eRolePropType.hp:
                    case eRolePropType.shield:
                    case eRolePropType.atkP:
                    case eRolePropType.defP:
                    case eRolePropType.atkM:
                    case eRolePropType.defM:
                    case eRolePropType.atk:
                    {
                        // Only these direct stats are skipped for an inactive item; the default
                        // branch, runes and random properties apply regardless.
                        if (!Game_ExFunc.isEqiupActive(equip, role, true))
                        {
                            continue;
                        }
                        // Scales the configured value by Vals.funcFactor of the item level, its
                        // quality, and the role's rExPower plus the item's own power.
                        var curV = cur._prop._val *
                                   Vals.funcFactor(itemSave._lv, (int)itemSave._quality,
                                       uLv + itemSave._rEquipPower);
                        // Replace mods skip the extra percentage so the set value is kept, but
                        // they still get the base multiplier below.
                        if (cur._op != eOp.rep)
                        {
                            if (extraMul != 0)
                            {
                                curV += curV * extraMul;
                            }
                        }

                        // 加成基础属性倍率
                        curV = itemPMul * curV;
                        // Worked example: value 10 with factor 2 gives 20, extraMul 0.5 raises it
                        // to 30, and itemPMul 1.2 makes 36.
                        Ex.mod(baseps, lvps, cur._op, cur._prop._type, curV, bActive, role);
                        break;
                    }
                    default:
                    {
                        // Other stats use the raw configured value, with no level scaling and no
                        // base multiplier; only non-replace mods get the extra percentage.
                        var curV = cur._prop._val;
                        if (cur._op != eOp.rep)
                        {
                            if (extraMul != 0)
                            {
                                curV += curV * extraMul;
                            }
                        }

                        //攻速和速度刷新（被动不适用）
                        Ex.mod(baseps, lvps, cur._op, cur._prop._type, curV, bActive, role);

                        // After an attack or cast speed mod, the role's original speeds are read
                        // again from the base set so they include this change.
                        if (cur._prop._type == eRolePropType.atkSpd || cur._prop._type == eRolePropType.castSpd)
                        {
                            u.rwOriginalAtkSpd = Ex.getProp(baseps, eRolePropType.atkSpd, u);
                            u.rwOirginalCastSpd = Ex.getProp(baseps, eRolePropType.castSpd, u);
                        }
                    }
                        break;
                }
            }

            // 符文属性加成
            foreach (string runeData in itemSave._rune)
            {
                if (CommonCode.Ex.isNull(runeData))
                {
                    continue;
                }

                // Rune entries are '+'-separated: field 0 is the rune prefab key and field 2 the
                // level, which defaults to 1.
                string[] runeItemData = runeData.Split('+');
                string runeKey = runeItemData[0];
                int runeLv = CommonCode.Ex.getVal(runeItemData, 2, 1);

                Game_ItemRune curItem = Game_Item.getPfb(runeKey) as Game_ItemRune;
                // Skips unknown keys, prefabs that are not runes, and runes whose index 0 entry is
                // null.
                if (curItem == null || curItem[0] == null)
                {
                    continue;
                }

                foreach (Game_Role_PropMod cur in curItem[runeLv]._roleDataMod)
                {
                    // Rune mods are applied as configured, with none of the multipliers used
                    // above.
                    Ex.mod(baseps, lvps, cur._op, cur._prop._type, cur._prop._val, bActive, role);
                }
            }

            if (itemSave.hasRandProps())
            {
                //随机出来的属性
                foreach (var rand in itemSave.getRandProps())
                {
                    // Each random entry holds the random-property id at index 0, the property name
                    // at 1, an op marker at 2, an int at 4 and a rate at 5.
                    string key = rand.getVal<string>(1, "");
                    string curRandPid = rand.getVal<string>(0, "");
                    Data_ItemRandProp randProp = Vals.Inst.getItemRandProp(curRandPid);
                    
                    if (randProp == null)
                    {
                        CommonCode.Ex.log("无效的随机属性： " + curRandPid,UnityEngine.Color.red);
                        continue;
                    }

                    // Names that are not eRolePropType values, and entries marked mul, are left
                    // out of base properties here.
                    if (!TryGetRolePropType(key,out var type) || rand.getVal<string>(2, "") == "mul")
                    {
                        continue;
                    }
                    
                    //值是保底开始到随机结束 保持一致 没有6的简单优化
                    float cRtev = rand.getVal<float>(5, 0f);
                    // A rate above 1 is reported through sendGaCheat with the role id, and is then
                    // still applied.
                    if (cRtev > 1)
                    {
                        Game_ExFunc.sendGaCheat(Game_SaveLoad.rwRoleId + "_" + cRtev.ToString(), "randProps");
                    }
                            
                    // The value comes from getRateVal, is multiplied by the per-property season
                    // multiplier, and is always added, never replaced.
                    var curV = randProp.getRateVal(cRtev, rand.getVal<int>(4, 0));
                    float randPropMul = CalPlayerItemRandPMul(role, equip.rEquipType,curRandPid);
                    curV *= randPropMul;
                    Ex.mod(baseps, lvps, eOp.add, type, curV, bActive, role);
                }
            }
        }
    }
}
