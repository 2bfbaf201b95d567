/*
 * Spawns monsters on tile maps in waves and runs the level-clear and boss-entry flow of a
 * Game_Level. The map spawners wait until the player reaches a map, then spawn wave after wave,
 * each time waiting until GameRolesManager reports no team-1 roles. When a map is done, they start
 * spawning on the next map in _loadedMap through genMapMon. coOnLevelClear waits for the
 * level-over checks, stops combat, and moves the saved level counters in level mode or takes the
 * dungeon path. It then waits for any boss loot buffer to be released and calls changeToLevel.
 * These coroutines share the level's fields (_player, _loadedMap, _endMap, _lastActiveMap,
 * _bossTreasureBuf) and static Game_SaveLoad data, so their results depend on values set earlier
 * in the same level.
 */
using CommonCode;
using Rewired;
using FENNERA;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using YooAsset;

namespace JalmeDex
{
    public abstract partial class Game_Level : Game_Cell, CommonCode.IProduct
    {
        /// <summary>
        /// 刷怪协成, 直接引用源码
        /// </summary>
        /// <returns></returns>
        private IEnumerator coGenMapMon_Challenge(Game_TileMap map, int totalGenNum, int waveGen, int waveNum)
        {
            // Polls once per frame before spawning. It keeps waiting while there is no player, or
            // while the player stands on no grid or on a grid without a map. With monWavesDelay
            // set in the map data, spawning starts only once the player stands on this map.
            // Otherwise it starts as soon as the map reports loaded, provided the player stands on
            // some mapped grid.
            while (true)
            {
                Game_Role pt = rwInst.rPlayer;
                if (pt == null)
                {
                    yield return null;
                    continue;
                }

                Game_TileMap_Grid grid = Game_TileMap.getStandGrid(pt.rTrans.position);
                if (grid == null || grid.rMap == null)
                {
                    yield return null;
                    continue;
                }

                if (map.rData._customProps.monWavesDelay)
                {
                    if (grid.rMap == map)
                        break;
                    else
                        yield return null;
                }
                else
                {
                    if (map.rIsLoaded)
                        break;
                    else
                        yield return null;
                }
            }

            // One monster pack serves every wave of this call. _repMonList, when set, replaces the
            // random pick from the level's pack list, and randChoose then draws a config from that
            // pack for each spawn.
            Data_Level_MonPack randMonList = this._repMonList == null
                ? CommonCode.Ex.randGet<Data_Level_MonPack>(_data._rLevelMonList)
                : this._repMonList;

            // SkipBossEnter reads this map's enter bridge to set rGogogoPos while the player
            // stands on a grid with no map.
            _lastActiveMap = map;

            // totalGenNum caps spawns across all waves; a value of zero or less skips straight to
            // the final wait and the next-map chain. Example with waveGen 4, waveNum 3,
            // totalGenNum 6: wave 0 spawns four and leaves 2. Wave 1 spawns two, reaches 0 at i =
            // 1 and breaks. After its clear wait the outer loop ends, so wave 2 never runs.
            if (totalGenNum > 0)
            {
                for (int waveI = 0; waveI < waveNum; ++waveI)
                {

                    for (int i = 0; i < waveGen; ++i)
                    {
                        MonType monType = MonType.Normal;

                        //选择怪物
                        Data_Level_MonCfg monCfg = randMonList.randChoose();

                        GameObject monRes = monCfg._monRef.loaded;

                        //获得将生成怪物的位置
                        Game_TileMap_Grid monGrid = map.randGetGroundGrid();
                        // The last slot of a full wave goes to the destination grid of the map's
                        // enter bridge. When totalGenNum runs out earlier in a wave, that slot is
                        // never reached, so every monster of that wave uses a random grid.
                        if (i == waveGen - 1)
                            monGrid = map.rwEnterBridge.rDest;
                        else
                        {
                            // Rerolls while the grid holds an object that is not a Game_Role, so a
                            // grid already holding a role is accepted. The map needs at least one
                            // grid that passes, or this loop keeps rerolling within the same
                            // frame.
                            while (monGrid.rwObj != null && !(monGrid.rwObj is Game_Role))
                            {
                                monGrid = map.randGetGroundGrid();
                            }
                        }

                        //确保不会生成在 哈基米椅上
                        while (monGrid.rwMisc != null)
                        {
                            // Only a misc object tagged map_block forces a reroll; any other misc
                            // object ends the loop and keeps the grid. This check also applies to
                            // the bridge grid.
                            if (monGrid.rwMisc.tag != eTag.map_block.ToString()) break;
                            monGrid = map.randGetGroundGrid();
                        }

                        //生成怪物
                        GameObject go = GameObject.Instantiate(monRes, Const._objInitPos, Quaternion.identity);
                        // The clone is created at Const._objInitPos and moved only after setLv and
                        // initSkills. Renaming it to the prefab name drops the "(Clone)" suffix
                        // Unity adds.
                        go.name = monRes.name;
                        Game_Role g = go.GetComponent<Game_Role>();
                        g.rwDropTpye = monType == MonType.Elite ? eRoleDropType.elite : eRoleDropType.normal;

                        //初始化怪物
                        g.rwMonType = monType;
                        // Level, quality and the two power values come straight from the chosen
                        // config, and setLv runs before initSkills, as in every spawner in this
                        // file.
                        g.setLv(monCfg._lv, monCfg._quality, monCfg._exPower, monCfg._equipPower);
                        g.initSkills();
                        // While the map is still moving (rIsMoveEnd false), the monster is placed
                        // 1000 units above its fitted terrain point and the entry effect below is
                        // skipped. Once the map has finished moving, it stands on the grid center
                        // and the effect plays.
                        g.rTrans.position = monGrid.rCenterPos.fitOnTerrain() + (!map.rIsMoveEnd ? new Vector3(0, 1000, 0) : Vector3.zero);

                        //设置动画, 播放动画复用 first
                        g.changeAni("");

                        // Each monster receives the level's buffs and skills through the same
                        // addLevelBuff and addLevelSkill calls the boss spawners make.
                        addLevelBuff(g, true);
                        addLevelSkill(g, true);

                        //展示生成特效
                        if (map.rIsMoveEnd)
                            Game_ExFunc.instFxMonEnter(g.rTrans.position);

                        // The budget is decremented before the frame yield, so the spawn that uses
                        // it up ends the wave at once without an extra frame. Otherwise one
                        // monster spawns per frame.
                        if (--totalGenNum < 1) break;
                        yield return null;
                    }

                    // After a wave, one frame passes and the player's AI retargets onto the fresh
                    // monsters. loadContent runs for this map with _contentData only after the
                    // first wave.
                    yield return null;

                    //替换 ai 当前目标
                    if (_player.rAi != null) _player.rAi.reTarget();

                    if (waveI == 0) loadContent(map, this._contentData);

                    // Waves run one after another: the next wave starts only after
                    // GameRolesManager reports zero team-1 roles.
                    while (GameRolesManager.rTeam_1_Count > 0)
                        yield return null;

                    if (totalGenNum < 1) break;
                }
            }

            // Runs even when totalGenNum was zero or the waves stopped early, so the chain below
            // starts only after this map has no team-1 roles left.
            if (_player.rAi != null) _player.rAi.reTarget();
            while (GameRolesManager.rTeam_1_Count > 0) yield return null;

            // The chain moves to the map right after this one in _loadedMap, destroys that map's
            // enter door and starts its spawning through genMapMon. For the last loaded map
            // nothing follows and the coroutine ends.
            int mapIndex = _loadedMap.IndexOf(map) + 1;
            if (mapIndex < _loadedMap.Count)
            {
                Game_TileMap nMap = _loadedMap[mapIndex];
                nMap.rwEnterBridge.destroyDoor();

                genMapMon(nMap);//生成下一个地图
            }
        }

