/*
 * Runs an excursion from a transfer door into a generated chain of rooms and then returns the
 * player to the level they came from. EnterSpace makes this component Game_Level.SpecialEventProxy
 * and starts DoEnterSpace. DoEnterSpace saves the camera, environment, event flags and kill
 * progress, walks the player onto the door's bridge, and has StopGameLevel swap the level for a
 * random first room plus an already opened next room. ListenPlayerRoom then follows the navigation
 * footprint, calling CreateNewRoom to unload old rooms and append new ones until the event room is
 * reached, and DoEventRoomBattle waits for that room to be cleared. On success DropTicket grants
 * ticket rewards and FinishSpaceAndExit reloads the original level and restores the saved state.
 * Player death, the monster cap, ExitSpace or the quit-endless event end the run early.
 */
using System.Collections;
using System.Collections.Generic;
using CommonCode;
using DG.Tweening;
using JalmeDex;
using Season2;
using Spine;
using Spine.Unity;
using UnityEngine;
using Ex = JalmeDex.Ex;

namespace Season3
{
    public class S3SpaceNormal : MonoBehaviour
    {
        /// <summary>
        /// Lazily gets the MonsterCreator on this GameObject, adding one if none exists, so the
        /// first access can add a component. Later accesses return the cached _monCreator.
        /// </summary>
        private MonsterCreator monCreator
        {
            get
            {
                if (_monCreator == null)
                {
                    _monCreator = gameObject.GetComponent<MonsterCreator>();
                    if (_monCreator == null)
                    {
                        _monCreator = gameObject.AddComponent<MonsterCreator>();
                    }
                }
                return _monCreator;
            }
        }
        
        public bool IsSwithingSpace()
        {
            // True for three seconds of game time after FinishSpaceAndExit stamps
            // _exitFromSpaceTime. Example: exit at 100.0, so a query at 102.5 gives 103 > 102.5,
            // true, and a query at 103.1 gives false. Before any exit the field is 0, so the check
            // is also true while Time.time is under 3.
            return _exitFromSpaceTime+3 > Time.time;
        }
        
        void OnDestroy()
        {
            // Teardown only happens while this instance is still the active proxy, so destroying a
            // component that already exited leaves the global proxy alone. Unlike ExitSpace, this
            // does not restore the camera or environment.
            if (Game_Level.SpecialEventProxy == this)
            {
                Game_Level.SpecialEventProxy = null;
                Ui_Battle.onQuitEndlessEvent -= OnQuitEndless;
                
                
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
            }
        }

        public void ExitSpace()
        {
            // Early-abort path, ignored unless this component is the current proxy. It undoes the
            // entry hooks, removes the debuff and footprint, restores the saved camera tag and
            // stops monster spawning. It does not reload the original level map.
            if (Game_Level.SpecialEventProxy == this)
            {
                var player = Game_Level.rwInst.rPlayer;
                if (player != null)
                {
                    // Hands path finding back to the player's idle AI; StopGameLevel and
                    // FinishSpaceAndExit set the same flag.
                    player.GetComponent<AI_State_Player_Idle>().autoFindPath = true;
                }
                Game_Level.SpecialEventProxy = null;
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
                
                RestoreCamState();
                monCreator.Stop();
                // Must come before the StartCoroutine below. Otherwise it would also cancel the
                // environment restore, besides the running entry, room and reward coroutines it is
                // meant to stop.
                StopAllCoroutines();
                StartCoroutine(ASingleton<S3SpaceManager>.instance.SwitchEnvironment(_oldEnvSet));
                Debug.Log("退出虚空了。。。");
            }
            
        }

        void OnQuitEndless()
        {
            // Raised through Ui_Battle.onQuitEndlessEvent, which EnterSpace subscribes. It stops
            // every coroutine of this component, hides the bar and unsubscribes itself.
            // SpecialEventProxy, the debuff and the footprint stay set, for ExitSpace or OnDestroy
            // to clean up.
            StopAllCoroutines();
            S3BattleBar.instance.Hide();
            Ui_Battle.onQuitEndlessEvent -= OnQuitEndless;
            var player = Game_Level.rwInst.rPlayer;
            if (player != null)
            {
                var idle = player.GetComponent<AI_State_Player_Idle>();
                if (idle != null)
                {
                    idle.autoFindPath = true;
                }
            }
        }
        
        public void EnterSpace(TransferDoor door)
        {
            // Re-entry guard: a second call while this component is already the proxy is ignored,
            // so _door and the event subscription are not replaced or doubled. Each exit path
            // removes the single subscription made here.
            if (Game_Level.SpecialEventProxy != this)
            {
                _door = door;
                Game_Level.SpecialEventProxy = this;
                Ui_Battle.onQuitEndlessEvent += OnQuitEndless;
                Debug.Log("进入了虚空之中了。。。");
                // Clears anything still running from an earlier run, such as a restore started by
                // ExitSpace, before the entry sequence begins.
                StopAllCoroutines();
                StartCoroutine(DoEnterSpace());
            }
        }

        IEnumerator DoChangeAfeterEnterCam(System.Action onFinish)
        {
            // Runs alongside DoPlayerGoToBridge. After waitEnterCameTime it crosses to the normal
            // camera state, waits the full crossTime, then calls onFinish so DoEnterSpace can
            // clear its waitCam flag.
            yield return new WaitForSeconds(SingletonConfig<Season3BattleConfig>.instance.waitEnterCameTime);
            var cfgSet = SingletonConfig<Season3BattleConfig>.instance.cameraStateSet.normal;
            SetCameraState(cfgSet.tag, cfgSet.crossTime);
            yield return new WaitForSeconds(cfgSet.crossTime);
            onFinish?.Invoke();
        }
        bool BlockLvOver()
        {
            // Subscribed to Game_Level.onLevelOverCheckEvent from the start of DoEnterSpace until
            // battle is re-enabled there, and it returns false in every case.
            return false;
        }

        /// <summary>
        /// The room after the one being crossed, already loaded and opened. ListenPlayerRoom
        /// advances the chain when the footprint stands in it. Setting it to null (on failure or
        /// finish) ends ListenPlayerRoom's loop.
        /// </summary>
        private Game_TileMap _nextRoom;

