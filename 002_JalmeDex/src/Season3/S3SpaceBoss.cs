/*
 * Runs the season-3 boss space. EnterBossSpace loads the boss level data, registers this component
 * as Game_Level's special-event proxy and starts DoEnterSpace. DoEnterSpace freezes battle and
 * input, installs the FightBoss room, clear and battle proxies, and changes level. If no
 * intermediate rooms are left, the first loaded map becomes the boss map at once. Otherwise
 * StopGameLevel and ListenPlayerRoom keep loading rooms ahead of the player and spawn one monster
 * wave per newly entered room until the boss room is reached. Boss kills record achievements and
 * add extra drops; ExitSpace and OnDestroy remove the proxies, event subscriptions and spawned
 * objects.
 */
using System.Collections;
using System.Collections.Generic;
using CommonCode;
using DataNet;
using JalmeDex;
using Season;
using Season2;
using Season3;
using Season7;
using UnityEngine;
using Debug = UnityEngine.Debug;
using Ex = JalmeDex.Ex;

namespace Season3
{
    // 叛军

    public class S3SpaceBoss : MonoBehaviour
    {
        /// <summary>
        /// Backing field for monCreator, which finds or adds the component the first time it is
        /// needed.
        /// </summary>
        private MonsterCreator _monCreator;

        // 下一个房间
        private Game_TileMap _nextRoom;

        // 状态
        private SpaceState _state = SpaceState.Normal;

        /// <summary>
        /// Debuff object created only on the intermediate-room path; it is destroyed when the boss
        /// room is reached, on exit, or on destroy.
        /// </summary>
        private SpaceDebuff _debuff;

        /// <summary>
        /// Footprint guide created only when intermediate rooms remain; SetBossMap gives it the
        /// boss map as endMap and then releases it.
        /// </summary>
        private NavigateFootPrint _navigateFoot;

        /// <summary>
        /// True from the start of DoEnterSpace until its last step, or until OnQuitEndless runs;
        /// IsSwithingSpace reports it.
        /// </summary>
        private bool _inEntering;

        private EnvironmentSetting _oldEnvSet = new EnvironmentSetting();

        private S3BossDataLevel _s3BossDataLevel;

        private Data_Level _dataLevel;

        /// <summary>
        /// Maps that already received a monster wave, so ListenPlayerRoom spawns at most once per
        /// map; DoEnterSpace clears it on each entry.
        /// </summary>
        private List<Game_TileMap> _monsterMaps = new List<Game_TileMap>();

        /// <summary>
        /// Intermediate rooms still to load before the boss room. DoEnterSpace resets it to 0,
        /// which selects the direct-to-boss path; StopGameLevel and CreateNewRoom decrement it.
        /// </summary>
        private int _leftSpaceCount;

        /// <summary>
        /// Set by OnBossClearProxy. While it is false, leaving or quitting clears
        /// onFinishEndlessBattleBossProxy so no finish callback from this space remains.
        /// </summary>
        private bool _hasKillBoss = false;

        private string _bossName;

        /// <summary>
        /// The boss map; ListenPlayerRoom spawns no wave there.
        /// </summary>
        private Game_TileMap _bossMap;

        /// <summary>
        /// Object spawned for layer-3-and-above bosses; it is destroyed on exit, on destroy, and on
        /// player death.
        /// </summary>
        private GameObject _lastBossObj;

        public S3BossDataLevel s3BossDataLevel
        {
            get { return _s3BossDataLevel; }
        }

        /// <summary>
        /// Ensures this GameObject uses a single MonsterCreator, reusing one already attached
        /// before adding a new one.
        /// </summary>
        private MonsterCreator monCreator
        {
            get
            {
                if (_monCreator == null)
                {
                    _monCreator = gameObject.GetComponent<MonsterCreator>();
                    if (_monCreator == null)
                        _monCreator = gameObject.AddComponent<MonsterCreator>();
                }

                return _monCreator;
            }
        }

