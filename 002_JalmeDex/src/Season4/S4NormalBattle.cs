/*
 * Runs one Season 4 map-node battle, from entry to the result screen and the return level.
 * EnterBattle decides whether the node has a boss, picks level data and the monster total, and
 * starts DoEnterSpace. DoEnterSpace loads the fight level with proxies installed, then
 * StopGameLevel seeds the first rooms and starts ListenPlayerRoom. ListenPlayerRoom streams rooms
 * as the player walks forward, spawns one wave per room, and tracks kill progress through
 * OnMonDead. The battle ends on either a boss path (OnCreateBossEvent, OnBossDropItem, result
 * canvas, ChangeLevelProxy) or a normal path (DoListenFinish, DoNormalSuccess). Both paths end in
 * DoChangeLevel, whose ExitBattle removes every static hook while Game_Level.SpecialEventProxy
 * still points at this object.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using CommonCode;
using DG.Tweening;
using Season;
using Season2;
using JalmeDex;
using UnityEngine;

namespace Season4 {
    /// <summary>
    /// Added to the player with addCell while a battle runs, and removed on finish or exit.
    /// </summary>
    public class S4NormalBattle : Game_Cell {
        /// <summary>
        /// Kept parallel to _roomInfoList, so the same index describes the same room. AddRoom
        /// appends to both lists and RemoveFirstRoom removes index 0 from both, which keeps them
        /// aligned.
        /// </summary>
        List<Game_TileMap> _roomList = new List<Game_TileMap>();

        /// <summary>
        /// Target point that ListenPlayerRoom writes back into Game_Level.rwInst.rGogogoPos
        /// whenever the two differ.
        /// </summary>
        [SerializeField] private Vector3 _gogoPos;

        /// <summary>
        /// Per-room flags. index is the generation counter at creation, not the current list
        /// position, which shifts after RemoveFirstRoom. hasCheck marks the player's first visit
        /// and hasCreateMon makes sure a room spawns at most one wave.
        /// </summary>
        public class TileMapInfo {
            public int index;
            public bool  hasCheck;
            public bool  isBoss;
            public bool  isElite;
            public bool  first;
            public bool  hasCreateMon;
        }

        List<TileMapInfo> _roomInfoList = new List<TileMapInfo>();

        /// <summary>
        /// Room count read from config for the point type. A value of 1 or less means a single room
        /// with no streaming when a boss exists.
        /// </summary>
        private int        _totalRoomCount;
        /// <summary>
        /// Counts every room ever added and is never decremented by RemoveFirstRoom.
        /// </summary>
        private int        _nowGenRoomCount;
        /// <summary>
        /// Newest loaded room, set by CreateNewRoom. Setting it to null ends the ListenPlayerRoom
        /// loop.
        /// </summary>
        private Game_TileMap _nextRoom;
        private BattleState  _state;

        private S4MapDataLevel  _s4DataLevel;
        private S4BossDataLevel _s4BossData;

        // 基础数据
        private Data_Level          _dataLevel;
        private RefGameObject[]     _bossRooms;
        private int                 _gpIndex;
        private int                 _areaIndex;
        private int                 _posIndex;
        private MapPointData        _point;
        private float               _beginTime;
        private float               _overTime;
        /// <summary>
        /// True while DoEnterSpace or DoChangeLevel is moving between levels.
        /// </summary>
        private bool                _swithing;
        private bool                _hasKillBoss;
        private bool                _hasCreateBossRoom;
        private Game_TileMap        _bossMap;
        /// <summary>
        /// Percentage on a 0–100 scale, compared in BossDropBlessCheck.
        /// </summary>
        private float               _bossDropBlessPercent;
        private int                 _monCountPerRoom;
        private int                 _totalMonCount;
        /// <summary>
        /// Share of the 0–1 progress bar earned per kill before the buff multiplier is applied.
        /// </summary>
        private float               _progressPerMon;
        private float               _nowKillProgress;
        private bool                _hasBoss;        

        // 奖励数值
        private float _rewardMul = 1;
        /// <summary>
        /// Extra seconds from a shop buff, added to the configured battle buff window.
        /// </summary>
        private float _battleBuffTimeAdd;
        /// <summary>
        /// Multiplier on each kill's progress. DoBattle raises it after each wave and BuffWait
        /// resets it to 1.
        /// </summary>
        private int   _nowBuffCount = 1;

        public Data_Level dataLevel {
            get { return _dataLevel; }
        }

        public BattleState state {
            get => _state;
        }

        
        public S4MonsterCreator monCreator {
            get {
                return S4BattleManager.instance.monCreator;
            }
        }

        /// <summary>
        /// Linear search of _roomList. Returns null for maps that were never added or that
        /// RemoveFirstRoom has already dropped.
        /// </summary>
        private TileMapInfo GetRoomInfo(Game_TileMap map) {
            int index = _roomList.IndexOf(map);
            if (index >= 0) {
                return _roomInfoList[index];
            }

            return null;
        }

        public float useTime {
            get => _overTime - _beginTime;
        }

        /// <summary>
        /// Writes both copies so the per-frame sync in ListenPlayerRoom does not overwrite the new
        /// value.
        /// </summary>
        void SetGoGoPos(Vector3 pos) {
            _gogoPos                        = pos;
            Game_Level.rwInst.rGogogoPos    = pos;
        }

        public bool IsSwithing() {
            return _swithing;
        }

        /// <summary>
        /// Unhooks the static proxies and events if the component is destroyed while a battle is
        /// still active.
        /// </summary>
        private void OnDestroy() {
            ExitBattle();
        }

        /// <summary>
        /// Installed as the level's roleResetInitDataProxy. A summon counts as a monster unless its
        /// summoner is the current player, and the reset data then comes from the area's map level.
        /// Returns null before EnterBattle has set _s4DataLevel.
        /// </summary>
        Game_Role_Property[] ResetRoleInitDataProxy(Game_Role role) {
            if (_s4DataLevel == null) {
                return null;
            }
            eRoleType oldType = role._misc._roleType;

            if (oldType == eRoleType.summon) {
                if (role.rwSummoner == null || (role.rwSummoner != Game_Level.rwInst.rPlayer)) {
                    oldType = eRoleType.mon;
                }
                else {
                    oldType = eRoleType.summon;
                }
            }
            return _s4DataLevel.GetMonResetDatas(oldType);
        }

        /// <summary>
        /// Acts only while this object is the SpecialEventProxy, so repeated calls from OnDestroy,
        /// OnQuitEndless and DoChangeLevel unhook everything once.
        /// </summary>
        public void ExitBattle() {
            if (Game_Level.SpecialEventProxy == this) {
                Game_Level.SpecialEventProxy = null;
                // After a boss kill, OnBossClearProxy has installed OnFinishAndQuitBossBattle, so
                // that proxy is kept in place.
                if (!_hasKillBoss) {
                    Game_Level.onFinishEndlessBattleBossProxy = null;
                }
                if (Game_Level.rwInst != null) {
                    Game_Role player = Game_Level.rwInst.rPlayer;
                    if (player != null) {
                        player.removeCell(this);
                        player.GetComponent<AI_State_Player_Idle>().autoFindPath = true;
                        S4BattleManager.instance.RemoveGhostSkill();
                        S4BattleManager.instance.ClearBuffs();
                    }

                    Game_Level.rwInst.onCreateBossEvent -= OnCreateBossEvent;
                    // Cleared only if it still points at this battle's method, so a proxy
                    // installed by someone else is left alone.
                    if (Game_Level.rwInst.roleResetInitDataProxy == ResetRoleInitDataProxy) {
                        Game_Level.rwInst.roleResetInitDataProxy = null;
                    }
                }

                S4BattleUI.HideIfNotNull();
                monCreator.Stop();
                Game_Level_FightBoss.onBossClearProxy         = null;
                Ui_Battle.onQuitEndlessEvent                 -= OnQuitEndless;
                Game_Level.onAfterDropBossTreauseEvent       -= OnAfterDropBossTreause;
                Game_Level.afterBossLevelChangeProxy         =  null;
                Game_Level.afterBossEnterEvent               -= AfterBossEnter;
                this.StopAllCoroutines();
                Debug.Log("退出s4据点战。。。");
            }
        }

        private void OnQuitEndless() {
            ExitBattle();
        }

        /// <summary>
        /// Spawns a regular-sized wave (_monCountPerRoom monsters) into the boss map.
        /// </summary>
        public void CreateBossWave(int count) {
            monCreator.CreateOneWave(_bossMap, _dataLevel, _monCountPerRoom);
        }

        /// <summary>
        /// Does nothing while this battle is already the active special event. Otherwise it resets
        /// the reward state, picks the boss or normal data, and starts DoEnterSpace.
        /// </summary>
        public void EnterBattle(int gpIndex) {
            
            _rewardMul          = 1;
            if (Game_Level.SpecialEventProxy != this) {
                // 奖励增加的buff
                _battleBuffTimeAdd = 0;
                var addBuff = Season4Data.Data.GetActiveShopBuff<S4GhostMinusCountBuff>();
                if (addBuff != null) {
                    _battleBuffTimeAdd = addBuff.addTime;
                }
                _gpIndex           = gpIndex;
                MapData.ChangeGlobalToLocal(gpIndex, out _posIndex, out _areaIndex);
                _point = Season4Data.Data.global.mapData.GetPos(gpIndex);
                _hasBoss = false;
                // 魔窟是有boss的。
                if (_point.type != MapPointType.Normal && _point.type != MapPointType.Village) {
                    _hasBoss = true;
                }
                else {
                    var  mapData         = Season4Data.Data.global.mapData;
                    var  areaData        = mapData.areas[_areaIndex];
                    AS4NodeAffix affData = SingletonConfig<Season4Config>.instance.affixes.GetAffix(areaData.affix);
                    if (affData != null) {
                        if (affData is S4LuanRuAffix s4LuanRu) {
                            // Only nodes under 100% finish progress roll. For example, a rate of
                            // 0.3 gives a 30% chance of a boss fight paid at double reward.
                            if (Season4Data.Data.global.GetFinishProgress(gpIndex) < 100) {
                                if (UnityEngine.Random.Range(0, 1.0f) < s4LuanRu.rate) {
                                    _hasBoss = true;
                                    _rewardMul = 2;
                                }
                            }
                        }
                    }
                }
                _s4DataLevel = SingletonConfig<Season4BattleConfig>.instance.getLevelByArea(_areaIndex);
                // Boss data supplies its own level, boss rooms and a monster total per point type.
                // Normal data uses the level's _monNum.
                if (_hasBoss) {
                    _s4BossData        = SingletonConfig<Season4BattleConfig>.instance.GetBossDataLevel(_areaIndex, _point.type);
                    _dataLevel         = _s4BossData._levelData;
                    _bossRooms         = _s4BossData._bossRooms;
                    _totalMonCount     = _s4BossData.GetMonCount(_point.type);
                }
                else {
                    _dataLevel         = _s4DataLevel._levelData;
                    _bossRooms         = _s4DataLevel._bossRooms;
                    _totalMonCount     = _dataLevel._monNum;
                }

                int row, col;
                _nowBuffCount      = 1;
                MapData.ChangeGlobalToLocal(gpIndex,out col, out row);
                _dataLevel._id = "";
                monCreator.Init(_dataLevel, _gpIndex);

                // Cleared here and set again by SetBossMap only when the drop-bless shop buff is
                // active.
                Season.SeasonDataOp.BlessDropCheckProxy = null;
                Game_Level.onAfterDropBossTreauseEvent -= OnAfterDropBossTreause;
            
                _hasKillBoss                            = false;
                Game_Level.SpecialEventProxy            =  this;
                Ui_Battle.onQuitEndlessEvent            += OnQuitEndless;

                Debug.Log("进入了s4战斗之中了。。。");
                _state                                  =  BattleState.None;
                // Assigned rather than added, so it replaces whatever handler the creator had
                // before.
                monCreator.onMonDeadEvent               =  OnMonDead;
                // Stops any earlier enter flow before starting a new one.
                this.StopAllCoroutines();
                StartCoroutine(DoEnterSpace());
            }
        }

        /// <summary>
        /// Unsubscribes itself so it runs once per boss entry. ShowAsBoss gets true when the battle
        /// has more than one room.
        /// </summary>
        private void AfterBossEnter() {
            Game_Level.afterBossEnterEvent -= AfterBossEnter;
            TriggerGhost();
            S4BattleUI.instance.ShowAsBoss(_totalRoomCount > 1);
        }

        private void BossBattleProxy() {
        }

        /// <summary>
        /// Asked for the room prefab during level loading. Once kill progress reaches 1 in a boss
        /// battle it returns a boss room; otherwise it returns the configured start room, or a
        /// random room when the start room is not loaded.
        /// </summary>
        private Data_Map MapPrefabProxy() {
            if ((_nowKillProgress >= 1 && HasBoss())) {
                return GetBossRoomPre();
            }


            Data_Map mapPre = null;
            if (_dataLevel._startRoom != null && _dataLevel._startRoom.loaded != null) {
                mapPre = _dataLevel._startRoom.loaded.GetComponent<Data_Map>();
            }
            else {
                mapPre = RandOneMap();
            }

            return mapPre;
        }

        private void OnFinishAndQuitBossBattle() {
            Game_Level.onAfterDropBossTreauseEvent -= OnAfterDropBossTreause;
            Season.SeasonDataOp.BlessDropCheckProxy = null;
        }

        /// <summary>
        /// Marks the boss as killed and stops and bans further spawning before clearing the
        /// monsters that remain. The KillS4FinallyBoss progress is granted only when the boss data
        /// has _area 2 and _weights[2] equal to 1.0. Both branches add ChallengeS4 progress scaled
        /// by battleCount.
        /// </summary>
        private void OnBossClearProxy() {
            _hasKillBoss = true;
            monCreator.Stop();
            monCreator.ban = true;
            GameRolesManager.killAllMon();
            Game_Level.onFinishEndlessBattleBossProxy = OnFinishAndQuitBossBattle;
            if (_s4BossData._area == 2 && _s4BossData._weights[2] == 1.0f) {
                Game_SaveLoad.AddSeasonAchvProgress(eActiveAchvType.KillS4FinallyBoss, S4BattleManager.instance.battleCount );
            }
            Game_SaveLoad.AddSeasonAchvProgress(eActiveAchvType.ChallengeS4, S4BattleManager.instance.battleCount );
        }

        /// <summary>
        /// Same lookup as GetRoomInfo, with an extra bound check on _roomInfoList.
        /// </summary>
        private TileMapInfo GetMapInfo(Game_TileMap map) {
            int index = _roomList.IndexOf(map);
            if (index >= 0 && index < _roomInfoList.Count) {
                return _roomInfoList[index];
            }
            return null;
        }

        /// <summary>
        /// Registers a room at the end of both parallel lists and stamps it with the next
        /// generation index.
        /// </summary>
        TileMapInfo AddRoom(Game_TileMap room, bool isBoss, bool isElite) {
            TileMapInfo info = new TileMapInfo();
            info.hasCheck  = false;
            info.isBoss    = isBoss;
            info.isElite   = isElite;
            info.index     = _nowGenRoomCount;
            _roomList.Add(room);
            _roomInfoList.Add(info);
            _nowGenRoomCount++;
            return info;
        }

        /// <summary>
        /// Resets the room state and computes the progress gained per kill. It then waits for the
        /// player, loads the fight level with proxies installed, runs StopGameLevel, and restores
        /// input and battle state.
        /// </summary>
        IEnumerator DoEnterSpace() {
            _swithing = true;
            _roomList.Clear();
            _roomInfoList.Clear();
            _nowGenRoomCount = 0;
            _state           = BattleState.Battle;
            
            Game_Level.onFinishEndlessBattleBossProxy                         =  null;
            _totalRoomCount                 = SingletonConfig<Season4Config>.instance.data.GetRoomCount(_point.type);

            // Single room: every monster spawns there. Several rooms: the last room stays empty.
            // For example, 30 monsters in 4 rooms gives 30 / 3 = 10 per room and 1.01 / 30 ≈
            // 0.0337 per kill, so the 30th kill passes 1. The 1.01 numerator lets the bar reach
            // full despite float rounding. When _totalMonCount is 0, _progressPerMon keeps its
            // previous value.
            if (_totalRoomCount <= 1) {
                _monCountPerRoom = _totalMonCount;
                if (_totalMonCount > 0) {
                    _progressPerMon = 1.01f / _totalMonCount;
                }
            }
            else {
                _monCountPerRoom = _totalMonCount / (_totalRoomCount - 1);
                if (_totalMonCount > 0) {
                    int monCount = _totalRoomCount - 1; // 最后一个房间是空的。
                    _progressPerMon = 1.01f / (monCount * _monCountPerRoom);
                }

            }

            int idx;
            // The kill-progress shop buff quadruples per-kill progress when IsValidMolizy accepts
            // its index, and doubles it otherwise.
            if (Season4Data.Data.GetBuffAdd<S4KillProgressMulBuff>(false, out idx) != null) {
                if (Season4Data.Data.IsValidMolizy(idx)) {
                    _progressPerMon *= 4;
                }
                else {
                    _progressPerMon *= 2;
                }
            }

            _nowKillProgress                = 0;
            
            _point        = Season4Data.Data.global.mapData.GetPos(_gpIndex);

            // The level or player can be missing right after entry, so the coroutine polls every
            // frame until both exist.
            while (Game_Level.rwInst == null || Game_Level.rwInst.rPlayer == null) {
                yield return null;
            }

            Game_Role player = Game_Level.rwInst.rPlayer;
            player.addCell(this);
            Game_Role.killAllMon();
            player.actionStop();
            var idle = player.GetComponent<AI_State_Player_Idle>();
            if (player.rAi != null) {
                player.rAi.to(false);
            }

            // Roles are frozen and battle and input are disabled for the whole load. They are
            // re-enabled only at the end of this coroutine.
            ComBattleUtil.FreeRoles();
            ComBattleUtil.EnableBattle(false);
            UIEventSystem.EnableInput = false;
            // Installed before changeToLevel so the load that follows can call them. Two of them
            // are cleared again once StopGameLevel has seeded the rooms.
            Game_Level_FightBoss.bossBattleProxy       = BossBattleProxy;
            Game_Level_FightBoss.mapRoomPreProxy       = MapPrefabProxy;
            Game_Level_FightBoss.onBossClearProxy      = OnBossClearProxy;
            var wait                     = true;

            // The completion callback clears wait, and the loop polls for it.
            Game_Level.changeToLevel(_dataLevel, false, eGame_Level_Change.Direct, "Game_Level_FightBoss", null,
                () => {
                    wait = false;
                });
            while (wait) yield return null;
            yield return new WaitForSeconds(0.15f);

            // Exceptions while placing the player are logged rather than thrown, so the enter flow
            // still finishes and re-enables input.
            try {
                Vector3 pos = Game_Level.rwInst.getPlayerStartPos();
                player.rTrans.position = pos;
            }
            catch (System.Exception e) {
                Debug.LogException(e);
            }

            Game_Level.rwInst.roleResetInitDataProxy = ResetRoleInitDataProxy;
            // Removing first, then adding, keeps at most one subscription from this object.
            Game_Level.rwInst.onCreateBossEvent -= OnCreateBossEvent;
            Game_Level.rwInst.onCreateBossEvent += OnCreateBossEvent;
            
            var cameraSet = SingletonConfig<Season4BattleConfig>.instance.cameraStateSet.normal;
            SetCameraState(cameraSet.tag, cameraSet.crossTime);

            // Runs as a nested coroutine, so the cleanup below waits until the rooms are seeded
            // and ListenPlayerRoom has started.
            yield return StopGameLevel();

            UnLockCameraState();
            Game_Level_FightBoss.bossBattleProxy             =  null;
            Game_Level_FightBoss.mapRoomPreProxy             =  null;
            ComBattleUtil.UnFreeRoles();
            ComBattleUtil.EnableBattle(true);
            UIEventSystem.EnableInput = true;
            _swithing                                        =  false;
        }

        /// <summary>
        /// Raised after the boss treasure drops. It fixes an end time earlier than the start time,
        /// and saves the player position as the go-to point. When battleCount is above 1 the result
        /// canvas waits until the multiple-reward canvas closes; otherwise it opens at once.
        /// </summary>
        private void OnAfterDropBossTreause(Action onFinish) {
            if (_overTime < _beginTime) {
                Debug.LogError("结算时间错误");
                _overTime = Time.time;
            }

            Game_Role role = Game_Level.rwInst.rPlayer;
            if (role != null) {
                SetGoGoPos(role.transform.position);
            }
            ComBattleUtil.EnableBattle(false);
            Game_Level.onAfterDropBossTreauseEvent -= OnAfterDropBossTreause;
            if (S4BattleManager.instance.battleCount > 1) {
                Glb.glbInst(Vals.Inst._ui_refs._uiMultipleRewardCanvas.loaded)
                  .GetComponent<Ui_MultipleRewardCanvas>()._onClose = () => {
                    Game_SaveLoad.ClearEndlessMultipleAward();
                    ShowResultCanvas(onFinish);
                };
            }
            else {
                ShowResultCanvas(onFinish);
            }
        }

        private void ShowResultCanvas(Action onFinish) {
            BattleResultCanvas.instance.Show(_gpIndex, useTime, _rewardMul, onFinish);
        }

        /// <summary>
        /// Arms the treasure handler once per boss and claims the boss's drop callback.
        /// </summary>
        private void OnCreateBossEvent(Game_Role boss) {
            Game_Level.onAfterDropBossTreauseEvent -= OnAfterDropBossTreause;
            Game_Level.onAfterDropBossTreauseEvent += OnAfterDropBossTreause;
            boss.onBossDropItemEvent               =  OnBossDropItem;
        }

        /// <summary>
        /// Runs once per boss because it clears its own callback. It stops the battle, records the
        /// end time and Finished state, removes the ghost skill and buffs, and saves the result.
        /// The next boss level change is then routed through ChangeLevelProxy and DoChangeLevel.
        /// </summary>
        private void OnBossDropItem(Game_Role boss) {
            boss.onBossDropItemEvent       = null;

            ComBattleUtil.EnableBattle(false);
            S4BattleUI.instance.Hide();
            Game_Role player = Game_Level.rwInst.rPlayer;
            if (player != null) {
                player.removeCell(this);
            }

            if (player.rAi != null) {
                player.rAi.to(false);
            }

            _overTime = Time.time;
            _state    = BattleState.Finished;
            
            S4BattleManager.instance.RemoveGhostSkill();
            S4BattleManager.instance.ClearBuffs();
            Season4Dao.FinishOneBattle(this, _gpIndex);
            
            Season4Dao.SaveSelfToServer();
            
            Game_Level.afterBossLevelChangeProxy = ChangeLevelProxy;
        }

        void TestPlayPos() {
            Game_Role player = Game_Level.rwInst.rPlayer;
            Vector3 pos = Game_Level.rwInst.getPlayerStartPos();
            player.rTrans.position = pos;

            Debug.Log("pos:"+pos);
        }

        /// <summary>
        /// One-shot: it clears the proxy before starting the transition coroutine.
        /// </summary>
        void ChangeLevelProxy(Data_Level nextLevelData) {
            Game_Level.afterBossLevelChangeProxy = null;
            StartCoroutine(DoChangeLevel(nextLevelData));
        }


        /// <summary>
        /// Sets the game time scale to 0.0001 and the DOTween time scale to 0, lowers the bgm
        /// volume, stops loot time accounting, and opens the Season 4 UI.
        /// </summary>
        public static void ShowS4Canvas() {
            Game_ExFunc.showCtrlHint(null);
            Ex_GameObject.to(Glb<Ui_Battle>.Inst.gameObject, false);
            Game_ExFunc.cancelTimeCtrl(false);
	        Game_ExFunc.timeScaleSet( 0.0001f );
            JalmeDex.Ex.fmod_volume("bgm", 0.5f);
            DOTween.timeScale = 0;
            Game_GlbRtData._gStopLootTimeCost = true;
            Ui_GameMode.OpenS4Ui();
        }

        /// <summary>
        /// Shows a loading UI after 0.2s, waits 1s, changes level, and shows the Season 4 canvas.
        /// It then moves the player to the start and ends the battle.
        /// </summary>
        IEnumerator DoChangeLevel(Data_Level nextLevelData) {
            _swithing = true;
            ComBattleUtil.EnableBattle(false);
            Ui_LevelLoading uiLoad = null;
            CommonCode.Ex.delayCallAbsLite(0.2f, () => {
                uiLoad = Instantiate(Vals.Inst._ui_refs._uiLevelLoading.loaded).GetComponent<Ui_LevelLoading>();
                Glb.gcReg(uiLoad.gameObject);
                uiLoad.ui_init(1001, false);
                uiLoad.ui_show("rc_tongyong");
            });
            yield return new WaitForSeconds(1f);


            bool          wait = true;
            Game_Role player = Game_Level.rwInst.rPlayer;
            Game_Level.changeToLevel(nextLevelData, true, eGame_Level_Change.Direct, null, null, () => {
                wait = false;
            });
            while (wait) {
                yield return null;
            }

            yield return null;
            


            // 处理不受时间影响的交互效果
			ShowS4Canvas();
			// Real time is needed here because ShowS4Canvas set the time scale to 0.0001. A scaled
			// 0.15s wait would last about 1500 real seconds.
			yield return new WaitForSecondsRealtime(0.15f);
            // 交互完毕。。。
            
            try {
                Vector3 pos = Game_Level.rwInst.getPlayerStartPos();
                player.rTrans.position = pos;
            }
            catch (System.Exception e) {
                Debug.LogException(e);
            }

            // uiLoad was created by the 0.2s delayed call, which has already run after the 1s
            // wait. The value returned by ui_show sets the delay before the loading UI is
            // destroyed.
            CommonCode.Ex.delayCallAbsLite(uiLoad.ui_show("tc_tongyong"), () => {
                if (uiLoad != null) {
                    uiLoad.gameObject.safeDestory();
                }
            });

            _swithing = false;
            
            // 退出战斗
            ExitBattle();
            OnFinishAndQuitBossBattle();
            if (!MapCanvas.IsNotNull()) {
                ComBattleUtil.EnableBattle(true);
            }
        }

        /// <summary>
        /// Picks a random prefab from the level's room list.
        /// </summary>
        Data_Map RandOneMap(bool isEvent = false) {
            RefGameObject roomGo = _dataLevel._roomList.randChoose();
            return roomGo.loaded.GetComponent<Data_Map>();
        }

        bool HasBoss() {
            return _hasBoss;
        }
        
        /// <summary>
        /// Clears monsters and the level's own coroutines, then waits one frame before starting the
        /// timer. A single-room boss battle makes the first map the boss map. Otherwise the first
        /// map is marked first, and two more rooms are created so that one room always lies ahead
        /// of the player.
        /// </summary>
        IEnumerator StopGameLevel() {            
            //等待玩家稳定下来.
            var idle = Game_Level.rwInst.rPlayer.GetComponent<AI_State_Player_Idle>();
            Game_Role.killAllMon();
            Game_Level.rwInst.ClearExcludeMap();
            Game_Level.rwInst.StopAllCoroutines();
            idle.autoFindPath                     = true;
            yield return null;
            _beginTime = Time.time;
            Glb<Game_CamMgr>.Inst.DirectMoveToLookTrans();
            _hasCreateBossRoom = false;
            var firstMap = Game_Level.rwInst.loadedMap[0];            
            if (_totalRoomCount <= 1 && HasBoss()) {
                AddRoom(firstMap, true, false);
                SetBossMap(firstMap);
            }
            else {
                AddRoom(firstMap, false, false).first = true;
                CreateNewRoom();
                CreateNewRoom();
                S4BattleUI.instance.ShowAsComLv();
            }
            // Ghost skill and player buffs are added here and removed in ExitBattle,
            // OnBossDropItem or DoNormalSuccess.
            S4BattleManager.instance.AddGhostSkill();
            S4BattleManager.instance.AddPlayerBuffs();
            StartCoroutine(ListenPlayerRoom());
        }

        /// <summary>
        /// The go-to point is the next room's exit bridge source center when one exists, and
        /// otherwise the center of its enter bridge's destination.
        /// </summary>
        void CheckRoomGoPoint() {
            if (_nextRoom != null && _nextRoom.rwEnterBridge != null) {
                if (_nextRoom.rwExitBridge != null && _nextRoom.rwExitBridge.rSrc != null) {
                    var go = _nextRoom.rwExitBridge.rSrc.rCenterPos;
                    SetGoGoPos(go);
                }
                else {
                    var go = _nextRoom.rwEnterBridge.rDest.rCenterPos;
                    SetGoGoPos(go);
                }
            }
        }

        /// <summary>
        /// Falls back to a random normal room when there are no boss rooms or the chosen one is not
        /// loaded.
        /// </summary>
        Data_Map GetBossRoomPre() {
            if (_bossRooms != null && _bossRooms.Length > 0) {
                int      index = UnityEngine.Random.Range(0, _bossRooms.Length);
                RefGameObject r     = _bossRooms[index];
                if (r.loaded != null) {
                    return r.loaded.GetComponent<Data_Map>();
                }
                
                return RandOneMap();
            }
            return RandOneMap();
        }
        
    
        void OnOpenMap(Game_TileMap map) {
        }

        /// <summary>
        /// Opens the newest loaded map, opens the map before it and removes its exit door, and
        /// trims the oldest room. It then loads one more room ahead.
        /// </summary>
        public void CreateNewRoom() {
            var map         = Game_Level.rwInst.loadedMap[Game_Level.rwInst.loadedMap.Count - 1];
            map.delayLoadOrGen();
            _nextRoom       = map;
            _nextRoom.rwIsOpen = true;
            OnOpenMap(map);
            if (Game_Level.rwInst.loadedMap.Count >= 2) {
                var lastMap = Game_Level.rwInst.loadedMap[Game_Level.rwInst.loadedMap.Count - 2];
                lastMap.rwIsOpen = true;
                lastMap.rwExitBridge.destroyDoor();
                OnOpenMap(lastMap);
            }
            
            RemoveFirstRoom();

            // 怪物在下一个房间。。。
            if (_nowKillProgress + _monCountPerRoom * _progressPerMon >= 0.9999f) {
                // 怪兽最后一个壁炉，到达boss房间
                if (!_hasCreateBossRoom) {
                    _hasCreateBossRoom =  true;
                    var bossRoom       =  Game_Level.rwInst.DirectLoadMap(GetBossRoomPre());
                    if (HasBoss()) {
                        AddRoom(bossRoom, true, false);
                    }
                    else {
                        AddRoom(bossRoom, false, true);
                    }
                }
            }
            else {
                var normalRoom     = Game_Level.rwInst.DirectLoadMap(RandOneMap());
                AddRoom(normalRoom, false, false);
            }

            CheckRoomGoPoint();
            ClearInvalidMonsters();
        }

        /// <summary>
        /// Kills living team-1 roles that stand on no tile grid, such as those left over from an
        /// unloaded map. It iterates a copy of rTeam_1, which also drops duplicate entries.
        /// </summary>
        void ClearInvalidMonsters() {
            var hashSet = new HashSet<Game_Role>(GameRolesManager.rTeam_1);
            foreach (var r in hashSet) {
                if (r == null) {
                    continue;
                }

                if (!r.rIsAlive) {
                    continue;
                }

                var grid = Game_TileMap.getStandGrid(r.transform.position);
                if (grid == null) {
                    r.kill(Vector3.up, eKillType.normal);
                }
            }
        }

        /// <summary>
        /// 给出第一个房间执行循环播放，并把对应的数据删除。
        /// </summary>
        void RemoveFirstRoom() {
            // Acts only with at least four maps loaded and while the player is known and not
            // standing in the first map. It then drops index 0 from both lists and unloads that
            // map, which assumes they share the loadedMap order.
            if (Game_Level.rwInst.loadedMap.Count >= 4) {
                Game_Role player = Game_Level.rwInst.rPlayer;
                if (player != null) {
                    Game_TileMap_Grid stand = Game_TileMap.getStandGrid(player.transform.position);
                    if (stand == null || stand.rMap != Game_Level.rwInst.loadedMap[0]) {
                        _roomList.RemoveAt(0);
                        _roomInfoList.RemoveAt(0);
                        Game_Level.rwInst.UnLoadFirstMap();
                    }
                }
            }
        }

        S4Temple CreateTempleAtRoom(Game_TileMap map) {
            return S4BattleManager.instance.CreateTempleAtRoom(map, _dataLevel);
        }

        private void SetCameraState(string stateTag, float time) {
            S4BattleManager.instance.SetCameraState(stateTag, time);
        }

        private void UnLockCameraState() {
            Glb<Game_CamMgr>.Inst.UnLockState();
        }

        private void Restart() {
            Game_Level.changeToLevel(Game_Level.rwInst.rData, false, eGame_Level_Change.Direct, null, null, null);
        }

        /// <summary>
        /// Installed as the bless-drop check. For example, a dropAddPercent of 25 passes about a
        /// quarter of the time.
        /// </summary>
        private bool BossDropBlessCheck() {
            if (UnityEngine.Random.Range(0f, 100f) < _bossDropBlessPercent) {
                return true;
            }

            return false;
        }


        /// <summary>
        /// Turns a room into the boss arena, enables the bless-drop proxy when its shop buff is
        /// active, and subscribes AfterBossEnter once.
        /// </summary>
        void SetBossMap(Game_TileMap map) {
            var addBuff = Season4Data.Data.GetActiveShopBuff<S4BossBattleDropBlessBuff>();
            if (addBuff != null) {
                Season.SeasonDataOp.BlessDropCheckProxy = BossDropBlessCheck;
                _bossDropBlessPercent                   = addBuff.dropAddPercent;
            }
            Debug.Log("s4boss战斗开始");
            _bossMap = map;
            Game_Role.killAllMon();

            if (Game_Level.rwInst != null) {
                Game_Level.rwInst.setBossMap(map);
            }

            Game_Level.afterBossEnterEvent -= AfterBossEnter;
            Game_Level.afterBossEnterEvent += AfterBossEnter;

        }

        /// <summary>
        /// Waits 1.5 real seconds and for the time scale to return to 1 before starting the battle
        /// guide.
        /// </summary>
        IEnumerator DoGuid() {
            yield return new WaitForSecondsRealtime(1.5f);
            while (Time.timeScale < 1f) {
                yield return null;
            }
            yield return null;

            ABattleGuid<MapBattleSceneGuide>.instance.GuidEnter(null);
        }

        /// <summary>
        /// Runs every frame until the battle ends. It checks for player death before and after any
        /// spawn, and spawns one wave the first time _nextRoom is a plain room, as long as progress
        /// is below 1. On the player's first step into a tracked room, a boss room starts the boss
        /// fight and the last room after full progress starts DoListenFinish. Entering _nextRoom
        /// streams in the next room.
        /// </summary>
        private IEnumerator ListenPlayerRoom() {
            _state = BattleState.Battle;
            Game_Role player = Game_Level.rwInst.rPlayer;
            StartCoroutine(DoGuid());
            while (true) {
                if (S4BattleManager.IsPlayerDead()) {
                    Debug.Log("玩家死亡");
                    _nextRoom = null;
                    _state    = BattleState.Fail;
                    yield break;
                }

                if (_nextRoom == null) {
                    break;
                }

                if (_nextRoom != null) {
                    var roomInfo = GetRoomInfo(_nextRoom);
                    if (roomInfo != null) {
                        if (!roomInfo.hasCreateMon) {
                            if (!roomInfo.isBoss && !roomInfo.isElite && !roomInfo.first) {
                                roomInfo.hasCreateMon = true;
                                if (_nowKillProgress < 1) {
                                    // The listener pauses for the whole wave creation, which
                                    // includes the buff update in DoBattle.
                                    yield return DoBattle(_nextRoom, roomInfo.index);
                                }
                            }
                        }
                    }
                }

                if (S4BattleManager.IsPlayerDead()) {
                    Debug.Log("玩家死亡");
                    _nextRoom = null;
                    _state    = BattleState.Fail;
                    yield break;
                }

                if (player == null || !player.rIsAlive) {
                    yield return null;
                    continue;
                }

                var stand = Game_TileMap.getStandGrid(player.transform.position);
                if (stand != null) {
                    var tileMapInfo = GetRoomInfo(stand.rMap);
                    if (tileMapInfo != null && !tileMapInfo.hasCheck) {
                        tileMapInfo.hasCheck = true;
                        if (tileMapInfo.isBoss) {
                            Debug.Log(tileMapInfo.index + ":BOSS战开始");
                            // Uses _nextRoom, the newest room, which is the room the boss flag was
                            // registered on when it was added.
                            SetBossMap(_nextRoom);
                            yield break;
                        }

                        if (IsLastRoom(stand.rMap)) {
                            yield return DoListenFinish(stand.rMap);
                            break;
                        }
                    }

                    if (stand.rMap == _nextRoom) {
                        RemoveFirstRoom();
                        CreateNewRoom();
                    }
                }

                // Game_Level会自动的设置这个位置。。。
                if (Game_Level.rwInst != null && Game_Level.rwInst.rGogogoPos != _gogoPos) {
                    Game_Level.rwInst.rGogogoPos = _gogoPos;
                }

                yield return null;
            }

            yield return null;
            Debug.Log("监听玩家房间结束");
        }

        /// <summary>
        /// False until progress reaches 1. After that, true only for the final entry in _roomList.
        /// </summary>
        bool IsLastRoom(Game_TileMap room) {
            if (_nowKillProgress < 1f) {
                return false;
            }
            return _roomList.IndexOf(room) == (_roomList.Count - 1);
        }

        /// <summary>
        /// Sets _nextRoom to the room after nowRoom in the list, or to null when nowRoom is missing
        /// or last.
        /// </summary>
        void CheckNextRoom(Game_TileMap nowRoom) {
            int index = _roomList.IndexOf(nowRoom);
            if (index < 0) {
                _nextRoom = null;
                return;
            }

            if ((index + 1) < _roomList.Count) {
                _nextRoom = _roomList[index + 1];
            }
            else {
                _nextRoom = null;
            }
        }

        /// <summary>
        /// Plays the ghost trigger directly when the boss entry is skipped. Otherwise it hides the
        /// UI, waits for the trigger, and pans the camera to an elite for 1s. It then waits until
        /// the creator has stopped and no living non-friendly team-1 role remains.
        /// </summary>
        IEnumerator DoListenFinish(Game_TileMap room) {
            Game_Role player = Game_Level.rwInst.rPlayer;

            if (Game_SaveLoad.isSkipBossEnter) {

                TriggerGhost(null);
                S4BattleUI.instance.ShowAsBoss(_totalRoomCount > 1);
            }
            else {
                CloseUI();
                ComBattleUtil.FreeRoles();
                ComBattleUtil.EnableBattle(false);
                bool wait = true;
                TriggerGhost(() => {
                    wait = false;
                });
                while (wait) {
                    yield return null;
                }

                S4BattleUI.instance.ShowAsBoss(_totalRoomCount > 1);
                yield return new WaitForSeconds(0.1f);
                var elite = S4BattleManager.instance.GetOneElite();
                if (elite != null) {
                    Glb<Game_CamMgr>.Inst.LockState(transform);
                    Glb<Game_CamMgr>.Inst.SetLookTrans(transform, elite.transform);
                    Glb<Game_CamMgr>.Inst.changeCamState(SingletonConfig<Season4BattleConfig>.instance.ghostCamera, 1);
                    yield return new WaitForSeconds(1f);
                    Glb<Game_CamMgr>.Inst.UnLockState();
                    Glb<Game_CamMgr>.Inst.rwLookTrans = player.transform;
                }
                ComBattleUtil.UnFreeRoles();
                ComBattleUtil.EnableBattle(true);
                OpenUI();
            }
            yield return new WaitForSeconds(0.1f);
            while (true) {
                if (Game_Level.rwInst == null) {
                    yield break;
                }

                if (S4BattleManager.IsPlayerDead()) {
                    Debug.Log("玩家死亡");
                    _nextRoom = null;
                    _state    = BattleState.Fail;
                    yield break;
                }


                if (monCreator.isRunning) {
                    yield return null;
                    continue;
                }

                bool allDead = true;
                foreach (var r in GameRolesManager.rTeam_1) {
                    if (r != null && r.rIsAlive && !r.rIsFriendly) {
                        allDead = false;
                        break;
                    }
                }

                if (allDead) {
                    yield return DoNormalSuccess();
                    break;
                }

                yield return null;
            }

            yield break;
        }

        /// <summary>
        /// Stops spawning, records the end, saves the result, and plays the slow-time finish. After
        /// the result canvas closes, it moves to the last normal level.
        /// </summary>
        IEnumerator DoNormalSuccess() {
            S4BattleUI.instance.Hide();
            monCreator.Stop();
            monCreator.ban    = true;
            _state            = BattleState.Finished;
            _overTime         = Time.time;
            
            if (Game_Level.rwInst == null) {
                yield break;
            }
            
            Debug.Log("s4成功完成一般魔窟。。。");
            ComBattleUtil.EnableBattle(false);
            Game_Role player = Game_Level.rwInst.rPlayer;
            player.rAi.startState(AI_State_Type.Idle);
            if (player.rAi != null) {
                player.rAi.to(false);
            }
            if (player != null) {
                player.removeCell(this);
            }
            Game_SaveLoad.AddSeasonAchvProgress(eActiveAchvType.ChallengeS4, S4BattleManager.instance.battleCount );
            SetGoGoPos(player.transform.position);
            
            yield return null;
            Season4Dao.FinishOneBattle(this, _gpIndex);
            Season4Dao.SaveSelfToServer();
            
            var   canvas  = Glb<Ui_Battle>.Inst;
            if (canvas != null) {
                canvas.wCanTouch = false;
                Ex_GameObject.to(canvas.gameObject, false);
            }
            yield return DoSlowTime();
            S4BattleManager.instance.RemoveGhostSkill();
            S4BattleManager.instance.ClearBuffs();
            bool waitResult = true;
            BattleResultCanvas.instance.Show(_gpIndex, useTime,_rewardMul, () => {
                waitResult = false;
            });
            while (waitResult) {
                yield return null;
            }
            
            // The return level is the one at index getTotalNormalLevelCount() - 1.
            Game_SaveLoad.rwPlayLevel = Vals.Inst.getTotalNormalLevelCount() - 1;
            Data_Level nextLevel      = Vals.Inst.getLevelByIndex(Game_SaveLoad.rwPlayLevel);
            ChangeLevelProxy(nextLevel);
        }

        /// <summary>
        /// Ignored while the player is dead or missing. It sets isCanRevive, stops every coroutine
        /// and spawn, and goes to the same return level as a normal finish.
        /// </summary>
        public void ManualExit() {
            Game_Role player = Game_Level.rwInst.rPlayer;
            if (player == null || !player.rIsAlive) {
                return;
            }

            _state = BattleState.None;
            player.isCanRevive = true;
            StopAllCoroutines();
            monCreator.Stop();
            Ui_Guide.hideGuide();
            GameRolesManager.killAllMon();
            Game_SaveLoad.rwPlayLevel = Vals.Inst.getTotalNormalLevelCount() - 1;
            Data_Level nextLevel      = Vals.Inst.getLevelByIndex(Game_SaveLoad.rwPlayLevel);
            ChangeLevelProxy(nextLevel);
        }

        /// <summary>
        /// Plays the boss-death sound and finish effect, starts the kill time curve, and waits
        /// _killTime minus 1.5 seconds of scaled time.
        /// </summary>
        IEnumerator DoSlowTime() {
            yield return null;
            JalmeDex.Ex.fmod_play("", "event:/node/boss_die");
            Instantiate(SingletonConfig<Season4BattleConfig>.instance.normalFinishUIEffect);
            Game_ExFunc.timeCtrl(0, Vals.Inst._killTime, Vals.Inst._curves._killBossTimeCurve);
            yield return new WaitForSeconds(Vals.Inst._killTime - 1.5f);
        }

        void TriggerGhost(Action onFinish = null) {
            S4BattleManager.instance.TriggerGhostSkill(onFinish);
        }

        /// <summary>
        /// Counts only while the battle UI exists. Each kill adds _progressPerMon × _nowBuffCount,
        /// clamped to 1, and values from 0.9999 upward snap to 1. For example, 0.99 + 0.0337 × 2 =
        /// 1.057, which becomes 1.
        /// </summary>
        private void OnMonDead() {
            if (!S4BattleUI.IsNullInstance()) {
                _nowKillProgress += _progressPerMon * _nowBuffCount;
                _nowKillProgress =  Mathf.Min(_nowKillProgress, 1f);
                if (_nowKillProgress >= 0.9999f) {
                    _nowKillProgress = 1f;
                }
                S4BattleUI.instance.SetBarProgress(_nowKillProgress);
            }
        }
        
        /// <summary>
        /// After a wave is fully created and the battle is still running, the multiplier rises by
        /// one and the BuffWait timer restarts. Quick waves chain the count 2, 3 and so on.
        /// </summary>
        IEnumerator DoBattle(Game_TileMap room, int index) {
            yield return DoWaitFinishMonsterCreate(room);
            if (_state == BattleState.Battle) {
                _nowBuffCount++;
                float buffTime = SingletonConfig<Season4Config>.instance.data.battleBuffTime + _battleBuffTimeAdd;
                S4BattleUI.instance.ShowBuff(_nowBuffCount, buffTime);
                // Started by name so that the stop by name can cancel the earlier timer.
                StopCoroutine("BuffWait");
                StartCoroutine("BuffWait");
            }
        }

        /// <summary>
        /// Resets the multiplier to 1 after the configured buff time plus the shop addition, unless
        /// DoBattle restarts it first.
        /// </summary>
        IEnumerator BuffWait() {
            float buffTime =  SingletonConfig<Season4Config>.instance.data.battleBuffTime;
            yield return new WaitForSeconds(buffTime + _battleBuffTimeAdd);
            _nowBuffCount = 1;
            if (!S4BattleUI.IsNullInstance()) {
                S4BattleUI.instance.HideBuff();
            }

        }

        /// <summary>
        /// Waits for the creator's completion callback. It marks the battle Fail and clears
        /// _nextRoom on player death, and it stops waiting if the level disappears.
        /// </summary>
        IEnumerator DoWaitFinishMonsterCreate(Game_TileMap room) {
            Data_Level dataLevel = _dataLevel;
            bool wait        = true;
            monCreator.CreateOneWave(room, dataLevel, _monCountPerRoom, () => {
                wait = false;
            });

            while (wait) {
                if (Game_Level.rwInst == null) {
                    break;
                }

                Game_Role player = Game_Level.rwInst.rPlayer;

                if (S4BattleManager.IsPlayerDead()) {
                    Debug.Log("玩家死亡");
                    _nextRoom = null;
                    _state    = BattleState.Fail;
                    yield break;
                }

                if (player == null || !player.rIsAlive) {
                    yield return null;
                }
                else if (player == null) {
                    yield return null;
                }
                else {
                    yield return null;
                }
            }
        }

        /// <summary>
        /// Any exception is swallowed, so a missing battle canvas cannot stop DoListenFinish. It
        /// does nothing when the boss entry is skipped.
        /// </summary>
        private void CloseUI() {
            try {
                if (!Game_SaveLoad.isSkipBossEnter) {
                    Ui_Battle canvas = Glb<Ui_Battle>.Inst;
                    Ui_CgMode.showCgMask(true, 0.4f);
                    canvas.wCanTouch = false;
                    Ex_GameObject.to(canvas.gameObject, false);
                }
            }
            catch {
            }
        }

        /// <summary>
        /// Reverses CloseUI and has no exception guard.
        /// </summary>
        private void OpenUI() {
            if (!Game_SaveLoad.isSkipBossEnter) {
                Ui_Battle canvas = Glb<Ui_Battle>.Inst;
                Ui_CgMode.showCgMask(false, 0.4f);
                Ex_GameObject.to(canvas.gameObject, true);
                canvas.wCanTouch = true;
            }
        }
    }
}
