/*
 * Computes the player's Season 2 bonuses from department data and applies them to roles. DoRefresh
 * rebuilds the three lists of the single static S2EffectAddData from every group's departments:
 * random-pack weights, equipment weights and player skills. A level-buff event applies skills,
 * either the player's (refreshing first when the player object has changed) or another role's own
 * s2AddData. Hiding the Season 2 canvas recomputes the data and reapplies only the parts that
 * differ. GetNowAddData and GetAddData hand out the shared object itself, so callers see later
 * refreshes.
 */
using System;
using System.Collections.Generic;
using JalmeDex;

namespace Season2
{
    /// <summary>
    /// 负责将当前的加成效果作用在玩家身上的类
    /// 不直接作用能力，只作用各种减量、增益
    /// </summary>
    public class S2PlayerEffectAddListener : AS2Lisenter<S2PlayerEffectAddListener>
    {
        /// <summary>
        /// One shared instance whose lists are cleared and refilled in place on every refresh.
        /// </summary>
        static S2EffectAddData _addData = new S2EffectAddData();
 

        /// <summary>
        /// Recomputes on every call, which walks all groups and departments.
        /// </summary>
        public static S2EffectAddData GetNowAddData()
        {
            DoRefresh();
            return _addData;
        }

        private static bool _inited;
        private static int _lastAddPlayerId;
        public static void Init()
        {
            if (_inited)
            {
                return;
            }
            _inited = true;
            // After the ban check, the empty branch leaves reading the base class's instance
            // property as the only effect; _inited stops repeats even when banned.
            if (ban)
                return;
            if (instance == null)
            {
            }
        }

        protected override void OnAwake()
        {
            // Subscriptions are made when the listener wakes and are not removed in this class.
            Season2Canvas.OnHideEvent += OnHideSeason2Canvas;
            Game_Level.onAddLevelBuffEvent += AddRoleLevelBuff;
        }

        private void AddRoleLevelBuff(Game_Role role)
        {
            if (Game_Level.rwInst == null)
            {
                return;
            }
        
            if (role != null)
            { 
                Game_Role player = Game_Level.rwInst.rPlayer;
                //玩家特殊处理？
                if (role == player)
                {
                    // A different instance ID means a new player object, so the data is rebuilt
                    // once for it; later buffs for the same player reuse the cached lists.
                    if (_lastAddPlayerId != player.GetInstanceID())
                    {
                        _lastAddPlayerId = player.GetInstanceID();
                        DoRefresh();
                    }
                    _addData.ApplySkills(player);
                }
                else
                {
                    if (role.s2AddData != null)
                    { 
                        role.s2AddData.ApplySkills(role);
                    }
                }
                
            }
        }

        void OnHideSeason2Canvas()
        {
            if (Game_Level.rIsInLevel)
            {
                Game_Role player = Game_Level.rwInst.rPlayer;
            
                if (player != null)
                {
                    // This is taken before DoRefresh so each list can be compared with the
                    // recomputed one.
                    S2EffectAddData oldAddData = _addData.Clone();
                    DoRefresh();
                    bool refresh = false;
                    if (!S2EffectAddData.IsEqual(oldAddData.skills,_addData.skills))
                    {
                        _addData.ApplySkills(player);
                        refresh = true;
                    }

                    // Random-pack or equipment weight changes take effect through an equipment
                    // refresh, and any change also schedules a property refresh.
                    if (!S2EffectAddData.IsEqual(oldAddData.rps,_addData.rps) || !S2EffectAddData.IsEqual(oldAddData.equips,_addData.equips))
                    {
                        player.ForceRefreshEquips();
                        refresh = true;
                    }

                    if (refresh)
                    {
                        player.DelayRefeshProperty();
                    }
                
                
                }
            }
        }

        protected override void Refresh()
        {
          DoRefresh();
        }
        static void DoRefresh()
        {
            CalRpWeights(_addData.rps);
            CalEquipWeights(_addData.equips);
            CalSkills(_addData.skills);
        }

        public static S2EffectAddData GetAddData(Game_Role role)
        {
            if (role == null||!role.rIsAlive)
                return null;
            // The player gets the shared data without a refresh, so it reflects the last
            // DoRefresh; banEffect returns null only for the player.
            if (Game_Level.rwInst != null && role == Game_Level.rwInst.rPlayer)
            { 
                if (banEffect)
                    return null;
                return _addData;
            }
            
            return role.s2AddData;
        }
        
