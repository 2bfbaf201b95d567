/*
 * Persists and reads much of the game's player state. Most members go through keyed tables on Inst
 * via getData, setData, hasData and delData, while the arena flags, the arena preload data and the
 * zone offset go straight to PlayerPrefs under keys suffixed with a save slot or role id. A second
 * group keeps an estimate of server time: coUpdateTimeOnServer and syncServerTime record the last
 * server reading and the local realtime at which it arrived, and rTimeOnServer extrapolates from
 * that pair. Pack timers, preload expiry and preload timing all read rTimeOnServer, so they depend
 * on a sync having happened. Several counters are stored through Sec_Bit.encode with a key and
 * must be read back with Sec_Bit.decode and the same key.
 */
using CommonCode;
using Rewired;
using JalmeDex;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using Object = UnityEngine.Object;
using System.Linq;
using Coffee.UIExtensions;
using Random = UnityEngine.Random;
using JsonFx.Json;
using Sirenix.OdinInspector;
using TMPro;

namespace JalmeDex
{
    public static partial class Game_SaveLoad
    {
        #region ArenaMapPreLoad
        /// <summary>
        /// Cached arena map data for the role and slot. The getter reports it as absent once the
        /// last preload is more than two days old by server time, without deleting the stored
        /// string.
        /// </summary>
        public static string rwArenaMapData_PreLoad
        {
            get
            {
                // Both values are ticks, so the difference is turned into a TimeSpan before
                // comparing days.
                if (TimeSpan.FromTicks(rTimeOnServer - rwLastPreLoadTime).TotalDays > 2)
                {
                    return "";
                }
                else
                {
                    return PlayerPrefs.GetString(rwArenaMapData_PreLoadKey, "");
                }
            }
            set
            {
                PlayerPrefs.SetString(rwArenaMapData_PreLoadKey, value);
            }
        }
        /// <summary>
        /// Key is built per role id and save slot, so each character and slot keeps its own preload
        /// timestamp.
        /// </summary>
        private static string rLastProloadTimeKey { get => $"rwLastPreLoadTime_{rwRoleId}_{rwNetSaveSlot}"; }
        public static long rwLastPreLoadTime
        {
            get
            {
                long result = 0;
                // A missing or unparsable value leaves result at 0. The elapsed time then spans
                // the whole server clock, so the preload counts as long expired.
                long.TryParse(PlayerPrefs.GetString(rLastProloadTimeKey, "0"), out result);
                return result;
            }
            set
            {
                PlayerPrefs.SetString(rLastProloadTimeKey, value.ToString());
            }
        }
        /// <summary>
        /// True only when no unexpired preload is stored, at least two hours have passed since the
        /// last preload, and the server clock is not in the first hour of its day.
        /// </summary>
        public static bool rCanPreLoadNow
        {
            get
            {
                if (Ex.isNotNull(rwArenaMapData_PreLoad)) return false;
                if (TimeSpan.FromTicks(rTimeOnServer - rwLastPreLoadTime).TotalHours < 2) return false;
                else if (TimeSpan.FromTicks(rTimeOnServer).Hours < 1) return false;
                else return true;
            }
        }
        public static bool rwNeedPreReload
        {
            get; set;
        }
        #endregion

        #region arena
        /// <summary>
        /// Stored as 1 or 0 under a key suffixed with the current net save slot. clearArenaData
        /// deletes the same key for a given slot.
        /// </summary>
        public static bool rwIsInArena
        {
            get
            {
                return PlayerPrefs.GetInt("rwIsInArena" + rwNetSaveSlot.ToString(), 0) == 1 ? true : false;
            }

            set
            {
                PlayerPrefs.SetInt("rwIsInArena" + rwNetSaveSlot.ToString(), value ? 1 : 0);
            }
        }
        /// <summary>
        /// 竞技场周末赠送的Buff数据,在结算时放入,在周末结算时读取,同时清除
        /// 只在本地保存,每次可读取都会立即清除存档中的数据
        /// 若要读取竞技场的Buff数据,请读取 rwArenaBuffData
        /// </summary>
        public static List<int> rwArenaWeekEndBuffs
        {
            get
            {
                List<int> result = new List<int>();
                string ids = Inst.getData(_key_glbData, _arenaWeekEndBuffs, (string)null);
                if (!string.IsNullOrEmpty(ids))
                {
                    try
                    {
                        // Parses a comma-separated id list such as "3,7,12" into [3,7,12].
                        foreach (string idstr in ids.Split(','))
                        {
                            // A bad entry throws and the empty catch ends parsing, so "3,x,5"
                            // yields only [3]: the ids before the bad one are kept.
                            int id = int.Parse(idstr);
                            result.Add(id);
                        }
                    }
                    catch
                    {
                    }
                }
                return result;
            }
            set
            {
                // Reuses the shared _tempSb, so it is cleared first to drop any earlier contents.
                _tempSb.Clear();
                if(value == null || value.Count == 0)
                {
                    // An empty or null list removes the value by storing null rather than an empty
                    // string, so the getter returns an empty list.
                    Inst.setData(_key_glbData, _arenaWeekEndBuffs, null);
                }
                else
                {
                    // Writes the first id, then a comma before each later one, so there is no
                    // trailing comma: [4,9] becomes "4,9".
                    _tempSb.Append(value[0]);
                    for (int i = 1; i < value.Count; i++)
                    {
                        _tempSb.Append(',');
                        _tempSb.Append(value[i]);
                    }
                    Inst.setData(_key_glbData, _arenaWeekEndBuffs, _tempSb.ToString());
                }                
            }
        }
        /// <summary>
        /// Ticks value kept as a string in PlayerPrefs per net save slot. A missing or unparsable
        /// value reads as 0.
        /// </summary>
        public static long rwArenaMapGenTicks
        {
            get
            {
                long result = 0;
                long.TryParse(PlayerPrefs.GetString("rwArenaMapGenTicks" + rwNetSaveSlot.ToString(), "0"), out result);
                return result;
            }

            set
            {
                PlayerPrefs.SetString("rwArenaMapGenTicks" + rwNetSaveSlot.ToString(), value.ToString());
            }
        }