        //协程直接引用源码
        private IEnumerator coGenMapMon_infinite(Game_TileMap map, int totalGenNum, int waveGen, int waveNum)
        {
            // The start condition matches coGenMapMon_Challenge: wait for a player on a mapped
            // grid, then for the player to enter this map when monWavesDelay is set, or for the
            // map to load otherwise.
            while (true)
            {
                var pt = rwInst.rPlayer;
                if (pt == null)
                {
                    yield return null;
                    continue;
                }

                Game_TileMap_Grid grid = Game_TileMap.getStandGrid(pt.rTrans.position);
                if (grid == null || grid.rMap == null)
                {
                    yield return null;
                    continue;
                }

                if (map.rData._customProps.monWavesDelay)
                {
                    if (grid.rMap == map)
                        break;
                    else
                        yield return null;
                }
                else
                {
                    if (map.rIsLoaded)
                        break;
                    else
                        yield return null;
                }
            }

            Data_Level_MonPack randMonList = this._repMonList == null
                ? CommonCode.Ex.randGet<Data_Level_MonPack>(_data._rLevelMonList)
                : this._repMonList;

            _lastActiveMap = map;

            if (totalGenNum > 0)
            {
                for (int waveI = 0; waveI < waveNum; ++waveI)
                {

                    for (int i = 0; i < waveGen; ++i)
                    {
                        // Unlike the challenge spawner, each spawn rolls a type. In dungeon levels
                        // an elite roll against _rEliteMonRate comes first; if it fails, or
                        // outside dungeon levels, a strengthen roll against _rStrengthenRate
                        // follows. Example in a dungeon with rates 0.1 and 0.2: about 10% elite,
                        // 18% (0.9 × 0.2) strengthened, 72% normal.
                        MonType monType = MonType.Normal;

                        //选择怪物
                        Data_Level_MonCfg monCfg = randMonList.randChoose();

                        //怪物类型
                        if (Check.isDungeonLevel && UnityEngine.Random.Range(0f, 1f) < _rEliteMonRate) monType = MonType.Elite;
                        else if (UnityEngine.Random.Range(0f, 1f) < _rStrengthenRate) monType = MonType.Strengthen;

                        GameObject monRes = monCfg._monRef.loaded;

                        //获得将生成怪物的位置
                        Game_TileMap_Grid monGrid = map.randGetGroundGrid();
                        // Placement follows the challenge spawner. The last slot of a full wave
                        // uses the enter bridge destination; other slots reroll past non-role
                        // objects, and every slot rerolls past map_block misc objects.
                        if (i == waveGen - 1)
                            monGrid = map.rwEnterBridge.rDest;
                        else
                        {
                            while (monGrid.rwObj != null && !(monGrid.rwObj is Game_Role))
                            {
                                monGrid = map.randGetGroundGrid();
                            }
                        }

                        //确保不会生成在 哈基米椅上
                        while (monGrid.rwMisc != null)
                        {
                            if (monGrid.rwMisc.tag != eTag.map_block.ToString()) break;
                            monGrid = map.randGetGroundGrid();
                        }

                        //生成怪物
                        GameObject go = GameObject.Instantiate(monRes, Const._objInitPos, Quaternion.identity);
                        go.name = monRes.name;
                        Game_Role g = go.GetComponent<Game_Role>();
                        // Only Elite changes the drop type; a Strengthen monster still drops as
                        // normal.
                        g.rwDropTpye = monType == MonType.Elite ? eRoleDropType.elite : eRoleDropType.normal;
                        g.rwMonType = monType;


                        //初始化怪物
                        g.setLv(monCfg._lv, monCfg._quality, monCfg._exPower, monCfg._equipPower);
                        g.initSkills();
                        // Uses the same 1000-unit lift while the map is still moving, with the
                        // entry effect skipped in that case.
                        g.rTrans.position = monGrid.rCenterPos.fitOnTerrain() + (!map.rIsMoveEnd ? new Vector3(0, 1000, 0) : Vector3.zero);

                        //设置动画, 播放动画复用 first
                        g.changeAni("");

                        addLevelBuff(g, true);
                        addLevelSkill(g, true);

                        //展示生成特效
                        if (map.rIsMoveEnd)
                            Game_ExFunc.instFxMonEnter(g.rTrans.position);

                        // Uses the same budget rule as the challenge spawner: when the count
                        // reaches zero, the wave ends at once and the outer loop stops after the
                        // clear wait.
                        if (--totalGenNum < 1) break;
                        yield return null;
                    }

                    yield return null;

                    //替换 ai 当前目标
                    if (_player.rAi != null) _player.rAi.reTarget();

                    if (waveI == 0) loadContent(map, this._contentData);

                    while (GameRolesManager.rTeam_1_Count > 0)
                        yield return null;

                    if (totalGenNum < 1) break;
                }
            }

            // After the final clear wait, this spawner also hands the level id to
            // Game_SaveLoad.btRec_check before chaining to the next map.
            if (_player.rAi != null) _player.rAi.reTarget();
            while (GameRolesManager.rTeam_1_Count > 0) yield return null;

            //顺杆爬
            Game_SaveLoad.btRec_check(_data._id, (oldKillPerMin, killPerMin) =>
            {
                // When btRec_check calls it, the callback passes the previous and current
                // kill-per-minute values to the battle UI and refreshes the loot time left from
                // Game_SaveLoad.rwLootTimeLeft.
                CommonCode.Glb<Ui_Battle>.Inst.setBtRec(oldKillPerMin, killPerMin);
                CommonCode.Glb<Ui_Battle>.Inst.setLootTimeLeft(Game_SaveLoad.rwLootTimeLeft);
            });

            // Chains to the next loaded map the same way the challenge spawner does.
            int mapIndex = _loadedMap.IndexOf(map) + 1;
            if (mapIndex < _loadedMap.Count)
            {
                Game_TileMap nMap = _loadedMap[mapIndex];
                nMap.rwEnterBridge.destroyDoor();

                genMapMon(nMap);//生成下一个地图
            }
        }