        public bool IsSwithingSpace()
        {
            return _inEntering;
        }

        /// <summary>
        /// Cleans up only while this component is still the active proxy, so it never clears proxy
        /// state that now belongs to another handler.
        /// </summary>
        private void OnDestroy()
        {
            if (Game_Level.SpecialEventProxy == this)
            {
                Game_Level.SpecialEventProxy = null;
                Ui_Battle.onQuitEndlessEvent -= OnQuitEndless;
                if (!_hasKillBoss)
                {
                    Game_Level.onFinishEndlessBattleBossProxy = null;
                }
                if (_debuff != null)
                {
                    _debuff.HideAndDestroy();
                    _debuff = null;
                }
                if (_navigateFoot != null)
                {
                    _navigateFoot.HideAndDestroy();
                    _navigateFoot = null;
                }
                if (_lastBossObj != null)
                {
                    Destroy(_lastBossObj);
                    _lastBossObj = null;
                }
                if (Game_Level.rwInst != null)
                {
                    Game_Level.rwInst.onCreateBossEvent -= OnCreateBossEvent;
                }
            }
        }

        /// <summary>
        /// Leaves the space only if this is the active proxy. Unlike OnDestroy, it also stops
        /// monster creation, clears the boss-clear proxy, hides the battle bar and switches the
        /// environment to _oldEnvSet.
        /// </summary>
        public void ExitSpace()
        {
            if (Game_Level.SpecialEventProxy == this)
            {
                Game_Role player = Game_Level.rwInst.rPlayer;
                if (player != null)
                {
                    // Hands path-finding back to the player's idle AI.
                    player.GetComponent<AI_State_Player_Idle>().autoFindPath = true;
                }

                if (!_hasKillBoss)
                {
                    Game_Level.onFinishEndlessBattleBossProxy = null;
                }
                if(Game_Level.rwInst != null)
                {
                    Game_Level.rwInst.onCreateBossEvent -= OnCreateBossEvent;
                }
                monCreator.Stop();
                Game_Level.SpecialEventProxy = null;
                Game_Level_FightBoss.onBossClearProxy = null;

                Ui_Battle.onQuitEndlessEvent -= OnQuitEndless;
                S3BattleBar.HideInstance();
                if (_debuff != null)
                {
                    _debuff.HideAndDestroy();
                    _debuff = null;
                }
                if (_navigateFoot != null)
                {
                    _navigateFoot.HideAndDestroy();
                    _navigateFoot = null;
                }
                if (_lastBossObj != null)
                {
                    Destroy(_lastBossObj);
                    _lastBossObj = null;
                }
                // Coroutines are stopped before the environment switch starts, so the enter and
                // room-listening coroutines end but the new switch coroutine survives.
                StopAllCoroutines();
                StartCoroutine(S3SpaceManager.instance.SwitchEnvironment(_oldEnvSet));
                Debug.Log("退出虚空了。。。");
                Ex_DataNetOp.SendGameLog(LogTag.Process, "叛军离开", _s3BossDataLevel._bossName,LogScene.S3,LogSourceType.None);
            }
        }

        /// <summary>
        /// Handles quitting the endless battle UI. It unsubscribes itself and the boss hook but
        /// leaves the special-event proxy registered.
        /// </summary>
        private void OnQuitEndless()
        {
            if (Game_Level.rwInst != null)
            {
                Game_Level.rwInst.onCreateBossEvent -= OnCreateBossEvent;
            }
            if (!_hasKillBoss)
            {
                Game_Level.onFinishEndlessBattleBossProxy = null;
            }
            _inEntering = false;
            Ui_Battle.onQuitEndlessEvent -= OnQuitEndless;
        }

        /// <summary>
        /// Marks the shared level data as a special level before entering, so the level change in
        /// DoEnterSpace receives the flag.
        /// </summary>
        public void EnterBossSpace(string bossName)
        {
            _s3BossDataLevel = Season3BattleConfig.instance.GetBossDataLevel(bossName);
            _dataLevel = _s3BossDataLevel._levelData;
            _dataLevel.isSpecialLv = true;
            EnterSpace();
            Ex_DataNetOp.SendGameLog(LogTag.Process, "叛军进入", _s3BossDataLevel._bossName, LogScene.S3, LogSourceType.None);
        }

