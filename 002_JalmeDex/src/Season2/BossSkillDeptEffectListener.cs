/*
 * Gives boss enemies extra passive skills taken from the player's Season 2 departments that match
 * the boss department design. Department, group, money, page and data-load events only raise a
 * dirty flag. The skill table is rebuilt lazily in RefreshSkills when Game_Level fires its
 * level-buff event for a role. Every non-player boss then receives one skill per distinct
 * department slot, and the list is also published to a shared UI dictionary. Init only needs to
 * touch instance once, which creates the component and lets Awake wire up every event.
 */
using CommonCode;
using JalmeDex;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Rendering;
using UnityEngine.UI;

namespace Season2 {
    /// <summary>
    /// 那种加技能的正面的部门类型 优先级比较低
    /// </summary>
    public class BossSkillDeptEffectListener  : AS2Lisenter<BossSkillDeptEffectListener> {

        /// <summary>
        /// Static guard, so Init does its work once per run even if it is called repeatedly.
        /// </summary>
        static bool _inited = false;

        bool _needRefresh = true;

        BossDeptDesign _deptDesign;

        public static void Init() {
            if (_inited) {
                return;
            }

            _inited = true;


            if (ABaseS2Listener.ban) {
                return;
            }

            // Reading instance creates the hidden host and component, and its Awake subscribes all
            // handlers; nothing else is needed here.
            if (instance == null) {
                return;
            }
        }

        /// <summary>
        /// Cached on first use; the design supplies the department name to match, the level
        /// calculation and the per-level skill tables.
        /// </summary>
        BossDeptDesign deptDesign {
            get {
                if (_deptDesign == null) {
                    _deptDesign = Season2Config.instance.GetDeptDesign<BossDeptDesign>();
                }
                return _deptDesign;
            }
        }

        /// <summary>
        /// These handlers ignore their arguments and only mark the table dirty, so a burst of
        /// changes costs one rebuild at the next boss spawn.
        /// </summary>
        void OnGoupDeptChange(int groupIndex) {
            _needRefresh = true;
        }

        void OnSwitchPage() {
            _needRefresh = true;
        }

        void OnDeptChange(int groupIndex,int deptIndex) {
            _needRefresh = true;
        }

        void OnMoneyChange() {
            _needRefresh = true;
        }

        protected override void Refresh() {
            _needRefresh = true;
        }

        /// <summary>
        /// Subscribes the boss-buff hook and every change event that can affect which departments
        /// or levels exist.
        /// </summary>
        protected override void OnAwake() {
            Game_Level.onAddLevelBuffEvent += AddRoleLevelBuff;

            _needRefresh = true;

            DeptDao.onMemberChangeEvent += OnDeptChange;
            DeptDao.onTrainingMemberChangeEvent += OnDeptChange;
            GroupDao.onGroupDeptChangeEvent += OnGoupDeptChange;
            DeptDao.onSetSkillDeptSkillIdEvent += OnDeptChange;

            Season2Dao.onAddMoneyEvent += OnMoneyChange;
            Season2Dao.onSwitchPageEvent += OnSwitchPage;
        }

        public class SkillDomain {
            public string skillName;
            public int lv;
        }

        /// <summary>
        /// Keyed by "s2_dept_" + design name + "_" + slot index, so departments sharing a slot
        /// index compete for one entry and only one skill per slot reaches the boss.
        /// </summary>
        Dictionary<string,SkillDomain> _skills = new Dictionary<string,SkillDomain>();
        List<string> _tempList = new List<string> ();

        const string KEY_PRE = "s2_dept_";

