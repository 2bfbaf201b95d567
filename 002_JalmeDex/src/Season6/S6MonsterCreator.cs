/*
 * Spawns and tracks the monsters, ore roles and tower of a Season 6 room, and turns their hits and
 * deaths into ore added to S6BattleManager.instance.oreCount, with fly effects and a UI refresh.
 * Init must run before any creation method, because it sets the level data, floor config and level
 * bonus that every spawn reads. It also resets most affix state, so ApplyAffix calls that should
 * last have to come after Init; the replace list and buff-limit affixes are not reset by it. Every
 * created role goes into _monsters and removes itself on its own death event. Ore roles and the
 * tower register this object as a cell, so their hits arrive through onMsg, and the effects
 * collected per target are flown to the UI when that target dies.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using CommonCode;
using JalmeDex;
using Season2;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Season6
{
    public class S6MonsterCreator : Game_Cell
    {
        /// <summary>
        /// Must be assigned before any creation method runs, since spawning reads its buff
        /// controller, take-ore counters and take-ore affixes.
        /// </summary>
        [NonSerialized]
        public Game_Level_S6 s6Lv;

        private Data_Level      _dataLevel;
        private S6MapDataLevel _floorLv;
        /// <summary>
        /// Additive fraction on ore from ore role and tower deaths: 0.5 turns a roll of 4 into 4 *
        /// 1.5 = 6.
        /// </summary>
        private float           _dropOreAddMul;
        private bool            _allStrenthMon;
        /// <summary>
        /// Scales the level's elite rate by (1 + value) in CreateOneMonster.
        /// </summary>
        private float           _eliteRateAddMul;

        /// <summary>
        /// Added to each config level on spawn; computed once per Init from the floor depth.
        /// </summary>
        private int _monLvAdd;
        public int  monLvAdd => _monLvAdd;

        /// <summary>
        /// Every role created here; each one's _onDead handler removes it, and attached take-ore
        /// monsters are removed when their ore target dies.
        /// </summary>
        private List<Game_Role> _monsters            = new List<Game_Role>();
        private List<S6SpMonAffix> _spMonAffixes     = new List<S6SpMonAffix>();
        /// <summary>
        /// When non-empty, CreateOneMonster takes its prefab from here, but the level and quality
        /// still come from the normal config roll.
        /// </summary>
        private Data_Level_MonPack[] _monReplaceList = new Data_Level_MonPack[0];
        private List<S6AddBuffLimitAffix> _addBuffLimitAffixes = new List<S6AddBuffLimitAffix>();

        private eRoleType _oreRoleType;

        /// <summary>
        /// Fly effects dropped by hits, keyed by the GameObject instance ID of the hit ore role or
        /// tower, and held until that target dies.
        /// </summary>
        private Dictionary<int, List<S6OreFlyEffect>> _oreFlyEffects = new Dictionary<int, List<S6OreFlyEffect>>();

        /// <summary>
        /// While true, ore role and tower deaths grant no ore and launch no effects.
        /// </summary>
        public bool isOver;

        /// <summary>
        /// Dispatches on the affix's runtime type. Elite and ore bonuses accumulate,
        /// special-monster and buff-limit affixes are appended, and any other affix type is
        /// ignored.
        /// </summary>
        public void ApplyAffix(AS6Affix affix)
        {
            if (affix is S6AllStrengthMonAffix)
            {
                _allStrenthMon = true;
            }
            else if (affix is S6EliteRateUpAffix eliteRateUpAffix)
            {
                _eliteRateAddMul += eliteRateUpAffix.addMul; //改成累加
            }
            else if (affix is S6SpMonAffix spMonAffix)
            {
                _spMonAffixes.Add(spMonAffix);
            }
            else if (affix is S6OreDropAddAffix oreDropAddAffix)
            {
                _dropOreAddMul += oreDropAddAffix.addMul;
            }
            else if (affix is S6ReplaceMonList replaceMonList)
            {
                // Overwrites any earlier replace list, so only the latest one applies.
                _monReplaceList = replaceMonList.monList;
            }
            else if (affix is S6AddBuffLimitAffix addBuffLimitAffix)
            {
                _addBuffLimitAffixes.Add(addBuffLimitAffix);
            }
        }

        public void Init(Data_Level data, Vector2Int pos)
        {
            _oreFlyEffects.Clear();
            _spMonAffixes.Clear();
            _dropOreAddMul = 0f;
            isOver = false;
            _eliteRateAddMul = 0f;
            _allStrenthMon = false;
            _dataLevel = data;
            _floorLv   = SingletonConfig<S6Config>.instance.GetDateLevel(pos.y);
            int perDepth = _floorLv._monLvAddPerDepth;
            // Guards the division below against a zero or negative config value.
            if (perDepth <= 0) {
                perDepth = 1;
            }
            _monLvAdd =  (pos.y + 1 - _floorLv._floor) / perDepth;

            _monsters.Clear();
            // Any ore type other than Ore1 to Ore3 falls through to the fourth ore role type.
            switch (S6BattleManager.instance.data.oreType) {
            case S6OreType.Ore1:
                _oreRoleType = eRoleType.s6Ore1;
                break;
            case S6OreType.Ore2:
                _oreRoleType = eRoleType.s6Ore2;
                break;
            case S6OreType.Ore3:
                _oreRoleType = eRoleType.s6Ore3;
                break;
            default:
                _oreRoleType = eRoleType.s6Ore4;
                break;
            }

            //补偿矿石掉落
            if (S6Data.Data.cpNum2 > 0)
            {
                _dropOreAddMul += SingletonConfig<S6Config>.instance.data.compentsateOreRate;
            } 

            //加成矿石掉落
            if (S6Data.Data.mineBoosterIapNum > 0)
            {
                // Both bonuses add onto the same multiplier, so having compensation and a booster
                // stacks them.
                _dropOreAddMul += MineBoosterIapConfig.Data._upgradeOre;
            }
        }

        /// <summary>
        /// 有任何非友方的战斗单位
        /// </summary>
        public bool HasMonster()
        {
            // Scans the global team list rather than _monsters, so living non-friendly roles not
            // created here also count. Null and dead entries are skipped.
            foreach (var role in GameRolesManager.rTeam_1)
            {
                if(role == null) continue;
                if(!role.rIsAlive) continue;
                if(role.rIsFriendly) continue;
                return true;
            }

            return false;
        }
        
        /// <summary>
        /// 强制杀死怪物
        /// </summary>
        public void Stop()
        {
            // Stopping coroutines first keeps a wave that is still spawning from adding monsters
            // after the list is cleared.
            StopAllCoroutines();
            foreach (var role in _monsters)
            {
                if (role != null && role.rIsAlive)
                {
                    // HP is zeroed before kill so death handlers see a dead role. The handlers that
                    // remove a role from _monsters run on _onDead, which kill does not raise.
                    role.getFData().setProp(eRolePropType.rtHp, 0f);
                    role.kill(Vector3.up);
                    // Raised by hand with a null killer for each monster this creator still
                    // tracks.
                    Game_Event.onRoleKilled(null, role);
                }
            }
            _monsters.Clear();
            // Also clears monsters this creator does not track.
            GameRolesManager.killAllMon();
        }

        #region Tower function
        /// <summary>
        /// Spawns the tower through CreateMonByPre with its grid marked as occupied, then moves it
        /// to the grid given by S6BattleManager.GetTowerGridPos. Any exception is logged, and the
        /// tower and callback are then skipped.
        /// </summary>
        public void CreateTower(Game_TileMap map, S6Tower towerPre, Action<Game_Role> onCreateTower = null)
        {
            if (towerPre != null)
            {
                Game_Role monPre = towerPre.GetComponent<Game_Role>();
                if (monPre != null) {
                    try
                    {
                        var owner = CreateMonByPre(map, monPre, true, eRoleType.s6Tower);
                        if (owner != null)
                        {
                            s6Lv.buffController.AddTowerBuff(owner);
                            var ore = owner.GetComponent<S6Tower>();
                            ore.Init(S6BattleManager.instance.data.pos ,S6BattleManager.instance.data.oreType, map);
                            Game_TileMap_Grid grid = S6BattleManager.GetTowerGridPos(map);
                            owner.transform.position = grid.rCenterPos.fitOnTerrain();
                            // The tower's death pays the tower reward through OnTowerDie.
                            owner.rEvtManager._onDead += (role, fSkillStruct) => { OnTowerDie(ore); };
                            // Registers this creator as a cell on the tower, which is how its hits
                            // reach onMsg.
                            owner.addCell(this);
                            if (onCreateTower != null)
                            {
                                onCreateTower(owner);
                            }
                        }
        
                    }catch (Exception e)
                    {
                        Debug.LogException(e);
                    }
                }
            }
        }

        #endregion

        #region Ore function
        /// <summary>
        /// The ore prefab is looked up by the ore type's integer value. If it is not loaded,
        /// nothing is spawned. Each role is placed by RandOrePos and marks its grid, so later ore
        /// roles avoid it. A failure is logged, and the loop goes on to the next role.
        /// </summary>
        public void CreateOreRoles(Game_TileMap map, int count, Action<Game_Role> onCreateOre = null)
        {
            int oreType = (int)S6BattleManager.instance.data.oreType;
            var oreRolePfb = SingletonConfig<S6Config>.instance.oreRoles[oreType];
            if (oreRolePfb != null && oreRolePfb.loaded != null) {
                Game_Role monPre = oreRolePfb.loaded.GetComponent<Game_Role>();
                if (monPre != null) {
                    for (int i = 0; i < count; i++) {
                        try
                        {
                            var owner = CreateMonByPre(map, monPre, true, _oreRoleType, isOre: true);
                            if (owner != null)
                            {
                                s6Lv.buffController.AddOreBuff(owner);
                                var ore = owner.GetComponent<S6OreRole>();
                                ore.Init(S6BattleManager.instance.data.pos, S6BattleManager.instance.data.oreType);
                                // Each ore role's death pays the ore reward and flies its
                                // collected effects.
                                owner.rEvtManager._onDead += (role, fSkillStruct) => { OnOreRoleDie(ore); };
                                owner.addCell(this);
                                if (onCreateOre != null)
                                {
                                    onCreateOre(owner);
                                }
                            }
        
                        }catch (Exception e)
                        {
                            Debug.LogException(e);
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// Only "msg_on_hit" is handled; "msg_generic" is the fallback when index 0 is absent.
        /// Element 2 is taken as the hit role. Every message returns null.
        /// </summary>
        public override object onMsg(params object[] rawData)
        {
            if (CommonCode.Ex.getVal<string>(rawData, 0, "msg_generic") == "msg_on_hit") {
                var hitTarget = (Game_Role)rawData[2];
                OnOreOrTowerGetHurt(hitTarget);
            }
            return null;
        }

        /// <summary>
        /// Keeps one effect list per target, created on its first hit, and caps it at 20 pending
        /// effects no matter how many hits land.
        /// </summary>
        private void OnOreOrTowerGetHurt(Game_Role role)
        {
            if (role == null || !role.rIsAlive) return; 
            var instanceId = role.gameObject.GetInstanceID();
            if (!_oreFlyEffects.TryGetValue(instanceId, out var flyEffects)) {
                flyEffects = new List<S6OreFlyEffect>();
                _oreFlyEffects[instanceId] = flyEffects;
            }
            
            //特效生成太多了
            if (flyEffects.Count < 20) {
                var flyEffect = S6OreFlyEffectPool.instance.CreateEffect();
                flyEffect.transform.SetParent(transform);
                flyEffect.ShowAs(S6BattleManager.instance.data.oreType);
                // Ore roles pass 1 as DropAt's second argument; any other target, such as the
                // tower, passes 2.
                if (role.GetComponent<S6OreRole>() != null) {
                    flyEffect.DropAt(role.transform.position, 1f);
                } else {
                    flyEffect.DropAt(role.transform.position, 2);
                }
                flyEffects.Add(flyEffect);
            }
        }

        /// <summary>
        /// Rolls an inclusive range, because Random.Range with int bounds excludes the maximum.
        /// Example: _oreRoleReward (3, 5) rolls 4; with _dropOreAddMul 0.5 and a running activity
        /// adding 0.5, that gives 4 * 2 = 8, and then the Season 7 bonus computed from 8 is added.
        /// The int cast truncates, so 3 * 1.5 gives 4.
        /// </summary>
        private void OnOreRoleDie(S6OreRole oreRole)
        {
            if (isOver)
            {
                return ;
            }
            s6Lv.OnKillOreRole();
            Vector2Int pos = _floorLv._oreRoleReward;
            var oreCount = Random.Range(pos.x, pos.y + 1);

            //双爆活动
            var dropOrePctMul = _dropOreAddMul;
            if (Vals_GameActivity.Inst.rS6OreRateCfg.rIsStartingActivity)
            {
                dropOrePctMul = _dropOreAddMul + Vals_GameActivity.Inst.rS6OreRateCfg._addMul;
            }
            
            oreCount = (int) (oreCount * (1 + dropOrePctMul));

            oreCount += Season7.S7BuffDao.GetS6OreCountAdd(oreCount);

            S6BattleManager.instance.oreCount += oreCount;
            // The counter is updated at once, but the UI shows it half a second later.
            CommonCode.Ex.fixedDelayCall(this, 0.5f, () =>
            {
                S6BattleUI.instance.ShowOreCount(S6BattleManager.instance.oreCount);
            });
            int instanceId = oreRole.gameObject.GetInstanceID();
            FlyOreEffects(instanceId, oreRole.transform.position);
        }


        /// <summary>
        /// Same reward path as OnOreRoleDie, but it rolls _towerReward. It also counts through
        /// s6Lv.OnKillOreRole.
        /// </summary>
        private void OnTowerDie(S6Tower oreTower)
        {
            if (isOver)
            {
                return ;
            }
            s6Lv.OnKillOreRole();
            Vector2Int pos = _floorLv._towerReward;
            var oreCount = Random.Range(pos.x, pos.y + 1);

            //双爆活动
            var dropOrePctMul = _dropOreAddMul;
            if (Vals_GameActivity.Inst.rS6OreRateCfg.rIsStartingActivity)
            {
                dropOrePctMul = _dropOreAddMul + Vals_GameActivity.Inst.rS6OreRateCfg._addMul;
            }
            
            oreCount = (int) (oreCount * (1 + dropOrePctMul));

            oreCount += Season7.S7BuffDao.GetS6OreCountAdd(oreCount);

            S6BattleManager.instance.oreCount += oreCount;
            CommonCode.Ex.fixedDelayCall(this, 0.5f, () =>
            {
                S6BattleUI.instance.ShowOreCount(S6BattleManager.instance.oreCount);
            });
            int instanceId = oreTower.gameObject.GetInstanceID();
            FlyOreEffects(instanceId, oreTower.transform.position);
        }

        /// <summary>
        /// Flies every effect that hits dropped on this target, then drops new ones at pos until
        /// the total reaches 10. Example: 3 pending effects produce 7 new ones; 12 or more produce
        /// none. Removing the key frees the per-target list.
        /// </summary>
        private void FlyOreEffects(int key, Vector3 pos)
        {
            int existEffects = 0;
            if (_oreFlyEffects.TryGetValue(key, out var lstEffects)) {
                existEffects = lstEffects.Count;
                foreach (var flyEffect in lstEffects) {
                    flyEffect.Fly(() => {
                        S6BattleUI.instance.ShowOreCount(S6BattleManager.instance.oreCount);
                        JalmeDex.Ex.fmod_play("", "event:/s6/dig_battle_ore_collect");
                    });
                }
                _oreFlyEffects.Remove(key);
            }

            for (int i = existEffects; i < 10; i++) {
                var flyEffect = S6OreFlyEffectPool.instance.CreateEffect();
                flyEffect.transform.SetParent(transform);
                flyEffect.ShowAs(S6BattleManager.instance.data.oreType);
                flyEffect.DropAt(pos, 1, () => {
                    flyEffect.Fly(() => {
                        S6BattleUI.instance.ShowOreCount(S6BattleManager.instance.oreCount);
                        JalmeDex.Ex.fmod_play("", "event:/s6/dig_battle_ore_collect");
                    });
                });
            }
        }

        #endregion
        
        #region 金块怪
        /// <summary>
        /// Pays a take-ore monster's death from the ore-role reward range. Only the activity bonus
        /// applies: _dropOreAddMul and the Season 7 bonus do not. A single effect is flown.
        /// </summary>
        private void OnTakeOreMonDie(Vector3 pos)
        {
            Vector2Int oreCountRange = _floorLv._oreRoleReward;
            int numOre = Random.Range(oreCountRange.x, oreCountRange.y + 1);

            float dropOrePctMul = 0f;
            if (Vals_GameActivity.Inst.rS6OreRateCfg.rIsStartingActivity)
            {
                dropOrePctMul = Vals_GameActivity.Inst.rS6OreRateCfg._addMul;
            }
            numOre = (int) (numOre * (1 + dropOrePctMul));

            S6BattleManager.instance.oreCount += numOre;

            S6OreFlyEffect flyEffect = S6OreFlyEffectPool.instance.CreateEffect();
            flyEffect.transform.SetParent(transform);
            flyEffect.ShowAs(S6BattleManager.instance.data.oreType);
            flyEffect.Fly(() => {
                S6BattleUI.instance.ShowOreCount(S6BattleManager.instance.oreCount);
                JalmeDex.Ex.fmod_play("", "event:/s6/dig_battle_ore_collect");
            });
        }

        /// <summary>
        /// Each hit this monster lands moves up to 2 ore from its stock to the total. A stock of 5
        /// pays 2, 2, then 1, and after that nothing.
        /// </summary>
        private void OnTakeOreMonOnHit(S6RoleTakeOre oreMon)
        {
            if (oreMon._curTakeCount <= 0) {
                return;
            }
            Vector2Int oreCountRange = _floorLv._oreRoleReward;
            int oreCount = 2;
            oreCount = CommonCode.Ex.min(oreMon._curTakeCount, oreCount);
            oreMon._curTakeCount -= oreCount;


            S6BattleManager.instance.oreCount += oreCount;

            S6OreFlyEffect flyEffect = S6OreFlyEffectPool.instance.CreateEffect();
            flyEffect.transform.SetParent(transform);
            flyEffect.ShowAs(S6BattleManager.instance.data.oreType);
            flyEffect.Fly(() => {
                S6BattleUI.instance.ShowOreCount(S6BattleManager.instance.oreCount);
                JalmeDex.Ex.fmod_play("", "event:/s6/dig_battle_ore_collect");
            });
        }

        /// <summary>
        /// Each time this monster is hit, 1 ore moves from its stock to the total.
        /// </summary>
        private void OnTakeOreMonByHit(S6RoleTakeOre oreMon)
        {
            if (oreMon._curTakeCount <= 0) {
                return;
            }
            Vector2Int oreCountRange = _floorLv._oreRoleReward;
            int oreCount = 1;
            oreCount = CommonCode.Ex.min(oreMon._curTakeCount, oreCount);
            oreMon._curTakeCount -= oreCount;


            S6BattleManager.instance.oreCount += oreCount;

            S6OreFlyEffect flyEffect = S6OreFlyEffectPool.instance.CreateEffect();
            flyEffect.transform.SetParent(transform);
            flyEffect.ShowAs(S6BattleManager.instance.data.oreType);
            flyEffect.Fly(() => {
                S6BattleUI.instance.ShowOreCount(S6BattleManager.instance.oreCount);
                JalmeDex.Ex.fmod_play("", "event:/s6/dig_battle_ore_collect");
            });
            // oreMon sits on the monster's own GameObject, so this calls safeDestory on the
            // monster itself once its stock is used up.
            if (oreMon._curTakeCount < 1) {
                oreMon.gameObject.safeDestory();
            }
        }

        #endregion

        #region Monster function
        /// <summary>
        /// Runs as a coroutine so regular monsters spawn one per frame; Stop cancels any wave still
        /// running. The tower overload below ignores its tower argument.
        /// </summary>
        public void CreateOneWave(Game_TileMap map, int count, bool checkSp)
        {
            StartCoroutine(DoCreateMonsters(map, count, checkSp));
        }

        public void CreateOneWave(Game_TileMap map, S6Tower tower, int count, bool checkSp)
        {
            StartCoroutine(DoCreateMonsters(map, count, checkSp));
        }

        /// <summary>
        /// Special monsters from each affix are rolled and spawned at once, then buff-limit
        /// monsters, then the remaining count one per frame. An exception is logged, and only that
        /// spawn is skipped.
        /// </summary>
        private IEnumerator DoCreateMonsters(Game_TileMap map, int count, bool checkSp)
        {
            if (checkSp) {
                foreach (var spMonAffix in _spMonAffixes) {
                    // Each affix rolls on its own; a rate of 0.3 spawns its group 30% of the time.
                    // The count range includes its maximum.
                    if (Random.Range(0f, 1f) < spMonAffix.rate) {
                        int spMonCount = Random.Range(spMonAffix.count.x, spMonAffix.count.y + 1);
                        for (int i = 0; i < spMonCount; ++i) {
                            GameObject pfb = spMonAffix.monList.randGet().loaded;
                            if (pfb != null) {
                                Game_Role monPre = pfb.GetComponent<Game_Role>();
                                if (monPre != null) {
                                    try
                                    {
                                        // Spawned on a grid free of roles but without marking it,
                                        // and tagged elite after creation.
                                        var owner = CreateMonByPre(map, monPre, false);
                                        if (owner != null)
                                        {
                                            owner.rwDropTpye = eRoleDropType.elite;
                                            owner.rwMonType  = MonType.Elite;
                                        }
                                    }catch (Exception e)
                                    {
                                        Debug.LogException(e);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            if(_addBuffLimitAffixes.Count > 0){
                // Buff-limit monsters count toward the wave: count 10 with one affix of max 3
                // gives 3 buffed and 7 plain. If they exceed count, the loop below spawns none.
                count -= genLimitBuffMon(map);
            }
            for (int i = 0; i < count; ++i) {
                try
                {
                    CreateOneMonster(map);
                }catch (Exception e)
                {
                    Debug.LogException(e);
                }
                yield return null;
            }
        }

        /// <summary>
        /// Spawns getMaxCount monsters per affix and gives each the affix buff, with the monster as
        /// its own caster. The return value counts only iterations that did not throw.
        /// </summary>
        private int genLimitBuffMon(Game_TileMap map)
        {
            int resCount = 0;
            foreach (var affix in _addBuffLimitAffixes)
            {
                var maxCount = affix.getMaxCount();
                for (int i = 0; i < maxCount; i++)
                {
                    try
                    {
                        var mon = CreateOneMonster(map);
                        if (affix.buffPfb.loaded){
                            mon.addBuff(affix.buffPfb.loaded, mon);
                        }
                        resCount++;
                    }catch (Exception e)
                    {
                        Debug.LogException(e);
                    }
                }
            }
            return resCount;
        }
        

        /// <summary>
        /// 不重复随机矿怪生成位置
        /// </summary>
        private Game_TileMap_Grid RandOrePos(Game_TileMap map)
        {
            Game_TileMap_Grid tileGrid = null;
            Game_TileMap_Grid enterGrid = null;
            Game_TileMap_Grid outGrid = null;
            
            if (map.rwEnterBridge != null) {
                enterGrid = map.rwEnterBridge.rDest;
            }
            if (map.rwExitBridge != null) {
                outGrid = map.rwExitBridge.rSrc;
            }
            tileGrid = ComBattleUtil.RandWalkableGridPos(map, (node) =>
            {
                if (node.isBlocked() || node == enterGrid || node == outGrid) {
                    return false;
                }
                if (node.rwObj != null && node.rwObj is Game_Role) {
                    return false;
                }
                if(node.rwMisc != null) {
                    if (node.rwMisc.tag == eTag.map_block.ToString()) {
                        return false;
                    }
                }
                return true;
            });
            
            if (tileGrid == null)
            {
                tileGrid = map.randGetGroundGrid();
            }
            return tileGrid;
        }

        /// <summary>
        /// 随机生成怪物位置
        /// </summary>
        private Game_TileMap_Grid RandGetPos(Game_TileMap map, bool checkRole = false)
        {
            Game_TileMap_Grid tileGrid = null;

            int maxTimes = 0; //最多重试N次
            while (true) {
                maxTimes++;
                if (maxTimes > 150) {
                    break;
                }
                tileGrid =  map.randGetGroundGrid();
                if (tileGrid == null) continue;
                if (tileGrid.isBlocked()) continue;
                //防止重复坑位
                if (checkRole && tileGrid.rwObj != null)
                {
                    if (tileGrid.rwObj is Game_Role)
                    {
                        continue;
                    }
                }

                if (tileGrid.rwMisc != null)
                {
                    if (tileGrid.rwMisc.tag == eTag.map_block.ToString()) continue;
                }
                break;
            }
            if (tileGrid == null)
            {
                tileGrid = map.randGetGroundGrid();
            }
            return tileGrid;
        }

        private Game_Role CreateOneMonster(Game_TileMap map)
        {
            // Passes checkRole false, so regular monsters may land on grids that already hold a
            // role, and the grid is not marked.
            var tileGrid = RandGetPos(map, false);
            return CreateOneMonster(tileGrid.rCenterPos.fitOnTerrain());
        }

        /// <summary>
        /// Builds one regular monster. It returns null when there is no active level, no monster
        /// list, a null pack or an unloaded prefab. It may turn the monster into an ore-carrying
        /// one, which in the attach case is hidden and tied to the nearest ore role or tower.
        /// </summary>
        public Game_Role CreateOneMonster(Vector3 pos)
        {
            if(Game_Level.rwInst == null) 
                return null;
            
            float eliteRate = _dataLevel._eliteRate;
            float strenthRate = _dataLevel._strengthenRate;
            var monList = _dataLevel._monList;
          
            if (_allStrenthMon)
            {
                strenthRate = 1;
            }

            // Example: _eliteRate 0.1 with _eliteRateAddMul 0.5 gives 0.15.
            eliteRate *= (1 + _eliteRateAddMul);

            if (monList == null || monList.Length == 0)
            {
                return null;
            }
            
            Data_Level_MonPack monPack = monList.randGet();
            if (monPack == null)
            {
                return null;
            }

            Data_Level_MonCfg cfg = monPack.randChoose();
            GameObject pfb = cfg._monRef.loaded;

          
            if (_monReplaceList.Length > 0)
            {
                pfb = _monReplaceList.randGet().randChoose()._monRef.loaded;
            }
            
            if (pfb == null)
            {
                return null;
            }

            // Elite is rolled first, and strengthen only when that fails. With _allStrenthMon set,
            // every non-elite becomes Strengthen.
            MonType monType = MonType.Normal;
            if (Random.Range(0f, 1f) < eliteRate) {
                monType = MonType.Elite;
            } else if (Random.Range(0f, 1f) < strenthRate) {
                monType = MonType.Strengthen;
            } 
            
            var objMon = UnityEngine.Object.Instantiate(pfb, Const._objInitPos, Quaternion.identity);
            objMon.name = pfb.name;

            //需要修改角色自带的基础属性
            var mon = objMon.GetComponent<Game_Role>();
            mon.transform.position = pos;
            mon.notAddKillCount = true;

            eRoleDropType dropType = eRoleDropType.normal;
            if (monType == MonType.Elite) {
                dropType = eRoleDropType.elite;
            }

            mon.rwDropTpye = dropType;
            mon.rwMonType  = monType;
            // The level comes from the original config roll, even when the prefab was replaced.
            mon.setLv(cfg._lv + _monLvAdd, cfg._quality, cfg._exPower, cfg._equipPower);
            mon.initSkills(true);
            mon.changeAni("");
            Game_Level.rwInst.addLevelBuff(mon, true);
            Game_Level.rwInst.addLevelSkill(mon, true);
                 
            // Added before the take-ore step, whose nearest-target search walks _monsters.
            _monsters.Add(mon);

            S6RoleTakeOre oreMon = null;
            //通关数量 && 房间数量 都还没达到 && 概率判定
            if (s6Lv._totalTakeOreMonCount < s6Lv._totalTakeOreMonMax
                && s6Lv._roomTakeOreMonCount < s6Lv._roomTakeOreMonMax 
                && Random.Range(0f, 1f) < s6Lv._totalTakeOreMonRate)
            {
                //发生判定
                s6Lv._roomTakeOreMonCount++;
                // Both counters rise on success, before any affix is checked.
                s6Lv._totalTakeOreMonCount++;
                
                // Added even if no affix later calls init; the stock then stays 0, and the hit
                // handlers return at once.
                oreMon = objMon.AddComponent<S6RoleTakeOre>();

                Vector2Int oreCountRange = _floorLv._oreRoleReward;
                
                //buff处理
                foreach (var takeOreAffix in s6Lv.s6MonTakeOreAffixs)
                {
                    if (takeOreAffix.onHitDropOre)
                    {
                        // The stock is the upper bound of the ore-role reward; with (3, 5) it is
                        // 5.
                        oreMon.init(oreCountRange.y);
                        mon.rEvtManager._onHit += (target, skill, info) => { OnTakeOreMonOnHit(oreMon); };
                    }

                    if (takeOreAffix.byHitDropOre)
                    {
                        oreMon.init(oreCountRange.y);
                        mon.rEvtManager._byHit += (caster, skill, info) => { OnTakeOreMonByHit(oreMon); };
                        //锻刀术的effect还是需要消失时间，否则锁队列。
                        if (takeOreAffix.existTime > 0)
                        {
                            // Immortal for the window, then deleted by the delay, whatever damage
                            // it takes.
                            mon.rMisc._isImmortal = true;
                            mon.delayCall(takeOreAffix.existTime, () =>
                            {
                                mon.del();
                            });
                        }
                    }
                    
                    if (takeOreAffix.skill.loaded) {
                        mon.SetPassiveOrSPSkill(takeOreAffix.skill.rResName);
                        mon.SetPassiveOrSPSkill(takeOreAffix.skill.rResName, takeOreAffix.skill.rResName);
                    }

                    //挂在矿怪身上
                    if (takeOreAffix.attachToOre)
                    {
                        Game_Role resTarget = null;
                        
                        // The comparison uses squared horizontal distance, so 10000 limits the
                        // search to within 100 units. Only living roles whose names start with the
                        // ore-role or tower prefix qualify.
                        float dis = 10000f;
                        foreach (var monster in _monsters)
                        {
                            if(monster == null) continue;
                            if(!monster.rIsAlive) continue;

                            if (monster.name.StartsWith("s6_oreRole") || monster.name.StartsWith("s6_tower")) {
                                var tempPos = monster.rTrans.position - pos;
                                tempPos.y = 0;
                                var tempDis = tempPos.sqrMagnitude;
                                if (tempDis < dis)
                                {
                                    resTarget = monster;
                                    dis = tempDis;
                                }
                            }
                        }

                        // When a target is found, the monster is hidden and the method returns.
                        // This skips the generic death handler, AddMonBuff, the spawn effect and
                        // any later take-ore affixes. The ore is paid, and the monster deleted,
                        // when the target dies.
                        if (resTarget)
                        {
                            if (takeOreAffix.buff.loaded) {
                                resTarget.addBuff(takeOreAffix.buff.loaded, mon);
                            }
                            mon.disappear();
                            objMon.to(false);
                            resTarget.rEvtManager._onDead += (caster, skill) => {
                                OnTakeOreMonDie(resTarget.rTrans.position);
                                _monsters.Remove(mon);
                                mon.del();
                            };
                            return mon;
                        }
                    }
                }
              
            }
            //怪物死亡掉落围观者
            mon.rEvtManager._onDead += (caster, skill) => {
                _monsters.Remove(mon);
                if (caster == mon) return;
                if (oreMon)
                {
                    OnTakeOreMonDie(oreMon.transform.position);
                }
            };
            
            #region 怪物出生特效
       
            // Reached only by monsters that were not attached to an ore target.
            s6Lv.buffController.AddMonBuff(mon);
            Game_ExFunc.instFxMonEnter(mon.rTrans.position);
            #endregion
            
            return mon;
        }

        /// <summary>
        /// Instantiates the given prefab, but takes its level, quality and powers from a random
        /// config in the level's monster list. Ore roles are placed by RandOrePos and others by
        /// RandGetPos with role checking. When fix is set, the grid's rwObj is set, so later
        /// role-checking placements avoid that grid. A roleType other than mon overrides the
        /// instance's role type.
        /// </summary>
        private Game_Role CreateMonByPre(Game_TileMap map, Game_Role monPre, bool fix = true, eRoleType roleType = eRoleType.mon, bool isOre = false)
        {
            if(Game_Level.rwInst == null) 
                return null;
            Data_Level_MonCfg cfg = CommonCode.Ex.randGet(_dataLevel._monList).randChoose();
            Game_TileMap_Grid tileGrid;
            if (isOre) {
                tileGrid = RandOrePos(map);
            }
            else {
                tileGrid = RandGetPos(map, checkRole: true);
            }
            
            Game_Role mon = UnityEngine.Object.Instantiate(monPre, Const._objInitPos, Quaternion.identity);
            mon.name = monPre.name;
            
            if (roleType != eRoleType.mon) {
                mon._misc._roleType = roleType;
            }
            mon.setLv(cfg._lv + _monLvAdd, cfg._quality, cfg._exPower, cfg._equipPower);
            mon.initSkills(true);
            mon.changeAni("");

            Game_Level.rwInst.addLevelBuff(mon, true);
            Game_Level.rwInst.addLevelSkill(mon, true);

            mon.transform.position = tileGrid.rCenterPos.fitOnTerrain();
            _monsters.Add(mon);

            if (fix) {
                tileGrid.rwObj = mon;
            }

            mon.rEvtManager._onDead += (caster, skill) =>
           {
               _monsters.Remove(mon);
           };
            
            return mon;
        }

        #endregion
    }
}