        /// <summary>
        /// Holds the caller until every handler on onLevelOverCheckEvent returns true in the same
        /// frame. Each frame it re-reads the invocation list, calls the handlers in order through
        /// DynamicInvoke, and stops at the first false to retry next frame. A handler that throws,
        /// needs arguments, or returns something that cannot be cast to bool ends the wait as if
        /// all checks passed. With no handlers it falls straight through, and one extra frame is
        /// yielded at the end on every path.
        /// </summary>
        protected IEnumerator DoLevelOverEventCheck()
        {
            if (onLevelOverCheckEvent != null)
            {
                while (true)
                {
                    bool complete = true;
                    try
                    {
                        // Re-checked each frame: if every handler has been removed, complete stays
                        // true and the wait ends.
                        if (onLevelOverCheckEvent != null)
                        {
                            var list = onLevelOverCheckEvent.GetInvocationList();
                            foreach (var l in list)
                            {
                                bool checkRes = (bool)l.DynamicInvoke();
                                if (!checkRes)
                                {
                                    complete = false;
                                    break;
                                }
                            }

                        }
                    }
                    catch { break; }

                    if (complete)
                    {
                        break;
                    }
                    else
                        yield return null;
                }
            }

            yield return null;
        }

        /// <summary>
        /// Looks up the level table at the current Game_SaveLoad.rwPlayLevel, so callers set
        /// rwPlayLevel before calling it. Subclasses can override the lookup.
        /// </summary>
        protected virtual Data_Level GetNextLevelData()
        {
            return Vals.Inst.getLevelByIndex(Game_SaveLoad.rwPlayLevel);
        }
        /// <summary>
        /// The sequence waits for the level-over checks, stops combat, resets camera, AI and UI,
        /// then branches on _mode. When Ex.isNull reports _mode as null, level mode runs and the
        /// saved level counters advance. Any other _mode takes the dungeon branch at the end.
        /// </summary>
        public virtual IEnumerator coOnLevelClear()
        {
            yield return DoLevelOverEventCheck();

            // These global flags stop mana cost and damage calculation. They are set before the
            // alive check, so they stay set when a dead player ends the coroutine early.
            Game_GlbRtData._gStopManaCost = true;
            Game_GlbRtData._gStopCalDamage = true;
            isCheckingLvOver = true;

            // A player who is neither alive nor reviving ends the sequence here, before any level
            // counter changes.
            if (!_player.rIsAliveOrRevive)
                yield break;

            //地图事件清理
            onLevelClearEvent?.Invoke();
            onLevelClearEvent = null;

            Data_Level levelData = Game_Level.rwInst.rData;
            Game_ExFunc.sendGa("level", levelData._id, "clear", Game_SaveLoad.rMainWpName);

            // Lighting, fog and weather all return to the "normal" profile, the reverse of the
            // "boss" profile that SkipBossEnter applies.
            changeLightFogWeather(levelData, "normal", "normal", "normal");

            Glb<Game_CamMgr>.Inst.changeCamState("normal", 0.5f);
            Glb<Game_CamMgr>.Inst.battleCamEnd();

            // The AI is switched off and its position lock released for the rest of the sequence.
            // The teleport callbacks below turn it back on.
            if (_player.rAi != null)
            {
                _player.rAi.to(false);
                _player.rAi.freePosLock();
            }

            // The battle UI is hidden here. The teleport callbacks show it again, while the
            // jumpFall calls pass null in that callback position.
            Ex_GameObject.to(Glb<Ui_Battle>.Inst.gameObject, false);

            Glb<Ui_Battle>.Inst.refreshDungeonBtn();

            // Freeze buffs end after 0.4 s, and one more frame passes before the player's action
            // is stopped.
            yield return new WaitForSeconds(0.4f);
            _player.endFreezeBuffs();
            yield return null;

            //结束动画播放 datum 复用
            _player.actionStop();

            // The callback ignores its value and reissues changeAni("", true, true) each time
            // fromTo calls it over the 0.5 s span.
            CommonCode.Ex.fromTo(0f, 1f, (float val) => {

                _player.changeAni("", true, true);
            }, 0.5f);

            if (CommonCode.Ex.isNull(_mode))
            {
                //关卡模式===============================
                int curLevel = Game_SaveLoad.rwPlayLevel;
                // Example: with rwPlayLevel 9 and rwReachLevel 9, play becomes 10, which exceeds
                // the reach. The reachLevel task then fires with the old reach 9, reach becomes
                // 10, onNewLevelReach gets 10, onNewLevelEvent fires and tasks are reinitialised.
                Game_SaveLoad.rwPlayLevel++;

                if (Game_SaveLoad.rwPlayLevel > Game_SaveLoad.rwReachLevel)
                {
                    Vals_Task.Inst.TaskEvent(Vals_Task.eTaskType.reachLevel, Game_SaveLoad.rwReachLevel);
                    Game_SaveLoad.rwReachLevel = Game_SaveLoad.rwPlayLevel;
                    Game_SaveLoad.onNewLevelReach?.Invoke(Game_SaveLoad.rwReachLevel);


                    onNewLevelEvent?.Invoke();

                    Vals_Task.Inst.InitTask();

                    // Outside endless levels, reaching a new level gives the player back the
                    // ability to revive.
                    if (!Check.isEndlessLevel(rData._id, false) && rPlayer)
                    {
                        rPlayer.isCanRevive = true;
                    }

                    Game_Patchs.complete("LevelClear");
                }

                // playLevel is read after the increment and before the clamp below, so playLevel
                // <= clearLevel compares the advanced index with the saved clear level. That
                // result is the second argument to changeToLevel.
                int playLevel = Game_SaveLoad.rwPlayLevel;
                int clearLevel = Game_SaveLoad.rwClearLevel;

                int totalLevepCount = Vals.Inst.getTotalLevelCount();
                // Example: with 100 levels, clearing index 99 moves rwPlayLevel to 100. That
                // equals the count, so it is set back to 99.
                bool isAllLevelClear = Game_SaveLoad.rwPlayLevel == totalLevepCount;//是否全部关卡都通关了
                if (isAllLevelClear) Game_SaveLoad.rwPlayLevel = totalLevepCount - 1;//最后一个关卡循环

                // Looked up once from the possibly clamped rwPlayLevel. The branches that rewrite
                // rwPlayLevel look it up again.
                Data_Level nextLevelData = GetNextLevelData();



                // With no boss loot, the level change happens right after the level-over step and
                // a 0.6 s pause. With loot, the flow waits until _bossTreasureBuf is set to null
                // before going on (at once when the chest was closed while a season's check held
                // the level over).
                if (_bossTreasureBuf?.Count < 1)   //没有战利品
                {
                    yield return DoOnLevelOver();
                    yield return new WaitForSeconds(0.6f);
                    // When checkLevelBlock is true, nothing changes until the spawned
                    // endless-finish UI calls its finish callback. That callback sets rwPlayLevel
                    // to the last normal level index, re-reads the level data and teleports there
                    // with reload, then turns the AI and battle UI back on.
                    if (checkLevelBlock()) //无尽模式，没关过，无限循环上一关
                    {
                        bool reload = true;
                        Glb.glbInst(Vals.Inst._ui_refs._uiOnPlayerKilled_Endless.loaded).GetComponent<Ui_OnPlayerKilledEndless>().setFinish(() =>
                        {
                            Game_SaveLoad.rwPlayLevel = Vals.Inst.getTotalNormalLevelCount() - 1;
                            nextLevelData = GetNextLevelData();
                            changeToLevel(nextLevelData, true, eGame_Level_Change.teleport, null, null, () =>
                            {
                                if (_player.rAi != null) _player.rAi.to(true);
                                Ex_GameObject.to(Glb<Ui_Battle>.Inst.gameObject, true);
                            }, reload);
                        });
                    }
                    else
                    {
                        // The normal advance jumps and falls into the next level, with playLevel
                        // <= clearLevel as the second argument.
                        changeToLevel(nextLevelData, (playLevel <= clearLevel), eGame_Level_Change.jumpFall, null, null, null, true);
                    }
                }
                else
                {
                    // A null _bossTreasureBuf also lands here, because a lifted comparison with
                    // null is false; the wait loop below then exits at once. Boss progression and
                    // activity analytics go out with the advanced level before the wait.
                    Game_ExFunc.sendProgressBoss(Game_SaveLoad.rwPlayLevel.ToString(), GAProgressionStatus.Complete);
                    Game_ExFunc.sendActivity(Game_SaveLoad.rwPlayLevel);
                    Game_ExFunc.sendGAPlayerInfos();

                    while (_bossTreasureBuf != null) yield return null;

                    yield return DoOnLevelOver();
                    // _blockBelowLv blocks advancing by role level. Example: with _blockBelowLv 30
                    // and rwRoleLv 25, rwPlayLevel goes back to curLevel and the same level data
                    // reloads behind a black screen. A value of 0 turns the block off.
                    if (_data._blockBelowLv > 0 && Game_SaveLoad.rwRoleLv < _data._blockBelowLv)
                    {
                        Game_SaveLoad.rwPlayLevel = curLevel;
                        changeToLevel(_data, curLevel <= clearLevel, eGame_Level_Change.blackScreen, null, null, null, true);
                    }
                    else
                    {
                        // When not every level is cleared, this makes the same checkLevelBlock
                        // choice as the no-loot path.
                        if (!isAllLevelClear)
                        {
                            if (checkLevelBlock()) //无尽模式，没关过，无限循环上一关
                            {
                                bool reload = true;
                                Glb.glbInst(Vals.Inst._ui_refs._uiOnPlayerKilled_Endless.loaded).GetComponent<Ui_OnPlayerKilledEndless>().setFinish(() =>
                                {
                                    Game_SaveLoad.rwPlayLevel = Vals.Inst.getTotalNormalLevelCount() - 1;
                                    nextLevelData = GetNextLevelData();
                                    changeToLevel(nextLevelData, true, eGame_Level_Change.teleport, null, null, () =>
                                    {
                                        if (_player.rAi != null) _player.rAi.to(true);
                                        Ex_GameObject.to(Glb<Ui_Battle>.Inst.gameObject, true);
                                    }, reload);
                                });
                            }
                            else
                                changeToLevel(nextLevelData, (playLevel <= clearLevel), eGame_Level_Change.jumpFall, null, null, null, true);
                        }
                        else
                        {
                            // When every level is cleared, this path teleports to the last normal
                            // level index and reloads instead of jump-falling into the clamped
                            // last level.
                            Game_SaveLoad.rwPlayLevel = Vals.Inst.getTotalNormalLevelCount() - 1;
                            nextLevelData = GetNextLevelData();
                            changeToLevel(nextLevelData, true, eGame_Level_Change.teleport, null, null, () =>
                            {
                                if (_player.rAi != null) _player.rAi.to(true);
                                Ex_GameObject.to(Glb<Ui_Battle>.Inst.gameObject, true);
                            }, true);
                        }
                    }
                }

                // Floor_End is sent right after changeToLevel is called, using rwPlayLevel as it
                // stands at that point; the blocked and endless-finish paths may still change it
                // later inside their callbacks. Each rEquips entry is cast with as, so a
                // non-string entry passes null to GetBIEquipMsg.
                string ev = "Floor_End";
                Dictionary<string, object> data = new Dictionary<string, object>() {
                    { "Floor_ID", Game_SaveLoad.rwPlayLevel },
                    { "Enter_Type", Game_SaveLoad.rwPlayLevel > 200 ? 1: 0 },
                    { "Result", 0 },//0=胜利，1=失败
                    { "equip_head", "h_" + Game_ExFunc.GetBIEquipMsg( Game_SaveLoad.rEquips[3] as string )},//头部
                    { "equip_shoulder", "s_" + Game_ExFunc.GetBIEquipMsg( Game_SaveLoad.rEquips[5] as string )},//肩部
                    { "equip_chest", "c_" + Game_ExFunc.GetBIEquipMsg( Game_SaveLoad.rEquips[2] as string )},//胸部
                    { "equip_shoes", "f_" + Game_ExFunc.GetBIEquipMsg( Game_SaveLoad.rEquips[4] as string )},//脚部
                    { "equip_mainhand", "w_" + Game_ExFunc.GetBIEquipMsg( Game_SaveLoad.rEquips[0] as string )},//主手武器
                    { "equip_offhand", "w_" + Game_ExFunc.GetBIEquipMsg( Game_SaveLoad.rEquips[1] as string )},//副手武器
                };
                Game_ExFunc.SendBI(ev, data);
            }
            else
            {
                //副本模式==========================================
                if (Check.isInEndlessBossLevel)
                {
                    // On the endless boss level, rwPlayLevel is set to the last normal level index
                    // before the lookup, so the next level is that last normal level.
                    Game_SaveLoad.rwPlayLevel = Vals.Inst.getTotalNormalLevelCount() - 1;
                    Data_Level nextLevelData = GetNextLevelData();

                    // Loot handling matches level mode: a 0.6 s pause with no loot, otherwise a
                    // wait until _bossTreasureBuf is null.
                    if (_bossTreasureBuf?.Count < 1)   //没有战利品
                    {
                        yield return DoOnLevelOver();
                        yield return new WaitForSeconds(0.6f);
                    }
                    else
                    {
                        while (_bossTreasureBuf != null) yield return null;
                        yield return DoOnLevelOver();
                    }

                    // When set, afterBossLevelChangeProxy fully replaces the default teleport, so
                    // the AI and battle UI restore in the callback below does not run.
                    if (afterBossLevelChangeProxy != null)
                    {
                        afterBossLevelChangeProxy(nextLevelData);
                    }
                    else
                    {
                        changeToLevel(nextLevelData, true, eGame_Level_Change.teleport, null, null, () =>
                        {
                            if (_player.rAi != null) _player.rAi.to(true);
                            Ex_GameObject.to(Glb<Ui_Battle>.Inst.gameObject, true);
                            // onFinishEndlessBattleBossProxy is cleared after its call, so one
                            // assignment runs once. Without it, the next-level button handler runs
                            // instead.
                            if (onFinishEndlessBattleBossProxy != null)
                            {
                                onFinishEndlessBattleBossProxy();
                                onFinishEndlessBattleBossProxy = null;
                            }
                            else
                            {
                                Glb<Ui_Battle>.Inst.ui_btnNextLevel();
                            }
                        },
                        true);
                    }


                }
                else
                {
                    // Other dungeon modes save dungeon info first. rwPlayLevel is not advanced, so
                    // GetNextLevelData returns the level at the unchanged index. The second
                    // changeToLevel argument is curLevel <= playLevel, which compares the play
                    // index with rwClearLevel.
                    saveDungeonInfo();
                    int curLevel = Game_SaveLoad.rwPlayLevel;
                    int playLevel = Game_SaveLoad.rwClearLevel;
                    Data_Level nextLevelData = GetNextLevelData();

                    // Boss progression and level-finish statistics are sent only when _mode is the
                    // Game_Level_Normal string.
                    if (_mode == "Game_Level_Normal")
                    {
                        Game_ExFunc.sendProgressBoss(levelData._id, GAProgressionStatus.Complete);//设置完成
                        Game_ExFunc.sendYbEventStatistics("levelFinish", levelData._id);//点金统计事件
                        Game_ExFunc.sendGAPlayerInfos();
                    }

                    // Both loot paths end either in afterBossLevelChangeProxy or in a reloading
                    // teleport whose callback turns the AI and battle UI back on, allows touch
                    // again and opens the dungeon UI.
                    if (_bossTreasureBuf?.Count < 1)   //没有战利品
                    {
                        yield return DoOnLevelOver();
                        yield return new WaitForSeconds(0.6f);
                        if (afterBossLevelChangeProxy != null)
                        {
                            afterBossLevelChangeProxy(nextLevelData);
                        }
                        else
                        {
                            changeToLevel(nextLevelData, curLevel <= playLevel, eGame_Level_Change.teleport, null, null, () =>
                            {
                                if (_player.rAi != null) _player.rAi.to(true);
                                Ex_GameObject.to(Glb<Ui_Battle>.Inst.gameObject, true);
                                Glb<Ui_Battle>.Inst.wCanTouch = true;
                                Glb<Ui_Battle>.Inst.ui_btnOpenDungeonUi();
                            }, true
                            );
                        }
                    }
                    else
                    {
                        while (_bossTreasureBuf != null) yield return null;
                        yield return DoOnLevelOver();

                        if (afterBossLevelChangeProxy != null)
                        {
                            afterBossLevelChangeProxy(nextLevelData);
                        }
                        else
                        {
                            changeToLevel(nextLevelData, curLevel <= playLevel, eGame_Level_Change.teleport, null, null, () =>
                            {
                                if (_player.rAi != null) _player.rAi.to(true);
                                Ex_GameObject.to(Glb<Ui_Battle>.Inst.gameObject, true);
                                Glb<Ui_Battle>.Inst.wCanTouch = true;
                                Glb<Ui_Battle>.Inst.ui_btnOpenDungeonUi();
                            }, true
                            );
                        }
                    }

                    // Dungeon completion analytics are sent on every dungeon path outside the
                    // endless boss level, after changeToLevel or the proxy has been called.
                    Game_ExFunc.sendProgressDungeon(levelData._id, GAProgressionStatus.Complete);
                    Game_ExFunc.sendYbEventStatistics("levelFinish", levelData._id);

                }
            }
        }
        /// <summary>
        /// Returns true when an endless level should hold the player instead of advancing. The
        /// checks run in order: non-endless levels never block, a boss entry at rwPlayLevel - 1 in
        /// the endless boss table blocks, flow levels never block, and otherwise it blocks while
        /// rwPlayLevel is below rwEndlessRecordLevel. In level mode it is called after the
        /// increment, so rwPlayLevel - 1 is the level just played unless the all-clear clamp
        /// applied. Example: a non-boss, non-flow endless level at 12 with a record of 15 gives
        /// true; with a record of 12 it gives false.
        /// </summary>
        public bool checkLevelBlock()
        {
            if (!Check.isEndlessLevel(_data._id, false))
                return false;

            if (Vals.Inst._levels_endLessBoss.isBossLevel(Game_SaveLoad.rwPlayLevel - 1))
                return true;

            if (_data._isFlowLevel)
                return false;

            if (Game_SaveLoad.rwPlayLevel < Game_SaveLoad.rwEndlessRecordLevel)
            {
                return true;
            }

            return false;
        }