        /// <summary>
        /// Takes an explicit slot index rather than the current rwNetSaveSlot, so callers can wipe
        /// the arena keys of any slot. Each key here is a prefix followed by the slot number.
        /// </summary>
        public static void clearArenaData(int slotIndex)
        {
            PlayerPrefs.DeleteKey("rwArenaLv" + slotIndex.ToString());
            PlayerPrefs.DeleteKey("rwArenaScore" + slotIndex.ToString());
            PlayerPrefs.DeleteKey("rwArenaTag" + slotIndex.ToString());
            PlayerPrefs.DeleteKey("rwArenaMapStay" + slotIndex.ToString());
            PlayerPrefs.DeleteKey("rwArenaBuff" + slotIndex.ToString());
            PlayerPrefs.DeleteKey("rwArenaMapData" + slotIndex.ToString());
            PlayerPrefs.DeleteKey("rwIsInArena" + slotIndex.ToString());
            PlayerPrefs.DeleteKey("rwArenaMapLv" + slotIndex.ToString());
            PlayerPrefs.DeleteKey("rwArenaMapGenTicks" + slotIndex.ToString());
        }
        #endregion

        //气泡提示管理
        /// <summary>
        /// 可加点数量
        /// </summary>
        public static int rHintPerkPoint
        {
            get
            {
                // Points still available to spend: total earned minus those already assigned.
                return rTotalPerkPoint - rUsedPerkPoint;
            }
        }

        /// <summary>
        /// 设置物品提示
        /// </summary>
        /// <param name="itemStr"></param>
        private static void setItemHint(string itemStr)
        {
            // Marks the item key as having a pending hint. The count from hasItemHint grows by one
            // per distinct key.
            Inst.setData(_key_hintData, itemStr, true);
        }

        /// <summary>
        /// 是否可以开启提示
        /// </summary>
        /// <param name="itemStr"></param>
        /// <returns></returns>
        public static bool isItemHint(string itemStr)
        {
            // False for any key that was never set or was removed by clearItemHint.
            return Inst.getData(_key_hintData, itemStr, false);
        }

        /// <summary>
        /// 获取提示数量
        /// </summary>
        /// <returns></returns>
        public static int hasItemHint()
        {
            // The whole hint table is fetched, so the result is the number of distinct keys set,
            // or 0 when the table does not exist yet.
            Hashtable table = Inst.getData<Hashtable>(_key_hintData, null);
            if (table == null) return 0;
            return table.Count;
        }

        /// <summary>
        /// 清除提示
        /// </summary>
        public static void clearItemHint()
        {
            // Removes the whole hint table, not single entries.
            Inst.delData(_key_hintData);
        }

        /// <summary>
        /// 清除提示
        /// </summary>
        public static void clearItemHint(string itemStr)
        {
            Inst.delData(_key_hintData, itemStr);
        }

        /// <summary>
        /// 是否拾取过
        /// </summary>
        public static bool canLoot(string id)
        {
            // Reads the per-id flag under the loot table. It is false until some code stores true
            // for that id.
            return Inst.getData(_key_loot, id, false);
        }

        /// <summary>
        /// 手机切屏或进程被杀保存前操作
        /// </summary>
        /// <param name="op"></param>
        public static void addSaveOp(Action op)
        {
            // Subscribes to Inst's pause-save event. removeSaveOp must be given the same delegate
            // instance for the unsubscribe to take effect.
            Inst._evtSaveOnPause += op;
        }

        /// <summary>
        /// 系统中断保存操作
        /// </summary>
        /// <param name="op"></param>
        public static void removeSaveOp(Action op)
        {
            Inst._evtSaveOnPause -= op;
        }


        /// <summary>
        /// Checks run in order. During season competition, and while testMod's auto fight is on, it
        /// returns true without storing anything. With isSkipGuide set, a non-talk guide is marked
        /// complete and then reported complete. Otherwise the stored flag decides.
        /// </summary>
        public static bool isGuideComplete(string key, bool isGuideTalk = false)
        {
            if (inSeasonCompet)
            {
                return true;
            }

            if ((testMod.Inst != null) && testMod.Inst._autoFight) return true;
            // Talk guides pass isGuideTalk as true, so isSkipGuide alone never auto-completes
            // them. isGuideTalkComplete applies its own skip flag instead.
            if (isSkipGuide && !isGuideTalk)
            {
                setGuideComplete(key);
                return true;
            }
            return Inst.getData(_key_guide, key, false);
        }

        public static void setGuideComplete(string key)
        {
            Inst.setData(_key_guide, key, true);
        }

        /// <summary>
        /// Talk guides share the guide table under keys like "guideTalk_12". isSkipPlotGuidance
        /// marks them complete and returns true before any other check.
        /// </summary>
        public static bool isGuideTalkComplete(int id)
        {
            if (isSkipPlotGuidance)
            {
                setGuideTalkComplete(id);
                return true;
            }
            return isGuideComplete($"guideTalk_{id}", true);
        }

        public static void setGuideTalkComplete(int id)
        {
            setGuideComplete($"guideTalk_{id}");
        }

        /// <summary>
        /// 获取无尽boss完成次数
        /// </summary>
        public static int getEndlessBossCompleteTimes(int level)
        {
            return Inst.getData(_keyEndlessBossComplete, $"{level}", 0);
        }

        /// <summary>
        /// Returns false once the level has been cleared at least once. Before that, the per-level
        /// flag defaults to true until SetPlayEndlessBossUnlockState stores false.
        /// </summary>
        public static bool IsPlayEndlessBossUnlockState(int level)
        {
            if (getEndlessBossCompleteTimes(level) > 0)
                return false;
            return Inst.getData(_keyIsPlayEndlessBossState, $"{level}", true);
        }