        /// <summary>
        /// The proxy check makes a repeated call a no-op while this space is active.
        /// StopAllCoroutines cancels any environment switch still running from a previous exit.
        /// </summary>
        private void EnterSpace()
        {
            if (Game_Level.SpecialEventProxy != this)
            {
                _hasKillBoss = false;
                Game_Level.SpecialEventProxy = this;
                Ui_Battle.onQuitEndlessEvent += OnQuitEndless;
                Debug.Log("进入了虚空之中了。。。");
                StopAllCoroutines();
                StartCoroutine(DoEnterSpace());
            }
        }

        private void BossBattleProxy()
        {
        }

        /// <summary>
        /// FightBoss calls this to choose a room prefab. With no intermediate rooms left it returns
        /// the boss room, falling back to a random room if the boss room is not loaded.
        /// </summary>
        private Data_Map MapPrefabProxy()
        {
            StartCoroutine(S3SpaceManager.instance.SwitchEnvironment(Season3BattleConfig.instance.beforeEnterDoorEnv));
            if (_leftSpaceCount == 0)
            {
                return GetBossRoomPre();
            }
            if (_dataLevel._startRoom.loaded != null)
                _dataLevel._startRoom.loaded.GetComponent<Data_Map>();
            else
                RandOneMap();

            return RandOneMap();
        }

        private static void OnFinishAndQuitBossBattle()
        {
            Ui_GameMode.OpenS3Ui();
        }

        /// <summary>
        /// Marks the boss as killed, so exiting keeps the finish callback that reopens the season-3
        /// UI.
        /// </summary>
        private void OnBossClearProxy()
        {
            // 通关
            _hasKillBoss = true;
            Game_Level.onFinishEndlessBattleBossProxy = OnFinishAndQuitBossBattle;
            //处理成就
            if (_s3BossDataLevel._bossName == "boss_s3_high1")
            {
                // The three named bosses each save server racing data and add their own
                // achievement; every clear, named or not, adds one ChallengeS3 progress.
                Vals_GameActivity.Inst.rAllServerRacing.SaveSeverData(Game_ActivityAllServerRacing.eAllServerRacingModel.BossFirst, _s3BossDataLevel._bossName, 1, true);
                Game_SaveLoad.AddSeasonAchvProgress(eActiveAchvType.KillS3HighBoss, 1);
            }
            else if (_s3BossDataLevel._bossName == "boss_s3_high2")
            {
                Vals_GameActivity.Inst.rAllServerRacing.SaveSeverData(Game_ActivityAllServerRacing.eAllServerRacingModel.BossFirst, _s3BossDataLevel._bossName, 1, true);
                Game_SaveLoad.AddSeasonAchvProgress(eActiveAchvType.KillS3HighConcealBoss, 1);
            }
            else if (_s3BossDataLevel._bossName == "boss_s3_final")
            {
                Vals_GameActivity.Inst.rAllServerRacing.SaveSeverData(Game_ActivityAllServerRacing.eAllServerRacingModel.BossFirst, _s3BossDataLevel._bossName, 1, true);
                Game_SaveLoad.AddSeasonAchvProgress(eActiveAchvType.KillS3FinallyBoss, 1);
            }
            Game_SaveLoad.AddSeasonAchvProgress(eActiveAchvType.ChallengeS3, 1);
        }

        /// <summary>
        /// Attached to each boss created after entry, so that boss calls OnBossDropItem when it
        /// drops items.
        /// </summary>
        private void OnCreateBossEvent(Game_Role boss)
        {
            boss.onBossDropItemEvent = OnBossDropItem;
        }