        /// <summary>
        /// Spawns waves on a boss map at once, with no wait for the player or the map. Wave and
        /// budget rules match the map spawners, but there is no bridge slot, no type roll and no
        /// height lift, and the entry effect plays for each spawn. It ends after the last wave
        /// clears and does not chain to another map.
        /// </summary>
        protected IEnumerator coGenMapMon_boss(Game_TileMap map, int totalGenNum, int waveGen, int waveNum)
        {
            Data_Level_MonPack randMonList = this._repMonList == null
                ? CommonCode.Ex.randGet<Data_Level_MonPack>(_data._rLevelMonList)
                : this._repMonList;

            if (totalGenNum > 0)
            {
                for (int waveI = 0; waveI < waveNum; ++waveI)
                {
                    for (int i = 0; i < waveGen; ++i)
                    {
                        //选择怪物
                        Data_Level_MonCfg monCfg = randMonList.randChoose();
                        GameObject monRes = monCfg._monRef.loaded;

                        //获得将生成怪物的位置
                        Game_TileMap_Grid monGrid = map.randGetGroundGrid();
                        while (monGrid.rwObj != null && !(monGrid.rwObj is Game_Role))
                        {
                            monGrid = map.randGetGroundGrid();
                        }
                        //确保不会生成在 哈基米椅上
                        while (monGrid.rwMisc != null)
                        {
                            if (monGrid.rwMisc.tag != eTag.map_block.ToString()) break;
                            monGrid = map.randGetGroundGrid();
                        }

                        //生成怪物
                        CommonCode.Ex.log($"生成{monRes.name} 等级{monCfg._lv} 品质{monCfg._quality} 额外调整{monCfg._exPower} 装备品质加成{monCfg._equipPower}", Color.yellow);
                        GameObject go = GameObject.Instantiate(monRes, Const._objInitPos, Quaternion.identity);
                        go.name = monRes.name;
                        Game_Role g = go.GetComponent<Game_Role>();
                        g.setLv(monCfg._lv, monCfg._quality, monCfg._exPower, monCfg._equipPower);
                        g.initSkills();
                        // The drop type is set after setLv and initSkills here, and boss-map wave
                        // spawns are always normal drops.
                        g.rwDropTpye = eRoleDropType.normal;
                        g.rTrans.position = monGrid.rCenterPos.fitOnTerrain();
                        g.changeAni("");
                        addLevelBuff(g, true);
                        addLevelSkill(g, true);

                        //展示生成特效
                        Game_ExFunc.instFxMonEnter(g.rTrans.position);

                        if (--totalGenNum < 1) break;
                        yield return null;
                    }

                    yield return null;


                    while (GameRolesManager.rTeam_1_Count > 0)
                        yield return null;

                    if (totalGenNum < 1) break;
                }
            }
        }