        public static void SetPlayEndlessBossUnlockState(int level)
        {
            Inst.setData(_keyIsPlayEndlessBossState, $"{level}", false);
        }
        
        /// <summary>
        /// Wipes both the unlock-state table and the completion counts, so every level reads as
        /// never cleared and unplayed.
        /// </summary>
        public static void ClearPlayEndlessBossUnlockState()
        {
            Inst.delData(_keyIsPlayEndlessBossState);
            Inst.delData(_keyEndlessBossComplete);
        }

        /// <summary>
        /// 添加无尽boss完成次数
        /// </summary>
        public static void addEndlessBossCompleteTime(int level)
        {
            // Levels 300, 400 and 500 also advance the matching season achievement, and 500 also
            // reports a first boss clear to the all-server race. Other levels only bump the count.
            switch (level)
            {
                case 300:
                    AddSeasonAchvProgress(Season.eActiveAchvType.EndlessBoss300Cnt, 1);
                    break;
                case 400:
                    AddSeasonAchvProgress(Season.eActiveAchvType.EndlessBoss400Cnt, 1);
                    break;
                case 500:
                    Vals_GameActivity.Inst.rAllServerRacing.SaveSeverData(Game_ActivityAllServerRacing.eAllServerRacingModel.BossFirst, "boss500", 1, true);
                    AddSeasonAchvProgress(Season.eActiveAchvType.EndlessBoss500Cnt, 1);
                    break;
                default:
                    break;
            }

            // Read-modify-write of the per-level counter, stored under the level number as a
            // string key.
            Inst.setData(_keyEndlessBossComplete, $"{level}", getEndlessBossCompleteTimes(level) + 1);
        }


        /// <summary>
        /// Deletes only the completion counts for levels listed in the endless boss level groups,
        /// using each group's y component as the level number.
        /// </summary>
        static void cleanEndlessBossCompleteTime()
        {
            foreach (var item in Vals.Inst._levels_endLessBoss._levelGroups)
            {
                Inst.delData(_keyEndlessBossComplete, $"{item.y}");
            }
        }

        /// <summary>
        /// Stamps the pack with the current server time only the first time, so the countdown is
        /// not restarted by later calls.
        /// </summary>
        public static void setPackValid(string key)
        {
            if (!Inst.hasData(_key_limited_pack, key))
            {
                Inst.setData(_key_limited_pack, key, rTimeOnServer);
            }
        }

        /// <summary>
        /// Returns -1 for a pack never activated. Otherwise it returns the configured duration in
        /// seconds minus the seconds elapsed since activation. For example, a duration of 3600 with
        /// activation 1000 seconds ago gives 2600. The result goes negative after expiry.
        /// </summary>
        public static long getPackRestTime(string key)
        {
            if (!Inst.hasData(_key_limited_pack, key)) { return -1; }
            return Vals.Inst._IAPCfgs.getPackDurationByMark(key) - (long)TimeSpan.FromTicks(rTimeOnServer - Inst.getData(_key_limited_pack, key, rTimeOnServer)).TotalSeconds;
        }

        public static void setPackPurchased(string key)
        {
            if (!Inst.hasData(_key_limited_pack_purchased, key))
            {
                Inst.setData(_key_limited_pack_purchased, key, true);
            }
        }

        public static bool isPackPurchased(string key)
        {
            return Inst.getData(_key_limited_pack_purchased, key, false);
        }

        /// <summary>
        /// Valid only when not yet bought and the rest time is not negative. A never-activated pack
        /// returns -1 from getPackRestTime and so is invalid.
        /// </summary>
        public static bool isLimitedPackValid(string key)
        {
            return !isPackPurchased(key) && (getPackRestTime(key) >= 0);
        }

        /// <summary>
        /// Activated means a start time was recorded by setPackValid, whether or not it has since
        /// expired or been bought.
        /// </summary>
        public static bool isLimitedPackActived(string key)
        {
            return Inst.hasData(_key_limited_pack, key);
        }

        public static Hashtable getLimitedPackDatas()
        {
            return Inst.getData<Hashtable>(_key_limited_pack, null);
        }

        /// <summary>
        /// 设置是否持续提示礼包
        /// </summary>
        public static void setPackHintEnable(string key, bool isEnable)
        {
            Inst.setData(_key_limited_pack_hint, key, isEnable);
        }

        /// <summary>
        /// 设置是否持续提示礼包
        /// </summary>
        public static void setAllPackHintEnable(bool isEnable)
        {
            // Sets only these four named hint keys. Other hint keys keep their current value.
            Inst.setData(_key_limited_pack_hint, _pack_newcommer_hint, isEnable);
            Inst.setData(_key_limited_pack_hint, _pack_key_hint, isEnable);
            Inst.setData(_key_limited_pack_hint, _pack_rune_hint, isEnable);
            Inst.setData(_key_limited_pack_hint, _pack_arena_hint, isEnable);
        }

        /// <summary>
        /// 获取礼包是否持续提示
        /// </summary>
        public static bool getPackHintEnable(string key)
        {
            return Inst.getData(_key_limited_pack_hint, key, false);
        }

        /// <summary>
        /// Unlocks packs tied to the level, then, when the config flag _unlockAllGift is set,
        /// unlocks every pack regardless of level.
        /// </summary>
        public static void enterNewLevel(int level)
        {
            // 解锁礼包
            Vals.Inst._IAPCfgs.unlockPackByLevel(level);
            if (Vals.Inst._unlockAllGift)
            {
                Vals.Inst._IAPCfgs.unlockAll();
            }
        }

        // 谷歌相关
        public static void setGooglePlayGamesVal<T>(string key, T val)
        {
            Inst.setData(_key_googleplay_games, key, val);
        }

        public static T getGooglePlayGamesVal<T>(string key, T defVal)
        {
            return Inst.getData(_key_googleplay_games, key, defVal);
        }