        /// <summary>
        /// Rebuilds _skills from scratch by walking every department in every group, keeping only
        /// departments whose name matches the design and that have members and a nonzero level.
        /// </summary>
        void RefreshSkills() {
            if (_needRefresh == false) {
                return;
            }
            _needRefresh = false;


            _skills.Clear();

            var groups = Season2Data.Data.groups;

            for (int i = 0; i < groups.Count; i++) {
                GroupEntity groupEntity = groups[i];
                var _depts = groupEntity.depts;

                for (int ii = 0; ii < _depts.Count; ii++) {
                    DeptEntity deptEntity = _depts[ii];
                    if (deptEntity.deptName.Equals(deptDesign.name) == false) {
                        continue;
                    }

                    if (deptEntity.members.Count == 0) {
                        continue;
                    }

                    float lv = deptDesign.CalExpLv(deptEntity);

                    // Only an exact zero is skipped; a level such as 0.5 truncates to 0 below and
                    // uses skillLvs[0].
                    if (lv == 0) {
                        continue;
                    }

                    int _lv = (int)lv;
                    int idx = 0;
                    // Departments with no pId add nothing; a pId that fails to parse falls back to
                    // slot 0.
                    if (CommonCode.Ex.isNull(deptEntity.pId) == false) {
                        try {
                            idx = int.Parse(deptEntity.pId);
                        } catch {
                            idx = 0;
                        }

                        // Levels above the table are clamped to its last row, e.g. level 7.4 with
                        // 4 rows becomes row 3.
                        if (_lv >= deptDesign.skillLvs.Length) {
                            _lv = deptDesign.skillLvs.Length - 1;
                        }

                        if (_lv < deptDesign.skillLvs.Length) {
                            ASkillsDeptDesign.SkillDeptLvData lvData = deptDesign.skillLvs[_lv];

                            if (idx < lvData.skills.Length) {
                                // The skill name is its asset path with the "pfb/skill/" folder
                                // prefix removed.
                                string skillName = lvData.skills[idx].rwAssetPath.Replace("pfb/skill/", "");
                                string fixKey = KEY_PRE + deptDesign.name + "_" + idx.ToString();
                                SkillDomain _domain;
                                // For a duplicate slot the higher level wins. Example: two
                                // departments with pId "1" at levels 2.7 and 4.2 with 4 rows give
                                // 2 and 3, so the entry ends at level 3 with that row's skill.
                                if (_skills.TryGetValue(fixKey, out _domain) == false) {
                                    _domain = new SkillDomain();
                                    _domain.skillName = skillName;
                                    _domain.lv = _lv;
                                    _skills[fixKey] = _domain;
                                    continue;
                                }
                                else {
                                    _domain = _skills[fixKey];
                                    if (_domain.lv < _lv) {
                                        _domain.lv = _lv;
                                        _domain.skillName = skillName;
                                    }
                                }

                            }

                        }
                    }

                }
            }

        }

        /// <summary>
        /// Only living enemy bosses are buffed; it returns early when Season 2 is banned, effects
        /// are banned or the player is missing.
        /// </summary>
        void AddRoleLevelBuff(Game_Role role) {
            if (Season2Data.ban) {
                return;
            }

            if (ABaseS2Listener.banEffect) {
                return;
            }

            if (role == null || !role.rIsAlive) { return; }

            Game_Role rPlayer = Game_Level.rwInst.rPlayer;
            if (rPlayer == null) { return; }
            // A role on the player's layer is on the player's side and is skipped.
            if (role.gameObject.layer == rPlayer.gameObject.layer) {
                return;
            }

            if (role.rwDropTpye != eRoleDropType.boss) {
                return;
            }

            RefreshSkills();

            List<Game_RoleSkill> skills = new List<Game_RoleSkill>();

            foreach (var item in _skills) {
                // Each key is first set with a null skill and then with the chosen name; the
                // returned skill object is collected for the UI list.
                role.SetPassiveOrSPSkill(item.Key, null, null);

                var skill = role.SetPassiveOrSPSkill(item.Key, item.Value.skillName, null);
                skills.Add(skill);
            }

            // The shared ghost_boss entry is replaced with this boss's skill list, or removed when
            // no skills apply.
            if (skills.Count > 0) {
                if (Game_GlbRtData.rwUIShowDict.ContainsKey(eExShowUIStatus.ghost_boss)) {
                    Game_GlbRtData.rwUIShowDict[eExShowUIStatus.ghost_boss] = skills;
                } else {
                    Game_GlbRtData.rwUIShowDict.Add(eExShowUIStatus.ghost_boss,skills);
                }
            }
            else {
                Game_GlbRtData.rwUIShowDict.Remove(eExShowUIStatus.ghost_boss);
            }

            role.DelayRefeshProperty();
        }

    }
}
