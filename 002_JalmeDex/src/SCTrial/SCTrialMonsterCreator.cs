/*
 * Spawns and tracks the monsters of one trial floor. OnRefreshFloor must run first: it reads the
 * floor's settings and rates, then seeds the random generator from the trial seed and floor to
 * pick a repeatable pool of melee and ranged prefabs. CreateOneWave spawns from that pool in
 * batches of five per frame. Normal monsters land on random grids away from the player, while
 * special ones cluster around one point and get extra buffs and an effect. Each spawn is tracked
 * until its death handler removes it and raises onMonDieEvent or onBossDieEvent. Stop kills
 * everything tracked.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using CommonCode;
using JalmeDex;
using Season2;

namespace SCTrial
{
    public class SCTrialMonsterCreator : Game_Cell
    {
        /// <summary>
        /// Set in Awake, so a later instance overwrites an earlier one.
        /// </summary>
        private static SCTrialMonsterCreator _instance;

        public static SCTrialMonsterCreator instance { get { return _instance; } }

        /// <summary>
        /// Each event passes the role and whether it was spawned as special; boss deaths always
        /// pass false.
        /// </summary>
        public Action<Game_Role, bool> onCreateMonEvent;
        public Action<Game_Role, bool> onMonDieEvent;
        public Action<Game_Role, bool> onBossDieEvent;

        private int _floor;
        private SCTrialFloorSetDomain _floorSet;
        private SCTrialMonPSetDomain _monPSet;
        private SCTrialMonPSetDomain _bossPSet;

        private float _eliteRate;
        private float _strengthRate;

        /// <summary>
        /// Scratch list for the prefab candidates of one category, cleared before each use.
        /// </summary>
        private List<RefGameObject> _tempList = new List<RefGameObject>();
        /// <summary>
        /// Spawn pool built by OnRefreshFloor; CreateOneMonster picks from it at random.
        /// </summary>
        private List<Game_Role> _monPreList = new List<Game_Role>();
        /// <summary>
        /// Live roles spawned here; entries are removed by their own death handlers.
        /// </summary>
        private List<Game_Role> _monsters = new List<Game_Role>();
        private List<Game_Role> _specialMons = new List<Game_Role>();

        public List<Game_Role> monsters { get { return _monsters; } }

        void Awake()
        {
            _instance = this;
        }

        public void Init(Data_Level data)
        {
        }

        /// <summary>
        /// Counts every non-null, alive, non-friendly role in GameRolesManager.rTeam_1, not just
        /// the roles spawned by this creator.
        /// </summary>
        public int GetMonsterCount()
        {
            int count = 0;
            foreach (var mon in GameRolesManager.rTeam_1)
            {
                if (mon == null) continue;
                if (!mon.rIsAlive) continue;
                if (mon.rIsFriendly) continue;

                count += 1;
            }
            return count;
        }

        public void OnRefreshFloor(int floor)
        {
            _floor = floor;
            _floorSet = SingletonConfig<SCTrialConfig>.instance.data.GetFloorSet(_floor);
            _monPSet = _floorSet.GetMonP(floor);
            _bossPSet = _floorSet.GetBossP(floor);
            _eliteRate = _floorSet.GetEliteRate(floor);
            _strengthRate = _floorSet.GetStrengthRate(floor);

            _monPreList.Clear();
            // Saves the global random state and reseeds with seed minus floor (seed 1000, floor 3
            // gives InitState(997)). The same trial and floor therefore always give the same pool,
            // and restoring the state afterwards leaves later random calls unaffected.
            var state = UnityEngine.Random.state;
            UnityEngine.Random.InitState(SCompet.SCData.Data.trialData.seed - _floor);
            // The integer Range excludes its upper bound, so the +1 makes y inclusive: x=2, y=3
            // yields 2 or 3.
            var type1Count = UnityEngine.Random.Range(_floorSet.meleeTypeCount.x, _floorSet.meleeTypeCount.y + 1);
            var type2Count = UnityEngine.Random.Range(_floorSet.longTypeCount.x, _floorSet.longTypeCount.y + 1);

            _tempList.Clear();
            foreach (var setDomain in SingletonConfig<SCTrialConfig>.instance.data.meleeMons)
            {
                // Both floor bounds are inclusive.
                if (setDomain.fromFloor <= _floor && setDomain.toFloor >= _floor)
                {
                    _tempList.Add(setDomain.mon);
                }
            }
            // Draws without replacement, so the pool never holds a prefab twice per category, and
            // it stops early when there are fewer candidates than type1Count.
            for (int i = 0; i < type1Count; i++)
            {
                if (_tempList.Count == 0) break;
                var index = UnityEngine.Random.Range(0, _tempList.Count);
                var mon = _tempList[index];
                _tempList.RemoveAt(index);
                _monPreList.Add(mon.loaded.GetComponent<Game_Role>());
            }


            _tempList.Clear();
            foreach (var setDomain in SingletonConfig<SCTrialConfig>.instance.data.longMons)
            {
                if (setDomain.fromFloor <= _floor && setDomain.toFloor >= _floor)
                {
                    _tempList.Add(setDomain.mon);
                }
            }
            for (int i = 0; i < type2Count; i++)
            {
                if (_tempList.Count == 0) break;
                var index = UnityEngine.Random.Range(0, _tempList.Count);
                var mon = _tempList[index];
                _tempList.RemoveAt(index);
                _monPreList.Add(mon.loaded.GetComponent<Game_Role>());
            }
            UnityEngine.Random.state = state;
            // With an empty pool, CreateOneMonster returns null for every spawn.
            if (_monPreList.Count == 0)
            {
                Debug.LogError("该楼层未找到需要刷的怪:" + _floor);
            }
        }

        /// <summary>
        /// Uses the same filter as GetMonsterCount but returns at the first match.
        /// </summary>
        public bool HasMonster()
        {
            foreach (var mon in GameRolesManager.rTeam_1)
            {
                if (mon == null) continue;
                if (!mon.rIsAlive) continue;
                if (mon.rIsFriendly) continue;

                return true;
            }
            return false;
        }

        public bool IsSpecialMon(Game_Role role)
        {
            return _specialMons.Contains(role);
        }

        /// <summary>
        /// 是否有特殊怪
        /// </summary>
        /// <returns></returns>
        public bool HasSpecialMonster()
        {
            // Walks backwards so RemoveAt does not skip entries, and prunes dead or destroyed
            // roles as a side effect.
            for (var i = _specialMons.Count - 1; i >= 0; i--)
            {
                var mon = _specialMons[i];
                if (mon == null || !mon.rIsAlive)
                {
                    _specialMons.RemoveAt(i);
                    continue;
                }

                return true;
            }
            return false;
        }

        /// <summary>
        /// 停止本波次
        /// </summary>
        public void Stop()
        {
            // Stops pending wave coroutines first, so no new monsters appear while the tracked
            // ones are killed.
            this.StopAllCoroutines();
            foreach (var mon in _monsters)
            {
                if (mon == null) continue;
                if (!mon.rIsAlive) continue;

                mon.getFData().setProp(eRolePropType.rtHp, 0f);
                mon.kill(Vector3.up);
                // Raises the kill event with no attacker and zero damage after forcing hp to 0.
                Game_Event.onRoleKilled(null, mon, 0f, eDamageType.anyType, null);
            }
            _monsters.Clear();
            GameRolesManager.killAllMon();
        }

        public Game_Role CreateOneBoss(Game_TileMap map)
        {
            // The boss is picked from the bosses whose floor range covers the current floor, using
            // the unseeded global random state.
            var bossList = new List<RefGameObject>();
            foreach (var setDomain in SingletonConfig<SCTrialConfig>.instance.data.bossList)
            {
                if (setDomain.fromFloor <= _floor && setDomain.toFloor >= _floor)
                {
                    bossList.Add(setDomain.mon);
                }
            }
            var index = UnityEngine.Random.Range(0, bossList.Count);
            var mon = bossList[index].loaded.GetComponent<Game_Role>();

            var minDis = SingletonConfig<SCTrialConfig>.instance.data.monDistance;
            // Places the boss on a grid farther than monDistance from the player when one exists.
            var pos = RandGetPos(map, minDis);

            Vector3 s_pos = pos.rCenterPos;
            s_pos = Game_ExFunc.fitOnTerrain(s_pos);
            var role = MonoBehaviour.Instantiate(mon, Const._objInitPos, Quaternion.identity);
            role.name = mon.name;
            role.transform.position = s_pos;
            // Spawned roles add no kill count and drop nothing.
            role.notAddKillCount = true;
            role.rwDropTpye = eRoleDropType.none;
            role.setLv(_bossPSet.lv, _bossPSet.quality, _bossPSet.exPower, _bossPSet.equipPower);
            role.initSkills(true);
            role.changeAni("", true, true);

            Game_Level.rwInst.addLevelBuff(role, true);
            Game_Level.rwInst.addLevelSkill(role, true);
            _monsters.Add(role);
            // On death the boss leaves the tracked list and raises onBossDieEvent.
            role.rEvtManager._onDead += (caster, skill) => {
                _monsters.Remove(role);
                onBossDieEvent?.Invoke(role, false);
            };
            Game_ExFunc.instFxMonEnter(role.rTrans.position);
            return role;
        }

        public void CreateOneWave(Game_TileMap map, int count, bool isSpecial, Action onFinish = null)
        {
            if (!isSpecial)
            {
                StartCoroutine(DoCreateNormalMonsters(map, count, onFinish));
                return;
            }
            StartCoroutine(DoCreateSpecialMonsters(map, count, onFinish));
        }

        private IEnumerator DoCreateNormalMonsters(Game_TileMap map, int count, Action onFinish)
        {
            // Each batch subtracts 5 and spawns five, so the total is rounded up to a multiple of
            // five: count 7 gives two batches and 10 monsters. A failed spawn is only logged, so
            // the rest of the wave and onFinish still run.
            while (count > 0)
            {
                count -= 5;
                for (int i = 0; i < 5; i++)
                {
                    try
                    {
                        CreateOneMonster(map, false);
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                    }
                }
                yield return null;
            }
            // With count 0 or less the loop is skipped, and onFinish fires as soon as the
            // coroutine starts.
            onFinish?.Invoke();
        }

        private IEnumerator DoCreateSpecialMonsters(Game_TileMap map, int count, Action onFinish)
        {
            // One centre is chosen per wave, and all special monsters of the wave are placed
            // around it.
            var minDis = SingletonConfig<SCTrialConfig>.instance.data.specialMonSet.monDistance;
            var pos = RandGetPos(map, minDis);

            Vector3 centerPos = pos.rCenterPos;
            centerPos = Game_ExFunc.fitOnTerrain(centerPos);

            while (count > 0)
            {
                count -= 5;
                for (int i = 0; i < 5; i++)
                {
                    try
                    {
                        Vector3 targetPos = GetSpecialMonPos(map, centerPos);
                        CreateOneMonster(targetPos, true);
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                    }
                }
                yield return null;
            }
            onFinish?.Invoke();
        }

        /// <summary>
        /// Tries up to 50 random points inside a circle of the given radius on the XZ plane,
        /// keeping the centre's height. It accepts the first grid that exists, is not blocked and
        /// is not tagged map_block, and falls back to the centre itself.
        /// </summary>
        private Vector3 GetSpecialMonPos(Game_TileMap map, Vector3 centerPos, float radius = 2f)
        {
            Vector3 pos = centerPos;
            int count = 0;
            while (true)
            {
                count++;
                if (count > 50)
                {
                    return centerPos;
                }

                Vector2 targetPos = (UnityEngine.Random.insideUnitCircle * radius);
                pos.x = centerPos.x + targetPos.x;
                pos.z = centerPos.z + targetPos.y;

                var grid = map.getGridByWordPos(pos);
                if (grid == null) continue;
                if (grid.isBlocked()) continue;
                if (grid.rwMisc != null && grid.rwMisc.tag == eTag.map_block.ToString()) continue;
                break;
            }
            return pos;
        }

        /// <summary>
        /// Without a level or player it returns any ground grid. Otherwise it collects usable grids
        /// whose squared distance from the player exceeds dis squared, which avoids a square root
        /// per grid. If none qualify, it falls back to a random ground grid regardless of distance.
        /// </summary>
        private Game_TileMap_Grid RandGetPos(Game_TileMap map, float dis)
        {
            if (Game_Level.rwInst == null || Game_Level.rwInst.rPlayer == null)
            {
                return map.randGetGroundGrid();
            }
            var playerPos = Game_Level.rwInst.rPlayer.transform.position;
            _mapGridsList.Clear();
            float disSqr = dis * dis;

            foreach (var grid in map.groundGrids)
            {
                if (grid == null) continue;
                if (grid.isBlocked()) continue;
                if (grid.rwMisc != null && grid.rwMisc.tag == eTag.map_block.ToString())
                {
                    continue;
                }
                if (Vector3.SqrMagnitude(grid.rCenterPos - playerPos) > disSqr)
                {
                    _mapGridsList.Add(grid);
                }
            }
            if (_mapGridsList.Count > 0)
            {
                var index = UnityEngine.Random.Range(0, _mapGridsList.Count);
                return _mapGridsList[index];
            }
            return map.randGetGroundGrid();
        }

        /// <summary>
        /// Reused buffer for RandGetPos, cleared on each call to avoid a new list per spawn.
        /// </summary>
        readonly List<Game_TileMap_Grid> _mapGridsList = new List<Game_TileMap_Grid>();

        private Game_Role CreateOneMonster(Game_TileMap map, bool isSpecial)
        {
            var minDis = SingletonConfig<SCTrialConfig>.instance.data.monDistance;
            var pos = RandGetPos(map, minDis);

            return CreateOneMonster(Game_ExFunc.fitOnTerrain(pos.rCenterPos, float.MinValue), isSpecial);
        }

        /// <summary>
        /// Returns null when there is no level or the pool is empty, so OnRefreshFloor must have
        /// filled the pool.
        /// </summary>
        public Game_Role CreateOneMonster(Vector3 pos, bool isSpecial)
        {
            if (Game_Level.rwInst == null)
            {
                return null;
            }
            if (_monPreList.Count == 0)
            {
                return null;
            }
            var mon = CommonCode.Ex.randGet(_monPreList);
            if (mon == null)
            {
                return null;
            }

            // Special monsters are always elite. Otherwise a first roll makes an elite with
            // _eliteRate, and a second, independent roll makes a strengthened one with
            // _strengthRate. The effective strengthen chance is therefore (1 - eliteRate) ×
            // strengthRate, for example 0.2 and 0.5 give 0.4.
            MonType monType = MonType.Normal;
            if (isSpecial)
            {
                monType = MonType.Elite;
            }
            else if (UnityEngine.Random.Range(0f, 1f) < _eliteRate)
            {
                monType = MonType.Elite;
            }
            else if (UnityEngine.Random.Range(0f, 1f) < _strengthRate)
            {
                monType = MonType.Strengthen;
            }
            var role = MonoBehaviour.Instantiate(mon, Const._objInitPos, Quaternion.identity);
            role.name = mon.name;
            role.transform.position = pos;
            role.notAddKillCount = true;
            role.rwDropTpye = eRoleDropType.none;
            role.rwMonType = monType;
            role.setLv(_monPSet.lv, _monPSet.quality, _monPSet.exPower, _monPSet.equipPower);
            role.initSkills(true);
            role.changeAni("", true, true);



            Game_Level.rwInst.addLevelBuff(role, true);
            Game_Level.rwInst.addLevelSkill(role, true);

            // Floor affix buffs are applied only when the current level is the trial level.
            var sclv = Game_Level.rwInst as Game_Level_SC_Trial;
            if (sclv != null)
            {
                sclv.affixController.AddMonBuff(role);
            }

            if (isSpecial)
            {
                var data = SingletonConfig<SCTrialConfig>.instance.data.specialMonSet;

                // Config entries whose prefab has a Game_RoleBuff are added as buffs; any other
                // prefab is set as a passive or special skill under its name. Unloaded entries are
                // skipped.
                foreach (var preObj in data.buffs)
                {
                    var obj = preObj.loaded;
                    if (obj == null) continue;
                    if (obj.GetComponent<Game_RoleBuff>() != null)
                    {
                        role.addBuff(obj, role);
                    }
                    else
                    {
                        var name = obj.name;
                        role.SetPassiveOrSPSkill(name, name);
                    }
                }

                _specialMons.Add(role);
                if (SingletonConfig<SCTrialConfig>.instance.specialMonEffect != null)
                {
                    // The effect is parented to the role at its local origin so it follows the
                    // monster.
                    var effObj = GameObject.Instantiate<GameObject>(SingletonConfig<SCTrialConfig>.instance.specialMonEffect, role.transform);
                    effObj.transform.localScale = Vector3.one;
                    effObj.transform.localPosition = Vector3.zero;
                }
            }

            _monsters.Add(role);
            // On death the role leaves both lists before onMonDieEvent fires, so listeners already
            // see it gone. Task handlers subscribe to this event through the level's monCreator.
            role.rEvtManager._onDead += (caster, skill) => {
                _specialMons.Remove(role);
                _monsters.Remove(role);
                onMonDieEvent?.Invoke(role, isSpecial);
            };
            Game_ExFunc.instFxMonEnter(role.rTrans.position);
            // Raised last, after level buffs, affixes and special buffs are applied.
            onCreateMonEvent?.Invoke(role, isSpecial);
            return role;
        }
    }

}