        //----------------------xxx   glb val  xxx--------------------
        public static T getVal<T>(string key, T defVal)
        {
            // The two-argument form always reads the shared global-value table. The three-argument
            // overload below uses the caller's key as the table name instead.
            return Inst.getData<T>(_key_glbVal, key, defVal);
        }

        public static T getVal<T>(string key, string subKey, T defVal)
        {
            return Inst.getData(key, subKey, defVal);
        }

        public static void setVal(string key, object val)
        {
            Inst.setData(_key_glbVal, key, val);
        }

        public static void setVal(string key, string subKey, object val)
        {
            Inst.setData(key, subKey, val);
        }

        public static bool hasVal(string key)
        {
            return Inst.hasData(_key_glbVal, key);
        }

        public static bool hasVal(string key, string subKey)
        {
            return Inst.hasData(key, subKey);
        }
        public static void SetHandBookCardVal(string subKey, object val)
        {
            Inst.setData(_handBook, subKey, val);
        }        
        public static T getHandBookVal<T>(string subKey, T defVal)
        {
            return Inst.getData(_handBook, subKey, defVal);
        }
        public static void AddHandBookBuyEqNum(int num)
        {
            // Read-modify-write, so the stored total grows by num. A negative num lowers it.
            int n = GetHandBookBuyEqNum();
            n += num;
            Inst.setData(_handBook, _handBookBuyEqNum, n);
        }
        public static int GetHandBookBuyEqNum()
        {
            return Inst.getData(_handBook, _handBookBuyEqNum, 0);
        }
        public static void ResetHandBookBuyEqNum()
        {
            Inst.delData(_handBook, _handBookBuyEqNum);
        }
        public static int getSeasonCardHintLevel(string subKey, int seasonNumber, int defVal)
        {
            // Each season number gets its own table, named like "_season4CardHint".
            return Inst.getData<int>($"_season{seasonNumber}CardHint", subKey, defVal);
        }
        public static void setSeasonCardHintLevel(string subKey, int seasonNumber, int value)
        {
            Inst.setData($"_season{seasonNumber}CardHint", subKey, value);
        }
        public static void SetSeasonCardVal(string subKey, int seasonNumber, object val)
        {
            // Season 2 is stored in the table named "season3Card", with no leading underscore.
            // getSeasonCardVal uses the same mapping, so reads and writes must change together.
            if (seasonNumber == 2)
            {
                Inst.setData($"season{3}Card", subKey, val);
                return;
            }            
            Inst.setData($"_season{seasonNumber}Card", subKey, val);
        }
        public static T getSeasonCardVal<T>(string subKey, int seasonNumber, T defVal)
        {
            if (seasonNumber == 2)
            {
                return Inst.getData($"season{3}Card", subKey, defVal);
            }           
            return Inst.getData($"_season{seasonNumber}Card", subKey, defVal);
        }

        //---------------------xxx   预设关卡相关   xxx--------------
        /// <summary>
        /// 获取预设关卡当前关卡进度
        /// </summary>
        /// <param name="levelId"></param>
        /// <returns></returns>
        public static bool isPresetContentEnd(string levelId, string content)
        {
            //1 模式判断
            if (Check.isEndlessLevel(levelId, false)) { return false; }
            // Endless and dungeon levels never count as having preset content finished.
            if (Check.isDungeonLevel) { return false; }

            //2 旧数据改动
            int lv = Inst.getData(_key_presetContentNew, 0);
            int id = 0;
            // A non-numeric levelId leaves id at 0. Since lv is never below 0 when read with the
            // default, such ids always report true.
            try { id = int.Parse(levelId); } catch { }
            // Runs once when the older preset table exists. It raises progress to the level after
            // the highest cleared one, capped at the normal level count, and then deletes the old
            // table so this step never repeats.
            if (Inst.hasData(_key_presetContent))
            {
                // With rwClearLevel 4 and 100 normal levels, m_id is 5. A stored lv of 3 becomes
                // 5, so "5" reports true and "6" false.
                int m_id = CommonCode.Ex.min(rwClearLevel + 1, Vals.Inst.getTotalNormalLevelCount());
                if (lv < m_id)
                {
                    Inst.setData(_key_presetContentNew, m_id);
                    lv = m_id;
                }
                Inst.delData(_key_presetContent);
            }
            return id <= lv;
        }

        /// <summary>
        /// 设置新的预设关卡完成关卡
        /// </summary>
        /// <param name="levelId"></param>
        public static void setPresetContentEnd(string levelId, string content)
        {
            if (Check.isEndlessLevel(levelId, false)) { return; }
            if (Check.isDungeonLevel) { return; }
            int id = 0;
            try { id = int.Parse(levelId); } catch { }
            // Only ever raises progress, and caps it at the normal level count. With stored 7 and
            // 100 levels, "9" stores 9, "5" changes nothing, and "150" stores 100.
            if (id > Inst.getData(_key_presetContentNew, 0))
            {
                Inst.setData(_key_presetContentNew, CommonCode.Ex.min(id, Vals.Inst.getTotalNormalLevelCount()));
            }
        }


        /// <summary>
        /// 重置预设关卡进度
        /// </summary>
        public static void resetPresetContentEnd()
        {
            // Deletes the progress and saves immediately, so the reset survives a crash before the
            // next regular save.
            Inst.delData(_key_presetContentNew);
            Inst.save();
        }
        //---------------------xxx   随机关卡相关   xxx--------------
        /// <summary>
        /// 随机关卡是否完成
        /// </summary>
        /// <param name="levelId"></param>
        /// <returns></returns>
        public static bool isRandomContentEnd(string levelId, string content)
        {
            // 无尽boss排除
            if (Check.isEndlessLevel(levelId, false)) { return false; }
            // Completion is a flag per level under a key such as "12_[1]", written by
            // setRandomContentEnd with the same format.
            string key = $"{levelId}_[1]";
            return Inst.getData(_key_randomContent, key, false);
        }