        static void CalRpWeights(List<S2RPDeptWeightAddMulData> list)
        {
            RandPDeptDesign randPackDesign = Season2Config.instance.GetDeptDesign<RandPDeptDesign>();
            list.Clear();
            //从队伍的成员中，找出随机背包研究所的成员，取出颜色值
            foreach (GroupEntity group in Season2Data.Data.groups)
            {
               foreach (DeptEntity dept in group.depts)
               {
                   // Departments with no equipment type, no members or a level of zero add
                   // nothing.
                   if(dept.equipType == EquipType.Empty)continue;
                   if (dept.deptName.Equals(randPackDesign.name))
                   {
                       if (dept.members.Count == 0) continue;
                     
                       float lv = randPackDesign.CalExpLv(dept);
                       if (lv == 0)
                       {
                           continue;
                       }
                       // The level is truncated to index lvValues: a level of 2.7 reads
                       // lvValues[2]. Every qualifying department adds its own entry, even when
                       // several share a type.
                       int intLv = (int)lv;
                       float value = randPackDesign.lvValues[intLv];
                       S2RPDeptWeightAddMulData data = new S2RPDeptWeightAddMulData();
                       data.type = dept.equipType;
                       data.lv = intLv;
                       data.value = value;
                       data.pId = dept.pId;
                       list.Add(data);
                   }
               }
            }
        }
        
        static void CalEquipWeights(List<S2EquipDeptWeightAddMulData> list)
        {
            // This is the same walk as CalRpWeights but for the equipment-study design, and the
            // entries carry no pId.
            EquipStudyDeptDesign randPackDesign = Season2Config.instance.GetDeptDesign<EquipStudyDeptDesign>();
            list.Clear();
            foreach (GroupEntity group in Season2Data.Data.groups)
            {
                foreach (DeptEntity dept in group.depts)
                {
                    if(dept.equipType == EquipType.Empty)continue;
                    if (dept.deptName.Equals(randPackDesign.name))
                    {
                        if (dept.members.Count == 0) continue;
                     
                        float lv = randPackDesign.CalExpLv(dept);
                        if (lv == 0)
                        {
                            continue;
                        }
                        int intLv = (int)lv;
                        float value = randPackDesign.lvValues[intLv];
                        S2EquipDeptWeightAddMulData data = new S2EquipDeptWeightAddMulData();
                        data.lv = intLv;
                        data.type = dept.equipType;
                        data.value = value;
                        list.Add(data);
                    }
                }
            }
        }

        static void CalSkills(List<S2PlayerSkillData> list)
        {
            // Keyed by design name and skill index, so departments granting the same skill
            // collapse into one entry.
            Dictionary<string, S2PlayerSkillData> map = new Dictionary<string, S2PlayerSkillData>();
            list.Clear();
            foreach (GroupEntity group in Season2Data.Data.groups)
            {
                foreach (DeptEntity dept in group.depts)
                {
                    // Unlike the weight passes, this one checks every department's design, not
                    // just one design matched by name.
                    if (dept.members.Count == 0) continue;
                    ADeptDesign deptDesign = Season2Config.instance.GetDeptDesignByName(dept.deptName);
                    if (deptDesign != null && deptDesign is APlayerSkillsDeptDesign skillDeptDesign)
                    {
                        float lv = deptDesign.CalExpLv(dept);
                        if (lv == 0)
                        {
                            continue;
                        }
                         int gIndex = (int)lv;
                         int index = 0;
                         // pId must parse as an integer; it selects the skill within the level's
                         // list.
                         if (!int.TryParse(dept.pId, out index))
                         {
                             continue;
                         }
                         // Levels above the table use the last row; with an empty table gIndex
                         // becomes -1 and the next check skips the department.
                         if(gIndex >= skillDeptDesign.skillLvs.Length)
                            gIndex = skillDeptDesign.skillLvs.Length - 1;
                         if (gIndex < skillDeptDesign.skillLvs.Length)
                         {
                             var skillCfg = skillDeptDesign.skillLvs[gIndex];
                             if (index < skillCfg.skills.Length)
                             {
                                 // The stored name is the skill asset path with the "pfb/skill/"
                                 // part removed.
                                 string skillName = skillCfg.skills[index].rwAssetPath.Replace("pfb/skill/", "");
                                 string uniqueKey = "s2_dept_" + skillDeptDesign.name + "_" + index.ToString();
                                 // Of several departments giving the same skill, the highest level
                                 // wins: levels 2 and 4 leave one entry with lv 4 and that level's
                                 // skill name.
                                 if (!map.TryGetValue(uniqueKey, out var skill))
                                 {
                                     skill = new S2PlayerSkillData();
                                     skill.skillName = skillName;
                                     skill.lv = gIndex;
                                     skill.index = index;
                                     skill.deptName = dept.deptName;
                                     map[uniqueKey] = skill;
                                 }
                                 else
                                 {
                                     skill = map[uniqueKey];
                                     if (skill.lv < gIndex)
                                     {
                                         skill.lv = gIndex;
                                         skill.skillName = skillName;
                                     }
                                 }

                             }
                         }
                       

                       
                    }
                }
            }

            foreach (var keyValuePair in map)
            {
                list.Add(keyValuePair.Value);
            }
        }
    }
}
