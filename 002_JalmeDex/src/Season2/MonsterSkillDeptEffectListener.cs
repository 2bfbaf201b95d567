/*
 * Gives passive skills to non-boss enemy roles from season 2 depts that match the monster dept
 * design. When Game_Level raises onAddLevelBuffEvent for a role, AddRoleLevelBuff drops dead
 * roles, roles on the player's layer and bosses. It then calls RefreshSkills to rebuild the cached
 * skill set if it is stale, applies each cached skill, and publishes the applied list for the
 * ghost_mon UI entry. Dept, group, money, random-property, skill-id and page events, plus Refresh,
 * only mark the cache stale.
 */
using System.Collections.Generic;
using JalmeDex;
using UnityEngine;
using CommonCode;

namespace Season2
{
    public class MonsterSkillDeptEffectListener : AS2Lisenter<MonsterSkillDeptEffectListener>
    {
        /// <summary>
        /// One cached skill per key: the asset name to apply and the dept level it came from.
        /// </summary>
        public class SkillDomain
        {
            public string skillName;
            public int lv;
        }

        private static bool _inited;

        private bool _needRefresh = true;

        private MonsterDeptDesign _deptDesign;

        /// <summary>
        /// Keyed by KEY_PRE + design name + "_" + skill index, so depts that choose the same index
        /// share one entry.
        /// </summary>
        private Dictionary<string, SkillDomain> _skills = new Dictionary<string, SkillDomain>();

        private List<string> _tempList = new List<string>();

        private const string KEY_PRE = "s2_dept_";

        public static void Init()
        {
            if (_inited)
            {
                return;
            }
            _inited = true;
            if (ban)
            {
                return;
            }
            // Only the access to instance matters; the comparison result is discarded.
            _ = instance == null;
        }

        private MonsterDeptDesign deptDesign
        {
            get
            {
                if (_deptDesign == null)
                {
                    _deptDesign = SingletonConfig<Season2Config>.instance.GetDeptDesign<MonsterDeptDesign>();
                }
                return _deptDesign;
            }
        }

        protected override void Refresh()
        {
            _needRefresh = true;
        }

        protected override void OnAwake()
        {
            Game_Level.onAddLevelBuffEvent += AddRoleLevelBuff;
            _needRefresh = true;
            DeptDao.onMemberChangeEvent += delegate
            {
                OnDeptChange();
            };
            DeptDao.onTrainingMemberChangeEvent += delegate
            {
                OnDeptChange();
            };
            GroupDao.onGroupDeptChangeEvent += delegate
            {
                OnGoupDeptChange();
            };
            DeptDao.onSetRandPropertIdEvent += delegate
            {
                OnDeptChange();
            };
            DeptDao.onSetSkillDeptSkillIdEvent += delegate
            {
                OnDeptChange();
            };
            Season2Dao.onAddMoneyEvent += delegate
            {
                OnMoneyChange();
            };
            Season2Dao.onSwitchPageEvent += OnSwitchPage;
        }

        private void OnSwitchPage()
        {
            _needRefresh = true;
        }

        private void OnMoneyChange()
        {
            _needRefresh = true;
        }

        private void OnGoupDeptChange()
        {
            _needRefresh = true;
        }

        private void OnDeptChange()
        {
            _needRefresh = true;
        }

        private void RefreshSkills()
        {
            if (!_needRefresh)
            {
                return;
            }
            _needRefresh = false;
            _skills.Clear();
            foreach (GroupEntity group in Season2Data.Data.groups)
            {
                foreach (DeptEntity dept in group.depts)
                {
                    // Depts without members are skipped before their level is computed.
                    if (!dept.deptName.Equals(deptDesign.name) || dept.members.Count == 0)
                    {
                        continue;
                    }
                    float lvFloat = deptDesign.CalExpLv(dept);
                    // A level of exactly 0 contributes no skill.
                    if (lvFloat==0) continue;
                    int lv = (int)lvFloat;
                    if (!dept.pId.isNull())
                    {
                        // A pId that does not parse falls back to skill index 0.
                        int skillIndex = 0;
                        try
                        {
                            skillIndex = int.Parse(dept.pId);
                        }
                        catch
                        {
                            skillIndex = 0;
                        }
                        // The level is clamped to the last skillLvs entry, as in GAEventSender.
                        if (lv >= deptDesign.skillLvs.Length)
                        {
                            lv = deptDesign.skillLvs.Length - 1;
                        }
                        if (lv < deptDesign.skillLvs.Length)
                        {
                            ASkillsDeptDesign.SkillDeptLvData lvData = deptDesign.skillLvs[lv];
                            if (skillIndex < lvData.skills.Length)
                            {
                                string str = lvData.skills[skillIndex].rwAssetPath.Replace("pfb/skill/", "");
                                string key = KEY_PRE + deptDesign.name + "_" + skillIndex;
                                // When several depts pick the same index, the highest level wins:
                                // index 2 at levels 1 and 3 leaves one entry with level 3 and that
                                // level's skill name.
                                if (!_skills.TryGetValue(key, out var skillDomain))
                                {
                                    skillDomain = new SkillDomain();
                                    skillDomain.skillName = str;
                                    skillDomain.lv = lv;
                                    _skills[key] = skillDomain;
                                }
                                else
                                {
                                    skillDomain = _skills[key];
                                    if (skillDomain.lv < lv)
                                    {
                                        skillDomain.lv = lv;
                                        skillDomain.skillName = str;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        private void AddRoleLevelBuff(Game_Role role)
        {
            if (Season2Data.ban)
            {
                return;
            }
            
            if (banEffect)
            {
                return;
            }
            
            if (role == null || !role.rIsAlive)
            {
                return;
            }
            Game_Role player = Game_Level.rwInst.rPlayer;
            if (player == null)
            {
                return;
            }
            // Roles on the player's layer are skipped, so only roles on another layer receive the
            // skills.
            if (role.gameObject.layer == player.gameObject.layer)
            {
                return;
            }
            if (role.rwDropTpye == eRoleDropType.boss)
            {
                return;
            }
            RefreshSkills();
            List<Game_RoleSkill> skillList = new List<Game_RoleSkill>();
            foreach (var kv in _skills)
            {
                // Each key is first set with a null skill and then with the cached skill name;
                // every returned skill is collected for the UI list.
                role.SetPassiveOrSPSkill(kv.Key, null, null);
                var sk = role.SetPassiveOrSPSkill(kv.Key, kv.Value.skillName, null);
                skillList.Add(sk);
            }
            // The UI entry holds only the list from the latest role handled; an empty result
            // removes the entry.
            if (skillList.Count > 0)
            {
                if (Game_GlbRtData.rwUIShowDict.ContainsKey(eExShowUIStatus.ghost_mon))
                {
                    Game_GlbRtData.rwUIShowDict[eExShowUIStatus.ghost_mon] = skillList;
                }
                else
                {
                    Game_GlbRtData.rwUIShowDict.Add(eExShowUIStatus.ghost_mon,skillList);
                }
            }
            else
            {
                Game_GlbRtData.rwUIShowDict.Remove(eExShowUIStatus.ghost_mon);
            }
            role.DelayRefeshProperty();
        }
    }
}