        /// <summary>
        /// 设置随机关卡完成
        /// </summary>
        /// <param name="levelId"></param>
        public static void setRandomContentEnd(string levelId, string content)
        {
            // 无尽boss排除
            if (Check.isEndlessLevel(levelId, false)) { return; }
            string key = $"{levelId}_[1]";
            Inst.setData(_key_randomContent, key, true);
        }

        /// <summary>
        /// 重置随机关卡
        /// </summary>
        /// <param name="levelId"></param>
        public static void resetRandomContent(string levelId)
        {
            // Deletes the whole random-content table.
            Inst.delData(_key_randomContent);
        }

        #region 商店折扣
        /// <summary>
        /// 商店商品促销数据，key为玩家历史领取过的礼包ID，value为折扣率。
        /// </summary>
        public static Hashtable rShopSales
        {
            get
            {
                // Created lazily: when no table exists, a new one is built, stored and returned,
                // so later reads find it in the save data.
                var table = Inst.getData<Hashtable>("rShopSales", null);
                if (table == null)
                {
                    table = new Hashtable().sync();
                    Inst.setData("rShopSales", table);
                }
                return table;
            }
        }
        /// <summary>
        /// 最后一次商店刷新的服务器时间，Ticks
        /// </summary>
        public static long rwLastShopRefresh
        {
            // -1 is returned until the first refresh time is stored.
            get => Inst.getData<long>(_key_glbData, "rwLastShopRefresh", -1);
            set => Inst.setData(_key_glbData, "rwLastShopRefresh", value);
        }
        /// <summary>
        /// 玩家滚动商店出现过的商品ID，用于下次刷新不要出现。
        /// </summary>
        public static string rwShopBanItme
        {
            get => Inst.getData(_key_glbData, "rwShopBanItme", string.Empty);
            set => Inst.setData(_key_glbData, "rwShopBanItme", value);
        }
        /// <summary>
        /// 是否推送商店物品刷新红点提示
        /// </summary>
        public static bool rwShopRefreshHint
        {
            get => Inst.getData(_key_glbData, "rwShopRefreshHint", false);
            set => Inst.setData(_key_glbData, "rwShopRefreshHint", value);
        }
        #endregion

        #region 限时神装礼包红点记录
        /// <summary>
        /// Flag per equipment pack id, under keys like "EquipPackHint5" in the global data table.
        /// It is false until setEquipPackHint runs.
        /// </summary>
        public static bool getEquipPackHint(int id)
        {
            return Inst.getData<bool>(_key_glbData, "EquipPackHint" + id, false);
        }
        public static void setEquipPackHint(int id)
        {
            Inst.setData(_key_glbData, "EquipPackHint" + id, true);
        }
        #endregion


        #region 挂机记录 --!
        //关卡开始的时候初始化
        public static void btRec_start(string levelId)
        {
            // Stay time starts at 1 second rather than 0, which keeps the minutes value in
            // btRec_check above zero for the division.
            _rtLevelStayTime = 1;
            _rtLevelKillCount = 0;
        }

        public static void btRec_addKillCount(int addVal)
        {
            _rtLevelKillCount++;
        }

        public static void btRec_updateLevelStayTime(float dTime)
        {
            _rtLevelStayTime += dTime;
        }

        //计算
        public static void btRec_check(string levelId, Action<int, int> onCheck = null)
        {
            //计算挂机杀敌人/分
            //这里使用关卡游玩时间
            //记录上一关  当前关 平均的收益/分钟
            float minLevelStayTime = _rtLevelStayTime / 60;
            // Kills divided by minutes played, truncated to int and capped. For example, 300 kills
            // over 600 seconds gives 10 minutes and 30 kills per minute.
            int curKillPerMin = (int)(_rtLevelKillCount / minLevelStayTime);
            curKillPerMin = Mathf.Min(_btRec_maxKillPerMin, curKillPerMin);
            // btRec_getKillPerMin may also update the stored slots as a side effect, so calling it
            // here before the compare matters.
            int lastMaxKillPerMin = btRec_getKillPerMin(levelId);//上次最大击杀个数
            if (curKillPerMin > lastMaxKillPerMin)
            {
                btRec_setKillPerMin(levelId, curKillPerMin);
            }
            // The callback receives the previous best and this run's rate, whether or not a new
            // best was stored.
            onCheck?.Invoke(lastMaxKillPerMin, curKillPerMin);
        }
        //关卡总是+1 所以当前关时上关的击杀数， 并且更新当前关击杀数
        public static int btRec_getKillPerMin(string levelId)
        {
            int id = 0;
            int retKillPerMin = _gemEqualGold;
            int.TryParse(levelId, out id);
            if (id < 1) return retKillPerMin;
            _lastSpdLv = Inst.getData(_key_btSpd, "lastSpdLv", 0);
            _curSpdLv = Inst.getData(_key_btSpd, "curSpdLv", 0);
            // Runs when neither slot level is stored yet and rwClearLevel is not negative. It
            // seeds the last slot from the old per-level record at the level after the highest
            // cleared one (capped), seeds the cur slot from the record for this id, then deletes
            // the old table and saves.
            if (_lastSpdLv < 1 && _curSpdLv < 1 && rwClearLevel >= 0)
            {
                _lastSpdLv = CommonCode.Ex.min(rwClearLevel + 1, Vals.Inst.getTotalNormalLevelCount());
                int killPerMin = CommonCode.Ex.min(CommonCode.Sec_Bit.decode(Inst.getData(_key_btRec, $"{_lastSpdLv}_kill", CommonCode.Sec_Bit.encode(_gemEqualGold, _secKey)), _secKey), _btRec_maxKillPerMin);
                Inst.setData(_key_btSpd, "lastSpdLv", _lastSpdLv);
                Inst.setData(_key_btSpd, _lastSpd, CommonCode.Sec_Bit.encode(killPerMin, _secKey));
                _curSpdLv = id;
                killPerMin = CommonCode.Ex.min(CommonCode.Sec_Bit.decode(Inst.getData(_key_btRec, $"{_curSpdLv}_kill", CommonCode.Sec_Bit.encode(_gemEqualGold, _secKey)), _secKey), _btRec_maxKillPerMin);
                Inst.setData(_key_btSpd, "curSpdLv", _curSpdLv);
                Inst.setData(_key_btSpd, _curSpd, CommonCode.Sec_Bit.encode(killPerMin, _secKey));
                Inst.delData(_key_btRec);
                save();
            }
            // Same level as the cur slot: its stored rate is returned.
            if (_curSpdLv == id) //表示击杀数只需要从curMax中取
            {
                retKillPerMin = CommonCode.Ex.min(CommonCode.Sec_Bit.decode(Inst.getData(_key_btSpd, _curSpd, CommonCode.Sec_Bit.encode(_gemEqualGold, _secKey)), _secKey), _btRec_maxKillPerMin);
                // When this id is a normal level past the last slot but no further than one beyond
                // the highest cleared level, the cur rate is promoted into the last slot.
                if (id <= Vals.Inst.getTotalNormalLevelCount() && id > _lastSpdLv && id <= rwClearLevel + 1)
                {
                    _lastSpdLv = id;
                    Inst.setData(_key_btSpd, "lastSpdLv", _lastSpdLv);
                    Inst.setData(_key_btSpd, _lastSpd, CommonCode.Sec_Bit.encode(retKillPerMin, _secKey));
                }
            }
            else
            {
                // Moving to a different level: levels beyond the last slot start at _gemEqualGold,
                // while earlier or equal levels inherit the last slot's rate. The cur slot is then
                // moved to this id with that rate.
                if (id > _lastSpdLv)
                {
                    retKillPerMin = _gemEqualGold;
                }
                else
                {
                    retKillPerMin = CommonCode.Ex.min(CommonCode.Sec_Bit.decode(Inst.getData(_key_btSpd, _lastSpd, CommonCode.Sec_Bit.encode(_gemEqualGold, _secKey)), _secKey), _btRec_maxKillPerMin);
                }
                _curSpdLv = id;
                Inst.setData(_key_btSpd, "curSpdLv", _curSpdLv);
                Inst.setData(_key_btSpd, _curSpd, CommonCode.Sec_Bit.encode(retKillPerMin, _secKey));
            }
            return retKillPerMin;
        }

