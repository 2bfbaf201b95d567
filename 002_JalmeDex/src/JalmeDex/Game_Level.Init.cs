/*
 * Moves between levels and applies dungeon configuration to a level. Three static coroutines
 * change the level behind a black fade. Each one keeps the player's summons, clears roles, tile
 * maps and assets, calls load, and then restores the player, the summons, the camera and the
 * light. Static fields hold the current dungeon's id, type, room and feature strings:
 * setDungeonInfo fills them, getDungeonInfo reads them, and saveDungeonInfo turns them into
 * progress and shards before clearing them. exInit reads shard data from _exData into replacement
 * rooms, lights, features, buffs and global modifiers, and adds one undo action to _opUnInit for
 * each change so that exUnInit can revert it.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

using CommonCode;
using Season;

namespace JalmeDex
{
  /// <summary>
    /// GameCode:Game_Level
    /// </summary>
    public abstract partial class Game_Level : Game_Cell, IProduct
    {
        /// <summary>
        /// 传送处理
        /// </summary>
        /// <param name="levelData">新Level数据</param>
        /// <param name="isInfinite">是否无限 新Level的</param>
        /// <param name="mode">本次模式</param>
        /// <param name="exData">新Level的ExData</param>
        /// <param name="onLoaded">场景已加载回调</param>
        /// <returns>lua:void 传送到新Level</returns>
        /// <summary>
        /// Clean-up before a teleport swaps the level; this build runs no Lua, so the managed
        /// heap is collected instead.
        /// </summary>
        static void _luaGC()
        {
            // Both teleport coroutines that call this run it after the fade has finished and
            // before the summons are buffered.
            GC.Collect();
        }

        /// <summary>
        /// Whether the teleport also releases unused assets; like every other level change it
        /// always does.
        /// </summary>
        static bool requireJmp()
        {
            // coTeleport checks this before it waits on ResLoader.UnloadUnusedAssets; because the
            // result is constant, that wait is reached on every teleport.
            return true;
        }

        /// <summary>
        /// Runs as a coroutine. The sequence is: fade to black, wait 1.2 s in total, collect
        /// garbage, buffer the summons, unload the old level, load the new one, put the player and
        /// summons at the start position, then fade out and run onLoaded. Between Glb.rwCurLevel =
        /// null and the reassignment after load, no current level is published.
        /// </summary>
        static IEnumerator coTeleport(Data_Level levelData, bool isInfinite, string mode = null, Hashtable exData = null, Action onLoaded = null)
        {
            // Assigned only after load, from the new level's start position; both the player and
            // the summons are placed there.
            Vector3 posPlayer;
            List<Game_Role> summonList;
            //开始一个特效，表示该Level将被替换乎
            CommonCode.Glb<ScreenFlash>.Inst.fadeIn(Color.black, 0.2f);
            // This wait matches the 0.2 s fadeIn duration, so the screen is fully black before
            // anything is torn down. The extra second afterwards lets the effect play out.
            yield return new WaitForSeconds(0.2f);

            //等待动画完成
            yield return new WaitForSeconds(1f);

            //lua 清理
            _luaGC();

            //缓存召唤
            Game_Role player = rwInst.rPlayer;
            // Taken from the player before GameRolesManager.clearAll runs, so the same role
            // objects can be placed in the new level after load.
            summonList = bufferSummon(player);
            //避免被打
            foreach (Game_Role rSummon in summonList)
            {
                // rAi.to(false) is called only for summons that have an rAi; actionStop is called
                // for every buffered summon.
                if (rSummon.rAi != null)
                    rSummon.rAi.to(false);
                rSummon.actionStop();
            }

            //卸载
            Game_CamMgr camMgr = Glb<Game_CamMgr>.Inst;
            // Both managers are captured before unload and then used after load for chaseInstant,
            // so they must outlive the level swap.
            Game_LightMgr lightMgr = Glb<Game_LightMgr>.Inst;

            // Roles are cleared before the tile map and before unload, so no role is left standing
            // on map data that has already been released.
            GameRolesManager.clearAll(true, false);
            Game_TileMap.clear();
            Glb.gcCollect(true);
            // Kept null for the whole unload/load window and set again only after load returns.
            CommonCode.Glb.rwCurLevel = null;
            unload();
            // The yields between the teardown steps give up a frame each. Unity destroys objects
            // at the end of a frame, so later steps see them gone.
            yield return null;
            Ex_GameObject.gc();

            yield return null;
            if (requireJmp())
            {
                // Yielding on the returned object makes the coroutine wait until the asset unload
                // completes before it loads the new level.
                yield return ResLoader.UnloadUnusedAssets();
            }
            yield return null;

            //重载
            load(levelData, isInfinite, player, mode, exData);
            // Published only after load has returned, so Glb.rwCurLevel refers to the fully loaded
            // level.
            CommonCode.Glb.rwCurLevel = Glb<Game_Level>.Inst;
            yield return null;

            //载入完成
            player = rwInst.rPlayer;
            // rwInst is read again here instead of reusing the earlier reference, so the player
            // and start position come from the level that load just produced.
            posPlayer = rwInst.getPlayerStartPos();
            player.rTrans.position = posPlayer;
            // freePosLock is called after rAi.to(true), and only when the player has an rAi.
            if (player.rAi != null)
            {
                player.rAi.to(true);
                player.rAi.freePosLock();
            }
            // Every buffered summon is moved to the same point as the player. For example, with a
            // start position of (3,0,5), the player and all surviving summons land on (3,0,5).
            foreach (Game_Role rSummon in summonList)
            {
                // A summon may have been destroyed during the swap; Unity's null comparison skips
                // those.
                if (rSummon != null)
                {
                    rSummon.rTrans.position = posPlayer;
                    if (rSummon.rAi != null)
                    {
                        rSummon.rAi.to(true);
                        rSummon.rAi.clearCache();
                    }
                    if (rSummon.rwSummonSkill != null)
                    {
                        // Loads the role prefab whose path is built from the summon's object name,
                        // e.g. a summon named "wolf" resolves to "pfb/role/wolf". The prefab's
                        // rwIgnoreDamage flag decides whether the summon becomes hittable again.
                        Game_Role assRef = ResLoader.Load<Game_Role>("pfb/role/" + rSummon.name);
                        // If the prefab is not damage-immune, both rwIgnoreDamage and rwStealth
                        // are cleared on the live summon. If the prefab itself ignores damage, the
                        // summon's flags are left as they are.
                        if (!assRef.rwIgnoreDamage)
                        {
                            rSummon.rwIgnoreDamage = false;
                            rSummon.rwStealth = false;
                        }
                    }
                }
            }
            // Snaps the camera and the light to the repositioned player at once, so the fade-out
            // does not show them catching up.
            camMgr.chaseInstant();
            lightMgr.chaseInstant();

            // The battle UI object is passed to Ex_GameObject.to with true before the fade-out
            // starts.
            Ex_GameObject.to(Glb<Ui_Battle>.Inst.gameObject, true);
            CommonCode.Glb<ScreenFlash>.Inst.fadeOut(0.2f);

            // Cleared before onLoaded is invoked, so a callback that starts another level change
            // does not find a stale _coLoad.
            _coLoad = null;
            if (onLoaded != null)
                onLoaded();
            // After each load, the normal BGM is played again and both global stop flags (mana
            // cost and damage calculation) are reset to false.
            Ex.fmod_play("bgm", Vals_Audio.Inst["bgm_normal"]);
            Game_GlbRtData._gStopManaCost = false;
            Game_GlbRtData._gStopCalDamage = false;
            yield break;
        }

        /// <summary>
        /// 黑屏过渡 重载Level
        /// </summary>
        /// <param name="levelData">新Level数据</param>
        /// <param name="isInfinite">是否无限 新Level的</param>
        /// <param name="mode">本次模式</param>
        /// <param name="exData">新Level的ExData</param>
        /// <param name="onLoaded">场景已加载回调</param>
        /// <returns>lua:void 黑屏后重载Level</returns>
        static IEnumerator coBlackScreen(Data_Level levelData, bool isInfinite, string mode = null, Hashtable exData = null, Action onLoaded = null)
        {
            //黑屏
            CommonCode.Glb<ScreenFlash>.Inst.fadeIn(Color.black, 0.2f);
            // Same 0.2 s fade wait plus 1 s as coTeleport. This variant skips _luaGC and does not
            // touch Glb.rwCurLevel.
            yield return new WaitForSeconds(0.2f);
            yield return new WaitForSeconds(1f);

            //缓存召唤
            Game_Role player = rwInst.rPlayer;
            // Buffered before clearAll for the same reason as in coTeleport: the roles must still
            // be reachable after the level is replaced.
            List<Game_Role> summons = bufferSummon(player);
            //避免被打
            foreach (Game_Role summon in summons)
            {
                if (summon.rAi != null)
                    summon.rAi.to(false);
                summon.actionStop();
            }

            //卸载
            Game_CamMgr camMgr = Glb<Game_CamMgr>.Inst;
            Game_LightMgr lightMgr = Glb<Game_LightMgr>.Inst;
            GameRolesManager.clearAll(true, false);
            Game_TileMap.clear();
            Glb.gcCollect(true);
            unload();
            yield return null;
            Ex_GameObject.gc();
            yield return null;
            // Unlike coTeleport, this variant always waits on ResLoader's unload, then also calls
            // Unity's Resources.UnloadUnusedAssets and GC.Collect before loading.
            yield return ResLoader.UnloadUnusedAssets();
            Resources.UnloadUnusedAssets();
            GC.Collect();
            yield return null;

            //重载
            load(levelData, isInfinite, player, mode, exData);
            yield return null;

            //载入完成 玩家与召唤物移到起点
            player = rwInst.rPlayer;
            // The new level's start position, used for the player and every surviving summon.
            Vector3 startPos = rwInst.getPlayerStartPos();
            player.rTrans.position = startPos;
            if (player.rAi != null)
            {
                player.rAi.to(true);
                player.rAi.freePosLock();
            }
            foreach (Game_Role summon in summons)
            {
                // Destroyed summons are skipped; the others get the same restore steps as in
                // coTeleport.
                if (summon == null)
                    continue;
                summon.rTrans.position = startPos;
                if (summon.rAi != null)
                {
                    summon.rAi.to(true);
                    summon.rAi.clearCache();
                }
                if (summon.rwSummonSkill != null)
                {
                    // Builds the same "pfb/role/" + name path as coTeleport, using string.Format.
                    Game_Role summonPfb = ResLoader.Load<Game_Role>(string.Format("pfb/role/{0}", summon.name));
                    if (!summonPfb.rwIgnoreDamage)
                    {
                        summon.rwIgnoreDamage = false;
                        summon.rwStealth = false;
                    }
                }
            }
            camMgr.chaseInstant();
            lightMgr.chaseInstant();

            Ex_GameObject.to(Glb<Ui_Battle>.Inst.gameObject, true);
            // Passes true as the second fadeOut argument, where the arena variant passes false.
            CommonCode.Glb<ScreenFlash>.Inst.fadeOut(0.2f, true);

            // The same completion order as coTeleport: _coLoad is cleared, onLoaded runs, then the
            // BGM and the global flags are reset.
            _coLoad = null;
            if (onLoaded != null)
                onLoaded();
            Ex.fmod_play("bgm", Vals_Audio.Inst["bgm_normal"]);
            Game_GlbRtData._gStopManaCost = false;
            Game_GlbRtData._gStopCalDamage = false;
        }

        /// <summary>
        /// 异次元竞技场传送处理
        /// </summary>
        /// <param name="levelData">新Level数据</param>
        /// <param name="isInfinite">是否无限 新Level的</param>
        /// <param name="mode">本次模式</param>
        /// <param name="exData">新Level的ExData</param>
        /// <param name="onLoaded">场景已加载回调</param>
        /// <returns>lua:void 传送到新Level</returns>
        static IEnumerator coBlackScreen_Arena(Data_Level levelData, bool isInfinite, string mode = null, Hashtable exData = null, Action onLoaded = null)
        {
            //开始一个特效，表示该Level将被替换乎
            CommonCode.Glb<ScreenFlash>.Inst.fadeIn(Color.black, 0.2f);
            // The arena variant keeps the same 1.2 s of black before it tears the level down.
            yield return new WaitForSeconds(0.2f);

            //等待动画完成
            yield return new WaitForSeconds(1f);

            //缓存召唤
            Game_Role player = rwInst.rPlayer;
            // Summons are still buffered and stopped, but after load they are neither repositioned
            // nor given rAi.to(true). Only the camera and the light are updated.
            System.Collections.Generic.List<Game_Role> summonList = bufferSummon(player);
            //避免被打
            foreach (Game_Role rSummon in summonList)
            {
                if (rSummon.rAi != null)
                    rSummon.rAi.to(false);
                rSummon.actionStop();

                // Summons whose rMisc._isImmortal is false are moved to _outScreenPos while the
                // level is replaced; immortal ones stay where they are.
                if (!rSummon.rMisc._isImmortal)
                    rSummon.rTrans.position = _outScreenPos;
            }

            //卸载
            Game_CamMgr camMgr = Glb<Game_CamMgr>.Inst;
            Game_LightMgr lightMgr = Glb<Game_LightMgr>.Inst;

            // The same teardown order as coBlackScreen: roles, tile map, Glb.gcCollect, unload,
            // then frame yields and asset unloading.
            GameRolesManager.clearAll(true, false);
            Game_TileMap.clear();
            Glb.gcCollect(true);
            unload();
            yield return null;
            Ex_GameObject.gc();

            yield return null;
            // Waits for ResLoader's unload, then runs Unity's Resources.UnloadUnusedAssets and
            // GC.Collect before the new level is loaded.
            yield return ResLoader.UnloadUnusedAssets();
            Resources.UnloadUnusedAssets();
            GC.Collect();
            yield return null;

            //重载
            load(levelData, isInfinite, player, mode, exData);
            yield return null;

            //载入完成
            camMgr.chaseInstant();
            lightMgr.chaseInstant();

            // Passes false as the second argument. Afterwards, the battle UI, the BGM and the
            // global stop flags are left as they were.
            CommonCode.Glb<ScreenFlash>.Inst.fadeOut(0.2f, false);

            // Cleared before onLoaded, as in the other two coroutines.
            _coLoad = null;
            if (onLoaded != null)
                onLoaded();
            yield break;
        }

        /// <summary>
        /// R_Dungeon进房时调用已设置PreData
        /// </summary>
        /// <param name="id">副本名 R_Dungeon的levelData._id 丰富</param>
        /// <param name="dungeonType">dungeon_type</param>
        /// <param name="dungeonRoom">dungeon_room</param>
        /// <param name="dungeonFeature">dungeon_feature</param>
        /// <param name="dungeonSpecialFeature">dungeon_specialFeature</param>
        /// <returns>lua:void 设置PreData for R_Dungeon进房时调用已设置PreData 并且</returns>
        public static void setDungeonInfo(string id, string dungeonType, string dungeonRoom, string dungeonFeature, string dungeonSpecialFeature)
        {
            //init
            _curDungeonId = id; // id ::= R_Dungeon.levelData._id
            // The four strings are stored in static fields, so they persist across level swaps
            // until clearDungeonInfo resets them; saveDungeonInfo reads them at completion.
            _curDungeonType = dungeonType;
            _curDungeonRoom = dungeonRoom;
            _curDungeonFeature = dungeonFeature;
            _curDungeonSpecialFeature = dungeonSpecialFeature;

            // Spends on entry each shard that is marked _useOnEnter: the type, the room and every
            // listed feature. saveDungeonInfo grants the shards that are not marked this way after
            // completion.
            Data_DungeonShard shard = Vals.Inst.getDungeonShard(dungeonType);
            // addDungeonShard receives the shard's id with -1, true and false.
            if (shard._useOnEnter)
                Game_SaveLoad.addDungeonShard(shard._id, -1, true, false);
            shard = Vals.Inst.getDungeonShard(dungeonRoom);
            if (shard._useOnEnter)
                Game_SaveLoad.addDungeonShard(shard._id, -1, true, false);
            // dungeonFeature must be non-null, because it is split directly. For example, "a,,b"
            // gives "a", "" and "b"; the empty entry is skipped by the Ex.isNotNull check below.
            // dungeonSpecialFeature is stored but not split here.
            string[] dungeonFeatures = dungeonFeature.Split(',');
            for (int i = 0; i < dungeonFeatures.Length; i++)
                if (Ex.isNotNull(dungeonFeatures[i]))
                {
                    shard = Vals.Inst.getDungeonShard(dungeonFeatures[i]);
                    if (shard._useOnEnter)
                        Game_SaveLoad.addDungeonShard(shard._id, -1, true, false);
                }
        }

        /// <summary>
        /// 获得当时的副本信息 R_Dungeon跳转后已恢复
        /// </summary>
        /// <returns>at:null 起码非副本 r获信</returns>
        public static string[] getDungeonInfo()
        {
            // Returns four strings in a fixed order: type, room, feature, special feature. null is
            // returned when Ex.isNull holds for the stored type.
            if (Ex.isNull(_curDungeonType)) return null;
            return new string[] { _curDungeonType, _curDungeonRoom, _curDungeonFeature, _curDungeonSpecialFeature };
        }

        /// <summary>
        /// 完成了某种副本后 设置或清理已完成副本的信息
        /// </summary>
        public static void clearDungeonInfo()
        {
            // Resets the id, type, room and feature strings to empty. saveDungeonInfo calls it
            // after it has recorded completion, so a later save finds no dungeon id.
            _curDungeonId = "";
            _curDungeonType = "";
            _curDungeonRoom = "";
            _curDungeonFeature = "";
        }

        /// <summary>
        /// 保存创建secondryDungeon后;结算时获得的信息
        /// </summary>
        static void saveDungeonInfo()
        {
            // Nothing is recorded when Ex.isNull holds for the current id. Otherwise the steps
            // are: achievement counters, completion shards and progress, usable shards, clearing,
            // then an optional save.
            if (Ex.isNull(_curDungeonId))
                return;
            // Only the ids "T11" and "T12" add one to a season achievement counter; other ids skip
            // this step.
            switch (_curDungeonId)
            {
                case "T11":
                    //复仇者天堂-每个地狱通关一次
                    Game_SaveLoad.AddSeasonAchvProgress(eActiveAchvType.WinT11Cnt, 1);
                    break;
                case "T12":
                    //灰霭迷宫-每个迷宫通关一次
                    Game_SaveLoad.AddSeasonAchvProgress(eActiveAchvType.WinT12Cnt, 1);
                    break;
            }
            //只打到3阶段时，判定为未完成通关
            if (Vals.Inst.getCurrentDungeonStarLevel(_curDungeonId) < 3)
            {
                // Completion shards and the progress delta are recorded only while the star level
                // is below 3. The rate is sampled before and after the shard completions, so the
                // difference shows how much they advanced the dungeon.
                float rateBefore = Vals.Inst.getCurrentDungeonRate(_curDungeonId);
                //精粹 (关卡内容解锁条件)
                Game_SaveLoad.addDungeonShardComplete(_curDungeonType);
                Game_SaveLoad.addDungeonShardComplete(_curDungeonRoom);
                // The same comma split as in setDungeonInfo; empty entries are skipped, and each
                // feature is passed as the id of the shard it names.
                string[] dungeonFeatures = _curDungeonFeature.Split(',');
                for (int i = 0; i < dungeonFeatures.Length; i++)
                    if (Ex.isNotNull(dungeonFeatures[i]))
                        Game_SaveLoad.addDungeonShardComplete(Vals.Inst.getDungeonShard(dungeonFeatures[i])._id);
                //进度
                float rateAfter = Vals.Inst.getCurrentDungeonRate(_curDungeonId);
                // _dungeonProcessAdd is rebuilt with a single entry holding the gain. For example,
                // rates of 0.40 before and 0.55 after store 0.15 under the current id; no gain
                // leaves the dictionary as it was.
                if (rateAfter > rateBefore)
                {
                    // Cleared first, so the dictionary never holds an entry from an earlier
                    // dungeon next to the new one.
                    Vals.Inst._dungeonProcessAdd.Clear();
                    Vals.Inst._dungeonProcessAdd.Add(_curDungeonId, rateAfter - rateBefore);
                }
            }

            //===设置可以使用的精粹
            //不是挑战模式
            if (!Game_SaveLoad.hasDungeonFireChallenge(_curDungeonId))
            {
                // 将第一个副本存档的精粹设置为己获得

                Data_DungeonShard shard = Vals.Inst.getDungeonShard(_curDungeonType);
                // Grants only the shards that setDungeonInfo did not spend on entry (those with
                // _useOnEnter false), for the type, the room and each non-empty feature.
                if (!shard._useOnEnter)
                    Game_SaveLoad.addDungeonShard(shard._id, -1, true, false);
                shard = Vals.Inst.getDungeonShard(_curDungeonRoom);
                if (!shard._useOnEnter)
                    Game_SaveLoad.addDungeonShard(shard._id, -1, true, false);
                string[] dungeonFeatures = _curDungeonFeature.Split(',');
                for (int i = 0; i < dungeonFeatures.Length; i++)
                    if (Ex.isNotNull(dungeonFeatures[i]))
                    {
                        shard = Vals.Inst.getDungeonShard(dungeonFeatures[i]);
                        if (!shard._useOnEnter)
                            Game_SaveLoad.addDungeonShard(shard._id, -1, true, false);
                    }
            }
            else //是挑战模式 BossRush or HearthDungeon
            {
                // In challenge mode no shards are granted; only the challenge record for this id
                // is added.
                Game_SaveLoad.AddDungeonFireChallenge(_curDungeonId);
            }

            // Cleared before the save, so the saved state no longer carries the finished dungeon's
            // info.
            clearDungeonInfo();

            // The save runs only when SaveLoad._allowAutoSave is set.
            if (SaveLoad._allowAutoSave)
                Game_SaveLoad.save();
        }

        /// <summary>
        /// 加载当前副本
        /// </summary>
        public static void loadBossMap()
        {
            // Stops every coroutine on the current level before the map list is trimmed, so none
            // of them runs against maps that are about to be unloaded.
            rwInst.StopAllCoroutines();

            // When no map has been active yet, the second loaded map is used, so _loadedMap must
            // hold at least two entries at that point. This default is applied even if the method
            // then returns because the player is missing or dead.
            if (rwInst._lastActiveMap == null)
                rwInst._lastActiveMap = rwInst._loadedMap[1];
            if (rwInst._player == null || !rwInst._player.rIsAlive)
                return;
            // Unloads every map after the last active one, newest first. For example, with 5 maps
            // and the last active map at index 2, lastActiveIndex is 3: index 4 is unloaded, then
            // index 3, leaving 3 maps.
            int lastActiveIndex = rwInst._loadedMap.IndexOf(rwInst._lastActiveMap) + 1;
            while (rwInst._loadedMap.Count > lastActiveIndex)
                rwInst.unloadMap(rwInst._loadedMap[rwInst._loadedMap.Count - 1]);
            // The last active map's exit bridge is destroyed before the boss map is attached after
            // it.
            if (rwInst._lastActiveMap.rwExitBridge != null)
                rwInst._lastActiveMap.rwExitBridge.destroy();
            // _lastGenMap is set to the last active map before loadMap runs, so the boss map is
            // generated after that map rather than after one of the maps just unloaded.
            rwInst._lastGenMap = rwInst._lastActiveMap;
            // A boss room from the dungeon room shard (set in exInit) takes priority over the
            // level data's own boss room.
            RefGameObject assRef = rwInst._repBossRoom ?? rwInst._data._bossRoom;
            GameObject gameObject = assRef.loaded;
            // When the reference has no loaded object, loadMap receives null as its Data_Map.
            Game_TileMap bossMap = rwInst.loadMap(gameObject != null ? gameObject.GetComponent<Data_Map>() : null, true);
            // The reference is released right after the component has been read; bossMap keeps the
            // result.
            assRef.ReleaseAfterRead();
            //设置持久性玩家
            if (rwInst._player.rAi != null)
                rwInst._player.rAi.move(rwInst._player.rTrans.position, false);
            // setBossMap is not called directly: it is handed as a closure to Ex.delayCallLite
            // with 0.1.
            Ex.delayCallLite(0.1f, () =>
            {
                rwInst.setBossMap(bossMap);
            });
        }

        /// <summary>
        /// 修改场景光源
        /// </summary>
        /// <param name="levelData">关卡数据</param>
        /// <param name="lightId">光源Index 在&lt;levelData._light&gt;</param>
        /// <param name="fogId">雾Index 在&lt;levelData._fog&gt;</param>
        /// <param name="weatherId">天气Index 在&lt;levelData._weather&gt;</param>
        public static void changeLightFogWeather(Data_Level levelData, string lightId = "normal", string fogId = "normal", string weatherId = "normal")
        {
            // Each kind of setting uses the replacement array built by exInit when one exists, and
            // otherwise the level data's array. Entries are matched by an exact key match with the
            // given id.
            Game_LightMgr lightMgr = Glb<Game_LightMgr>.Inst;
            //读取light
            KeyValStr[] lights = rwInst._repLight == null ? levelData._light : rwInst._repLight;
            KeyValStr[] fogs = rwInst._repFog == null ? levelData._fog : rwInst._repFog;
            KeyValStr[] weathers = rwInst._repWeather == null ? levelData._weather : rwInst._repWeather;
            //光
            KeyValStr kvLight = lights.find((KeyValStr val) => { return val._key.Equals(lightId); });
            // If no light key matches, the current light state is kept; the same holds for fog
            // below.
            if (kvLight != null)
                lightMgr.changeLightState(kvLight._val, true, 1);
            //雾
            KeyValStr kvFog = fogs.find((KeyValStr val) => { return val._key.Equals(fogId); });
            if (kvFog != null)
                lightMgr.changeFog(kvFog._val, 1);
            //天气
            KeyValStr kvWeather = weathers.find((KeyValStr val) => { return val._key.Equals(weatherId); });
            // Weather is the only setting with a fallback: an unmatched key sets the weather to
            // "none".
            if (kvWeather != null)
                Game_Env.changeWeather(kvWeather._val);
            else
                Game_Env.changeWeather("none");
        }

        /// <summary>
        /// 生成关卡
        /// </summary>
        protected void Awake()
        {
            // The static rwInst points at the newest Game_Level to wake, and the coroutines above
            // read the player and start position through it.
            rwInst = null;
            rwInst = this;

            // Registered here and removed in OnDestroy, so the save op lives exactly as long as
            // this level object.
            Game_SaveLoad.addSaveOp(saveOpOnPause);
        }

        /// <summary>
        /// Reads rwInst rather than this. Every "T" is removed from the id before parsing, so "T12"
        /// gives 12. An id that is not numeric after the removal makes int.Parse throw, and the
        /// catch returns -1.
        /// </summary>
        public virtual int GetLevel()
        {
            try
            {
                return int.Parse(rwInst.rData._id.Replace("T", string.Empty));
            }
            catch
            {
                return -1;
            }
        }

        /// <summary>
        /// Collects undo actions while exInit runs; exUnInit invokes the whole chain in the order
        /// the actions were added.
        /// </summary>
        private event Action _opUnInit;
        /// <summary>
        /// 关卡结束化
        /// </summary>
        protected virtual void OnDestroy()
        {
            // The teardown mirrors Awake: the save op is removed, the revive callback is unhooked,
            // clearAll runs, and the touch plane is destroyed.
            Game_SaveLoad.removeSaveOp(saveOpOnPause);
            Game_Event.onPlayerReviveCallBack -= OnPlayerReviveCallBack;

            //卸载
            clearAll();
            Ex_GameObject.safeDestory(_touchPlane);

            // The destroy event fires at most once, because it is set to null right after being
            // invoked.
            if (onDestroyEvent != null)
            {
                onDestroyEvent();
                onDestroyEvent = null;
            }
        }

        /// <summary>
        /// Handlers are combined into onDestroyEvent, and OnDestroy calls all of them together.
        /// </summary>
        public void addDestroyEvent(Action evt)
        {
            onDestroyEvent += evt;
        }

        /// <summary>
        /// Empty here; it is unhooked from Game_Event.onPlayerReviveCallBack in OnDestroy.
        /// </summary>
        protected virtual void OnPlayerReviveCallBack(bool isRevive)
        {
        }

        /// <summary>
        /// 外部传入数据
        /// </summary>
        public Hashtable ExData
        {
            get { return _exData; }
        }

        /// <summary>
        /// 载入数据
        /// </summary>
        public Data_Level rData
        {
            get { return _data; }
        }

        public string rMode
        {
            get { return _mode; }
        }

        /// <summary>
        /// 玩家
        /// </summary>
        public Game_Role rPlayer
        {
            get { return _player; }
        }
        public Game_Role wPlayer
        {
            set
            {
                // A chained assignment: the same role is written to GameRolesManager.rwPlayer and
                // to _player, so both refer to one player.
                GameRolesManager.rwPlayer =
                _player = value;
            }
        }

        /// <summary>
        /// 玩家死上一次的受击位置
        /// </summary>
        public Vector3 rOldPlayerHitPos
        {
            get { return _oldPlayerHitPos; }
        }
        /// <summary>
        /// 是否无限模式 如不是无限模式 地形生成完后强制结束时间
        /// </summary>
        public bool rIsInfinite
        {
            get { return _isInfinite; }
        }
        public bool wIsInfinite
        {
            set { _isInfinite = value; }
        }

        /// <summary>
        /// 进下关时的位置
        /// </summary>
        public Vector3 rGogogoPos
        {
            get { return _gogogoPos; }
            set { _gogogoPos = value; }
        }
        /// <summary>
        /// 最尾 场景
        /// </summary>
        public Game_TileMap rLastMap
        {
            get { return _lastGenMap; }
        }
        /// <summary>
        /// 最头 场景
        /// </summary>
        public Game_TileMap rFirstMap
        {
            // Indexes element 0 directly, so the list must hold at least one map.
            get { return _loadedMap[0]; }
        }
        public List<Game_TileMap> rLoadedMap
        {
            get { return _loadedMap; }
        }

        /// <summary>
        /// 暂停副本能力
        /// </summary>
        public bool rwPauseAutoAgentia
        {
            // An auto property whose value is set and read outside this file.
            get;
            set;
        }

        /// <summary>
        /// 关卡Buff施放者
        /// </summary>
        public Game_Role rLevelBuffCaster
        {
            get { return _levelBuffCaster; }
        }

        /// <summary>
        /// 副本难度加成
        /// </summary>
        protected void exInit()
        {
            /**
             * 二级副本 region----------------------------------------------------------------------
             */
            _rEliteMonRate = _data._eliteRate;//兼容老配置
            // The elite and strengthen rates start from the level data and the extra boss rate
            // from 0. Feature handlers then add to these fields, so calling exInit again restarts
            // them from the base values.
            _rStrengthenRate = _data._strengthenRate;
            _rExBossRate = 0;
            // A room shard's _data is JSON. Its "room" string is split on '+' into up to six
            // slots: room list, start room, boss room, light, fog and weather. Empty or missing
            // slots keep the level's own values.
            Data_DungeonShard dungeonShard = _exData.getVal(_exData_dungeonRoom, (Data_DungeonShard)null, false);
            if (dungeonShard != null)
            {
                // Besides "room", the keys read from this dictionary are "buff" and "trap".
                Dictionary<string, object> data = JsonRW.loadStr<Dictionary<string, object>>(dungeonShard._data, false);
                // 房间配置
                string[] roomData = (data.getVal("room", "") as string).Split('+');
                // Slot 0 is a comma list of "name weight" pairs. For example, "roomA 2, roomB"
                // gives pfb/map/roomA with weight 2 and pfb/map/roomB with the default weight 1.
                string roomLv = roomData.getVal(0, "").Trim();
                if (Ex.isNotNull(roomLv))
                {
                    string[] roomLvData = roomLv.Split(',');
                    for (int i = 0; i < roomLvData.Length; i++)
                    {
                        roomLvData[i] = roomLvData[i].Trim();
                    }

                    // This replacement room list takes the place of the level's own rooms; each
                    // RandRef gets a map path and a weight.
                    _repRoomList = new RandRefPack();
                    _repRoomList._refList = new RandRef[roomLvData.Length];
                    for (int i = 0; i < roomLvData.Length; i++)
                    {
                        string[] kvData = roomLvData[i].Split(' ');
                        string key = kvData.getVal(0, "");
                        _repRoomList._refList[i] = new RandRef()
                        {
                            _objType = { rwAssetPath = string.Format("pfb/map/{0}", key) },
                            _rate = kvData.getVal<int>(1, 1),
                        };
                    }
                    //挖宝骰子增加
                    int lastGenMapAddDropLv = dungeonShard._addItemLv;
                    // The drop-level bonus and rate reduction are applied only when slot 0 lists
                    // rooms. The matching negative amounts are queued in _opUnInit, so exUnInit
                    // returns the globals to their earlier values.
                    Game_GlbRtData.addGlbRtData("addDropLv", lastGenMapAddDropLv);
                    //骰子概率减少
                    int lastGenMapSubRate = dungeonShard._subRate;
                    Game_GlbRtData.addGlbRtData("subRate", lastGenMapSubRate);

                    // The closure captures the applied amounts rather than reading the shard
                    // again, so the undo subtracts exactly what was added.
                    _opUnInit += () =>
                    {
                        Game_GlbRtData.addGlbRtData("addDropLv", -lastGenMapAddDropLv);
                        Game_GlbRtData.addGlbRtData("subRate", -lastGenMapSubRate);
                    };
                }
                // 起点
                string startRoom = roomData.getVal(1, "").Trim();
                // Slots 1 and 2 each name a single map under pfb/map/. loadBossMap prefers
                // _repBossRoom over the level's boss room.
                if (Ex.isNotNull(startRoom))
                {
                    _repStartRoom = new RefGameObject()
                    {
                        rwAssetPath = string.Format("pfb/map/{0}", startRoom),
                    };
                }
                // Boss地图
                string bossRoom = roomData.getVal(2, "").Trim();
                if (Ex.isNotNull(bossRoom))
                {
                    _repBossRoom = new RefGameObject()
                    {
                        rwAssetPath = string.Format("pfb/map/{0}", bossRoom),
                    };
                }
                // 全局光源
                string light = roomData.getVal(3, "").Trim();
                // Light, fog and weather use the same "key value" comma list, read by
                // changeLightFogWeather. For example, "normal sunny, night dark" gives two entries
                // with keys normal and night.
                if (Ex.isNotNull(light))
                {
                    // For light, each entry is trimmed as a whole before being split on a space;
                    // fog and weather also trim each part after the split.
                    string[] lightData = light.Split(',');
                    _repLight = new KeyValStr[lightData.Length];
                    for (int i = 0; i < lightData.Length; i++)
                    {
                        _repLight[i] = new KeyValStr();
                        string[] kvPair = lightData[i].Trim().Split(' ');
                        _repLight[i]._key = kvPair.getVal(0, "");
                        _repLight[i]._val = kvPair.getVal(1, "");
                    }
                }
                // 迷雾
                string fog = roomData.getVal(4, "").Trim();
                if (Ex.isNotNull(fog))
                {
                    string[] fogData = fog.Split(',');
                    _repFog = new KeyValStr[fogData.Length];
                    for (int i = 0; i < fogData.Length; i++)
                    {
                        _repFog[i] = new KeyValStr();
                        string[] kvPair = fogData[i].Trim().Split(' ');
                        _repFog[i]._key = kvPair.getVal(0, "").Trim();
                        _repFog[i]._val = kvPair.getVal(1, "").Trim();
                    }
                }
                // 天气
                string weather = roomData.getVal(5, "").Trim();
                if (Ex.isNotNull(weather))
                {
                    string[] weatherData = weather.Split(',');
                    _repWeather = new KeyValStr[weatherData.Length];
                    for (int i = 0; i < weatherData.Length; i++)
                    {
                        _repWeather[i] = new KeyValStr();
                        string[] kvPair = weatherData[i].Trim().Split(' ');
                        _repWeather[i]._key = kvPair.getVal(0, "").Trim();
                        _repWeather[i]._val = kvPair.getVal(1, "").Trim();
                    }
                }
                // 给新角色
                string levelBuff = data.getVal("buff", "") as string;
                // "buff" is one comma-separated feature line whose first item selects the handler.
                // It is applied now and reverted in exUnInit with the same trimmed array.
                if (Ex.isNotNull(levelBuff))
                {
                    string[] roomFeatureData = levelBuff.Split(',');
                    for (int j = 0; j < roomFeatureData.Length; j++)
                        roomFeatureData[j] = roomFeatureData[j].Trim();
                    exInit_feature(roomFeatureData, true);
                    // The captured array is passed again with false, so handlers that support undo
                    // (such as feature_glbVal) reverse their own change.
                    _opUnInit += () =>
                    {
                        exInit_feature(roomFeatureData, false);
                    };
                }
                // 机关
                string trap = data.getVal("trap", "") as string;
                // A non-empty "trap" string becomes the only preset-content entry.
                if (Ex.isNotNull(trap))
                {
                    _repPresetContent = new string[] { trap };
                }
            }
            // Each feature shard carries one feature line in _data. Null shards and shards with
            // empty data are skipped; the others apply their feature, drop-level and rate changes,
            // and each change queues its undo.
            List<Data_DungeonShard> dungeonShards = _exData.getVal(_exData_dungeonFeature, (List<Data_DungeonShard>)null, false);
            if (dungeonShards != null)
            {
                for (int i = 0; i < dungeonShards.Count; i++)
                {
                    var shard = dungeonShards[i];
                    // Only the null check is needed here; empty _data is filtered by the
                    // Ex.isNotNull check that follows.
                    if (shard == null) continue;
                    string shardData = shard._data;
                    if (Ex.isNotNull(shardData))
                    {
                        string[] dungeonFeatureData = shardData.Split(',');
                        for (int j = 0; j < dungeonFeatureData.Length; j++)
                            dungeonFeatureData[j] = dungeonFeatureData[j].Trim();
                        exInit_feature(dungeonFeatureData, true);
                        // The undo closure for each shard captures that shard's own array and
                        // amounts, so every shard reverts only its own changes.
                        _opUnInit += () =>
                        {
                            exInit_feature(dungeonFeatureData, false);
                        };
                        //挖宝骰子增加
                        int lastGenMapAddDropLv = shard._addItemLv;
                        Game_GlbRtData.addGlbRtData("addDropLv", lastGenMapAddDropLv);
                        //骰子概率减少
                        int lastGenMapSubRate = shard._subRate;
                        Game_GlbRtData.addGlbRtData("subRate", lastGenMapSubRate);
                        _opUnInit += () =>
                        {
                            Game_GlbRtData.addGlbRtData("addDropLv", -lastGenMapAddDropLv);
                            Game_GlbRtData.addGlbRtData("subRate", -lastGenMapSubRate);
                        };
                    }
                }
            }
            // The _exData_dungeon shard adds only the drop-level and rate modifiers, undone the
            // same way as the ones above.
            Data_DungeonShard _exData_data = _exData.getVal<Data_DungeonShard>(_exData_dungeon, (Data_DungeonShard)null, false);
            if (_exData_data != null)
            {
                //挖宝骰子增加
                int lastGenMapAddDropLv = _exData_data._addItemLv;
                Game_GlbRtData.addGlbRtData("addDropLv", lastGenMapAddDropLv);
                //骰子概率减少
                int lastGenMapSubRate = _exData_data._subRate;
                Game_GlbRtData.addGlbRtData("subRate", lastGenMapSubRate);
                _opUnInit += () =>
                {
                    Game_GlbRtData.addGlbRtData("addDropLv", -lastGenMapAddDropLv);
                    Game_GlbRtData.addGlbRtData("subRate", -lastGenMapSubRate);
                };
            }
            //角色buff持有者
            if (Vals.Inst._pfbLevelBuffCaster.loaded != null && _levelBuffCaster == null)
            {
                // The buff caster is created once per level, from the prefab in Vals, and only if
                // that prefab has loaded. addLevelBuff uses it as the source of dungeon buffs.
                _levelBuffCaster = UnityEngine.Object.Instantiate(Vals.Inst._pfbLevelBuffCaster.loaded).GetComponent<Game_Role>();
                // When the caster role initialises, it is removed from GameRolesManager and made
                // stealthy and immune to damage, so the roles it buffs do not track or hit it.
                _levelBuffCaster._evtInit += () =>
                {
                    GameRolesManager.remove(_levelBuffCaster);
                    _levelBuffCaster.rwStealth = true;
                    _levelBuffCaster.rwIgnoreDamage = true;
                };
            }
        }
        //unInit内部主动调用
        protected void exUnInit()
        {
            // Runs every undo that exInit queued. The player's level buffs are then removed, and
            // the buff caster is released with del.
            if (_opUnInit != null)
            {
                _opUnInit();
            }
            // Calls addLevelBuff with false, which removes the dungeon buffs from the player and,
            // for "ally" entries, from the player's team.
            addLevelBuff(_player, false);
            // Unity's boolean check on _levelBuffCaster also treats an already destroyed caster as
            // absent.
            if (_levelBuffCaster)
                _levelBuffCaster.del();
        }

        /// <summary>
        /// 应用或撤销一条副本词条
        /// </summary>
        /// <param name="featureData">词条数据 首项为词条类型</param>
        /// <param name="bActive">true 应用 false 撤销</param>
        protected void exInit_feature(string[] featureData, bool bActive)
        {
            // The dispatch table is built on first use and then reused. Seventeen keys map to
            // handlers, and several keys share feature_glbVal.
            if (_featureFunc == null)
            {
                _featureFunc = new Hashtable(16);
                _featureFunc[_exData_monList] = new Action<string[], bool>(feature_monList);
                _featureFunc[_exData_monNum_x] = new Action<string[], bool>(feature_glbVal);
                _featureFunc[_exData_addElite] = new Action<string[], bool>(feature_addElite);
                _featureFunc[_exData_addStrengthen] = new Action<string[], bool>(feature_addStrengthen);
                _featureFunc[_exData_baseDropGold] = new Action<string[], bool>(feature_glbVal);
                _featureFunc[_exData_baseDropGoldRate] = new Action<string[], bool>(feature_glbVal);
                _featureFunc[_exData_baseRoleExp] = new Action<string[], bool>(feature_glbVal);
                _featureFunc[_exData_baseItemExp] = new Action<string[], bool>(feature_glbVal);
                _featureFunc[_exData_baseItemDropRate] = new Action<string[], bool>(feature_glbVal);
                _featureFunc[_exData_addDropGold] = new Action<string[], bool>(feature_glbVal);
                _featureFunc[_exData_addDropGoldRate] = new Action<string[], bool>(feature_glbVal);
                _featureFunc[_exData_addRoleExp] = new Action<string[], bool>(feature_glbVal);
                _featureFunc[_exData_addItemExp] = new Action<string[], bool>(feature_glbVal);
                _featureFunc[_exData_addItemDropRate] = new Action<string[], bool>(feature_glbVal);
                _featureFunc[_exData_addBuff] = new Action<string[], bool>(feature_addBuff);
                _featureFunc[_exData_addSkill] = new Action<string[], bool>(feature_addSkill);
                _featureFunc[_exData_exBossRate] = new Action<string[], bool>(feature_addExBossRate);
            }
            // featureData must have at least one element; element 0 selects the handler.
            string key = featureData[0];
            // A key with no entry in the table gives null, and the feature line is then ignored
            // without error.
            Action<string[], bool> featureFunc = _featureFunc[key] as Action<string[], bool>;
            if (featureFunc != null)
            {
                featureFunc(featureData, bActive);
            }
        }
        void feature_monList(string[] featureData, bool bActive)
        {
            // Has an effect only on activation, so deactivating does not undo the replacement
            // monster list.
            if (!bActive) return;
            _repMonList = new Data_Level_MonPack();
            // Every item after the key is one monster, so the pack holds Length - 1 configs. For
            // example, ["k", "slime 3", "bat"] gives slime with weight 3 and bat with the default
            // weight 1.
            _repMonList._refList = new Data_Level_MonCfg[featureData.Length - 1];
            // One random config is taken from the level's monster list, and its level, quality,
            // extra power and equipment power are copied into every replacement monster.
            Data_Level_MonCfg boss = _data._rLevelMonList.randGet((Data_Level_MonPack)null).randChoose(null);
            for (int i = 1; i < featureData.Length; i++)
            {
                string[] kvData = featureData[i].Split(' ');
                string key = kvData.getVal(0, "");
                _repMonList._refList[i - 1] = new Data_Level_MonCfg()
                {
                    _monRef = { rwAssetPath = string.Format("pfb/role/{0}", key) },
                    _weight = kvData.getVal<int>(1, 1),
                    _lv = boss._lv,
                    _quality = boss._quality,
                    _exPower = boss._exPower,
                    _equipPower = boss._equipPower,
                };
            }
        }
        void feature_glbVal(string[] featureData, bool bActive)
        {
            // Element 0 is used both as the dispatch key and as the global data key. The same
            // amount is added on activation and subtracted on deactivation; for example, [key,
            // "0.5"] adds 0.5 and then removes 0.5.
            string type = featureData.getVal(0, "");
            float value = featureData.getVal<float>(1, 0);
            Game_GlbRtData.addGlbRtData(type, (bActive ? value : -value));
        }
        void feature_addElite(string[] featureData, bool bActive)
        {
            // Elite, strengthen and extra-boss rates are raised only on activation; exInit resets
            // them to their base values at its start.
            if (!bActive) return;
            _rEliteMonRate += featureData.getVal<float>(1, 0);
        }
        void feature_addStrengthen(string[] featureData, bool bActive)
        {
            if (!bActive) return;
            _rStrengthenRate += featureData.getVal<float>(1, 0);
        }
        void feature_addExBossRate(string[] featureData, bool bActive)
        {
            if (!bActive) return;
            _rExBossRate += featureData.getVal<float>(1, 0);
        }
        void feature_addBuff(string[] featureData, bool bActive)
        {
            // Each item after the key must be "buffName target" with both parts present, because
            // kvData[1] is read directly. The target word is used by addLevelBuff.
            if (!bActive) return;
            for (int i = 1; i < featureData.Length; i++)
            {
                string[] kvData = featureData[i].Split(' ');
                KeyValStr buffPair = new KeyValStr();
                buffPair._key = kvData[0];
                buffPair._val = kvData[1];
                // Entries accumulate in _levelBuff_dungeon and are applied to each role later
                // through addLevelBuff, not here.
                _levelBuff_dungeon.Add(buffPair);
            }
        }

        /// <summary>
        /// 加给新战士的Buff
        /// </summary>
        public void addLevelBuff(Game_Role role, bool bActive = true)
        {
            // onAddLevelBuffEvent fires only on activation. An exception from a handler is logged,
            // and the dungeon buffs are still processed.
            try
            {
                if (bActive)
                {
                    onAddLevelBuffEvent?.Invoke(role);
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            // Nothing is done when there are no dungeon buffs, when the role is null or dead, or
            // when there is no player. The player's layer is needed for the enemy and ally checks.
            if (_levelBuff_dungeon.Count < 1) { return; }
            if (role == null || !role.rIsAlive) { return; }
            Game_Role player = rPlayer;
            if (player == null) { return; }
            // The level buff caster is used as the buff source when it exists; otherwise the role
            // buffs itself.
            Game_Role buffCaster = _levelBuffCaster ? _levelBuffCaster : role;
            foreach (KeyValStr buffPair in _levelBuff_dungeon)
            {
                // Buffs whose prefab cannot be found are logged in red and skipped. The rest of
                // the list is still processed.
                Game_RoleBuff buff = Game_RoleBuff.getPfb(buffPair._key);
                if (buff == null)
                {
                    CommonCode.Ex.log("no buff : " + buffPair._key, Color.red);
                    continue;
                }
                // The target word chooses which roles get the buff: "boss" or "elite" by drop
                // type, "enemy" by a layer different from the player's, "player" for the player
                // only, and "ally" by the player's own layer. Any other word skips the entry.
                if (buffPair._val == "boss")
                {
                    if (role.rwDropTpye != eRoleDropType.boss) { continue; }
                }
                else if (buffPair._val == "elite")
                {
                    if (role.rwDropTpye != eRoleDropType.elite) { continue; }
                }
                else if (buffPair._val == "enemy")
                {
                    if (role.gameObject.layer == player.gameObject.layer) { continue; }
                }
                else if (buffPair._val == "player")
                {
                    if (role != player) { continue; }
                }
                else if (buffPair._val == "ally")
                {
                    if (role.gameObject.layer != player.gameObject.layer) { continue; }
                    // When the role is the player, an "ally" buff is also added to or removed from
                    // every member of the player's team; the player then gets it below.
                    if (role == player)
                    {
                        var teams = Game_ExFunc.getSelfTeam(_player);
                        foreach (Game_Role team in teams)
                        {
                            if (bActive)
                                team.addBuff(buff.gameObject, buffCaster);
                            else
                                team.delBuff(buff.name);
                        }
                    }
                }
                else
                {
                    // An unknown target word skips the entry, so nothing is added or removed for
                    // it.
                    continue;
                }
                // Removal goes by the prefab's name, so it takes away the buff that addBuff
                // attached from the same prefab.
                if (bActive)
                    role.addBuff(buff.gameObject, buffCaster);
                else
                    role.delBuff(buff.name);
            }
        }

        void feature_addSkill(string[] featureData, bool bActive)
        {
            if (!bActive) return;
            // Stores the skill id from element 1, or an empty string when it is missing. Like the
            // other list-building handlers, it does nothing on deactivation.
            _levelSkill_dungeon.Add(featureData.getVal<string>(1, ""));
        }
    }
}