        /// <summary>
        /// Spawns one monster kind without end. The config is chosen once, from the first pack
        /// unless _repMonList is set, and reused for every spawn. The loop has no exit and runs
        /// until the coroutine is stopped from outside.
        /// </summary>
        protected IEnumerator coLoopGenMapMon_boss(Game_TileMap map, float delay, int genMonNum)
        {
            Data_Level_MonPack randMonList = this._repMonList == null
                ? this._data._rLevelMonList[0]
                : this._repMonList;

            Data_Level_MonCfg monCfg = randMonList.randChoose();
            while (true)
            {
                //选择怪物
                GameObject monRes = monCfg._monRef.loaded;

                //获得将生成怪物的位置
                Game_TileMap_Grid monGrid = map.randGetGroundGrid();
                while (monGrid.rwObj != null && !(monGrid.rwObj is Game_Role))
                {
                    monGrid = map.randGetGroundGrid();
                }
                //确保不会生成在 哈基米椅上
                while (monGrid.rwMisc != null)
                {
                    if (monGrid.rwMisc.tag != eTag.map_block.ToString()) break;
                    monGrid = map.randGetGroundGrid();
                }

                //生成怪物
                CommonCode.Ex.log($"生成{monRes.name} 等级{monCfg._lv} 品质{monCfg._quality} 额外调整{monCfg._exPower} 装备品质加成{monCfg._equipPower}", Color.yellow);
                GameObject go = GameObject.Instantiate(monRes, Const._objInitPos, Quaternion.identity);
                go.name = monRes.name;
                Game_Role g = go.GetComponent<Game_Role>();
                g.setLv(monCfg._lv, monCfg._quality, monCfg._exPower, monCfg._equipPower);
                g.initSkills();
                g.rwDropTpye = eRoleDropType.normal;
                g.rTrans.position = monGrid.rCenterPos.fitOnTerrain();
                g.changeAni("");
                addLevelBuff(g, true);
                addLevelSkill(g, true);

                //展示生成特效
                Game_ExFunc.instFxMonEnter(g.rTrans.position);
                yield return new WaitForSeconds(delay);
                // Example: with delay 2 and genMonNum 3, 2 s pass after a spawn; if 4 team-1 roles
                // are alive, it waits until one is gone, then spawns the next. With genMonNum 0,
                // each spawn waits for the field to clear.
                while (GameRolesManager.rTeam_1_Count > genMonNum)
                    yield return null;
            }
        }
        /// <summary>
        /// Read-only view of _isInBossFight, which SkipBossEnter sets to true.
        /// </summary>
        public bool rIsInBossFight
        {
            get
            {
                return _isInBossFight;
            }
        }