        IEnumerator DoEnterSpace()
        {
            
            // The level id comes from the level data id when that parses as an integer, e.g. "12"
            // gives 12. Otherwise it falls back to the saved play level + 1. _lvId - 1 is the
            // zero-based config index used below, and _lvId is also compared with hideBossBeginLv
            // when rolling tickets.
            try
            {
                _lvId = int.Parse(Game_Level.rwInst.rData._id);
            }
            catch
            {
                _lvId = Game_SaveLoad.rwPlayLevel+1;
            }
            
            // Removing before adding keeps exactly one subscription even if an earlier entry was
            // interrupted before its removal near the end of this coroutine.
            Game_Level.onLevelOverCheckEvent -= BlockLvOver;
            Game_Level.onLevelOverCheckEvent += BlockLvOver;
            Game_Role.killAllMon();
            // Returns the Data_Level whose _roomList feeds normal rooms and sets _s3DataLevel,
            // which holds the event rooms, the room count range and the ticket weights.
            _dataLevel = SingletonConfig<Season3BattleConfig>.instance.getLevelByIndex(_lvId-1,out _s3DataLevel);
            // Saved so FinishSpaceAndExit can write the kill progress back after the original
            // level is reloaded.
            _oldMonProgress = Game_Level.rwInst.GetMonKillProgress();
            // Snapshot of battle event flags. If the event UI exists, "event_s3_foot" is set
            // first, so the copy includes it. FinishSpaceAndExit passes this copy as
            // specifyEventsData when reloading the level.
            _eventMap.Clear();
            _eventKeys.Clear();
            var uiEvent = Glb<Ui_Battle_evtState>.Inst;
            if (uiEvent != null)
            {
                var evtKey = "event_s3_foot";
                uiEvent.SetEventStatus(evtKey,true);
                uiEvent.refreshState();
                _eventKeys.AddRange(uiEvent.evtKeys);
                foreach (var item in uiEvent.eventStatusMap)
                {
                    _eventMap[item.Key] = item.Value;
                }
            }            
            // Camera tag and environment are recorded for the return trip; the fog and light tags
            // in the record are overwritten with the current state tags.
            _oldCamTag = Game_CamMgr.Inst.rCurStateTag;
            S3SpaceManager.RecordEnvrionmentSet(_oldEnvSet);
            _oldEnvSet.fog._tag = Game_LightMgr.Inst.curFogStateTag;
            _oldEnvSet.light._tag = Game_LightMgr.Inst.curLightStateTag;
            // Roles are frozen, battle is off and UI input is blocked for the cutscene; all three
            // are turned back on after the environment switch further down.
            ComBattleUtil.FreeRoles();
            ComBattleUtil.EnableBattle(false);
            UIEventSystem.EnableInput = false;
            var shake = SingletonConfig<Season3BattleConfig>.instance.enterShake;
            Game_CamMgr.Inst.hitShake(shake.time, shake.power);
            var cfgSet = SingletonConfig<Season3BattleConfig>.instance.cameraStateSet.enter;
            SetCameraState(cfgSet.tag, cfgSet.crossTime);
            yield return new WaitForSeconds(SingletonConfig<Season3BattleConfig>.instance.waitDoorUpTime);
            
            
            
            
            // Two coroutines run in parallel, each clearing its flag through its callback. The
            // while loop only starts after the switch to beforeEnterDoorEnv completes, so the wait
            // ends once all three are done.
            bool wait = true;
            StartCoroutine(DoPlayerGoToBridge(() =>
            {
                wait = false;
                // Once the player reaches the bridge start, the debuff is attached to the player
                // and shown, and the door is hidden.
                _debuff = GameObject.Instantiate(SingletonConfig<Season3BattleConfig>.instance.debuff);
                _debuff.Init(Game_Level.rwInst.rPlayer);
                _debuff.Active(true);
                _debuff.ShowFinishBattleEffect();
                _door.Hide();
                Ex.fmod_play("", "event:/void/void_switch");
            }));

            bool waitCam = true;
            StartCoroutine(DoChangeAfeterEnterCam(() =>
            {
                waitCam = false;
            }));
            
            var delay = SingletonConfig<Season3BattleConfig>.instance.beforeEnterDoorEnv.crossTime;
            yield return ASingleton<S3SpaceManager>.instance.SwitchEnvironment(SingletonConfig<Season3BattleConfig>.instance.beforeEnterDoorEnv);
            while (wait || waitCam)
            {
                yield return null;
            }
            
            yield return new WaitForSeconds(SingletonConfig<Season3BattleConfig>.instance.afterGoToBridgeDelay);
            // Swaps the level for the space rooms while the screen is still in the entry
            // environment.
            StopGameLevel();
            uiEvent.showTimeUp(0, false);
            yield return ASingleton<S3SpaceManager>.instance.SwitchEnvironment(SingletonConfig<Season3BattleConfig>.instance.afterEnterDoorEnv);
            UnLockCameraState();
            Ex.fmod_play("bgm", "event:/void/void_bgm");
            ComBattleUtil.UnFreeRoles();
            ComBattleUtil.EnableBattle(true);
            UIEventSystem.EnableInput = true;
            // Ends the BlockLvOver window that started at the top of this coroutine.
            Game_Level.onLevelOverCheckEvent -= BlockLvOver;
            
            // The footprint starts at the player. OnFootArriveEnd is passed to Begin and switches
            // the end tree's animation.
            _navigateFoot = GameObject.Instantiate(SingletonConfig<Season3Config>.instance.nagigateFoot);
            _navigateFoot.Init(Game_Level.rwInst.rPlayer);
            _navigateFoot.Begin(OnFootArriveEnd);

            // If the chain has a single room, StopGameLevel already loaded the event room as the
            // last entry. The end map, ticket grid and end tree are set here because CreateNewRoom
            // will not run for it.
            if (_leftRoomCount <= 0)
            {
                var map = _roomList[_roomList.Count - 1];
                _navigateFoot.endMap = map;
                _ticketNode = GetTickeGridPos(map);
                _navigateFoot.ticketNode = _ticketNode;
                _endTree = GameObject.Instantiate(SingletonConfig<Season3Config>.instance.endTree,map.transform);
                _endTree.transform.position = (_ticketNode.rCenterPos).fitOnTerrain();
                _endTree.PlayAnimation("huxi",true);
            }
            
            Glb<Ui_Battle>.Inst.showLevelInfo("endless_gray");
            // Started by name so OnArriveMaxMonNum can stop it with
            // StopCoroutine("ListenPlayerRoom"); in Unity a coroutine started by string is stopped
            // by that same string.
            StartCoroutine("ListenPlayerRoom");
        }

        void OnFootArriveEnd()
        {
            // Does nothing when the event room, and so the end tree, has not been created yet.
            if (_endTree!=null)
            {
                _endTree.PlayAnimation("huxi1",true);
            }
            
        }

        Data_Map RandOneMap(bool isEvent)
        {
            // Picks a random entry from the event-room list or the normal room pool and returns
            // the Data_Map of its loaded prefab.
            if (isEvent)
            {
                return _s3DataLevel._eventRoomList.randChoose().loaded.GetComponent<Data_Map>();
            }
            else
            {
                return _dataLevel._roomList.randChoose().loaded.GetComponent<Data_Map>();
            }
        }

        
        