        /// <summary>
        /// 额外掉落签证
        /// </summary>
        /// <param name="boss"></param>
        private void OnBossDropItem(Game_Role boss)
        {
            // 掉落boss额外道道具
            if (!string.IsNullOrEmpty(_s3BossDataLevel._exDropItem.itemName) && Random.Range(0f, 1f) < _s3BossDataLevel._exDropItem.rate)
            {
                // Reached only when an extra item is configured and a uniform roll in [0,1] falls
                // below its rate; with a rate of 0.25, about one kill in four passes.
                Game_Item item = ResLoader.Load<Game_Item>("pfb/item/" + _s3BossDataLevel._exDropItem.itemName);
                if (item != null)
                {
                    // Equipment is generated anew with the level's boss drop level, quality and
                    // power settings, and runes are generated anew as well; other items are added
                    // by prefab name.
                    if (item.rType == eItemType.equip)
                    {
                        string equipName = Game_ItemEquip.genNewEquip(item.gameObject.name, _dataLevel._rBossItemCfg._dropItemLv,
                                                                       _dataLevel._rBossItemCfg._dropItemQuality, (item as Game_ItemEquip).rSubType,
                                                                       _dataLevel._rBossItemCfg._dropItemPowerCfg,
                                                                       genEquipType: GenEquipType.Normal);
                        Game_Level.rwInst.addBossTreasure(equipName, 15);
                    }
                    else if (item.rType == eItemType.rune)
                    {
                        string itemNmae = Game_ItemRune.genNewRune(item.gameObject.name, 1);
                        Game_Level.rwInst.addBossTreasure(itemNmae, 15);
                    }
                    else
                    {
                        Game_Level.rwInst.addBossTreasure(item.gameObject.name, 15);
                    }
                }
            }
            // Bosses below layer 3 also drop a ticket named after the boss. For boss_s3_high1 this
            // happens only once showLastBoss is set.
            if (_s3BossDataLevel._layer < 3)
            {
                if (_s3BossDataLevel._bossName == "boss_s3_high1" && !Season3Data.Data.showLastBoss)
                {
                    return;
                }
                string ticketItemName = "s3_BossTicket_" + _s3BossDataLevel._bossName;
                Game_Level.rwInst.addBossTreasure(ticketItemName, 100);
                // Extra copies come from S7BuffDao; an add of 2 gives three tickets in total.
                int add = S7BuffDao.GetS3BossTicketDropAdd(_s3BossDataLevel._bossName);
                for (int i = 0; i < add; i++)
                {
                    Game_Level.rwInst.addBossTreasure(ticketItemName, 100);
                }
            }
        }

        /// <summary>
        /// Kills all monsters and then registers the map as the boss map. Layer 3 and above marks
        /// the map as not enterable and spawns lastBossObj under the player's parent when there is
        /// a player.
        /// </summary>
        private void SetBossMap(Game_TileMap map)
        {
            _bossMap = map;
            Game_Role.killAllMon();
            if (Game_Level.rwInst != null)
            {
                if (_s3BossDataLevel._layer >= 3)
                {
                    Game_Level.rwInst.SetBossMapNotEnter(map);
                    GameObject lastBossObj = SingletonConfig<Season3BattleConfig>.instance.lastBossObj;
                    Game_Role player = Game_Level.rwInst.rPlayer;
                    if (player != null)
                    {
                        _lastBossObj = Object.Instantiate(lastBossObj, player.transform.parent);
                    }
                    else
                    {
                        _lastBossObj = Object.Instantiate(lastBossObj);
                    }

                    if (_navigateFoot != null)
                    {
                        _navigateFoot.endMap = map;
                    }
                }
                else
                {
                    Game_Level.rwInst.setBossMap(map, null);
                    if (_navigateFoot != null)
                    {
                        _navigateFoot.endMap = map;
                    }
                }
            }

            // The footprints are hidden and the reference is released, so later cleanup skips
            // them.
            if (_navigateFoot != null)
            {
                _navigateFoot.HideAllFootPrints();
                _navigateFoot = null;
            }
        }

