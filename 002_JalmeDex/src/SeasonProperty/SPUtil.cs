/*
 * Applies a role's equipped season properties in two passes. Stat properties change its base and
 * level data, and skill properties add or remove a passive skill whose level comes from the rate.
 * The player's properties come from SPSave, while other roles use their own _spSaveData. Both
 * passes skip unknown ids and properties banned during an S7 battle. The skill pass keeps a static
 * snapshot of the player's slots so that a property unequipped since the last call has its skill
 * removed.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using CommonCode;
using JalmeDex;
using System;
using UnityEngine;

namespace SeasonProperty
{
    public class SPUtil
    {
        /// <summary>
        /// 计算赛季属性影响角色的数值
        /// </summary>
        public static void CalPlayeSeasonProperties(Game_Role role)
        {
            Game_Role_Property[] baseData = role.rBaseData;
            Game_Role_Property[] lvData = role.rLvData;

            SPSaveData[] sPSaveData = null;
            // Only the current player reads the save, and any other role uses the data it carries.
            if (GameRolesManager.rwPlayer && GameRolesManager.rwPlayer == role)
            {
                sPSaveData = SPSave.instance.GetUseSpSaveData();
            }
            else if (role._spSaveData != null)
            {
                sPSaveData = role._spSaveData;
            }

            if (sPSaveData == null)
            {
                return;
            }

            foreach (SPSaveData saveData in sPSaveData)
            {
                if (saveData != null && !saveData._id.isNull())
                {
                    SPData data=SPConfig.instance.GetData(saveData._id);
                    if (data!=null)
                    {
                        if (!Check.isS7Battle || !data._banS7)
                        {
                            // A _modType that names a skill prefab belongs to the skill pass, and
                            // "mul" is excluded here. Every other type parses as a role property
                            // type.
                            if (Game_RoleSkill.getPfb(data._modType)==null&&!data._modType.Equals("mul"))
                            {
                                eRolePropType rolePropType=data._modType.toEnum<eRolePropType>();
                                eOp eOp=data._op.toEnum<eOp>();
                                // The stored rate becomes the amount passed to mod together with
                                // the parsed operation.
                                float val= data.getRateVal(saveData._val);
                                JalmeDex.Ex.mod(baseData, lvData, eOp, rolePropType, val, true, role);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Player slot ids and rates as of the previous skill pass. The snapshot is shared by all
        /// calls and sized to the slot array on first use.
        /// </summary>
        private static SPSaveData[] lastUseProperty;
        /// <summary>
        /// 计算赛季属性影响技能的数值
        /// </summary>
        public static void InitSeasonPropertiesSkill(Game_Role role,bool bActive)
        {
            SPSaveData[] sPSaveData = null;
            if (GameRolesManager.rwPlayer && GameRolesManager.rwPlayer == role)
            {
                sPSaveData = SPSave.instance.GetUseSpSaveData();

                // Any id from the previous pass that is no longer equipped has its skill cleared
                // and its snapshot entry emptied before the new state is recorded.
                if (lastUseProperty!=null)
                {
                    for (int i = 0; i < lastUseProperty.Length; i++)
                    {
                        if (lastUseProperty[i]!=null&&lastUseProperty[i]._id.isNotNull())
                        {
                            var data=sPSaveData.find((val) => { return val._id == lastUseProperty[i]._id; });
                            if (data==null)
                            {
                                role.SetPassiveOrSPSkill(lastUseProperty[i]._id, null, null, 0, null);
                                lastUseProperty[i]._id = null;
                                lastUseProperty[i]._val = 0;
                            }
                        }
                    }
                }
                if (lastUseProperty==null)
                {
                    lastUseProperty = new SPSaveData[SPSave.Data._useProperty.Length];
                    for (int i = 0; i < lastUseProperty.Length; i++)
                    {
                        lastUseProperty[i]=new SPSaveData();
                    }
                }
                // Copies each non-empty, unlocked slot into the snapshot at the same index. Slots
                // that are now empty keep whatever the removal loop left there.
                for (int i = 0; i < lastUseProperty.Length; i++)
                {
                    if (!SPSave.Data._useProperty[i].isNull())
                    {
                        SPSaveData saveData = SPSave.Data._unlockPropertyId.Find((val) =>
                        {
                            return val._id == SPSave.Data._useProperty[i];
                        });
                        if (saveData!=null)
                        {
                            lastUseProperty[i]._id = saveData._id;
                            lastUseProperty[i]._val = saveData._val;
                        }
                    }
                }
            }
            else if (role._spSaveData != null)
            {
                sPSaveData = role._spSaveData;
            }

            // Roles with no equipped properties are left unchanged.
            if (sPSaveData == null)
            {
                return;
            }

            for (int i = 0; i < sPSaveData.Length; i++)
            {
                SPSaveData saveData = sPSaveData[i];
                if (saveData != null && !saveData._id.isNull())
                {
                    SPData data = SPConfig.instance.GetData(saveData._id);
                    if (data != null)
                    {
                        if (!Check.isS7Battle || !data._banS7)
                        {
                            // Only properties whose _modType names a skill prefab are handled
                            // here. bActive true applies the skill at the rounded level, and false
                            // removes it.
                            Game_RoleSkill skill= Game_RoleSkill.getPfb(data._modType);
                            if (skill!=null)
                            {
                                int value = data.getRateValI(saveData._val);
                                if (bActive)
                                {
                                    role.SetPassiveOrSPSkill(saveData._id, skill.name, null, value, null);
                                }
                                else if (!bActive)
                                {
                                    role.SetPassiveOrSPSkill(saveData._id, null, null, 0, null);
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}