        IEnumerator DoPlayerGoToBridge(System.Action onFinish = null)
        {
            // Straight-line walk with no path finding. After the configured delay the player goes
            // to the door, then to the bridge's playerGoPoint, waits one frame and calls onFinish.
            yield return new WaitForSeconds(SingletonConfig<Season3BattleConfig>.instance.palyerGoToBridgeDelay);
            Vector3 targetPos = _door.transform.position;
            yield return DoPlayerGoToPos(targetPos);
            Vector3 bridgeStartPos = _door.bridge.playerGoPoint.position;
            yield return DoPlayerGoToPos(bridgeStartPos);
            yield return null;
            onFinish?.Invoke();
        }

        /// <summary>
        /// 普通走位
        /// </summary>
        IEnumerator DoPlayerNormalGoToPos(Vector3 targetPos, System.Action onFinish = null)
        {
            // Clears debuff-tagged and temporary buffs and any freeze, then walks with DoMove.
            // Afterwards it resets the animation while the level and role still exist and calls
            // onFinish. DropTicket uses it to walk the player to the ticket spot.
            var _role = Game_Level.rwInst.rPlayer;
            _role.delBuffByTag("debuff");
            _role.delBuffTemp();
            _role.clearFreeze();
            yield return  DoMove(targetPos);
            if (Game_Level.rwInst != null && _role !=null) 
                _role.changeAni("", true, true);
            onFinish?.Invoke();
        }

        IEnumerator DoMove(Vector3 targetPos)
        {
            // Grid walk along a found path. A null or empty path, or one longer than six grids, is
            // not walked: the coroutine just waits half a second. Each frame the player moves
            // speed × game delta time toward the next waypoint. Example: speed 5 and delta 0.02
            // give 0.1 per frame.
            var _role = Game_Level.rwInst.rPlayer;
            _role.delBuffByTag("debuff");
            _role.delBuffTemp();
            _role.clearFreeze();
            Game_TileMap_Grid curGrid = Game_TileMap.getStandGrid(_role.transform.position);
            Game_TileMap_Grid targetGrid = Game_TileMap.getStandGrid(targetPos);
            var path = Ai_Generic.findPath(curGrid, targetGrid, Game_TileMap_Grid.isBlocked, 496, true);
            if (path == null || path.Count == 0)
            {
                yield return new WaitForSeconds(0.5f);
                yield break;
            }
            if (path.Count>6)
            {
                yield return new WaitForSeconds(0.5f);
                yield break;
            }
            
            Game_TileMap_Grid nextGrid = path.First.Value as Game_TileMap_Grid;
            while (nextGrid != null)
            {
                // Stops as soon as the role is gone or dead.
                if (_role == null || !_role.rIsAlive)
                {
                    yield break;
                }
                // Aims at the grid center for intermediate waypoints and at the exact targetPos
                // for the target grid. y is zeroed so the step is horizontal, and fitOnTerrain
                // sets the height afterwards.
                Vector3 dir = nextGrid!=targetGrid?(nextGrid.rCenterPos - _role.transform.position):(targetPos-_role.transform.position);
                dir.y = 0;
                Vector3 nDir = dir.normalized;
                _role.rwDir = nDir;
                float mvLen = _role.getMoveSpd(true) * Glb.rGameDTime;
                
                
                // Squared lengths avoid a square root. When the remaining distance is within one
                // frame's step, the waypoint counts as reached without moving onto it.
                if (dir.sqrMagnitude > mvLen*mvLen)
                {
                    Vector3 newPos = _role.transform.position + nDir * mvLen;
                    Game_TileMap_Grid nnGrid = Game_TileMap.getStandGrid(newPos);
                    if (nnGrid != null)
                    {
                        var obj = nnGrid.rwObj;
                    }
                    // A step that would land off every tile map grid ends the walk there.
                    if (nnGrid == null)
                    {
                        yield break;
                    }
                    newPos = Game_ExFunc.fitOnTerrain(newPos);
                    _role.transform.position = newPos;
                    
                    
                    _role.changeAni(_role.getBaseAni(eAniTypeBase.move), true, true);
                }
                else
                {
                    // The reached waypoint is popped, and continue skips the frame yield, so the
                    // next waypoint is handled in the same frame. After the last one the coroutine
                    // exits here, not at the idle reset at its end.
                    path.RemoveFirst();
                    nextGrid = path.Count>0?(path.First.Value as Game_TileMap_Grid):null;
                    if (nextGrid != null)
                    {
                        continue;
                    }
                    yield break;
                }
                yield return null;
            }
            if (_role != null) 
                _role.changeAni("", true, true);
        }
                
        IEnumerator DoPlayerGoToPos(Vector3 targetPos, System.Action onFinish = null)
        {
            // Straight-line walk that ignores grids and blockers. Each frame it moves one speed ×
            // delta step toward targetPos. Within one step it snaps to the target on the terrain,
            // switches to idle and waits 0.1 s before onFinish.
            var _role = Game_Level.rwInst.rPlayer;
            _role.delBuffByTag("debuff");
            _role.delBuffTemp();
            _role.clearFreeze();
            while (true)
            {
                
                
                var mvLen = _role.getMoveSpd(true) * Glb.rGameDTime;
                Vector3 dir = targetPos - _role.rTrans.position;
                dir.y = 0;
                _role.rwDir = dir.normalized;
                
                
                if (dir.sqrMagnitude > mvLen*mvLen)
                {
                    Vector3 step = _role.rTrans.position + _role.rwDir * mvLen;
                    step = Game_ExFunc.fitOnTerrain(step);
                    _role.rTrans.position = step;
                    _role.changeAni(_role.getBaseAni(eAniTypeBase.move), true, true);
                }
                else
                {
                    Vector3 next = Game_ExFunc.fitOnTerrain(targetPos);
                    _role.rTrans.position = next;
                    _role.changeAni("", true, true);
                    yield return new WaitForSeconds(0.1f);
                    break;
                }
                yield return null;
            }
            onFinish?.Invoke();

        }
        
