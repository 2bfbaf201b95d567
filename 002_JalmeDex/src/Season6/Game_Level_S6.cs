/*
 * Runs one battle of this mining mode as a level component. On init it applies the affixes for the
 * current pit position, picks an ore target from the floor config, spawns the player and goblin
 * companions, and pre-builds a short chain of rooms. BeginBattle then starts two coroutines. One
 * walks rooms as the player reaches them, running monster, ore or tower fights and generating more
 * rooms until enough ore is planned, after which a boss room is loaded. The other watches goblins
 * and the kill count to pick the outcome: death, a boss fight or victory. The ore counters,
 * _endMap and _roomsMap are shared between these paths, and init must run before BeginBattle.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using JalmeDex;
using CommonCode;
using Season2;
using Season4;
using Season6;

namespace Season6
{
    /// <summary>
    /// Level component for this mode. Room generation and fights are driven by coroutines started
    /// in BeginBattle, and Exit tears them down.
    /// </summary>
    public class Game_Level_S6 : Game_Level
    {
        S6MonsterCreator  _monCreator;
        S6BattleBuffController _buffController;
        /// <summary>
        /// Holds the room type and planned ore count for each generated room. An entry is removed
        /// once its room has been fought or when the map is unloaded, so a missing key means there
        /// is nothing left to fight there.
        /// </summary>
        Dictionary<Game_TileMap, S6RoomData> _roomsMap = new Dictionary<Game_TileMap, S6RoomData>();
        S6MapDataLevel _s6MapLv;
        /// <summary>
        /// Companion goblins that are still tracked. ListenGoblin and OnGoblinDie prune dead ones;
        /// an empty list at the end of the ore phase kills the player without revive.
        /// </summary>
        List<Game_Role> _goblins= new List<Game_Role>();
        /// <summary>
        /// Set when a boss affix is applied, and cleared again in init if the level data has no
        /// boss. It decides whether a finished ore phase leads to a boss map or straight to
        /// victory.
        /// </summary>
        bool _hasBoss;
        public List<S6MonTakeOreAffix> s6MonTakeOreAffixs = new List<S6MonTakeOreAffix>();
        /// <summary>
        /// Seeded from the battle seed; used for each room's type roll and its ore roll.
        /// </summary>
        MyRandom _rd;
        /// <summary>
        /// Ore target for the run. _nowCreateOreCount counts ore actually spawned in fights,
        /// _willCreateOreCount counts ore planned when rooms are generated (it decides when the
        /// boss room is loaded), and _nowKillOreCount counts kills, clamped to the target.
        /// </summary>
        int _totalOreCount;
        int _nowCreateOreCount;
        int _willCreateOreCount;
        int _nowKillOreCount;
        /// <summary>
        /// Tower prefabs taken from tower affixes. A non-empty list turns every ore-room roll into
        /// a tower room and shrinks the ore target in init.
        /// </summary>
        List<S6Tower> _towerPres = new List<S6Tower>();
        //地表技能
        List<S6GroundObjAffix> _groundObjAffixes = new List<S6GroundObjAffix>();
        //夺矿怪
        public float _totalTakeOreMonRate;
        /// <summary>
        /// Cap on ore-taking monsters for the run: the take rate times the ore target, rounded, set
        /// in init. _roomTakeOreMonMax is the per-room cap from config, and the per-room count is
        /// reset whenever a new room is finalized.
        /// </summary>
        public int _totalTakeOreMonMax;
        public int _totalTakeOreMonCount;
        public int _roomTakeOreMonMax;
        public int _roomTakeOreMonCount;
        /// <summary>
        /// Factory entry. It expects a GameObject in slot 0 of msg, renames it and attaches this
        /// component, returning null when slot 0 holds none.
        /// </summary>
        static IProduct create(object[] msg)
        {
            var obj = msg.getVal<GameObject>(0);
            if (obj == null)
                return null;
            obj.name = "Game_Level_S6";
            return obj.AddComponent<Game_Level_S6>();
        }

        public S6BattleBuffController buffController
        {
            get { return _buffController; }
        }
        
        public S6MonsterCreator monCreator
        {
            get { return _monCreator; }
        }
		/// <summary>
		/// The room whose fight is currently waited on by WaitMons; null between fights.
		/// findStayMovePos uses it to keep the player inside an active room.
		/// </summary>
		Game_TileMap _battleMap;
        /// <summary>
        /// Sum of the minusOrePercent of every spawned goblin that has an S6Goblin component. It is
        /// passed to the result canvas.
        /// </summary>
        float _minusOrePercent;
        public float minusOrePercent { get { return _minusOrePercent; } }
        public List<Game_Role> goblins { get { return _goblins; } }
        /// <summary>
        /// The do/while(false) is only a block that can be left with break. A dead or missing
        /// player leaves _stayMovePos unchanged. With no active battle room it uses the go point. A
        /// player standing in the active room stays where they are. Otherwise the go point is
        /// refreshed first and then used.
        /// </summary>
        public override void findStayMovePos()
        {
            do
            {
                    if (_player == null || !_player.rIsAlive)
                        break;
                if (_battleMap == null)
                {
                    _stayMovePos = rGogogoPos;
                    break;
                }
                //玩家还在战斗地图范围内
                Game_TileMap_Grid grid = Game_TileMap.getStandGrid(_player.transform.position);
                if (grid != null && grid.rMap == _battleMap)
                {
                    _stayMovePos = _player.transform.position;
                    break;
                }
                CheckRoomGoPoint();
                _stayMovePos = rGogogoPos;

            } while (false);
        }
        /// <summary>
        /// True once at least one tower affix has been applied.
        /// </summary>
        public bool IsTowerLv()
        {
            return _towerPres.Count > 0;
        }

        void TestOreFly()
        {
            var effect = AMonoPool<S6OreFlyEffectPool, S6OreFlyEffect>.instance.CreateEffect();
            effect.ShowAs(S6OreType.Ore1);
            effect.DropAt(_player.transform.position, 1, () =>
            {
                effect.Fly(null);
            });
        }


        /// <summary>
        /// Static helper for other code. It only spawns when the running level is this type and
        /// otherwise returns null.
        /// </summary>
        public static Game_Role CreateOneMonster(Vector3 pos)
        {
            if (JalmeDex.Game_Level.rwInst is Game_Level_S6)
            {
                return ((Game_Level_S6)(JalmeDex.Game_Level.rwInst))._monCreator.CreateOneMonster(pos);
            }
            return null;
        }
        /// <summary>
        /// Routes one affix. Every non-null affix is first handed to the buff controller. The first
        /// matching kind then sets the boss flag, collects a tower prefab, stores a ground-object
        /// affix for use on new maps, or records an ore-taking affix. Anything else goes to the
        /// monster creator. ApplyAffix needs _buffController and _monCreator to exist, which is why
        /// init creates them before CheckPitAffixes.
        /// </summary>
        void ApplyAffix(AS6Affix affix, int mul = 1)
        {
            if (affix == null)
            {
                return;
            }
            _buffController.ApplyAffix(affix);
            if (affix is S6BossAffix)
            {
                _hasBoss = true;
            }
            else if (affix is S6TowerAffix)
            {
                // The tower prefab is read from the affix's already-loaded reference.
                var tower = ((S6TowerAffix)affix).towerRef.loaded.GetComponent<S6Tower>();
                _towerPres.Add(tower);
            }
            else if(affix is S6GroundObjAffix)
            {
                _groundObjAffixes.Add((S6GroundObjAffix)affix);
            }
            else if(affix is S6MonTakeOreAffix)
            {
                var taker = (S6MonTakeOreAffix)affix;
                // Only a positive rate overwrites the run rate, so with several taking affixes the
                // last positive one wins. A rate of zero keeps the earlier value.
                if(taker.takeRate > 0)
                {
                    _totalTakeOreMonRate = taker.takeRate;
                }
                s6MonTakeOreAffixs.Add(taker);
            }
            else
            {
                _monCreator.ApplyAffix(affix); 
            }
        }

        /// <summary>
        /// Installed as roleResetInitDataProxy in init. Reset stats come from the floor config by
        /// role type, and a summon whose summoner is not the player is given monster data instead
        /// of summon data.
        /// </summary>
        Game_Role_Property[] ResetRoleInitDataProxy(Game_Role role)
        {
            var roleType = role._misc._roleType;
            if (roleType == eRoleType.summon)
            {
                if (role.rwSummoner == null || role.rwSummoner != Game_Level.rwInst.rPlayer)
                {
                    roleType = eRoleType.mon;
                }
            }
            return _s6MapLv.GetMonResetDatas(roleType);
        }

        /// <summary>
        /// Order matters here. The floor config and the cleared affix lists must be ready before
        /// CheckPitAffixes, and the ore target is computed after the affixes are applied because it
        /// depends on the take rate and on the tower prefabs. Maps are built before the player, and
        /// the player before the goblins, which are placed around the player.
        /// </summary>
        public override void init(Data_Level data, bool isInfinite, Game_Role player = null, string mode = null, Hashtable exData = null)
        {
            roleResetInitDataProxy = ResetRoleInitDataProxy;

            _data = data;
            _isInfinite = isInfinite;
            _mode="Game_Level_S6";
            _exData = exData;
            
            var battleData = S6BattleManager.instance.data;
            _rd = new MyRandom(battleData.seed);
            _bossEnterNoCheckRoomCount=true;
            //孵化器
            _monCreator = GetComponent<S6MonsterCreator>();
            if(_monCreator == null)
            {
                _monCreator = gameObject.AddComponent<S6MonsterCreator>();
            }
            _monCreator.s6Lv = this;
            _monCreator.Init(_data, battleData.pos);

            //buff
            _buffController = GetComponent<S6BattleBuffController>();
            if (_buffController == null)
            {
                _buffController = gameObject.AddComponent<S6BattleBuffController>();
            }
            _buffController.s6Lv = this;
            _buffController.Init();

            int floor = battleData.pos.y;
            _s6MapLv = SingletonConfig<S6Config>.instance.GetDateLevel(floor);
            // These lists and counters are cleared before the affixes are applied, so a re-init
            // starts from only this position's affixes. _totalTakeOreMonRate is not reset here.
            _towerPres.Clear();
            _hasBoss = false;
            _nowCreateOreCount = 0;
            _willCreateOreCount = 0;
            _nowKillOreCount = 0;
            _groundObjAffixes.Clear();
            CheckPitAffixes();
            //矿的数量
            //获取本局需要随机出来的矿石块数量
            //取矿块最小值
            var minOilRoleCount = _s6MapLv._oreRoleTotalCount.x;
            //取矿块最大值
            var maxOilRoleCount = _s6MapLv._oreRoleTotalCount.y + 1;
            //矿坑层数，从0开始
            var pitFloor = battleData.pos.y + 1 - _s6MapLv._floor;
            // Both bounds grow by depth times the per-floor increments. With a range of (5,8),
            // increments of (1,2) and depth 2: min = 5 + 2 = 7 and max = 9 + 4 = 13, which are
            // then passed to Rand.
            minOilRoleCount = (int)(minOilRoleCount + pitFloor * _s6MapLv._oreRoleTotalCountAdd.x);
            maxOilRoleCount = (int)(maxOilRoleCount + pitFloor * _s6MapLv._oreRoleTotalCountAdd.y);
            // Seeded from the position only (x + y*10000, so (3,2) gives 20003), not from the
            // battle seed. The same pit position therefore always gets the same ore total.
            var seed = battleData.pos.x + battleData.pos.y * 10000;
            var kuangRd = new MyRandom(seed);
            _totalOreCount = kuangRd.Rand(minOilRoleCount, maxOilRoleCount);
            //矿石怪最大取矿数量
            _totalTakeOreMonMax = Mathf.RoundToInt(_totalTakeOreMonRate * _totalOreCount);
            _roomTakeOreMonMax = _s6MapLv._oreRoleCount.y;
            if(_towerPres.Count > 0)
            {
                // With towers, each tower room counts as one ore, so the target is divided by the
                // configured rate. For example, a total of 12 with a rate of 4 gives 3 tower
                // rooms.
                _totalOreCount = Mathf.RoundToInt(_totalOreCount / SingletonConfig<S6Config>.instance.data.OreTowerCountRate);
            }

            //生成暗影召唤师
            if(Vals.Inst._pfbLevelBuffCaster.loaded && _levelBuffCaster == null)
            {
                _levelBuffCaster = GameObject.Instantiate(Vals.Inst._pfbLevelBuffCaster.loaded).GetComponent<Game_Role>();
                _levelBuffCaster._evtInit += () => {
                    GameRolesManager.remove(_levelBuffCaster);
                    _levelBuffCaster.rwStealth = true;
                    _levelBuffCaster.rwIgnoreDamage = true;
                };
            }

            Game_Env.reset();
            Glb<Ui_Battle>.Inst.rEvtState.clearEvts();
            initLoadMap();
            initPlayer(player);
			InitGoblins();
            initTouchPlane();
            initUiAndOthers();
			
            // Removing before adding keeps a single subscription if init runs more than once on
            // the same player.
            _player.onBeforeKilled -= OnPlayerBeforeKilled;
            _player.onBeforeKilled += OnPlayerBeforeKilled;
			
            // A boss affix without boss data in the level falls back to the normal victory path in
            // ListenGoblin.
            if (_hasBoss && _data._rBoss == null)
            {
                _hasBoss = false;
            }
        }
        /// <summary>
        /// While the player is going down, every living goblin becomes immune to damage;
        /// OnPlayerReviveCallBack lifts this on revive. With no living goblin, revive is disabled.
        /// </summary>
        void OnPlayerBeforeKilled(Game_Role role)
        {
            var count = 0;
            foreach(var now_goblin in _goblins)
            {
                if(now_goblin == null || !now_goblin.rIsAlive)
                {
                    continue;
                }
                count++;
                now_goblin.rwIgnoreDamage = true;
            }
            //喽啰全挂了不能复活自己
            if(count == 0)
            {
                role.isCanRevive = false;
            }
        }

        /// <summary>
        /// Decodes the node for this position. A positive node selects pit area node-1, whose fixed
        /// affix is applied first. Each listed index is then looked up in the common pool or in the
        /// pit area's own pool. Pit-specific indices are skipped when no pit area was selected.
        /// </summary>
        void CheckPitAffixes()
        {
            var data = S6BattleManager.instance.data;
            S6NodeCode.ParseNodeCode(S6Data.Data.floorData[data.pos], out int node, out int level);
            var comPool = SingletonConfig<S6ResConfig>.instance.spaceAffixPool;

            S6PitArea pitArea = null;
                if (node > 0)
                {
                    pitArea = SingletonConfig<S6ResConfig>.instance.GetPitArea(node - 1);
                    var affix = pitArea.fixAffix;
                    ApplyAffix(affix);
                }

            for (var i = 0; i < data.affixes.Count; ++i)
            {
                var affixIndex = data.affixes[i];
                var realIndex = S6NodeCode.GetRealAffixIndex(affixIndex);
                if (S6NodeCode.IsComAffix(affixIndex))
                {
                    var affix = comPool.GetAffix(realIndex);
                    ApplyAffix(affix);
                }
                else if (!ReferenceEquals(pitArea, null))
                {
                    var affix = pitArea.affixPool.GetAffix(realIndex);
                    ApplyAffix(affix);
                }
            }
        }

        /// <summary>
        /// Called once for each ore role killed. The count is clamped to the target, and reaching
        /// the target ends the watch loop in ListenGoblin.
        /// </summary>
        public void OnKillOreRole()
        {
            _nowKillOreCount += 1;
            _nowKillOreCount = Mathf.Min(_nowKillOreCount, _totalOreCount);
            AComCanvas<S6BattleUI>.instance.ShowKillOreCount(_nowKillOreCount, _totalOreCount);
        }
        /// <summary>
        /// Drops the static and player event hooks so a destroyed level receives no further
        /// callbacks.
        /// </summary>
        protected override void OnDestroy()
        {
            Game_Level.onAfterDropBossTreauseEvent -= OnAfterDropBossTreause;
            S6BattleUI.HideIfNotNull();
            if (_player != null)
            {
                _player.onBeforeKilled -= OnPlayerBeforeKilled;
            }
            base.OnDestroy();
        }

        /// <summary>
        /// The first map loaded uses the level's start room when it is set and loaded. Every later
        /// map, or a missing start room, is a random entry from the room list.
        /// </summary>
        Data_Map RandOneMap()
        {
			if (_loadedMap.Count == 0 && !ReferenceEquals(_data._startRoom, null))
			{
				var startResRef = _data._startRoom.loaded;
				if (startResRef != null)
					return startResRef.GetComponent<Data_Map>();
				
			}
			return _data._roomList.randChoose().loaded.GetComponent<Data_Map>();
           
        }

        /// <summary>
        /// With probability _oreRoomRate, the room holds ore, or a tower when tower prefabs exist;
        /// otherwise it holds monsters. For example, a rate of 0.3 and a roll of 0.25 gives Ore, or
        /// Tower.
        /// </summary>
        S6RoomType SelectRoomType()
        {
            if(_rd.Rand(0f, 1f)< _s6MapLv._oreRoomRate)
            {
                if (_towerPres.Count > 0)
                {
                    return S6RoomType.Tower;
                }
                return S6RoomType.Ore;
            }
            return S6RoomType.Mon;
        }

        /// <summary>
        /// The boss room is picked with UnityEngine.Random rather than the seeded _rd. With no boss
        /// rooms configured, or an unloaded pick, an ordinary random room is used.
        /// </summary>
        Data_Map GetBossRoomPre()
        {
            if(ReferenceEquals(_s6MapLv._bossRooms,null) || _s6MapLv._bossRooms.Length == 0)
            {
                return RandOneMap();
            }
            var index = UnityEngine.Random.Range(0, _s6MapLv._bossRooms.Length);
            var roomRef = _s6MapLv._bossRooms[index];
            if(roomRef.loaded != null)
            {
                return roomRef.loaded.GetComponent<Data_Map>();
            }
            return RandOneMap();
        }

        /// <summary>
        /// Opens the most recently loaded map (the boss room loaded by CreateNewMap), removes its
        /// entry door and makes it the end map. It then trims old rooms, refreshes the go point and
        /// kills monsters left off the map.
        /// </summary>
        Game_TileMap LoadLastBossMap()
        {
            var lastMap = _loadedMap[_loadedMap.Count - 1];
            lastMap.delayLoadOrGen(null, null, false);
            lastMap.rwIsOpen = true;
            if (!ReferenceEquals(lastMap.rwEnterBridge, null))
            {
                lastMap.rwEnterBridge.destroyDoor();
            }
            _endMap = lastMap;
            RemoveFirstRoom();
            CheckRoomGoPoint();
            ClearInvalidMonsters();
            return lastMap;
        }
        /// <summary>
        /// Finalises the previously loaded map and then loads the next one. On the first call
        /// nothing is loaded yet, so only the start room is loaded. The second call records the
        /// start room with type None and no ore, so it is never fought. Later calls roll a type and
        /// also run the ground-object hooks. Ordinary rooms keep coming until the planned ore
        /// reaches the target; then the boss room is loaded.
        /// </summary>
        void CreateNewMap()
        {
            if (loadedMap.Count > 0)
            {
                var lastMap = loadedMap[loadedMap.Count - 1];
                lastMap.delayLoadOrGen(null, null, false);
                lastMap.rwIsOpen = true;
                if (!ReferenceEquals(lastMap.rwEnterBridge, null))
                {
                    lastMap.rwEnterBridge.destroyDoor();
                }

                if(loadedMap.Count > 1)
                {
                    OnCreateNewMap(lastMap);
                }

                var type = S6RoomType.None;
                var oreCount = 0;
                if(_loadedMap.Count > 1)
                {
                    type = SelectRoomType();
                    if(type == S6RoomType.Ore)
                    {
                        var count = _rd.Rand(_s6MapLv._oreRoleCount.x, _s6MapLv._oreRoleCount.y + 1);
                        // Capped by ore not yet spawned, not by ore already planned. With a target
                        // of 10, 4 spawned and a roll of 8, the room plans 6.
                        oreCount = Mathf.Min(_totalOreCount - _nowCreateOreCount, count);
                    }
                    else
                    {
                        // Monster and tower rooms each add one to the planned count. This makes
                        // the boss room appear after a bounded number of rooms even when no ore
                        // rooms are rolled.
                        oreCount++;
                    }
                }

                _willCreateOreCount += oreCount;

                var roomData = new S6RoomData();
                roomData.type = type;
                roomData.oreCount = oreCount;
                _roomsMap[lastMap] = roomData;
                _endMap = lastMap;
                // The per-room count of ore-taking monsters restarts for each new room.
                _roomTakeOreMonCount = 0;
                RemoveFirstRoom();
                CheckRoomGoPoint();
                ClearInvalidMonsters();
            }
            // Compares planned ore, not killed ore. Once enough ore is planned, the next map is
            // the boss room.
            if (_willCreateOreCount < _totalOreCount)
            {
                Game_Level.rwInst.DirectLoadMap(RandOneMap(), true);
            }
            else
            {
                Game_Level.rwInst.DirectLoadMap(GetBossRoomPre(), true);
            }
        }

        /// <summary>
        /// Lets each ground-object affix add its objects to a room that has just been finalised.
        /// </summary>
        void OnCreateNewMap(Game_TileMap map )
        {
            foreach (var obj in _groundObjAffixes)
            {
                obj.OnCreateMap(S6BattleManager.instance.data.pos, map);
            }
        }
        /// <summary>
        /// Three calls load the start room and two more maps, so the player begins with rooms ahead
        /// already built.
        /// </summary>
        void CreateMaps()
        {
            _roomsMap.Clear();
            for (var i = 0; i < 3; ++i)
                CreateNewMap();
        }
        #region 房间战斗
        /// <summary>
        /// Points the go position at the end map's exit bridge source, or failing that at its entry
        /// bridge destination. With no end map or no bridge, the previous value is kept.
        /// </summary>
        void CheckRoomGoPoint()
        {
            if (_endMap != null)
            {
                if (!ReferenceEquals(_endMap.rwExitBridge, null) &&
                    !ReferenceEquals(_endMap.rwExitBridge.rSrc, null))
                {
                    var tempPos = _endMap.rwExitBridge.rSrc.rCenterPos;
                    rGogogoPos = tempPos;
                }
                else if(!ReferenceEquals(_endMap.rwEnterBridge,null) &&
                    !ReferenceEquals(_endMap.rwEnterBridge.rDest, null))
                {
                    var tempPos = _endMap.rwEnterBridge.rDest.rCenterPos;
                    rGogogoPos = tempPos;
                }
            }
        }
        /// <summary>
        /// Walks a copy of team 1 and kills every living member that is not standing on any map
        /// grid, such as monsters left behind on unloaded rooms.
        /// </summary>
        void ClearInvalidMonsters()
        {
            var team = new HashSet<Game_Role>(GameRolesManager.rTeam_1);
            foreach (var role in team)
            {
                if (role != null &&
                   role.rIsAlive &&
                   Game_TileMap.getStandGrid(role.transform.position) == null
                   )
                {
                    role.kill(Vector3.up, eKillType.normal);
                }
            }
        }

        /// <summary>
        /// Keeps at most three maps loaded. The oldest map is unloaded only when the player is
        /// known and not standing on it, and its room record is dropped with it.
        /// </summary>
        void RemoveFirstRoom()
        {
            //保留前三个房间
            if (loadedMap.Count > 3)
            {
                var player = rPlayer;
                if (player != null)
                {
                    var grid = Game_TileMap.getStandGrid(player.transform.position);
                    if (grid == null ||
                        grid.rMap != loadedMap[0])
                    {
                        _roomsMap.Remove(loadedMap[0]);
                        UnLoadFirstMap();
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// Tears the battle down: it stops spawning and every coroutine, detaches the player,
        /// unhooks the boss and level-change handlers, clears buffs, and kills the remaining
        /// goblins.
        /// </summary>
        public void Exit()
        {
            Game_Env.reset();
            _monCreator.Stop();
            StopAllCoroutines();
            if (_player != null)
            {
                _player.removeCell(this);
            }
            Game_Level.onAfterDropBossTreauseEvent -= OnAfterDropBossTreause;
            onCreateBossEvent -= OnCreateBossEvent;
            Game_Level.afterBossEnterEvent -= AfterBossEnter;
            Game_Level.afterBossLevelChangeProxy = null;
            if (_buffController != null)
            {
                _buffController.ClearBuffs();
            }
            foreach (var role in _goblins)
            {
                if(role != null && role.rIsAlive)
                {
                    role.kill(Vector3.up, eKillType.normal);
                }
            }
            _goblins.Clear();
        }

        /// <summary>
        /// After the maps are built, the end map is taken from _lastGenMap so the go point starts
        /// on the newest room.
        /// </summary>
        void initLoadMap()
        {
            CreateMaps();
            _endMap = _lastGenMap;
            CheckRoomGoPoint();
        }

        /// <summary>
        /// Spawns one goblin for each selected entry. When cpNum2 is positive, the saved level is
        /// raised to the cap allowed at maxDepth+1; the result is never below 1. For example, a
        /// saved level of 2 with a cap of 5 gives level 5. With no selection, goblin 0 spawns at
        /// level 1, raised the same way.
        /// </summary>
        void InitGoblins()
        {
            _minusOrePercent = 0f;
            _goblins.Clear();
            if(S6Data.Data.battleGoblins.Count > 0)
            {
                foreach(var gobinIndex in S6Data.Data.battleGoblins)
                {
					int lv = S6Data.Data.GetGoblinDataLv(gobinIndex);
                    if(S6Data.Data.cpNum2 > 0)
                    {
                        var goblinCfg = SingletonConfig<S6Config>.instance.GetGoblin(gobinIndex);
                        int lvConsiderCp = goblinCfg.GetCanUpMaxLv(S6Data.Data.maxDepth + 1);
                        if (lv < lvConsiderCp)
                        {
                            lv = lvConsiderCp;
                        }
                    }
                    if (lv < 1)
                    {
                        lv = 1;
                    }
                    CreateGoblin(gobinIndex, lv);
                }
            }
            else
            {
                var goblinLv = 1;
                if (S6Data.Data.cpNum2 > 0)
                {
                    var goblinCfg = SingletonConfig<S6Config>.instance.GetGoblin(0);
                    int lvConsiderCp = goblinCfg.GetCanUpMaxLv(S6Data.Data.maxDepth + 1);
                    if (goblinLv < lvConsiderCp)
                    {
                        goblinLv = lvConsiderCp;
                    }
                }
                CreateGoblin(0, goblinLv);
            }
        }

        /// <summary>
        /// 生成召唤师的坐标
        /// </summary>
        /// <returns></returns>
        private Vector3 GenerateSummonPosition()
        {
            // 玩家位置
            Vector3 playerPosition = this._player.transform.position;

            // 玩家面向方向
            Vector3 directionOfPlayer = new Vector3(1, 0, 0);

            // A random yaw rotates the +x axis, so the direction ignores the player's facing.
            Vector3 eulerAngle = new Vector3(0, UnityEngine.Random.Range(0, 360), 0f);
            Vector3 randomDirection = Quaternion.Euler(eulerAngle) * directionOfPlayer;

            // The distance is 3 to 4 units. The point is then pulled back to where the line from
            // the player is blocked, with a margin of 1, and fitted to the terrain.
            Vector3 summonPosition = playerPosition + randomDirection * UnityEngine.Random.Range(3f, 4f);
            summonPosition = Game_ExFunc.findLineBlockedPos(playerPosition, summonPosition, 1f);
            summonPosition = Game_ExFunc.fitOnTerrain(summonPosition);
            return summonPosition;
        }

        /// <summary>
        /// Builds a goblin on the player's layer with no drops, no kill credit and no summon skill.
        /// Its level data comes from config. It is placed at a random point near the player, given
        /// level and mode buffs, and tracked in _goblins. Its S6Goblin share is added to the ore
        /// penalty.
        /// </summary>
        void CreateGoblin(int globinIndex, int lv)
        {
            var cfg = SingletonConfig<S6Config>.instance.GetGoblin(globinIndex);
            var lvData = cfg.GetLvData(lv);
            var playerPos = _player.transform.position;
            var newRolePos = GenerateSummonPosition();
            var goblin_pre = cfg.roleRef.loaded;
            var goblin_obj = GameObject.Instantiate<GameObject>(goblin_pre);

            var goblinRole = goblin_obj.GetComponent<Game_Role>();
            goblinRole.name = goblin_pre.name;
            goblin_obj.layer = _player.gameObject.layer;
            goblinRole.rwSummonSkill = null;
            goblinRole.rwDropTpye = eRoleDropType.none;
            goblinRole.rwDir = _player.rwDir;
            goblinRole.notAddKillCount = true;
            goblinRole.setLv((int)lvData.monLv, (int)lvData.quality, lvData.exPower);
            goblinRole.initSkills(true);
            goblinRole.rTrans.position = newRolePos;
            goblinRole.changeAni("");
            addLevelBuff(goblinRole, true);
            addLevelSkill(goblinRole, true);
            _buffController.AddGoblinBuff(goblinRole);
            _goblins.Add(goblinRole);
            // The handler captures this goblin so its own death removes it from the list.
            goblinRole.rEvtManager._onDead += (role, skill) => {
                OnGoblinDie(goblinRole);
            };
            var s6goblin = goblinRole.GetComponent<S6Goblin>();
            if(s6goblin != null)
            {
                _minusOrePercent += s6goblin.minusOrePercent;
            }
        }
        /// <summary>
        /// Removes the goblin from tracking; a goblin not in the list is ignored by Remove.
        /// </summary>
        void OnGoblinDie(Game_Role goblin)
        {
            _goblins.Remove(goblin);
        }
        /// <summary>
        /// Reuses a living player passed in. Otherwise it builds a new one from the prefab, with
        /// saved equipment, perks and skills. It then places the player, sets the camera and light
        /// to follow, starts the battle record and adds buffs. Lighting, fog and weather come from
        /// the pit area when there is one, and default to normal otherwise.
        /// </summary>
        void initPlayer(Game_Role player = null)
        {
            if (player != null && player.rIsAlive)
            {
                wPlayer = player;
            }
            else
            {
                var pfb = Vals.Inst._pfbPlayer.loaded;
                var obj = GameObject.Instantiate(pfb);
                wPlayer = obj.GetComponent<Game_Role>();
                _player.initSkills(false);
                _player.initPlayerSkillsSlot();
                _player.setEquips(Game_SaveLoad.rEquips);
                _player.instCdAllSkills();
                _player.setPerks(Game_SaveLoad.getPerks(false));
                Game_ExFunc.refreshEquipNeedExp();

            }
            _player.rTrans.position = getPlayerStartPos();
            Game_Event.onPlayerReviveCallBack += OnPlayerReviveCallBack;

			var camMgr = Glb<Game_CamMgr>.Inst;
            camMgr.clearTween();
            camMgr.rwLookTrans = _player.rTrans;
            camMgr.battleCamEnd();
            camMgr.UnLockState();
            camMgr.changeCamState("normal", 0.5f);
            camMgr.DirectMoveToLookTrans();
			
			var lightMgr      = Glb<Game_LightMgr>.Inst;
            lightMgr.rwChaseTrans = _player.rTrans;
            Game_SaveLoad.btRec_start(_data._id);
            addLevelBuff(_player, true);
            exInit();
            _player.addCell(this);
            _buffController.AddPlayerBuffs();

            var s6battleData = S6BattleManager.instance.data;
            S6NodeCode.ParseNodeCode(S6Data.Data.floorData[s6battleData.pos], out int node, out int level);

            S6PitArea pitArea = null;
            if (node > 0)
            {
                pitArea = SingletonConfig<S6ResConfig>.instance.GetPitArea(node - 1);
            }
            if(!ReferenceEquals(pitArea,null))
            {
                // Each setting is a comma-separated list and one entry is chosen at random, so
                // "a,b" picks one of two. An exception is logged so a bad entry cannot abort init.
                try
                {
                    if(!string.IsNullOrEmpty(pitArea.light))
                    {
                        var even = pitArea.light.Split(',');
                        var rd = UnityEngine.Random.Range(0, even.Length);
                        var change = even[rd];
                        lightMgr.changeLightState(change);
                    }
                    if(!string.IsNullOrEmpty(pitArea.fog))
                    {
                        var even = pitArea.fog.Split(',');
                        var rd = UnityEngine.Random.Range(0, even.Length);
                        var change = even[rd];
                        lightMgr.changeFog(change);
                    }
                    if (!string.IsNullOrEmpty(pitArea.weather))
                    {
                        var even = pitArea.weather.Split(',');
                        var rd = UnityEngine.Random.Range(0, even.Length);
                        var change = even[rd];
                        JalmeDex.Game_Env.changeWeather(change);
                    }
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
            else
            {
                Game_Level.changeLightFogWeather(_data, "normal", "normal", "normal");
            }
            InitSummon();
        }

        /// <summary>
        /// Moves each living summon from bufferSummon to its own random spot near the player.
        /// </summary>
        private void InitSummon()
        {
            List<Game_Role> buffList = Game_Level.bufferSummon(this._player);
            foreach (var summon in buffList)
            {
                if (summon == null || !summon.rIsAlive)
                    continue;
                // 召唤位置
                Vector3 summonPosition = this.GenerateSummonPosition();
                // 设置召唤生物的位置
                summon.transform.position = summonPosition;
            }
        }

        /// <summary>
        /// Hides the standard level buttons and info that this mode does not use, and enables touch
        /// input.
        /// </summary>
        void initUiAndOthers()
        {
            Ui_Battle ui      = Glb<Ui_Battle>.Inst;
            ui.showBtnBoss(false);
            ui.showBtnNextLevel(false);
            ui.showBtRec(false);
            ui.hideDungeonBtn();
            ui.showLevelInfo("");
            ui.wCanTouch      = true;
        }

        /// <summary>
        /// Must follow init, which sets up _goblins and the ore counters used here. The boss hook
        /// is removed before being added to avoid a double subscription. DoBattle then starts the
        /// two battle coroutines.
        /// </summary>
        public void BeginBattle()
        {
            Game_Event.onPlayerReviveCallBack += OnPlayerReviveCallBack;
            onCreateBossEvent -= OnCreateBossEvent;
            onCreateBossEvent += OnCreateBossEvent;
            AComCanvas<S6BattleUI>.instance.Init(S6BattleManager.instance.data.oreType, _goblins);
            AComCanvas<S6BattleUI>.instance.ShowKillOreCount(_nowKillOreCount, _totalOreCount);
            AComCanvas<S6BattleUI>.instance.ShowOreCount(0);
            AComCanvas<S6BattleUI>.instance.ShowAsComLv();
            StartCoroutine(DoBattle());
        }

        Coroutine _goblinCor;
        /// <summary>
        /// After a one-second delay, it loops while goblins remain and the ore target is not
        /// killed. Time spent with the player dead is skipped over. Once the loop ends and any
        /// pending revive is resolved, it marks the ore phase over and stops spawning.
        /// </summary>
        IEnumerator ListenGoblin()
        {
            _isOreOver = false;
			yield return new WaitForSeconds(1);
            while (_goblins.Count > 0 && _nowKillOreCount < _totalOreCount)
            {
                if (_player == null || !_player.rIsAlive)
                {
                    yield return null;
                    continue;
                }
                // Walks backwards so RemoveAt does not shift entries that are still to be checked.
                for(var i = _goblins.Count -1; i >= 0; --i)
                {
                    if (_goblins[i] == null || !_goblins[i].rIsAlive)
                    {
                        _goblins.RemoveAt(i);
                    }
                }
                yield return null;
            }
            while (_player != null && _player.rwWaitRevive)
            {
                yield return null;
            }
            _isOreOver = true;
            _monCreator.isOver = true;
            if (_player != null && _player.rIsAlive)
            {
                // With no goblins left, the player dies without revive and the kill event is
                // raised. With a boss, goblins and monsters are cleared and the last loaded map
                // becomes the boss map. Otherwise the victory sequence runs.
                if (_goblins.Count == 0)
                {
                    _player.isCanRevive = false;
                    _player.kill(Vector3.up, eKillType.normal);
                    Game_Event.onRoleKilled(null, _player);
                    yield break;
                }
                else if(_hasBoss)
                {
                    foreach (var role in _goblins)
                    {
                        if (role != null && role.rIsAlive)
                        {
                            role.kill(Vector3.up, eKillType.normal);
                        }
                    }
                    _goblins.Clear();
                    Game_Role.killAllMon();
                    var beforeBossMap = this.loadedMap[this.loadedMap.Count - 1];
                    var tile = LoadLastBossMap();
                    BeginBossMap(tile);
                }
                else
                {
                    StartCoroutine(coVictory());
                }
            }
        }
        bool _isOreOver;
        Coroutine _listenPlayerCor;
        /// <summary>
        /// Clears the active room and starts the goblin watch and the room walk side by side.
        /// </summary>
        IEnumerator DoBattle()
        {
            _battleMap = null;
            _goblinCor = StartCoroutine(ListenGoblin());
            _listenPlayerCor = StartCoroutine(ListenPlayerRoom());
            yield return null;
        }


        /// <summary>
        /// First fights the second map when it is not the end map and still has a record. The loop
        /// then fights the end map's room if it has a record and drops the record. While the ore
        /// phase lasts, it trims old rooms and generates the next one, which moves _endMap forward.
        /// It exits on player death or when _endMap is null.
        /// </summary>
        IEnumerator ListenPlayerRoom()
        {
            var player = rPlayer;
            if (_loadedMap.Count > 2)
            {
                var firstRoom = _loadedMap[1];
                if (firstRoom != _endMap && _roomsMap.ContainsKey(firstRoom))
                {
                    var roomData = _roomsMap[firstRoom];
                    switch (roomData.type)
                    {
                        case S6RoomType.Mon:
                            yield return DoRoomMonBattle(firstRoom);
                            break;
                        case S6RoomType.Ore:
                            yield return DoRoomOreBattle(firstRoom, roomData.oreCount);
                            break;
                        case S6RoomType.Tower:
                            yield return DoRoomTowerBattle(firstRoom);
                            break;
                    }
                    _roomsMap.Remove(firstRoom);
                }
            }
            while (true)
            {
                if (S6BattleManager.IsPlayerDead())
                {
                    UnityEngine.Debug.Log("玩家死亡");
                    yield break;
                }
                //endmap已经到了boss门口则不再创建地图了
                if (_endMap == null)
                {
                    break;
                }
                if (_endMap != null && _roomsMap.ContainsKey(_endMap))
                {
                    var roomData = _roomsMap[_endMap];
                    switch (roomData.type)
                    {
                        case S6RoomType.Mon:
                            yield return DoRoomMonBattle(_endMap);
                            break;
                        case S6RoomType.Ore:
                            yield return DoRoomOreBattle(_endMap, roomData.oreCount);
                            break;
                        case S6RoomType.Tower:
                            yield return DoRoomTowerBattle(_endMap);
                            break;
                    }
                    _roomsMap.Remove(_endMap);
                }

                if (S6BattleManager.IsPlayerDead())
                {
                    UnityEngine.Debug.Log("玩家死亡");
                    yield break;
                }

                if (player == null || !player.rIsAlive)
                {
                    yield return null;
                    continue;
                }

                if (!_isOreOver && _nowKillOreCount < _totalOreCount)
                {
                    RemoveFirstRoom();
                    CreateNewMap();
                }
                CheckRoomGoPoint();
                yield return null;
            }
            yield return null;
            Debug.Log("监听玩家房间结束");
        }

        /// <summary>
        /// Clamps again against ore already spawned, because planned counts can exceed what is
        /// left. With a target of 10, 8 spawned and 5 requested, only 2 spawn.
        /// </summary>
        IEnumerator DoRoomOreBattle(Game_TileMap room, int oreCount)
        {
            var oreRemain = _totalOreCount - _nowCreateOreCount;
            oreCount = UnityEngine.Mathf.Min(oreRemain, oreCount);
            _nowCreateOreCount += oreCount;
            _monCreator.CreateOreRoles(room, oreCount, null);
            yield return null;
            yield return WaitMons(room);
        }

        /// <summary>
        /// Spawns one random tower prefab, which counts as one ore toward the spawned total.
        /// </summary>
        IEnumerator DoRoomTowerBattle(Game_TileMap room)
        {
            var pre = _towerPres.randGet(null);
            _monCreator.CreateTower(room, pre, null);
            _nowCreateOreCount++;
            yield return null;
            yield return WaitMons(room);
        }

        /// <summary>
        /// Spawns one wave and waits until the creator reports no monsters. _battleMap is not set,
        /// so the player is not held in the room.
        /// </summary>
        IEnumerator DoRoomMonBattle(Game_TileMap room)
        {
            _monCreator.CreateOneWave(room, _s6MapLv._monPerRoom, true);
            yield return null;
            while (_monCreator.HasMonster())
            {
                yield return null;
            }
            CheckRoomGoPoint();
        }

        /// <summary>
        /// Marks the room as active and aims the go point at its exit, or at its entry bridge when
        /// it has no exit. While monsters remain, the go point follows the player when they stand
        /// in the room and falls back to the bridge point when they leave.
        /// </summary>
        IEnumerator WaitMons(Game_TileMap room)
        {
            _battleMap = room;
            var tempPos = rGogogoPos;
            if (!ReferenceEquals(room.rwExitBridge, null))
            {
                tempPos = Game_ExFunc.fitOnTerrain(room.rwExitBridge.rSrc.rCenterPos);
            }
            else if (!ReferenceEquals(room.rwEnterBridge, null))
            {
                tempPos = Game_ExFunc.fitOnTerrain(room.rwEnterBridge.rDest.rCenterPos);
            }
            rGogogoPos = tempPos;
            while (_monCreator.HasMonster())
            {
                if(_player != null && _player.rIsAlive)
                {
                    var playerGrid = Game_TileMap.getStandGrid(_player.transform.position);
                    if (playerGrid != null && playerGrid.rMap == room)
                    {
                        rGogogoPos = _player.transform.position;
                    }
                    else
                    {
                        rGogogoPos = tempPos;
                    }
                }
                yield return null;
            }
            _battleMap = null;
            CheckRoomGoPoint();
        }

        /// <summary>
        /// One-shot handler: it unsubscribes itself and switches the UI to boss mode.
        /// </summary>
        void AfterBossEnter()
        {
            Game_Level.afterBossEnterEvent -= AfterBossEnter;
            AComCanvas<S6BattleUI>.instance.ShowAsBoss();
        }

        /// <summary>
        /// Hooks the post-treasure handler once and routes the boss's drop callback here.
        /// </summary>
        void OnCreateBossEvent(Game_Role boss)
        {
            Game_Level.onAfterDropBossTreauseEvent -= OnAfterDropBossTreause;
            Game_Level.onAfterDropBossTreauseEvent += OnAfterDropBossTreause;
            boss.onBossDropItemEvent = OnBossDropItem;
        }

        /// <summary>
        /// boss死掉后，隐藏战斗界面，玩家位置置空，以免无用刷怪 ；玩家本人停止移动
        /// </summary>
        void OnBossDropItem(Game_Role boss)
        {
            // After the boss drops its loot, battle input and the UI are turned off, the player is
            // detached and its AI disabled. The level-change proxy is installed so the next level
            // change leaves the mode.
            ComBattleUtil.EnableBattle(false);
            AComCanvas<S6BattleUI>.instance.Hide();
            var player = Game_Level.rwInst.rPlayer;
            if (player != null)
            {
                player.removeCell(this);
            }

            if (player.rAi != null)
            {
                player.rAi.to(false);
            }

            Game_Level.afterBossLevelChangeProxy = ChangeLevelProxy;
        }

        /// <summary>
        /// One-shot: clears itself and exits through the battle manager instead of loading the next
        /// level.
        /// </summary>
        void ChangeLevelProxy(Data_Level nextLevelData)
        {
            Game_Level.afterBossLevelChangeProxy = null;
            if (this._player != null)
            {
                _player.removeCell(this);
            }
            S6BattleManager.instance.ManualExit();
            return;
        }

        /// <summary>
        /// Shows the result canvas and hands onFinish to it, then unsubscribes so the result is
        /// shown only once.
        /// </summary>
        void OnAfterDropBossTreause(Action onFinish)
        {
            var rolePlayer = rPlayer;
            if (rolePlayer != null)
            {
                rolePlayer.removeCell(this);
                rGogogoPos = rolePlayer.transform.position;
            }
            ComBattleUtil.EnableBattle(false);
            AComCanvas<S6BattleResultCanvas>.instance.Show(
                S6BattleManager.instance.data.pos,
                S6BattleManager.instance.data.oreType,
                S6BattleManager.instance.oreCount,
                _minusOrePercent,
                onFinish);
            Game_Level.onAfterDropBossTreauseEvent -= OnAfterDropBossTreause;
        }


        /// <summary>
        /// Clears monsters, hooks the boss-entry UI switch, walks the player toward the boss map
        /// grid nearest to them, and stops the goblin watch so goblins no longer affect the
        /// outcome.
        /// </summary>
        void BeginBossMap(Game_TileMap map)
        {
            Game_Role.killAllMon();
            Game_Level.afterBossEnterEvent -= AfterBossEnter;
            Game_Level.afterBossEnterEvent += AfterBossEnter;
            var playerPos = _player.transform.position;
            _player.rAi.move(Game_ExFunc.fitOnTerrain(map.getClosetStandGrid(playerPos).rCenterPos));
            setBossMap(map);
            CheckRoomGoPoint();
            if(!ReferenceEquals(_goblinCor,null))
            {
                StopCoroutine(_goblinCor);
                _goblinCor = null;
            }
        }

        /// <summary>
        /// Victory without a boss. It stops the goblin watch, spawning and monsters, disables the
        /// player's AI and detaches it, then plays the boss-death feedback and slow motion. After
        /// 1.5 s it shows the result and exits once the canvas callback fires.
        /// </summary>
        IEnumerator coVictory()
        {
			if (_goblinCor != null)
            {
                StopCoroutine(_goblinCor);
                _goblinCor = null;
            }
            Debug.Log("s6成功完成一般矿点。。。");
            AComCanvas<S6BattleUI>.instance.Hide();
            _monCreator.Stop();
            Game_Role.killAllMon();
            ComBattleUtil.EnableBattle(false);
            var player = rPlayer;
            player.rAi.startState(AI_State_Type.Idle);

			if (player.rAi != null)
			{
				player.rAi.to(false);
			}
            
            if (player != null)
            {
                player.removeCell(this);
            }
            rGogogoPos = player.transform.position;
            JalmeDex.Ex.fmod_play("", JalmeDex.Vals_Audio.Inst["onBossDie"]);
            Glb.glbInst(Vals.Inst._ui_refs._uiOnBossKilled.loaded);
            Game_ExFunc.timeCtrl(0, Vals.Inst._killTime,
                Vals.Inst._curves._killBossTimeCurve);
            Ui_Battle ui = Glb<Ui_Battle>.Inst;
            ui.gameObject.to(false);
            yield return new WaitForSeconds(1.5f);
            ui = Glb<Ui_Battle>.Inst;
            if (ui != null)
            {
                ui.wCanTouch = false;
                ui.gameObject.to(false);
            }
            bool waitResult = true;
            AComCanvas<S6BattleResultCanvas>.instance.Show(
                S6BattleManager.instance.data.pos,
                S6BattleManager.instance.data.oreType,
                S6BattleManager.instance.oreCount,
                _minusOrePercent,
                () => {
                    waitResult = false;
                });
            // Waits for the result canvas to call back and clear the flag.
            while (waitResult)
            {
                yield return null;
            }
            S6BattleManager.instance.ManualExit();
        }

        /// <summary>
        /// Comparing this to null detects a destroyed component, which then drops the static
        /// subscription. A revive lifts goblin immunity. Otherwise a failure event is sent, listing
        /// each selected goblin as resource|level, using the same level rule as InitGoblins; for
        /// example "name1|3,name2|5".
        /// </summary>
        protected override void OnPlayerReviveCallBack(bool isRevive)
        {
            if (this == null)
            {
                Game_Event.onPlayerReviveCallBack -= OnPlayerReviveCallBack;
                return;
            }
            if (isRevive)
            {
                foreach (var goblin in _goblins)
                {
                    if (goblin != null && goblin.rIsAlive)
                    {
                        goblin.rwIgnoreDamage = false;
                    }
                }
            }
            else
            {
                var goblinInfoStr = "";
                foreach (var index in S6Data.Data.battleGoblins)
                {
                    var level = S6Data.Data.GetGoblinDataLv(index);
                    if (S6Data.Data.cpNum2 > 0)
                    {
                        var goblinCfg = SingletonConfig<S6Config>.instance.GetGoblin(index);
                        int lvConsiderCp = goblinCfg.GetCanUpMaxLv(S6Data.Data.maxDepth + 1);
                        if (level < lvConsiderCp)
                        {
                            level = lvConsiderCp;
                        }
                    }

                    if(level < 1)
                    {
                        level = 1;
                    }
                    // A comma is added only before the second and later entries.
                    if (goblinInfoStr.isNotNull())
                    {
                        goblinInfoStr += ",";
                    }
                    goblinInfoStr += string.Format("{0}|{1}", SingletonConfig<S6Config>.instance.GetGoblin(index).roleRef.rResName, level);
                }
                var name = "MineEnd";
                // MineLevel is the one-based floor, pos.y + 1.
                Dictionary<string, object> keyValues = new Dictionary<string, object>()
                {
                    { "Mine_type", "challenge" },
                    { "MineLevel", S6BattleManager.instance.data.pos.y + 1 },
                    { "Goblin_Info", goblinInfoStr },
                    { "Result", "fail"
                    }
                };
                Game_ExFunc.SendBI(name, keyValues);
            }
        }
    }

}