        /// <summary>
        /// Runs once per entry. It resets the room state, freezes roles, battle and input, changes
        /// level through FightBoss, and then either starts the boss fight at once or prepares
        /// intermediate rooms.
        /// </summary>
        private IEnumerator DoEnterSpace()
        {
            _monsterMaps.Clear();
            _state = SpaceState.Normal;

            // Clears any finish callback left from an earlier run before this run decides its own.
            Game_Level.onFinishEndlessBattleBossProxy = null;

            _leftSpaceCount = 0;

            _inEntering = true;

            // Needs a live player here; player and idleAi are used later without checks.
            Game_Role player = Game_Level.rwInst.rPlayer;
            Game_Role.killAllMon();
            player.actionStop();
            AI_State_Player_Idle idleAi = player.GetComponent<AI_State_Player_Idle>();
            if (player.rAi != null)
            {
                player.rAi.to(false);
            }

            ComBattleUtil.FreeRoles();
            ComBattleUtil.EnableBattle(false);
            UIEventSystem.EnableInput = false;

            // 设置大门切换相关处理
            Game_Level_FightBoss.bossBattleProxy = BossBattleProxy;
            // The proxies are installed before changeToLevel so the level load already uses
            // MapPrefabProxy and the clear handler.
            Game_Level_FightBoss.mapRoomPreProxy = MapPrefabProxy;
            Game_Level_FightBoss.onBossClearProxy = OnBossClearProxy;

            //切地图
            bool wait = true;
            var lightMgr = Glb<Game_LightMgr>.Inst;
            StartCoroutine(S3SpaceManager.instance.SwitchEnvironment(Season3BattleConfig.instance.afterEnterDoorEnv));
            // Lighting is locked to this transform while the level changes and unlocked once
            // loading has finished.
            lightMgr.Lock(transform);
            Game_Level.changeToLevel(_dataLevel, false, eGame_Level_Change.jumpFall,
                                     "Game_Level_FightBoss", null,
                                     () => { wait = false; }, true);
            // Waits for the level change callback, then one more frame so the loaded maps are in
            // place.
            while (wait)
                yield return null;

            yield return null;

            lightMgr.UnLock();

            // Removing before adding keeps exactly one subscription when entering again.
            Game_Level.rwInst.onCreateBossEvent -= OnCreateBossEvent;
            Game_Level.rwInst.onCreateBossEvent += OnCreateBossEvent;
            var normalCameraSet = SingletonConfig<Season3BattleConfig>.instance.cameraStateSet.normal;
            SetCameraState(normalCameraSet.tag, normalCameraSet.crossTime);
            if (_leftSpaceCount == 0)
            {
                // With no intermediate rooms, the first loaded room becomes the boss map right
                // away and the player's AI and path-finding are restored.
                Game_TileMap map = Game_Level.rwInst.loadedMap[0];

                if (player.rAi != null)
                {
                    player.rAi.to(true);
                }

                idleAi.autoFindPath = true;

                SetBossMap(map);
                _state = SpaceState.Battle;
            }
            else
            {
                // Intermediate path: StopGameLevel loads the next rooms and starts
                // ListenPlayerRoom, then the debuff is attached to the player.
                yield return StopGameLevel();

                _debuff = Instantiate(SingletonConfig<Season3BattleConfig>.instance.debuff);
                _debuff.Init(Game_Level.rwInst.rPlayer);
                _debuff.Active(true);
            }
            UnLockCameraState();
            // 播放音乐
            Ex.fmod_play("bgm", "event:/void/void_bgm");
            // 战斗开启

            Game_Level_FightBoss.bossBattleProxy = null;
            // Only the battle and room proxies are cleared here; onBossClearProxy stays set until
            // ExitSpace, so a later boss kill still reaches OnBossClearProxy.
            Game_Level_FightBoss.mapRoomPreProxy = null;
            ComBattleUtil.UnFreeRoles();
            ComBattleUtil.EnableBattle(true);
            UIEventSystem.EnableInput = true;

            // Footprints guide the player only while intermediate rooms remain.
            if (_leftSpaceCount > 0)
            {
                _navigateFoot = Instantiate(SingletonConfig<Season3Config>.instance.nagigateFoot);
                _navigateFoot.Init(Game_Level.rwInst.rPlayer);
                _navigateFoot.Begin();
            }

            _inEntering = false;
        }