        void StopGameLevel()
        {
            // Turns the current level into the space. It kills all monsters, clears the level and
            // its coroutines, loads a random normal room as the first room, rolls the room count
            // and preloads the next room. It then places the party at the start and opens the
            // first room's exit.
            var player = Game_Level.rwInst.rPlayer;
            player.GetComponent<AI_State_Player_Idle>().autoFindPath = true;

            Game_Role.killAllMon();
            Game_Level.rwInst.clearAll();
            Game_Level.rwInst.StopAllCoroutines();
            Game_Level.rwInst.contentData.Clear();
            _roomList.Clear();
            var map = RandOneMap(false);
            var newMap = Game_Level.rwInst.DirectLoadMap(map);
            newMap.ignoreTeleport = true;
            _roomList.Add(newMap);

            var m = _s3DataLevel._roomCount;
            // Random.Range with ints excludes the max, hence m.y + 1; range (3,5) yields 3, 4 or
            // 5. A roll of 0 or less is raised to 1.
            _totalRoomCount = UnityEngine.Random.Range(m.x, m.y + 1 );
            if (_totalRoomCount <= 0)
            {
                _totalRoomCount = 1;
            }
            _leftRoomCount = _totalRoomCount;
            // The first room is already loaded, so one is taken off. Example: total 2 gives 1
            // here, so the second room is normal; the next CreateNewRoom drops it to 0 and appends
            // the event room, three rooms in all.
            _leftRoomCount -= 1;
            if (_leftRoomCount == 0)
            {
                var nextMap = Game_Level.rwInst.DirectLoadMap(RandOneMap(true), true);
                // The next room is opened, generated with a delay and has its entry door removed,
                // so the way from the current room is clear; _nextRoom tracks it.
                nextMap.rwIsOpen = true;
                nextMap.delayLoadOrGen(null, null, false);
                nextMap.rwEnterBridge.destroyDoor();
                _roomList.Add(nextMap);
                _nextRoom = nextMap;
            }
            else
            {
                map = RandOneMap(false);
                var nextMap = Game_Level.rwInst.DirectLoadMap(map, true);
                nextMap.rwIsOpen = true;
                nextMap.delayLoadOrGen(null, null, false);
                nextMap.rwEnterBridge.destroyDoor();
                _roomList.Add(nextMap);
                _nextRoom = nextMap;
            }
            Vector3 playerStartPos = Game_Level.rwInst.getPlayerStartPos();
            player.rTrans.position = playerStartPos;
            foreach (var trm in GameRolesManager.rTeam_0)
            {
                if (trm != player && trm != null && trm.rIsAlive && trm.isActiveAndEnabled)
                {
                    // Teammates are scattered horizontally around the start, at most one unit
                    // away, since onUnitSphere with y zeroed shortens the 0.5 to 1.0 radius.
                    var antiPos = Random.onUnitSphere * Random.Range(0.5f, 1.0f);
                    antiPos.y = 0;
                    antiPos = antiPos + playerStartPos;
                    trm.rTrans.position = antiPos;
                }
            }
            // The camera snaps to the new position, and the first room is opened with its exit
            // door removed so it connects to the next room.
            Game_CamMgr.Inst.DirectMoveToLookTrans();
            newMap.rwIsOpen = true;
            newMap.rwExitBridge.destroyDoor();
            
            CheckRoomGoPoint();
        }
        
        void CheckRoomGoPoint()
        {
            // Points the level's rGogogoPos at the center of the next room's entry-bridge
            // destination grid. Nothing changes when there is no next room or no entry bridge.
            // ListenPlayerRoom overrides it with the ticket grid once the footprint reaches the
            // end map.
            if (_nextRoom!=null)
            {
                if (_nextRoom.rwEnterBridge != null)
                {
                    Vector3 posDest = _nextRoom.rwEnterBridge.rDest.rCenterPos;
                    Game_Level.rwInst.rGogogoPos = posDest;
                }
            }
        }
        
        void RemoveFirstRoom()
        {
            // Unloads the oldest room only when four or more maps are loaded and the player is not
            // standing in it; standing on no grid counts as not in it. Index 0 is removed from
            // both _roomList and the loaded maps, keeping the two lists aligned.
            if (Game_Level.rwInst.loadedMap.Count >= 4)
            {
                var player = Game_Level.rwInst.rPlayer;
                if (player != null)
                {
                    var grid = Game_TileMap.getStandGrid(player.transform.position);
                    if (grid == null || grid.rMap != Game_Level.rwInst.loadedMap[0])
                    {
                        _roomList.RemoveAt(0);
                        Game_Level.rwInst.UnLoadFirstMap();
                    }
                }
            }
        }
        public void CreateNewRoom()
        {
            // ListenPlayerRoom calls RemoveFirstRoom right before this, so with five or more maps
            // loaded, two rooms can be dropped in one advance.
            RemoveFirstRoom();

            // With no rooms left to add, which includes after the event room exists, only the go
            // point and stray monsters are refreshed.
            if (_leftRoomCount<=0)
            {
                CheckRoomGoPoint();
                ClearInvalidMonsters();
                return;
            }
            _leftRoomCount -= 1;
            
            // Appends a normal room while more remain after this one. Otherwise it appends the
            // event room and sets its ticket grid, hands the end map and ticket grid to the
            // footprint, and places the end tree on that grid.
            if (_leftRoomCount > 0)
            {
                var map = RandOneMap(false);
                var newMap = Game_Level.rwInst.DirectLoadMap(map, true);
                _roomList.Add(newMap);
                newMap.delayLoadOrGen(null, null, false);
                newMap.rwIsOpen = true;
                newMap.rwEnterBridge.destroyDoor();
                _nextRoom = newMap;
            }
            else
            {
                var newMap = Game_Level.rwInst.DirectLoadMap(RandOneMap(true), true);
                _roomList.Add(newMap);
                newMap.delayLoadOrGen(null, null, false);
                newMap.rwIsOpen = true;
                newMap.rwEnterBridge.destroyDoor();
                _nextRoom = newMap;
                _ticketNode = GetTickeGridPos(_nextRoom);
                if (_navigateFoot!=null)
                {
                    _navigateFoot.endMap = newMap;
                    _navigateFoot.ticketNode = _ticketNode;
                }
                _endTree = GameObject.Instantiate(SingletonConfig<Season3Config>.instance.endTree,_nextRoom.transform);
                _endTree.transform.position = (_ticketNode.rCenterPos).fitOnTerrain();
                _endTree.PlayAnimation("huxi",true);
                
            }
            
            
            CheckRoomGoPoint();
            ClearInvalidMonsters();
        }

        private void ClearInvalidMonsters()
        {
            // Iterates a copy of rTeam_1, so the loop does not enumerate the live collection while
            // killing. Living monsters that stand on no grid, such as ones left in an unloaded
            // room, are killed.
            HashSet<Game_Role> tmp = new HashSet<Game_Role>(GameRolesManager.rTeam_1);
            foreach (var r in tmp)
            {
                if (r == null)
                {
                    continue;
                }
                if (r.rIsAlive)
                {
                    Game_TileMap_Grid gd = Game_TileMap.getStandGrid(r.transform.position);
                    if (gd==null)
                    {
                        r.kill(Vector3.up);
                    }
                }
            }
        }

        #region 摄像机相关
        /// <summary>
        /// Filled by RecordEnvrionmentSet on entry and switched back to by ExitSpace and
        /// FinishSpaceAndExit.
        /// </summary>
        private EnvironmentSetting _oldEnvSet = new EnvironmentSetting();
        void SetCameraState(string stateTag,float time)
        {
            ASingleton<S3SpaceManager>.instance.SetCameraState(stateTag, time);
        }
        void UnLockCameraState()
        {
            Game_CamMgr.Inst.UnLockState();
        }
        /// <summary>
        /// The default time of -1 is passed through to S3SpaceManager unchanged.
        /// </summary>
        void RestoreCamState(float time = -1)
        {
            ASingleton<S3SpaceManager>.instance.RestoreCamState(_oldCamTag, time);
        }
        #endregion
        #region 探索逻辑

