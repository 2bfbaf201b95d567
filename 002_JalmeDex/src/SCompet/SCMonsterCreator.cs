/*
 * Spawns and tracks monsters for season competition levels. Init supplies the level data. Monsters
 * come from its monster packs, either as waves spread one per frame over random free ground cells,
 * or from a given prefab. Each spawned monster is added to a list that its own death handler
 * removes it from. Creation and death are reported through the two events. Extra skills from the
 * endless config are added by difficulty, monster type and floor, and excluded skills are skipped
 * or removed. Stop ends pending waves and kills every tracked monster.
 */
using CommonCode;
using JalmeDex;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace SCompet {
    /// <summary>
    /// 赛季竞赛怪物生成器
    /// </summary>
    public class SCMonsterCreator : Game_Cell {
        /// <summary>
        /// Set by Awake, so it points at the most recently awakened creator.
        /// </summary>
        static SCMonsterCreator _instance;
        public static SCMonsterCreator instance {
            get { return _instance; }
        }
        public Action<Game_Role> onCreateMonEvent;
        public Action<Game_Role> onMonDieEvent;
        Data_Level _dataLevel;
        public bool isOver = false;

        void Awake() {
            _instance = this;
        }
        public void Init(Data_Level data) {
            isOver = false;
            _dataLevel = data;
        }
        /// <summary>
        /// 是否还有怪物
        /// </summary>
        /// <returns></returns>
        public bool HasMonster() {
            // Counts any living non-friendly role on team 1, including roles this creator did not
            // spawn.
            var mRoles = GameRolesManager.rTeam_1;
            foreach (var mon in mRoles) {
                if (mon != null && mon.rIsAlive && !mon.rIsFriendly) {
                    return true;
                }
            }
            return false;
        }
        public void Stop() {
            StopAllCoroutines();
            foreach (var mr in _monsters) {
                if (mr != null && mr.rIsAlive) {
                    //将怪物的血设置成0,避免死掉触发触发效果
                    mr.getFData().setProp(eRolePropType.rtHp, 0, false);
                    mr.kill(Vector3.up, eKillType.normal);

                    // The kill is reported with no caster and zero damage.
                    Game_Event.onRoleKilled(null, mr, 0, eDamageType.anyType);
                }
            }
            // Clears the list after the loop, since removing entries inside the foreach would
            // break the enumeration.
            _monsters.Clear();
            GameRolesManager.killAllMon();
        }

        public void CreateOneWave(Game_TileMap map, int count) {
            StartCoroutine(DoCreateMonsters(map, count));
        }
        /// <summary>
        /// Spawns one monster per frame. A failure in one spawn is logged and the remaining spawns
        /// continue.
        /// </summary>
        IEnumerator DoCreateMonsters(Game_TileMap map, int count) {
            for (int i = 0; i < count; i++) {
                try {
                    CreateOneMonster(map);
                } catch (Exception e) {
                    Debug.LogException(e);
                }
                yield return null;
            }
        }
        /// <summary>
        /// 获取生成怪物的坐标
        /// </summary>
        Game_TileMap_Grid RandGetPos(Game_TileMap map, bool checkRole = false) {
            Game_TileMap_Grid grid = null;
            int testTime = 0;
            while (true) {
                testTime++;
                if (testTime > 150) {
                    break;
                }
                grid = map.randGetGroundGrid();
                if (grid != null) {
                    if (grid.isBlocked()) {
                        continue;
                    }
                    if (checkRole) {
                        if (grid.rwObj != null) {
                            if (grid.rwObj is Game_Role) {
                                continue;
                            }
                        }
                    }
                    if (grid.rwMisc != null && grid.rwMisc.tag == eTag.map_block.ToString()) {
                        continue;
                    }
                    break;
                }
            }
            if (grid == null) {
                grid = map.randGetGroundGrid();
            }
            return grid;
        }
        /// <summary>
        /// 生成一只怪物
        /// </summary>
        Game_Role CreateOneMonster(Game_TileMap map) {
            var grid = RandGetPos(map);

            return CreateOneMonster(grid.rCenterPos.fitOnTerrain());
        }

        public Game_Role CreateOneMonster(Vector3 pos) {
            if (Game_Level.rwInst == null) {
                return null;
            }

            // The elite roll comes first, and the strengthen roll happens only if it fails. With
            // an elite rate of 0.1 plus 0.05 from affixes and a strengthen rate of 0.2, the
            // chances are 0.15 elite, 0.85 × 0.2 = 0.17 strengthened and 0.68 normal.
            float eliteRate = _dataLevel._eliteRate;
            eliteRate += SCAffixController.instance.eliteRateAdd;
            float strengthenRate = _dataLevel._strengthenRate;

            Data_Level_MonPack[] monlist = _dataLevel._monList;
            if (monlist == null || monlist.Length == 0) {
                return null;
            }
            Data_Level_MonPack enpack = monlist.randGet(null);
            if (enpack == null) {
                return null;
            }
            Data_Level_MonCfg monCfg = enpack.randChoose();
            var refMon = monCfg._monRef;
            var sourceMon = refMon.loaded;
            if (sourceMon == null) {
                return null;
            }
            MonType monType = MonType.Normal;
            if (UnityEngine.Random.Range(0f, 1f) < eliteRate) {
                monType = MonType.Elite;
            } else if (UnityEngine.Random.Range(0f, 1f) < strengthenRate) {
                monType = MonType.Strengthen;
            }
            // Created at the shared initial position and then moved to the target.
            GameObject objMon = GameObject.Instantiate(sourceMon, Const._objInitPos, Quaternion.identity);
            objMon.name = sourceMon.name;
            Game_Role mon = objMon.GetComponent<Game_Role>();
            mon.transform.position = pos;
            // Spawned monsters add nothing to the kill count and drop nothing.
            mon.notAddKillCount = true;
            mon.rwDropTpye = eRoleDropType.none;
            mon.rwMonType = monType;
            mon.setLv(monCfg._lv, monCfg._quality, monCfg._exPower, monCfg._equipPower);
            mon.initSkills(true);
            mon.changeAni("", true, true);
            Game_Level.rwInst.addLevelBuff(mon, true);
            Game_Level.rwInst.addLevelSkill(mon, true);
            _monsters.Add(mon);
            // Keeps the tracked list in step with deaths, so Stop only handles monsters that are
            // still alive.
            mon.rEvtManager._onDead += (caster, skill) => {
                _monsters.Remove(mon);
                onMonDieEvent?.Invoke(mon);
            };
            Game_ExFunc.instFxMonEnter(mon.rTrans.position);

            // Listeners run before the extra skills are added.
            onCreateMonEvent?.Invoke(mon);
            AddExtraSkills(mon);
            return mon;
        }

        /// <summary>
        /// Acts only on elites. Each excluded skill is logged when present before removal, and
        /// logged as an error if it is still present afterwards.
        /// </summary>
        public void DoEliteRole(Game_Role role) {
            if (role != null && role.rwMonType == MonType.Elite) {
                //删除不支持的技能
                foreach (var skillName in SCEndlessConfig.instance.data._excludeEliteSkills) {
                    if (!string.IsNullOrEmpty(skillName) && role.rRtPassiveSkills != null) {
                        if (role.rRtPassiveSkills.ContainsKey(skillName)) {
                            Debug.LogError(role.name + ":" + skillName);
                        }
                        role.SetPassiveOrSPSkill(skillName, null);
                        if (role.rRtPassiveSkills.ContainsKey(skillName)) {
                            Debug.LogError("删除失败:" + role.name + "," + skillName);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The prefab fixes the monster, while level, quality and power come from a random config
        /// of the level's monster list. The position avoids cells that already hold a role. With
        /// fix, the cell records this monster so later role-checked draws skip it. The monster type
        /// is not assigned here, so it keeps whatever the prefab has.
        /// </summary>
        public Game_Role CreateMonByPre(Game_TileMap map, Game_Role monPre, bool fix = true, eRoleType roleType = eRoleType.mon) {
            if (Game_Level.rwInst == null) {
                return null;
            }
            Data_Level_MonPack enpack = _dataLevel._monList.randGet(null);
            Data_Level_MonCfg monCfg = enpack.randChoose();

            var grid = RandGetPos(map, true);
            GameObject objMon = GameObject.Instantiate(monPre.gameObject, Const._objInitPos, Quaternion.identity);
            objMon.name = monPre.name;
            Game_Role mon = objMon.GetComponent<Game_Role>();
            // The role type is applied only when it differs from mon, the default, so a plain
            // monster keeps the prefab's type.
            if (roleType != eRoleType.mon) {
                mon._misc._roleType = roleType;
            }
            mon.rwDropTpye = eRoleDropType.none;
            mon.setLv(monCfg._lv, monCfg._quality, monCfg._exPower, monCfg._equipPower);
            mon.initSkills(true);
            mon.changeAni("", true, true);
            Game_Level.rwInst.addLevelBuff(mon, true);
            Game_Level.rwInst.addLevelSkill(mon, true);
            mon.transform.position = grid.rCenterPos.fitOnTerrain();
            _monsters.Add(mon);
            if (fix) {
                grid.rwObj = mon;
            }
            mon.rEvtManager._onDead += (caster, skill) => {
                _monsters.Remove(mon);
                onMonDieEvent?.Invoke(mon);
            };
            onCreateMonEvent?.Invoke(mon);
            AddExtraSkills(mon);
            DeleteExcludeSkill(mon);
            return mon;
        }

        /// <summary>
        /// Configured skills that are not loaded or are on the excluded list are skipped. Each
        /// remaining skill is first set to null and then set under its own prefab name.
        /// </summary>
        void AddExtraSkills(Game_Role mon) {
            List<RefGameObject>[] skillsList = SCEndlessConfig.instance.monSkills.GetMonSkills(SCBattleManager.difficultyMode, mon.rwMonType, SCEndlessBHandler.nowFloor);
            if (skillsList != null) {
                foreach (List<RefGameObject> skillRefs in skillsList) {
                    foreach (var refSkill in skillRefs) {
                        var skillPre = refSkill.loaded;
                        if (skillPre == null) {
                            continue;
                        }
                        string skillName = skillPre.name;
                        if (SCEndlessConfig.instance.data._excludeEliteSkills.Contains(skillName)) {
                            continue;
                        }
                        mon.SetPassiveOrSPSkill(skillName, null);
                        mon.SetPassiveOrSPSkill(skillName, skillName);

                    }
                }
            }
        }
        /// <summary>
        /// Elite and strengthened monsters lose every excluded passive skill. Empty names are
        /// skipped.
        /// </summary>
        void DeleteExcludeSkill(Game_Role role) {
            if (role != null) {
                if (role.rwMonType == MonType.Elite ||
                    role.rwMonType == MonType.Strengthen) {
                    //删除不支持的技能
                    foreach (var skillName in SCEndlessConfig.instance.data._excludeEliteSkills) {
                        if (!string.IsNullOrEmpty(skillName) && role.rRtPassiveSkills != null) {
                            role.SetPassiveOrSPSkill(skillName, null);
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Living monsters spawned by this creator. Entries are removed by each monster's death
        /// handler and cleared by Stop.
        /// </summary>
        List<Game_Role> _monsters = new List<Game_Role>();
    }
}