        // 随机一个房间
        private Data_Map RandOneMap()
        {
            // Picks a random entry from the level's room list and expects its loaded prefab to
            // carry a Data_Map.
            Data_Map m = _dataLevel._roomList.randChoose().loaded.GetComponent<Data_Map>();
            return m;
        }

        // 封魔之印
        private Data_Map GetBossRoomPre()
        {
            // Uses the boss room prefab when it is loaded and otherwise falls back to a random
            // room.
            RefGameObject obj = _dataLevel._bossRoom;
            if (obj.loaded != null)
            {
                return obj.loaded.GetComponent<Data_Map>();
            }

            return RandOneMap();
        }

        /// <summary>
        /// Halts the level's own spawning and coroutines, then loads the next room: the boss room
        /// if the count reaches 0, a random room otherwise. It also preloads one more room. With a
        /// count of 3, the first step gives 2 and loads a random room as _nextRoom, then the count
        /// drops to 1 and another random room is preloaded. With a count of 1, the boss room
        /// becomes _nextRoom and nothing is preloaded.
        /// </summary>
        private IEnumerator StopGameLevel()
        {
            Debug.Log("s3BOSS房间处理");
            // 进boss房间时，停止刷怪
            Game_Role player = Game_Level.rwInst.rPlayer;
            AI_State_Player_Idle idleAi = player.GetComponent<AI_State_Player_Idle>();
            if (player.rAi != null)
            {
                player.rAi.to(false);
            }

            Game_Role.killAllMon();
            Game_Level.rwInst.ClearExcludeMap();
            Game_Level.rwInst.StopAllCoroutines();
            idleAi.autoFindPath = true;
            yield return null;

            player.rAi.to(true);

            Game_TileMap startMap = Game_Level.rwInst.loadedMap[0];

            _leftSpaceCount--;
            if (_leftSpaceCount <= 0)
            {
                Game_TileMap bossMap = Game_Level.rwInst.DirectLoadMap(GetBossRoomPre());
                _nextRoom = bossMap;
            }
            else
            {
                Game_TileMap nextMap = Game_Level.rwInst.DirectLoadMap(RandOneMap());
                _nextRoom = nextMap;
            }
            // 解封
            _nextRoom.rwIsOpen = true;
            startMap.rwIsOpen = true;
            startMap.rwExitBridge.destroyDoor();


            if (_leftSpaceCount > 0)
            {
                _leftSpaceCount--;
                if (_leftSpaceCount == 0)
                {
                    Game_Level.rwInst.DirectLoadMap(GetBossRoomPre());
                }
                else
                {
                    Game_Level.rwInst.DirectLoadMap(RandOneMap());
                }
            }

            CheckRoomGoPoint();
            StartCoroutine(ListenPlayerRoom());
        }

        /// <summary>
        /// Points the level's rGogogoPos at the centre of the destination of _nextRoom's entry
        /// bridge; it is skipped when there is no room or no bridge.
        /// </summary>
        private void CheckRoomGoPoint()
        {
            if (_nextRoom != null && _nextRoom.rwEnterBridge != null)
            {
                Vector3 pos = _nextRoom.rwEnterBridge.rDest.rCenterPos;
                Game_Level.rwInst.rGogogoPos = pos;
            }
        }