        void OnArriveMaxMonNum()
        {
            // Failure callback that MonsterCreator receives in ListenPlayerRoom, acting only while
            // the player is alive. Revive is disabled, HP is forced to 0, and the kill is raised
            // as a role-killed event. It then stops ListenPlayerRoom by name, marks the run failed
            // and stops spawning; the proxy stays set.
            var player = Game_Level.rwInst.rPlayer;
            if (player != null && player.rIsAlive)
            {
                player.isCanRevive = false;
                Ex.setProp(player.getFData(false), eRolePropType.rtHp, 0f, false);
                player.kill(Vector3.up);
                Game_Event.onRoleKilled(null,player,0,eDamageType.anyType,null);
                StopCoroutine("ListenPlayerRoom");
                S3BattleBar.HideInstance();
                Debug.Log("达到最大怪物数，失败");
                _nextRoom = null;
                _state = SpaceState.Fail;
                if (_debuff!=null)
                {
                    _debuff.HideAndDestroy();
                }
                if (_navigateFoot!=null)
                {
                    _navigateFoot.HideAndDestroy();
                }
                monCreator.Stop();
            }
        }
        
        void OnMonChange(Game_Role mon)
        {
            // After failure or finish the bar is no longer updated; otherwise it shows the current
            // monster count against maxMonNum.
            if (_state == SpaceState.Fail || _state == SpaceState.Finished)
            {
                return;
            }
            S3BattleBar.instance.ShowCount(monCreator.monsters.Count, SingletonConfig<Season3BattleConfig>.instance.data.maxMonNum);
        }

        MonsterCreator _monCreator;
        
        IEnumerator ListenPlayerRoom()
        {
            // Main exploration loop. It starts footprint-driven spawning with the cap and change
            // callbacks, then checks each frame for the end of the run, player death, room
            // advances and arrival at the event room.
            S3BattleBar.instance.ShowCount(monCreator.monsters.Count, SingletonConfig<Season3BattleConfig>.instance.data.maxMonNum);
            _state = SpaceState.Normal;
            var player = Game_Level.rwInst.rPlayer;
            
            monCreator.onMonDieEvent = OnMonChange;
            monCreator.BeginNaviFootMonsters(_navigateFoot,_dataLevel,_s3DataLevel,OnArriveMaxMonNum,OnMonChange);
            
            while (true)
            {
                if (_nextRoom == null)
                {
                    break;
                }
                if (S3SpaceManager.IsPlayerDead())
                {
                    S3BattleBar.HideInstance();
                    Debug.Log("玩家死亡");
                    _nextRoom = null;
                    _state = SpaceState.Fail;
                    if (_debuff!=null)
                    {
                        _debuff.HideAndDestroy();
                    }
                    if (_navigateFoot!=null)
                    {
                        _navigateFoot.HideAndDestroy();
                    }
                    monCreator.Stop();
                    yield break;
                }
                // While the player reference is missing or not alive, the bar is hidden and
                // nothing else is checked. This player is read once at the start of the coroutine.
                if (player == null || !player.rIsAlive)
                {
                    S3BattleBar.HideInstance();
                    yield return null;
                    continue;
                }
                S3BattleBar.instance.Show();
                if (_navigateFoot!=null)
                {
                    var grid = Game_TileMap.getStandGrid(_navigateFoot.transform.position);
                    if (grid!=null && grid.rMap != null)
                    {
                        // The chain advances once the footprint is inside the next room and the
                        // player is in one of the last three rooms.
                        if (grid.rMap == _nextRoom)
                        {
                            bool findRoom = false;
                            var nowGrid = Game_TileMap.getStandGrid(player.transform.position);
                            if (nowGrid!=null)
                            {
                                // Checks indices Count-1, Count-2 and Count-3 but skips index 0.
                                // Example: with four rooms it checks 3, 2 and 1.
                                for (int i = 0; i < 3; i++)
                                {
                                    int nIdx = _roomList.Count - i - 1;
                                    if (nIdx>0)
                                    {
                                        if (nowGrid.rMap == _roomList[nIdx])
                                        {
                                            findRoom = true;
                                            break;
                                        }
                                    }
                                }
                            }
                            if (findRoom)
                            {
                                RemoveFirstRoom();
                                CreateNewRoom();
                            }
                        }
                        if (grid.rMap == _navigateFoot.endMap)
                        {
                            // The ticket grid becomes the go point, and the event-room battle runs
                            // inline. On finish or player death it sets _nextRoom to null, which
                            // ends this loop on its next pass.
                            Game_Level.rwInst.rGogogoPos = _ticketNode.rCenterPos;
                            yield return DoEventRoomBattle();
                        }
                    }
                }
                yield return null;
            }
            yield return null;
            
            
            Debug.Log("监听玩家房间结束");
        }
        IEnumerator DoEventRoomBattle()
        {
            // The debuff is switched off for the event-room fight. After a one-second grace
            // period, the loop waits until the footprint reports IsOver and MonsterCreator has no
            // monsters left.
            _debuff.Active(false);
	        _state = SpaceState.Battle;
            Debug.Log("处理事件房间战斗");
            yield return new WaitForSeconds(1.0f);
            while (true)
            {
                if (_navigateFoot.IsOver()&&!monCreator.HasMonster())
                {
                    break;
                }
                yield return null;
                // Player death during the fight ends the run as failed, the same cleanup as in
                // ListenPlayerRoom, minus stopping monCreator.
                if (S3SpaceManager.IsPlayerDead())
                {
                    S3BattleBar.HideInstance();
                    Debug.Log("玩家死亡");
                    _nextRoom = null;
                    _state = SpaceState.Fail;
                    if (_debuff!=null)
                    {
                        _debuff.HideAndDestroy();
                    }
                    if (_navigateFoot!=null)
                    {
                        _navigateFoot.HideAndDestroy();
                    }
                    yield break;
                }
                // The level instance is gone, so the fight ends without changing the state.
                if (Game_Level.rwInst == null)
                {
                    yield break;
                }
                var player = Game_Level.rwInst.rPlayer;
                if (player == null || !player.rIsAlive)
                {
                    S3BattleBar.HideInstance();
                    yield return null;
                    continue;
                }
                S3BattleBar.instance.Show();

                if (player == null)
                {
                    yield return null;
                    continue;
                }
                else
                {
                    yield return null;
                }
            }
            yield return null;
            // Death is checked once more after the loop, so a death in the final frame still
            // counts as failure.
            if (S3SpaceManager.IsPlayerDead())
            {
                S3BattleBar.HideInstance();
                Debug.Log("玩家死亡");
                _nextRoom = null;
                _state = SpaceState.Fail;
                if (_debuff!=null)
                {
                    _debuff.HideAndDestroy();
                }
                if (_navigateFoot!=null)
                {
                    _navigateFoot.HideAndDestroy();
                }
                yield break;
            }
            // Success: battle is turned off, remaining monsters are killed and the state becomes
            // Finished before the rewards start.
            ComBattleUtil.EnableBattle(false);
            Game_Role.killAllMon();
            _nextRoom = null;
            Debug.Log("完成虚空");
            _state = SpaceState.Finished;
            StartCoroutine(DropTicket());
        }