        static void btRec_setKillPerMin(string levelId, int val)
        {
            // Values are capped before storing, and ids that are non-numeric or below 1 are
            // ignored.
            val = CommonCode.Ex.min(val, _btRec_maxKillPerMin);
            int id = 0;
            int.TryParse(levelId, out id);
            if (id < 1) return;
            if (id != _curSpdLv)
            {
                _curSpdLv = id;
            }
            Inst.setData(_key_btSpd, _curSpd, CommonCode.Sec_Bit.encode(val, _secKey));
            // When the level is the one held in the last slot, the new rate is mirrored there too,
            // so both slots stay equal for that level.
            if (id == _lastSpdLv)
            {
                Inst.setData(_key_btSpd, _lastSpd, CommonCode.Sec_Bit.encode(val, _secKey));
            }
        }
        #endregion

        #region 服务器时间同步 关卡之内load、退至前台、 重新链接 进行同步服务器时间
        /// <summary>
        /// Endless loop that re-syncs server time every _syncTimeInv seconds of unscaled time, so
        /// pausing or time scaling does not stretch the interval.
        /// </summary>
        static IEnumerator coUpdateTimeOnServer()
        {
            yield return new WaitForSeconds(_syncTimeInv);
            while (true)
            {
                if (_syncTimeStamp > 0f)
                {
                    _syncTimeStamp -= Time.unscaledDeltaTime;
                    yield return null;
                }
                else
                {
                    // The countdown is reset before the request, so a failed request is retried
                    // only after a full interval.
                    _syncTimeStamp = _syncTimeInv;
                    bool wait = true;
                    // On success it stores the server ticks together with the local realtime of
                    // receipt, so rTimeOnServer can add the time elapsed since then. On failure it
                    // only releases the wait and keeps the older reading.
                    Ex_DataNetOp.getTimeOnServer((resTime) =>
                    {
                        if (!_isTimeInit)
                        {
                            _isTimeInit = true;
                        }
                        _timeOnServer = resTime;
                        _timeLocalOnServerTimeGet = Time.realtimeSinceStartup;
                        wait = false;
                        //更新时间存储
                        if (rwLastTimeOnline == -1)
                        {
                            rwLastTimeOnline = resTime;
                        }
                        return;
                    }, () => { wait = false; return; });
                    // Yields each frame until either callback has run, so only one request is in
                    // flight at a time.
                    while (wait)
                    {
                        yield return null;
                    }
                }
            }
        }

        public static void resetSyncTime()
        {
            // Only clears the initialised flag. The last server reading is kept, so rTimeOnServer
            // keeps computing from it and logs an alert.
            _isTimeInit = false;
        }

        /// <summary>
        /// One-shot sync with the same state updates as the coroutine. onOk runs only after the new
        /// time is stored, and onError is passed through unchanged.
        /// </summary>
        public static void syncServerTime(System.Action onOk, System.Action onError)
        {
            Ex_DataNetOp.getTimeOnServer(resTime =>
            {
                if (!_isTimeInit)
                {
                    _isTimeInit = true;
                }
                _timeOnServer = resTime;
                _timeLocalOnServerTimeGet = Time.realtimeSinceStartup;
                //更新时间存储
                if (rwLastTimeOnline == -1)
                {
                    rwLastTimeOnline = resTime;
                }
                onOk();
            }, onError);
        }

        public static bool rIsSyncServerTimeOk
        {
            get { return _isTimeInit; }
        }