        /// <summary>
        /// Forwards to the camera-set overload with null, so the entry path uses its default camera
        /// state.
        /// </summary>
        public IEnumerator coBoss_pre()
        {
            yield return coBoss_pre(null);
        }

        /// <summary>
        /// Chooses the entry path from the saved isSkipBossEnter flag and runs it as a nested
        /// coroutine on this component, finishing when it does.
        /// </summary>
        public IEnumerator coBoss_pre(CameraStateChangeSet camSet = null)
        {
            if(Game_SaveLoad.isSkipBossEnter)
                yield return StartCoroutine(SkipBossEnter(camSet));
            else
                yield return StartCoroutine(DontSkipBossEnter(camSet));
        }


        /// <summary>
        /// After the level-over checks, it marks _endMap as the boss room and has it load or
        /// generate, then raises the boss-fight flag. The camera switches to camSet's tag and cross
        /// time, or to "low" without a camSet. The bgm stops for the boss arrival sound, every
        /// loaded map is opened and the boss lighting profile applies.
        /// </summary>
        private IEnumerator SkipBossEnter(CameraStateChangeSet camSet = null)
        {
            yield return DoLevelOverEventCheck();

            _endMap.isBossRoom = true;
            _endMap.delayLoadOrGen();

            _isInBossFight = true;

            if (camSet != null)
                Glb<Game_CamMgr>.Inst.changeCamState(camSet.tag, camSet.crossTime);
            else
                Glb<Game_CamMgr>.Inst.changeCamState("low");

            Ex.fmod_stop("bgm");
            Ex.fmod_play("onBossComing", Vals_Audio.Inst["onBossComing"]);

            foreach (Game_TileMap m in _loadedMap)
            {
                m.rwIsOpen = true;
            }

            changeLightFogWeather(Game_Level.rwInst.rData, "boss", "boss", "boss");


            // Unless _bossEnterNoCheckRoomCount is set, it polls each frame until the player
            // stands on _endMap. Meanwhile rGogogoPos follows the exit bridge destination of the
            // player's current map, or the enter bridge destination of _lastActiveMap when the
            // player's grid has no map. Every loaded map's enter door is destroyed each frame the
            // player stands on a mapped grid other than _endMap.
            if (!_bossEnterNoCheckRoomCount)
            {
                while (true)
                {
                    if (_player == null)
                    {
                        yield return null;
                        continue;
                    }

                    Game_TileMap_Grid grid = Game_TileMap.getStandGrid(_player.rTrans.position);
                    if (grid == null)
                    {
                        yield return null;
                        continue;
                    }

                    var map = grid.rMap;
                    if (map == null)
                    {
                        if (_lastActiveMap != null && _lastActiveMap.rwEnterBridge != null)
                        {
                            rGogogoPos = _lastActiveMap.rwEnterBridge.rDest.rCenterPos;
                        }

                        yield return null;
                        continue;
                    }

                    if (map.rwExitBridge != null)
                    {
                        rGogogoPos = map.rwExitBridge.rDest.rCenterPos;

                    }

                    if (map == _endMap)
                        break;

                    foreach (Game_TileMap m in Game_Level.rwInst._loadedMap)
                    {
                        if (m.rwEnterBridge != null)
                            m.rwEnterBridge.destroyDoor();
                    }

                    yield return null;
                    continue;
                }

                if (_endMap.rwEnterBridge != null)//最终boss地图的出生点和传送门错开
                {
                    _gogogoPos = _endMap.rwEnterBridge.rDest.rCenterPos;
                }

            }

            // After 0.5 s, the player's AI stops and releases its position lock, as on level
            // clear.
            yield return new WaitForSeconds(0.5f);
            if (_player.rAi != null)
            {
                _player.rAi.to(false);
                _player.rAi.freePosLock();
            }

            _player.changeAni("");


            // With the same flag unset, maps are unloaded through unloadMap one per frame until
            // only two remain in _loadedMap.
            if (!_bossEnterNoCheckRoomCount)
            {
                while (_loadedMap.Count > 2)
                {
                    unloadMap();
                    yield return null;
                }
            }

            // The entry finishes by running coBoss_enter for _endMap as a nested coroutine.
            yield return coBoss_enter(_endMap);
            
        }
    }
}