        void CalDropBossTicket(out int ticketType, out string bossTick, out Sprite ticketIcon)
        {
            // Rolls one ticket. Type 1 is a hidden boss ticket. Type 0 is a normal ticket with a
            // null boss name. Type 2 is a boss ticket carrying the boss name plus the low or mid
            // icon.
            ticketType = 0;
            bossTick = null;
            ticketIcon = null;
            if (_lvId >= SingletonConfig<Season3BattleConfig>.instance.data.hideBossBeginLv)
            {
                // The hidden-boss chance is only rolled from hideBossBeginLv on, as a percent: 25
                // gives about one roll in four. Only hidden bosses with a layer below 3 qualify;
                // with none, the weighted roll below is used.
                if(UnityEngine.Random.Range(0f, 100f) < SingletonConfig<Season3BattleConfig>.instance.data.hideBossTicketPercent)
                {
                    List<S3BossDataLevel> hides = new List<S3BossDataLevel>();
                    foreach (var _boss in SingletonConfig<Season3BattleConfig>.instance.bosses)
                    {
                        if (_boss._isHideBoss&&_boss._layer<3)//<3只配下三层
                        {
                            hides.Add(_boss);
                        }
                    }

                    if (hides.Count > 0)
                    {
                        var hide = hides[UnityEngine.Random.Range(0, hides.Count)];
                        ticketIcon = SingletonConfig<Season3Config>.instance.ticketSet.hideBossNeed;
                        ticketType = 1;
                        bossTick = hide._bossName;
                        return;
                    }
                }
            }
            // Reached only when no hidden-boss ticket was picked, so ticketIcon is still null at
            // this point.
            if (ticketIcon == null)
            {
                ticketIcon = SingletonConfig<Season3Config>.instance.ticketSet.normal;
                float total = 0;
                for (int i = 0; i < _s3DataLevel._ticketWeights.Length; i++)
                {
                    total += _s3DataLevel._ticketWeights[i];
                }
                // Weighted pick. Example: weights [60,30,10] and ran 75: the step becomes 60, then
                // 90 > 75, so the index is 1, a layer-0 boss ticket. With all-zero weights, no
                // step exceeds ran and the index stays 0.
                var ran = UnityEngine.Random.Range(0.0f,total);
                var step = 0f;
                int dropIdx = 0;
                for (int i = 0; i < _s3DataLevel._ticketWeights.Length; i++)
                {
                    step += _s3DataLevel._ticketWeights[i];
                    if (step > ran)
                    {
                        dropIdx = i;
                        break;
                    }
                }
                if (dropIdx==0)
                {
                    ticketType = 0;
                    ticketIcon = SingletonConfig<Season3Config>.instance.ticketSet.normal;
                }
                else if (dropIdx==1)
                {
                    // Index 1 draws from layer-0 bosses and any higher index from layer-1 bosses.
                    // If the matching list is empty, the result stays type 0 with the normal icon
                    // and a null boss name.
                    List<S3BossDataLevel> bossLow = new List<S3BossDataLevel>();
                    foreach (var _boss in SingletonConfig<Season3BattleConfig>.instance.bosses)
                    {
                        if (_boss._layer == 0)
                        {
                            bossLow.Add(_boss);
                        }
                    }
                    if (bossLow.Count>0)
                    {
                        var boss = bossLow[UnityEngine.Random.Range(0, bossLow.Count)];
                        ticketType = 2;
                        bossTick = boss._bossName;
                        ticketIcon = SingletonConfig<Season3Config>.instance.ticketSet.low;
                        return;
                    }
                }
                else
                {
                    List<S3BossDataLevel> bossMid = new List<S3BossDataLevel>();
                    foreach (var _boss in SingletonConfig<Season3BattleConfig>.instance.bosses)
                    {
                        if (_boss._layer == 1)
                        {
                            bossMid.Add(_boss);
                        }
                    }
                    if (bossMid.Count>0)
                    {
                        var boss = bossMid[UnityEngine.Random.Range(0, bossMid.Count)];
                        ticketType = 2;
                        bossTick = boss._bossName;
                        ticketIcon = SingletonConfig<Season3Config>.instance.ticketSet.mid;    
                    }
                }
            }
        }

        int CalDropCount()
        {
            // Weighted pick where index i means i + 1 tickets. Example: weights [50,30,20] and ran
            // 85 give steps 50, 80, 100, so index 2, three tickets. Empty or all-zero weights give
            // 1.
            int dropNum = 1;
            float total = 0;
            for (int i = 0; i < _s3DataLevel._ticketCountWeights.Length; i++)
            {
                total += _s3DataLevel._ticketCountWeights[i];
            }
            var ran = UnityEngine.Random.Range(0.0f,total);
            var step = 0f;
            for (int i = 0; i < _s3DataLevel._ticketCountWeights.Length; i++)
            {
                step += _s3DataLevel._ticketCountWeights[i];
                if (ran<step)
                {
                    dropNum = (i+1);
                    break;
                }
            }
            return dropNum;
        }
        public void AddEndlessMultiple()
        {
	        // Runs only in an endless level with a positive multiple count. Each multiple
	        // independently rolls against the SpaceRoom add rate. A success adds a rolled ticket
	        // count, plus the activity bonus when it runs, as s3Ticket awards.
	        if ((int)Game_SaveLoad.rwEndlessMultipleNum > 0&&Check.isInEndlessLevel)
	        {
		        for (int i = 0; i < (int)Game_SaveLoad.rwEndlessMultipleNum; i++)
		        {
                    var addRate = Game_SaveLoad.GetEndlessEventModeAddRate(EndlessEventMod.SpaceRoom);
			        var ran = Random.Range(0f, 1f);
			        if (ran < addRate)
			        {
				        int dropNum = CalDropCount();
				        var s3Act = Vals_GameActivity.Inst.rWelfareActivityCfg._data.find(val =>
					        val.rType == eWelfareActivityType.s3ThreadAdd);
				        if (Vals_GameActivity.Inst.rWelfareActivityCfg.rIsStartingActivity && s3Act != null &&
				            s3Act != null) dropNum += s3Act._count;

				        for (int nDrop = 0; nDrop < dropNum; nDrop++)
				        {
					        int ticketType;
					        string bossTick;
					        Sprite ticketIcon;
					        CalDropBossTicket(out ticketType, out bossTick, out ticketIcon);
					        // The award is keyed by boss name, and "s3_ticket" stands in when the
					        // roll picked no boss. The ticket type is not used here.
					        if (bossTick.isNull())
					        {
						        bossTick = "s3_ticket";
					        }

					        Game_SaveLoad.AddEndlessMultipleAward(Game_SaveLoad.eEndlessMultipleAwardType.s3Ticket, bossTick,
						        1);
				        }
			        }
		        }
	        }
        }