        /// <summary>
        /// Once 4 or more maps are loaded, the oldest is unloaded unless the player stands on it; a
        /// player off any grid also allows the unload.
        /// </summary>
        private void RemoveFirstRoom()
        {
            if (Game_Level.rwInst.loadedMap.Count >= 4)
            {
                Game_TileMap_Grid playerGrid = Game_TileMap.getStandGrid(Game_Level.rwInst.rPlayer.transform.position);
                if (playerGrid == null || playerGrid.rMap != Game_Level.rwInst.loadedMap[0])
                    Game_Level.rwInst.UnLoadFirstMap();
            }
        }

        /// <summary>
        /// Needs at least two loaded maps. The newest map is generated and becomes _nextRoom, the
        /// previous one loses its exit door, and, while rooms remain, one more is preloaded: the
        /// boss room when the count reaches 0.
        /// </summary>
        public void CreateNewRoom()
        {
            Game_TileMap curMap = Game_Level.rwInst.loadedMap[Game_Level.rwInst.loadedMap.Count - 1];
            curMap.delayLoadOrGen();
            _nextRoom = curMap;
            _nextRoom.rwIsOpen = true;

            Game_TileMap lastMap = Game_Level.rwInst.loadedMap[Game_Level.rwInst.loadedMap.Count - 2];
            lastMap.rwIsOpen = true;
            lastMap.rwExitBridge.destroyDoor();

            RemoveFirstRoom();
            CheckRoomGoPoint();
            if (_leftSpaceCount > 0)
            {
                _leftSpaceCount--;
                if (_leftSpaceCount <= 0)
                {
                    Game_Level.rwInst.DirectLoadMap(GetBossRoomPre());
                }
                else
                {
                    Game_Level.rwInst.DirectLoadMap(RandOneMap());
                }

                // Runs after each preload, so monsters left with no grid beneath them after the
                // map change are killed.
                ClearInvalidMonsters();
            }
        }

        private void SetCameraState(string stateTag, float time)
        {
            S3SpaceManager.instance.SetCameraState(stateTag, time);
        }

        private void UnLockCameraState()
        {
            Glb<Game_CamMgr>.Inst.UnLockState();
        }

        
        /// <summary>
        /// 处理位于斜面上的怪物
        /// </summary>
        private void ClearInvalidMonsters()
        {
            // Iterates a copy of rTeam_1, so kills that change the team list do not disturb the
            // loop.
            var monsters = new HashSet<Game_Role>(GameRolesManager.rTeam_1);
            foreach (var monster in monsters)
            {
                if (monster == null)
                    continue;
                if (!monster.rIsAlive)
                    continue;
                Game_TileMap_Grid grid = Game_TileMap.getStandGrid(monster.transform.position);
                if (grid == null)
                {
                    monster.kill(Vector3.up, eKillType.normal);
                }
            }
        }

        /// <summary>
        /// 非最后一场
        /// </summary>
        /// <param name="room"> 战斗房间 </param>
        /// <returns></returns>
        private IEnumerator DoNormalRoomBattle(Game_TileMap room)
        {
            // Waits 0.1 s, clears any previous death handler, then spawns one wave for the room
            // using the boss level's data.
            yield return new WaitForSeconds(0.1f);
            Data_Level lvl = _dataLevel;

            // 怪物死亡事件
            monCreator.onMonDieEvent = null;

            monCreator.CreateOneWaveMonsters(room, lvl, null);
        }