        public static long rTimeOnServer
        {
            get
            {
                // Offline mode uses local clock ticks and skips the server offset entirely.
                if (Vals.Inst._offlineMode) return DateTime.Now.Ticks;
                if (!_isTimeInit)
                {
                    Ex.log("alert! server time not init yet");
                }
                // Realtime seconds since the last server reading, added to that reading. A reading
                // taken 90 seconds ago adds 90 seconds' worth of ticks.
                TimeSpan ts = TimeSpan.FromSeconds((double)(Time.realtimeSinceStartup - _timeLocalOnServerTimeGet));
                // Server ticks plus the stored zone offset plus the elapsed time. The two variants
                // below each drop one of the two additions.
                long serverTime = _timeOnServer + rZoneOffset + ts.Ticks; //real server time
                return serverTime;
            }
        }

        public static long rTimeNowInSec
        {
            get
            {
                return (long)TimeSpan.FromTicks(rTimeOnServer).TotalSeconds;
            }
        }

        public static long rTimeOnServerNoOffset
        {
            get
            {
                if (Vals.Inst._offlineMode) return DateTime.Now.Ticks;
                if (!_isTimeInit)
                {
                    Ex.log("alert! server time not init yet");
                }
                // Without the elapsed term, this stays frozen at the last sync value until the
                // next successful sync.
                long serverTime = _timeOnServer + rZoneOffset; //real server time
                return serverTime;
            }
        }

        public static long rTimeOnServerNoZone
        {
            get
            {
                if (Vals.Inst._offlineMode) return DateTime.Now.Ticks;
                if (!_isTimeInit)
                {
                    Ex.log("alert! server time not init yet");
                }
                // Without the zone offset, the time stays on the server's own zone.
                TimeSpan ts = TimeSpan.FromSeconds((double)(Time.realtimeSinceStartup - _timeLocalOnServerTimeGet));
                long serverTime = _timeOnServer + ts.Ticks; //real server time
                return serverTime;
            }
        }

        public static DateTime rDateNow
        {
            get { return DateTime.FromBinary(rTimeOnServer); }
        }

        public static TimeSpan rDateOnServer
        {
            get
            {
                return TimeSpan.FromTicks(rTimeOnServer);
            }
        }

        public static long rZoneOffset
        {
            get
            {
                // -1 marks the in-memory cache as unset. The first computed offset is written to
                // PlayerPrefs, so later launches read the saved value rather than the device's
                // current zone.
                if (_rtZoneOffset == -1)
                {
                    if (!PlayerPrefs.HasKey(_zoneOffsetKey))
                    {
                        TimeSpan ts = System.TimeZone.CurrentTimeZone.GetUtcOffset(DateTime.Now);
                        PlayerPrefs.SetString(_zoneOffsetKey, ts.Ticks.ToString());
                        _rtZoneOffset = ts.Ticks;
                    }
                    else
                    {
                        // A saved value that fails to parse leaves the cache at 0, so it is not
                        // recomputed during this session.
                        long.TryParse(PlayerPrefs.GetString(_zoneOffsetKey, "0"), out _rtZoneOffset);
                    }
                }
                return _rtZoneOffset;
            }
        }

        #endregion

        #region 离线收益
        public static long rwLastTimeOnline
        {
            get
            {
                // Defaults to the current server time, so a missing record gives no offline
                // duration.
                return Inst.getData(_key_glbData, "rwLastTimeOnline", rTimeOnServer);
            }
            set
            {
                if (_rtIsFirstGameStart) return;
                Inst.setData(_key_glbData, "rwLastTimeOnline", rTimeOnServer);
            }
        }

        public static double rwLootTimeLeft
        {
            get
            {
                return Inst.getData(_key_glbData, "rwLootTimeLeft", 0.0d);
            }
            set
            {
                // Negative values are clamped to 0 before saving.
                Inst.setData(_key_glbData, "rwLootTimeLeft", value < 0 ? 0.0d : value);
            }
        }

        public static int rwLootTimeGoldPurchase
        {
            get
            {
                return Inst.getData(_key_glbData, "rwLootTimeGoldPurchase", 0);
            }
            set
            {
                Inst.setData(_key_glbData, "rwLootTimeGoldPurchase", value);
            }
        }

        public static int rwLootTimeFreeTimes
        {
            get
            {
                // The default free count is 2 with the monGift1 monthly gift active and 1 without
                // it. The stored value is encoded with _secKey_s.
                int defVal = rIsMonthlyGift("monGift1") ? 2 : 1;
                return CommonCode.Sec_Bit.decode(Inst.getData(_key_glbData, "rwLootTimeFreeTimes", CommonCode.Sec_Bit.encode(defVal, _secKey_s)), _secKey_s);
            }
            set
            {
                // The stored value is capped at _gemEqualGold before encoding.
                Inst.setData(_key_glbData, "rwLootTimeFreeTimes", CommonCode.Sec_Bit.encode(CommonCode.Ex.min(value, _gemEqualGold), _secKey_s));
            }
        }

        public static int rwLootTimeGemPurchase
        {
            get
            {
                return Inst.getData(_key_glbData, "rwLootTimeGemPurchase", 0);
            }
            set
            {
                Inst.setData(_key_glbData, "rwLootTimeGemPurchase", value);
            }
        }

        public static int rwLootTimeRefreshShop
        {
            get
            {
                return Inst.getData(_key_glbData, "rwLootTimeRefreshShop", 0);
            }
            set
            {
                Inst.setData(_key_glbData, "rwLootTimeRefreshShop", value);
            }
        }
        #endregion