        IEnumerator DropTicket()
        {
            // The welfare activity bonus applies only when the activity is running and has an
            // s3ThreadAdd entry.
            var s3Act = Vals_GameActivity.Inst.rWelfareActivityCfg._data.find(val => val.rType== eWelfareActivityType.s3ThreadAdd);
            bool isOpenWelfareActivit = false;
            if (Vals_GameActivity.Inst.rWelfareActivityCfg.rIsStartingActivity && s3Act != null)
            {
                isOpenWelfareActivit = true;
            }

            // Rewards appear at the event room's ticket grid, which CreateNewRoom or DoEnterSpace
            // sets when the event room is created.
            var grid = _ticketNode;
            Vector3 pos = grid.rCenterPos.fitOnTerrain();
            
            ComBattleUtil.CloseUI();
            S3BattleBar.instance.Hide();
            yield return null;
            if (_navigateFoot!=null)
            {
                _navigateFoot.HideAndDestroy();
                _navigateFoot = null;
            }


            var map = _roomList[_roomList.Count - 1];
            // A temporary look target in the last room, the event room, aims the camera at the
            // drop spot; it is destroyed once the sequence ends.
            var lookTarget = new GameObject("lookTicket");
            lookTarget.transform.SetParent(map.transform);
            lookTarget.transform.position = pos;
            var cfgSet = SingletonConfig<Season3BattleConfig>.instance.cameraStateSet.ticket;
            Game_CamMgr.Inst.SetLookTrans(transform, lookTarget.transform);
            Game_CamMgr.Inst.changeCamState(cfgSet.tag, cfgSet.crossTime);
            yield return new WaitForSeconds(cfgSet.crossTime);
            var pfg = ResLoader.Load<GameObject>("Effects_S3/dropTicketEffect");
            if (pfg!=null)
            {
                var eg = GameObject.Instantiate(pfg, map.transform);
                
                // _endTree is set when the event room is created.
                eg.transform.position = _endTree.transform.position;
                
            }
            Ex.fmod_play("", "event:/void/void_finish");
            List<DropTicketIcon> dropList = new List<DropTicketIcon>();
            // The ticket count is rolled once, plus the activity bonus. Each ticket is rolled
            // separately, credited to Season3Dao by type, and shown as a flying icon.
            int dropCallCnt = CalDropCount();
            if (isOpenWelfareActivit&&s3Act!=null)
            {
                dropCallCnt += s3Act._count;
            }
            Debug.Log("掉落门票个数:"+ dropCallCnt.ToString());
            for (int i = 0; i < dropCallCnt; i++)
            {
                int ticketType;
                string bossTick;
                Sprite ticketIcon;
                CalDropBossTicket(out ticketType, out bossTick, out ticketIcon);
                if (ticketType == 0)
                {
                    Season3Dao.AddTicket(1,false);
                }else if (ticketType == 1) //隐藏boss门票
                {
                    Season3Dao.AddHideBossBattleTicket(bossTick,1,false);
                }
                else
                {
                    Season3Dao.AddBossTicketCount(bossTick,1,false);
                }
                // Integer Random.Range excludes its max, so each offset is one of -3 to 2.
                Vector3 dest = new Vector3(pos.x + Random.Range(-3, 3), pos.y,
                    pos.z + Random.Range(-3, 3));
                dropList.Add(dropItemIcon(ticketIcon, dest, Check.rMaxItemQuality));
            }

            AddEndlessMultiple();
            // Both stores are saved before the icon animation, so the rewards are kept even if the
            // sequence is cut short after this point.
            Season3Dao.Save();
            Game_SaveLoad.save();
            // Icons are held in place for ticketShowTime, then released together with Fly.
            for (int i = 0; i < dropList.Count; i++)
            {
                dropList[i].StopFly();
            }
            yield return new WaitForSeconds(SingletonConfig<Season3BattleConfig>.instance.ticketShowTime);
            for (int i = 0; i < dropList.Count; i++)
            {
                dropList[i].Fly();
            }
            yield return new WaitForSeconds(SingletonConfig<Season3BattleConfig>.instance.ticketFlytime);
            cfgSet = SingletonConfig<Season3BattleConfig>.instance.cameraStateSet.battle;
            SetCameraState(cfgSet.tag, cfgSet.crossTime);
            yield return new WaitForSeconds(cfgSet.crossTime);
            // Started, not awaited: the walk to the ticket spot and the end-tree fade run while
            // FinishSpaceAndExit begins.
            StartCoroutine(DoPlayerNormalGoToPos(pos,()=>
            {
                _endTree.DoFade(0,0.3f);
            }));
            ComBattleUtil.OpenUI();
            Destroy(lookTarget);
            Vals_Task.Inst.TaskEvent(Vals_Task.eTaskType.stronghold, 0, -1, 1);
            yield return FinishSpaceAndExit();
        }