        /// <summary>
        /// Polls once a second. On player death it marks the run failed and removes the spawned
        /// objects. When the player enters _nextRoom it either advances to another room or, once no
        /// rooms are left, waits until the player stands on plain ground in the boss room and then
        /// starts the boss fight.
        /// </summary>
        private IEnumerator ListenPlayerRoom()
        {
            Game_Role player = Game_Level.rwInst.rPlayer;
            var wt = new WaitForSeconds(1f);
            while (true)
            {
                if (_nextRoom == null)
                {
                    break;
                }

                // The death flag comes from S3SpaceManager, which sets it when the revive callback
                // reports false.
                if (S3SpaceManager.IsPlayerDead())
                {
                    Debug.Log("玩家死亡");
                    _nextRoom = null;
                    _state = SpaceState.Fail;
                    if (_debuff != null)
                    {
                        _debuff.HideAndDestroy();
                    }
                    if (_navigateFoot != null)
                    {
                        _navigateFoot.HideAndDestroy();
                    }
                    if (_lastBossObj != null)
                    {
                        Destroy(_lastBossObj);
                        _lastBossObj = null;
                    }

                    S3BattleBar.instance.Hide();
                    yield break;
                }
                
                if (player == null)
                {
                    yield return null;
                    continue;
                }
                // 玩家摔死或者其他状况导致直接跳转到下一个房间
                Game_TileMap_Grid playerGrid = Game_TileMap.getStandGrid(player.transform.position);
                if (playerGrid != null)
                {
                    // Standing in _nextRoom, whether by walking, falling or any other jump, counts
                    // as reaching it.
                    if (playerGrid.rMap == _nextRoom)
                    {
                        RemoveFirstRoom();
                        // No rooms remain, so CreateNewRoom makes the newest loaded map, the boss
                        // room, into _nextRoom.
                        if (_leftSpaceCount <= 0)
                        {
                            CreateNewRoom();
                            // 监听玩家在没在新房间的正常位置
                            while (true)
                            {
                                if (player == null)
                                {
                                    break;
                                }
                                playerGrid = Game_TileMap.getStandGrid(player.transform.position);
                                // Checked every frame: the player must be on a ground grid of the
                                // boss room that is not a bridge, not a wall and not blocked.
                                if (playerGrid != null && !playerGrid.rIsBridge &&
                                    !playerGrid.rwIsWall && !Ex.isBlocked(playerGrid) &&
                                    playerGrid.rMap == _nextRoom && _nextRoom.groundGrids.Contains(playerGrid))
                                {
                                    RemoveFirstRoom();
                                    break;
                                }

                                yield return null;
                            }
                            // Layer 3 and above records the last boss battle and unloads every map
                            // loaded before the boss room.
                            if (_s3BossDataLevel._layer >= 3)
                            {
                                Season3Dao.SetAsLastBossBattle(_s3BossDataLevel._bossName);
                                while ((Game_Level.rwInst != null) &&
                                       Game_Level.rwInst.loadedMap.Count > 0 &&
                                       Game_Level.rwInst.loadedMap[0] != _nextRoom)
                                    Game_Level.rwInst.UnLoadFirstMap();
                            }

                            if (_debuff != null)
                            {
                                _debuff.HideAndDestroy();
                                _debuff = null;
                            }
                            if (_navigateFoot != null)
                            {
                                _navigateFoot.HideAndDestroy();
                                _navigateFoot = null;
                            }
                            if (player == null)
                            {
                                yield return null;
                                continue;
                            }
                            if (player.rAi != null)
                            {
                                player.rAi.to(true);
                            }
                            player.GetComponent<AI_State_Player_Idle>().autoFindPath = true;
                            var battleCameraSet = SingletonConfig<Season3BattleConfig>.instance.cameraStateSet.battle;
                            SetCameraState(battleCameraSet.tag, battleCameraSet.crossTime);
                            UnLockCameraState();
                            // 走到新房间里了，boss战开始
                            SetBossMap(_nextRoom);
                            _state = SpaceState.Battle;
                            yield break;
                        }
                        // Rooms remain, so advance one room and preload the next.
                        CreateNewRoom();
                    }

                    // The first visit to each map starts its wave; later visits do nothing.
                    if (!_monsterMaps.Contains(playerGrid.rMap))
                    {
                        _monsterMaps.Add(playerGrid.rMap);

                        // 封印之地不刷怪
                        if (playerGrid.rMap != _bossMap)
                        {
                            StartCoroutine(DoNormalRoomBattle(playerGrid.rMap));
                        }
                    }
                }

                yield return wt;
            }

            // Reached only when _nextRoom is null at the top of the loop.
            yield return null;
            Debug.Log("监听玩家房间结束");
        }
    }
}