        #region 变身
        public static int rwChangeArenaRoleTimes
        {
            get
            {
                return Inst.getData(_key_glbData, "rwChangeArenaRoleTimes", 0);
            }
            set
            {
                Inst.setData(_key_glbData, "rwChangeArenaRoleTimes", value);
            }
        }
        #endregion
        #region 符文商店
        public static int rwBuyShardGoldTimes
        {
            get
            {
                return Inst.getData(_key_glbData, "rwBuyShardGoldTimes", 0);
            }
            set
            {
                Inst.setData(_key_glbData, "rwBuyShardGoldTimes", value);
            }
        }
        public static int rwBuyShardGemTimes
        {
            get
            {
                return Inst.getData(_key_glbData, "rwBuyShardGemTimes", 0);
            }
            set
            {
                Inst.setData(_key_glbData, "rwBuyShardGemTimes", value);
            }
        }
        #endregion
        #region 每日宝箱
        public static int GetDailyPackCount(string key, int defVal)
        {
            // Values read from the table are floored at 0.
            return CommonCode.Ex.max(Inst.getData("DailyPack", key, defVal), 0);
        }
        public static void SetDailyPackCount(string key, int sharePurchaseId)
        {
            // A nonzero share purchase id makes a separate counter, such as "key_7". Callers of
            // GetDailyPackCount must pass the same suffixed key to read it.
            if(sharePurchaseId != 0)
                key = $"{key}_{sharePurchaseId}";
            // Counts remaining purchases down from the configured daily count, never below 0. With
            // a configured count of 3, the first call stores 2, and after three calls it stays at
            // 0.
            int count = CommonCode.Ex.max(GetDailyPackCount(key, (int)Vals.Inst._exVals._dailyPackCount) - 1, 0);
            Inst.setData("DailyPack", key, count);
        }
        public static void ResetDailyPackCount()
        {
            Inst.delData("DailyPack");
            save();
        }
        #endregion
        #region 周礼包
        public static int GetWeekPackCount(string key, int defVal)
        {
            return Inst.getData("WeekPack2", key, defVal);
        }
        public static void SetWeekPackCount(string key)
        {
            // Counts purchases upward from 0 per key. ResetWeekPackCount clears every key and
            // saves.
            int count = Inst.getData("WeekPack2", key, 0) + 1;
            Inst.setData("WeekPack2", key, count);
        }
        public static void ResetWeekPackCount()
        {
            Inst.delData("WeekPack2");
            save();
        }
        #endregion
        #region 免费无尽挑战
        public static int rwFreeEndlessTimes
        {
            // Encoded with _secKey. An unset value decodes to _gemEqualGold.
            get => CommonCode.Sec_Bit.decode(Inst.getData(_key_glbData, "rwFreeEndlessTimes", CommonCode.Sec_Bit.encode(_gemEqualGold, _secKey)), _secKey);
            set => Inst.setData(_key_glbData, "rwFreeEndlessTimes", CommonCode.Sec_Bit.encode(value, _secKey));
        }

        /// <summary>
        /// Encoded count of endless challenges used. The getter has side effects: while the endless
        /// free-count welfare activity runs, it folds the pending grant into this count, saves it,
        /// and resets the activity status to 0 so the grant is applied once.
        /// </summary>
        public static int rwEndlessTimes
        {
            get
            {
                int val = CommonCode.Sec_Bit.decode(Inst.getData(_key_glbData, "rwEndlessTimes", CommonCode.Sec_Bit.encode(0, _secKey)), _secKey);
                var data = CommonCode.Ex.find(Vals_GameActivity.Inst.rWelfareActivityCfg._data, (WelfareActivity_Data val) => { return val.rType == eWelfareActivityType.endlessLevelFreeCount; });
                if (Vals_GameActivity.Inst.rWelfareActivityCfg.rIsStartingActivity && data != null)
                {
                    int exVal = Vals_GameActivity.Inst.rWelfareActivityCfg.GetWelfareActivityStatus(data._welfareID);
                    // A status of -2 subtracts the entry's full _count, and any other status
                    // subtracts the status value itself. For example, used 1, count 3 and status
                    // -2 give -2.
                    if (exVal == -2)
                    {
                        val -= data._count;
                    }
                    else
                    {
                        val -= exVal;
                    }
                    // The count is floored at minus the entry's count. With count 3, a result of
                    // -5 is stored as -3.
                    val = CommonCode.Ex.max(val, -data._count);
                    rwEndlessTimes = val;
                    Vals_GameActivity.Inst.rWelfareActivityCfg.SetWelfareActivityStatus(data._welfareID, 0);
                }
                return val;
            }
            set
            {
                Inst.setData(_key_glbData, "rwEndlessTimes", CommonCode.Sec_Bit.encode(value, _secKey));
            }
        }

        public static bool rIsFreeEndlessTimes(int exCount = 0)
        {
            // Free allowance is the count of the zero-gold cost entry, plus the privilege package
            // value at level 1 or higher, minus exCount. For example, 2 + 1 - 0 = 3 against 2 used
            // returns true.
            var data = CommonCode.Ex.find(Vals.Inst._exVals._endlessCost, (EndlessChallengeConsumeCfg_Sct val) => { return (int)val._goldCost == 0; });
            int freeCount = -exCount;
            if (data != null)
            {
                freeCount += (int)data._count;
            }
            if (Game_SaveLoad.rwPrivilegePackageSeasonLevelLv >= 1)
            {
                freeCount += (int)PrivilegePackageIapConfig.instance.GetSeasonLevelPackageData(1)._value;
            }
            // Reading rwEndlessTimes here can apply and save a pending welfare grant.
            return freeCount > rwEndlessTimes;
        }

        public static bool rwShowHitEndlessTimes
        {
            get => Inst.getData(_key_glbData, "rwShowHitEndlessTimes", true);
            set => Inst.setData(_key_glbData, "rwShowHitEndlessTimes", value);
        }
        #endregion
        
        #region 无尽boss的卡牌数量
        public static int getEndlessBossCardNum(int level)
        {
            // Card count per endless boss level, encoded with _secKey and reading 0 when unset.
            return CommonCode.Sec_Bit.decode(Inst.getData(_key_glbData, $"endlessBossCardNum_{level}", CommonCode.Sec_Bit.encode(0, _secKey)), _secKey);
        }
        #endregion
    }
}