        IEnumerator FinishSpaceAndExit()
        {
            
            // Leaves the space and reloads the original level. It freezes play, restores the
            // camera and switches to the door environment. Then it clears the proxy and hooks,
            // reloads the level directly with the saved event flags, and puts back kill progress,
            // party positions and the saved environment before unfreezing.
            if (_debuff!=null)
            {
                _debuff.HideAndDestroy();
                _debuff = null;
            }
            if (_navigateFoot!=null)
            {
                _navigateFoot.HideAndDestroy();
                _navigateFoot = null;
            }
            yield return null;
            ComBattleUtil.FreeRoles();
            ComBattleUtil.EnableBattle(false);
            UIEventSystem.EnableInput = false;
            
            
            RestoreCamState();
            yield return ASingleton<S3SpaceManager>.instance.SwitchEnvironment(SingletonConfig<Season3BattleConfig>.instance.beforeEnterDoorEnv);
            
            
            // Starts the three-second IsSwithingSpace window.
            _exitFromSpaceTime = Time.time;
            Game_Level.SpecialEventProxy = null;
            Ui_Battle.onQuitEndlessEvent -= OnQuitEndless;
            Game_Level.specifyEventsData = new Level_EventsData();
            foreach (var item in _eventMap)
            {
                Game_Level.specifyEventsData.eventStatus[item.Key] = item.Value;
            }
            Game_Level.specifyEventsData.eventKeys.AddRange(_eventKeys);
            bool wait = true;
            // The level-change callback clears wait. The loop below waits for it after a 0.2 s
            // delay before touching the reloaded level.
            Game_Level.changeToLevel(Game_Level.rwInst.rData, false, eGame_Level_Change.Direct,  null, null,  () =>
            {
                wait = false;
            });
            // Kill progress and the level bar are set right away and again once the reload has
            // finished.
            Game_Level.rwInst.SetMonKillProgress(_oldMonProgress);
            Glb<Ui_Battle>.Inst.setLevelBar(_oldMonProgress);
            Glb<Ui_Battle>.Inst.showLevelInfo("endless");
            
            yield return new WaitForSeconds(0.2f);

            while (wait)
            {
                yield return null;
            }
            
            var player = Game_Level.rwInst.rPlayer;
            var playerStartPos = Game_Level.rwInst.getPlayerStartPos();
            player.rTrans.position = playerStartPos;
            foreach (var trm in GameRolesManager.rTeam_0)
            {
                if (trm != player && trm != null && trm.rIsAlive  && trm.isActiveAndEnabled)
                {
                    var antiPos = Random.onUnitSphere * Random.Range(0.5f, 1.0f);
                    antiPos.y = 0;
                    antiPos = antiPos + playerStartPos;
                    trm.rTrans.position = antiPos;
                }
            }
            
            Game_CamMgr.Inst.DirectMoveToLookTrans();
            Game_Level.rwInst.SetMonKillProgress(_oldMonProgress);
            Glb<Ui_Battle>.Inst.setLevelBar(_oldMonProgress);
            yield return ASingleton<S3SpaceManager>.instance.SwitchEnvironment(_oldEnvSet);
            player.GetComponent<AI_State_Player_Idle>().autoFindPath = true;
            ComBattleUtil.UnFreeRoles();
            ComBattleUtil.EnableBattle(true);
            UIEventSystem.EnableInput = true;
        }
        #endregion

        /// <summary>
        /// Level id from DoEnterSpace; minus one it indexes the battle config, and it gates
        /// hidden-boss tickets.
        /// </summary>
        private int _lvId;
        private S3MapDataLevel _s3DataLevel;
        private Data_Level _dataLevel;
        
        /// <summary>
        /// Grid in the event room where the end tree stands and tickets drop; null until the event
        /// room exists.
        /// </summary>
        private Game_TileMap_Grid _ticketNode;
        private TransferDoor _door;
        /// <summary>
        /// End tree spawned in the event room; its animation changes on footprint arrival and it
        /// fades after the reward walk.
        /// </summary>
        SkeletonAnimation _endTree;

        Game_TileMap_Grid GetTickeGridPos(Game_TileMap map)
        {
            // Uses the map's center grid, by integer halves of _wh, e.g. (15,10) gives (7,5). If
            // that grid is missing, blocked or occupied by a role, a random walkable grid is
            // chosen instead.
            var wh = map.rData._wh;
            Vector2Int center = new Vector2Int(wh.x / 2, wh.y / 2);
            Game_TileMap_Grid grid = map.getGrid(center.x, center.y);
            if (grid == null || Ex.isBlocked(grid) || grid.rwObj is Game_Role)
            {
                grid = ComBattleUtil.RandWalkableGridPos(map, null);
            }
            return grid;
        }

        private static DropTicketIcon dropItemIcon(Sprite icon,Vector3 startPos,eItemQuality qua,bool useSpFx = false,float dropLen = 1.0f)
        {
            // With the default dropLen of 1 this branch runs in every endless level, calling
            // addEquip(1) once per drop.
            if (dropLen < 2.0f && Check.isInEndlessLevel)
            {
                Season.SeasonDataOp.ChallengeInfo.addEquip(1);
            }
            if (useSpFx)
            {
                Ex.fmod_play("",Vals_Audio.Inst["onBtDropSpItem"]);
            }
            else
            {
                Ex.fmod_play("", Vals_Audio.Inst["onBtDropItem"]);
            }
            var flyTicket = GameObject.Instantiate(SingletonConfig<Season3Config>.instance.dropTicketIconPre,startPos, Quaternion.identity);
            var dropItemIcon = flyTicket.GetComponent<DropTicketIcon>();
            // The landing point is in a random direction at a distance of half to one tile width,
            // times dropLen. It is fitted near the terrain and raised 0.75 before initDrop.
            Vector3 pos = CommonCode.Ex.rotateY(Vector3.forward, UnityEngine.Random.Range(0f, 360f));
            pos *= UnityEngine.Random.Range(Const._tileSize.x * 0.5f, Const._tileSize.x) * dropLen;
            Vector3 dest = startPos + pos;
            dest = dest.fitOnTerrainNear(1f);
            dest.y += 0.75f;
            dropItemIcon.initDrop(icon, dest, qua,useSpFx);
            return dropItemIcon;
        }

        [ContextMenu("测试掉落")]
        void Test()
        {
            Vector3 startPos = Game_Level.rwInst.rPlayer.transform.position;
            Sprite icon = SingletonConfig<Season3Config>.instance.ticketSet.normal;
            DropTicketIcon dropItemIcon = Season3.S3SpaceNormal.dropItemIcon(icon, startPos, Check.rMaxItemQuality);
            dropItemIcon.StopFly();
            dropItemIcon.Fly();
        }
        #region 房间加载逻辑
        /// <summary>
        /// Space rooms in load order, kept aligned with the level's loaded maps. The last entry is
        /// the newest, and once created the event room is last.
        /// </summary>
        List<Game_TileMap> _roomList = new List<Game_TileMap>();
        /// <summary>
        /// Normal while exploring and Battle in the event room; Fail and Finished end the run and
        /// stop bar updates.
        /// </summary>
        SpaceState _state;
        
        /// <summary>
        /// Rooms still to append before the event room; 0 means the event room is already loaded.
        /// </summary>
        int _leftRoomCount;
        int _totalRoomCount;
        private string _oldCamTag;
        SpaceDebuff _debuff;
        NavigateFootPrint _navigateFoot;
        private float _oldMonProgress;
        
        /// <summary>
        /// Event-flag snapshot from DoEnterSpace, restored into specifyEventsData when
        /// FinishSpaceAndExit reloads the level.
        /// </summary>
        private Dictionary<string, bool> _eventMap = new Dictionary<string, bool>();
        private List<string> _eventKeys = new List<string>();
        #endregion

        /// <summary>
        /// Set when FinishSpaceAndExit leaves the space and read by IsSwithingSpace.
        /// </summary>
        private float _exitFromSpaceTime;
    }
    
}
