/*
 * Reads and writes player save data through Inst.getData/setData/delData, mostly under the
 * _key_glbData group. It covers endless-mode counters, day, week and month reset stamps, monthly
 * gift end days, pending purchase receipts, equipment pack rolls, settings flags and season ranks.
 * Reset stamps are server-time ticks compared by whole day numbers. dailyReset stamps the day,
 * clears the daily counters, runs the week and month checks and ends with save(). Most setters
 * only change the in-memory data, so callers that need it persisted must call save() themselves.
 * Some counters are kept encoded with Sec_Bit under _secKey.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using CodeStage.AntiCheat.ObscuredTypes;
using CommonCode;
using DataNet;
using JalmeDex;
using Season3;
using JalmeDex.Ads;
using Season6;
using UnityEngine;
using LitJson;

using DateTime = System.DateTime;
using TimeSpan = System.TimeSpan;

namespace JalmeDex
{
    public static partial class Game_SaveLoad
    {
        /// <summary>
        /// Stores the boss card count for one level, encoded with Sec_Bit. addNum may be negative.
        /// </summary>
        public static void addEndlessBossCardNum(int level, int addNum, bool isAddCheckCheat = true)
        {
            // 添加作弊统计的次数（可以做无限刷BOSS卡的作弊处理）
            if (isAddCheckCheat)
            {
                // Records the amount with the check manager, tagged with the level, before the
                // count changes. Callers that pass false are not tracked.
                CheckManager.instance.AddCount(CheckManager.eCheckType.item, addNum, "bosscard_" + level);
            }
   
            // The sum is clamped at zero, so spending more than is held leaves 0: holding 3 and
            // adding -5 stores 0, not -2.
            int result = CommonCode.Ex.max(getEndlessBossCardNum(level) + addNum, 0);
            Inst.setData(_key_glbData, string.Format("endlessBossCardNum_{0}", level), Sec_Bit.encode(result, _secKey));
        }

        public static ObscuredInt rwEndlessMultipleNum
        {
            get { return _endlessMultipleNum; }
            set { _endlessMultipleNum = value; }
        }

        /// <summary>
        /// Keeps a two-level table: the outer key is the award type name, the inner key is the
        /// item, and the value is an int count. Both tables are created on first use as
        /// synchronized Hashtables.
        /// </summary>
        public static void AddEndlessMultipleAward(eEndlessMultipleAwardType type, string item, int addCount = 1)
        {
            if (_endlessMultipleAward == null)
            {
                _endlessMultipleAward = CommonCode.Ex.sync(new Hashtable());
            }
            var key = type.ToString();
            var awards = _endlessMultipleAward[key] as Hashtable;
            if (awards == null)
            {
                awards = CommonCode.Ex.sync(new Hashtable());
                _endlessMultipleAward[key] = awards;
            }
            // A missing item starts from 0, so two calls for the same item with the default
            // addCount of 1 leave 2.
            var current = awards.ContainsKey(item) ? (int)awards[item] : 0;
            awards[item] = current + addCount;
        }

        /// <summary>
        /// When the type has no entry, a fresh empty table is returned but never stored in the
        /// outer table, so writes to it are lost.
        /// </summary>
        public static Hashtable GetEndlessMultipleAward(eEndlessMultipleAwardType type)
        {
            var awards = _endlessMultipleAward[type.ToString()] as Hashtable;
            if (awards == null)
            {
                return CommonCode.Ex.sync(new Hashtable());
            }
            return awards;
        }

        public static Hashtable GetEndlessMultipleAward()
        {
            return _endlessMultipleAward;
        }

        /// <summary>
        /// Clears only the outer table. The table stays allocated, so later adds reuse it.
        /// </summary>
        public static void ClearEndlessMultipleAward()
        {
            if (_endlessMultipleAward != null)
            {
                _endlessMultipleAward.Clear();
            }
        }

        /// <summary>
        /// The stored value wins once set. Until then the default is the configured max count, plus
        /// the season-level package value when the privilege level is 3 or more. dailyReset writes
        /// the same sum each day.
        /// </summary>
        public static int rwEndlessMultipCount
        {
            get { 
                // 增加最大的倍数上限是否增加，可购买
                int value = (int)Vals.Inst._exVals._endlessMultipleMaxCount;
                if(rwPrivilegePackageSeasonLevelLv >= 3)
                {
                    value += (int)PrivilegePackageIapConfig.instance.GetSeasonLevelPackageData(3)._value;
                }
                return Inst.getData(_key_glbData, "rwEndlessMultipCount", value); }
            set { Inst.setData(_key_glbData, "rwEndlessMultipCount", value); }
        }

        public static long rwLastLoginTime
        {
            // Falls back to the last-online time when no login time has been stored.
            get { return Inst.getData(_key_glbData, "rwLastLoginTime", rwLastTimeOnline); }
            set { Inst.setData(_key_glbData, "rwLastLoginTime", value); }
        }

        /// <summary>
        /// The day stamp checked by checkDailyReset, in server ticks.
        /// </summary>
        public static long rwLastDailyReset
        {
            get
            {
                long result = Inst.getData(_key_glbData, "rwLastDailyReset", 0L);
                // On a first read with nothing stored, today's server time is saved, but 0 is
                // returned. The caller then sees a day gap and runs the daily reset at once.
                if (result == 0)
                {
                    rwLastDailyReset = rTimeOnServer;
                    return 0;
                }
                return result;
            }
            set { Inst.setData(_key_glbData, "rwLastDailyReset", value); }
        }

        public static long rwLastWeekReset
        {
            get { return Inst.getData(_key_glbData, "rwLastWeekReset", 0L); }
            set { Inst.setData(_key_glbData, "rwLastWeekReset", value); }
        }

        public static long rwLastMonthReset
        {
            get { return Inst.getData(_key_glbData, "rwLastMonthReset", 0L); }
            set { Inst.setData(_key_glbData, "rwLastMonthReset", value); }
        }

        /// <summary>
        /// Works like rwLastDailyReset, but for the task reset: the first read stores the current
        /// time and returns 0, so the first checkTaskDailyReset runs a task reset.
        /// </summary>
        public static long rwTaskDailyReset
        {
            get
            {
                long result = Inst.getData(_key_glbData, "rwTaskDailyReset", 0L);
                if (result == 0)
                {
                    rwTaskDailyReset = rTimeOnServer;
                    return 0;
                }
                return result;
            }
            set { Inst.setData(_key_glbData, "rwTaskDailyReset", value); }
        }

        /// <summary>
        /// 服务器公告每天刷新状态
        /// </summary>
        public static bool rIsNewDayAnnouncement
        {
            get
            {
                // Ticks are turned into whole day counts. Any change in the day number counts as a
                // new day, even if less than 24 hours have passed: 23:59 on one day to 00:01 on
                // the next gives a difference of 1.
                var taskTimeLast = TimeSpan.FromTicks(Inst.getData(_key_glbData, "rwAnnouncementDaily", 0L));
                if (TimeSpan.FromTicks(rTimeOnServer).Days - taskTimeLast.Days > 0)
                {
                    // The getter saves but does not update the stamp. It keeps returning true
                    // until wIsNewDayAnnouncement records the current time.
                    save();
                    return true;
                }
                return false;
            }
        }
        public static void wIsNewDayAnnouncement()
        {
            Inst.setData(_key_glbData, "rwAnnouncementDaily", rTimeOnServer);
        }

        /// <summary>
        /// 上次领取免费包时间
        /// </summary>
        public static long rwLastDailyLootTimeCollect
        {
            get { return Inst.getData(_key_glbData, "rwLastDailyLootTimeCollect", 0L); }
            set { Inst.setData(_key_glbData, "rwLastDailyLootTimeCollect", value); }
        }

        /// <summary>
        /// 上次领取每日令牌时间
        /// </summary>
        public static long rwLastDailyShardCollect
        {
            get { return Inst.getData(_key_glbData, "rwLastDailyShardCollect", 0L); }
            set { Inst.setData(_key_glbData, "rwLastDailyShardCollect", value); }
        }

        /// <summary>
        /// 上次领取每月礼包时间
        /// </summary>
        public static long rwLastMonthlyAwardCollect
        {
            get { return Inst.getData(_key_glbData, "rwLastMonthlyAwardCollect", 0L); }
            set { Inst.setData(_key_glbData, "rwLastMonthlyAwardCollect", value); }
        }
        /// <summary>
        /// 上次领取每月礼包时间
        /// </summary>
        public static long rwLastS6MonthlyAwardCollect
        {
            get { return Inst.getData(_key_glbData, "rwLastS6MonthlyAwardCollect", 0L); }
            set { Inst.setData(_key_glbData, "rwLastS6MonthlyAwardCollect", value); }
        }

        /// <summary>
        /// 从DailyReset中分离检测正常
        /// 会保存一次存档，请注意有权限存档
        /// </summary>
        public static void checkDailyReset()
        {
            // No reset happens while the loading screen instance exists. The check runs again on a
            // later call.
            if(Glb<Ui_Loading>.hasInst)
            {
                return;
            }
            var lastTime = TimeSpan.FromTicks(rwLastDailyReset);
            if (TimeSpan.FromTicks(rTimeOnServer).Days - lastTime.Days > 0)
            {
                dailyReset();
            }
        }
        /// <summary>
        /// Returns true only when a task reset ran, using the same whole-day comparison as the
        /// daily check.
        /// </summary>
        public static bool checkTaskDailyReset()
        {
            var taskTimeLast = TimeSpan.FromTicks(rwTaskDailyReset);
            if (TimeSpan.FromTicks(rTimeOnServer).Days - taskTimeLast.Days > 0)
            {
                TaskDailyReset();
                return true;
            }
            return false;
        }

        public static void TaskDailyReset()
        {
            // The stamp is written before the task rebuild, so a check made during or after it
            // finds no day gap.
            rwTaskDailyReset = rTimeOnServer;

            // 刷新每日任务
            Vals_Task.cfg.ClearSeasonTask();
            Vals_Task.Inst.InitTask();

            save();
        }

        /// <summary>
        /// Stored at the top level, not under _key_glbData. Values are clamped at zero and encoded
        /// with Sec_Bit.
        /// </summary>
        public static int rwArenaFreeRefreshCount
        {
            get { return Sec_Bit.decode(Inst.getData("rwArenaFreeRefreshCount", Sec_Bit.encode(0, _secKey)), _secKey); }
            set { Inst.setData("rwArenaFreeRefreshCount", Sec_Bit.encode(CommonCode.Ex.max(value,0), _secKey)); }
        }

        /// <summary>
        /// 每日重置 (获取当前时间戳减去上次最近的领奖时间戳, 大于一天则表示需要累计) 
        /// </summary>
        public static void dailyReset()
        {
            // The stamp is written first, so any checkDailyReset reached during the steps below
            // sees no day gap and does not reset again.
            rwLastDailyReset = rTimeOnServer;

            clearTempItems();

            //刷新商店
            rwLootTimeGoldPurchase = 0;
            rwLootTimeGemPurchase = 0;
            rwLootTimeRefreshShop = 0;
            rwLootSkinTimeRefreshShop = 0;
            rwBuyShardGoldTimes = 0;
            rwBuyShardGemTimes = 0;
            rwChangeArenaRoleTimes = 0;

            // 刷新尝试次数
            rwEndlessTimes = 0;
            // Replaces the remaining multiplier count with the base max. The season-level bonus is
            // added only at privilege level 3 or more, so this matches the getter's default.
            rwEndlessMultipCount = (int)Vals.Inst._exVals._endlessMultipleMaxCount;
            if (rwPrivilegePackageSeasonLevelLv >= 3)
            {
                rwEndlessMultipCount += (int)(PrivilegePackageIapConfig.instance.GetSeasonLevelPackageData(3))._value;
            }
            //刷新限时提示次数
            rwShowHitEndlessTimes = true;
            // 刷新每日礼包
            ResetDailyPackCount();

            // Tops the free loot count up to 2 while monGift1 is active, or to 1 otherwise. A
            // larger leftover count is kept. rIsMonthlyGift also deletes expired gift keys as a
            // side effect.
            var f = rIsMonthlyGift("monGift1") ? 2 : 1;
            if (rwLootTimeFreeTimes < f)
            {
                rwLootTimeFreeTimes = f;
            }

            // 重置竞技场刷新次数
            rwArenaFreeRefreshCount = 0;
            // The daily endless count is reset to the configured day count. The extra count is
            // written only at privilege level 2 or more; below that its getter returns 0 whatever
            // is stored.
            rwDayEndlessCount = (int)Vals.Inst._exVals._endlessDayCount;
            if (rwPrivilegePackageSeasonLevelLv >= 2)
            {
                var tVal = (int)(PrivilegePackageIapConfig.instance.GetSeasonLevelPackageData(2))._value;
                rwFireDayEndlessCount = tVal;
            }
            rwDayTrialTimes = 0;
            // Week and month checks run inside the daily reset, so they are only checked once a
            // new day is seen.
            CheckWeekReset();
            CheckMonthReset();
           
            // 限时活动数据刷新
            Vals_GameActivity.Inst.CheckRefreshData();

            if (Glb<Ui_Battle_GiftInfo>.hasInst)
            {
                Glb<Ui_Battle_GiftInfo>.Inst.CheckEvenryday(true);
            }

            //刷新广告次数
            SG_AdsManager.Instance.dailyReset();

            SeasonCardSave.instance.ResetDayTask();

            // A single save() at the end persists every change above, including any week or month
            // reset.
            save();
        }

        public static void CheckWeekReset()
        {
            // Tick difference in whole days. A gap of 7 or more always contains the reset weekday,
            // so it resets directly.
            DateTime now = new DateTime(rTimeOnServer);
            var preTime = TimeSpan.FromTicks(rwLastWeekReset);
            var nowTime = TimeSpan.FromTicks(rTimeOnServer);
            var tDays = nowTime.Days - preTime.Days;
            if (tDays >= 7)
            {
                WeekReset();
            }
            else
            {
                //1、n天内是否有跨周
                if (tDays > 0)
                {
                    // For a gap of 1 to 6 days, steps forward one weekday at a time from the last
                    // reset's weekday, wrapping Saturday to Sunday. Example: last reset Friday,
                    // reset day Monday, gap 3 → Saturday, Sunday, Monday, so it resets on the
                    // third step. Six distinct weekdays can match at most once.
                    DateTime last = new DateTime(rwLastWeekReset);
                    DayOfWeek dayOW = last.DayOfWeek;
                    for (int i = 0; i < tDays; i++)
                    {
                        if ((int)dayOW + 1 > (int)DayOfWeek.Saturday)
                            dayOW = DayOfWeek.Sunday;
                        else
                            dayOW++;
                        if (dayOW == _weekResetType)
                        {
                            WeekReset();
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Stamps the week and clears the weekly counters. It does not call save() itself; through
        /// dailyReset, the save at its end covers it.
        /// </summary>
        public static void WeekReset()
        {
            rwLastWeekReset = rTimeOnServer;
            //商店限购次数
            ResetWeekPackCount();
            ResetHandBookBuyEqNum();

            Season3Data.Data.ResetShopWeek();
            SeasonCardSave.instance.ResetWeekTast();
            SeasonCardSave.Recycle();
        }

        public static void CheckMonthReset()
        {
            // A stored value of 0 becomes year 1, so the first check always resets. Otherwise any
            // later year, or a later month number in the data's month field, triggers MonthReset.
            DateTime now = new DateTime(rTimeOnServer);
            DateTime last = new DateTime(rwLastMonthReset);
            if (now.Year > last.Year || now.Month > last.Month)
            {
                MonthReset();
            }
        }

        /// <summary>
        /// Stamps the month and resets the monthly shop. Like WeekReset, it does not save itself.
        /// </summary>
        public static void MonthReset()
        {
            rwLastMonthReset = rTimeOnServer;
            Season3Data.Data.ResetShopMonth();
        }

        /// <summary>
        /// 是否可以双倍返回商城购买的钻石数量
        /// </summary>
        public static bool rwIapGemDowble
        {
            // Old single flag, default true. delOldIapGemDowble removes it, and the per-product
            // flags below take its place.
            get { return Inst.getData(_keyIapGemDowble, true); }
            set { Inst.setData(_keyIapGemDowble, value); }
        }

        /// <summary>
        /// 删除旧版购买钻石双倍KEY
        /// 注意：需要保存
        /// </summary>
        public static void delOldIapGemDowble()
        {
            Inst.delData(_keyIapGemDowble);
        }

        /// <summary>
        /// 是否可以双倍返回商城购买的钻石数量
        /// 注意：必须用对应的ProductPrice来标识
        /// </summary>
        public static bool rIapGemDouble(string iapID)
        {
            // Default true per product id: a product with no stored flag reads as allowed.
            return Inst.getData(_iapGemDowbleNewKey, iapID, true);
        }
        public static void wIapGemDouble(string iapID, bool value)
        {
            Inst.setData(_iapGemDowbleNewKey, iapID, value);
        }

        /// <summary>
        /// 是否解锁限时包
        /// </summary>
        public static bool rwTestAward
        {
            get { return Inst.getData("_tsetAward", false); }
            set { Inst.setData("_tsetAward", value); }
        }

        /// <summary>
        /// 审查引导状态
        /// false 未开启，true 已开启
        /// </summary>
        /// <returns></returns>

        public static bool CheckReviewGuide()
        {
            return Inst.getData(_key_reviewGuide, false);
        }
        public static void finishReviewGuide()
        {
            Inst.setData(_key_reviewGuide, true);
        }

        public static int GetSeasonAllRank(int seasonID)
        {
            // Each season has its own group key. -2 is returned when no rank is stored.
            return Inst.getData($"_key_s{seasonID}Award", $"_s{seasonID}AllRank", -2);
        }

        public static void SetSeasonAllRank(int seasonID, int value)
        {
            Inst.setData($"_key_s{seasonID}Award", $"_s{seasonID}AllRank", value);
        }

        // newcomer rank
        public static int GetNewcomerRankStateRaw()
        {
            // Newcomer rank values live under _key_glbData. The booleans are kept as 1 or 0 ints,
            // and any other stored value reads as false.
            return Inst.getData(_key_glbData, _key_newcomerRankState, 0);
        }
        public static void SetNewcomerRankStateRaw(int value)
        {
            Inst.setData(_key_glbData, _key_newcomerRankState, value);
        }
        public static bool GetNewcomerRankAwardClaimed()
        {
            return Inst.getData(_key_glbData, _key_newcomerRankAwardClaimed, 0) == 1;
        }
        public static void SetNewcomerRankAwardClaimed(bool value)
        {
            Inst.setData(_key_glbData, _key_newcomerRankAwardClaimed, value ? 1 : 0);
        }
        public static int GetNewcomerRankFinalRank()
        {
            return Inst.getData(_key_glbData, _key_newcomerRankFinalRank, 0);
        }
        public static void SetNewcomerRankFinalRank(int value)
        {
            Inst.setData(_key_glbData, _key_newcomerRankFinalRank, value);
        }
        public static long GetNewcomerRankShowingEndTime()
        {
            return Inst.getData(_key_glbData, _key_newcomerRankShowingEndTime, 0L);
        }
        public static void SetNewcomerRankShowingEndTime(long value)
        {
            Inst.setData(_key_glbData, _key_newcomerRankShowingEndTime, value);
        }
        public static bool GetNewcomerRankOpened()
        {
            return Inst.getData(_key_glbData, _key_newcomerRankOpened, 0) == 1;
        }
        /// <summary>
        /// 注意要保存一次
        /// </summary>
        /// <param name="value"></param>
        public static void SetNewcomerRankOpened(bool value)
        {
            Inst.setData(_key_glbData, _key_newcomerRankOpened, value ? 1 : 0);
        }
        /// <summary>
        /// 注意保存一次
        /// </summary>
        public static void DelNewcomerRankOpened()
        {
            Inst.delData(_key_glbData, _key_newcomerRankOpened);
        }

        public static int GetSeasonNewPlayRank(int seasonID)
        {
            // Same per-season group as GetSeasonAllRank, with its own key and the same -2 default.
            return Inst.getData($"_key_s{seasonID}Award", $"_s{seasonID}SeasonRank", -2);
        }
        public static void SetSeasonNewPlayRank(int seasonID, int value)
        {
            Inst.setData($"_key_s{seasonID}Award", $"_s{seasonID}SeasonRank", value);
        }

        /// <summary>
        /// 开服活动有关的是否重置过的状态
        /// </summary>
        public static bool rwIsResetS4State
        {
            get { return Inst.getData("rwIsResetS4State", true); }
            set { Inst.setData("rwIsResetS4State", value); }
        }

        #region GameMOnthlyGift

        /// <summary>
        /// Active only while the remaining days are above zero. On any other result, both gift keys
        /// are deleted, so reading this also clears expired or never-bought gifts from the data. It
        /// does not save.
        /// </summary>
        public static bool rIsMonthlyGift(string name)
        {
            if (rMonthlyGiftRemainDays(name) > 0)
            {
                return true;
            }
            Inst.delData(name + endTail);
            Inst.delData(name + endTail_Int);
            return false;
        }

        /// <summary>
        /// The integer key holds the gift's end day. A leftover float under endTail is folded in
        /// once: it is truncated and 1 added (2.3 → 3). That is added to the days the integer entry
        /// still has after today, clamped at zero. The sum is stored under endTail_Int and the
        /// float key deleted.
        /// </summary>
        static int getEndDate(string name)
        {
            // 如果有测试数据则转换成正式数据
            var testV = Inst.getData(name + endTail, 0f);
            if (testV > 0f)
            {
                var now = (int)testV + 1/*用向上取整的方式计算*/;

                var endDay = Inst.getData(name + endTail_Int, 0);
                if (endDay > 0)
                {
                    endDay -= rDateOnServer.Days;
                    if (endDay < 0)
                    {
                        endDay = 0;
                    }
                }
                endDay += now;

                Inst.setData(name + endTail_Int, endDay);

                Inst.delData(name + endTail);

                return endDay;
            }

            // With no float value, the stored end day is returned as is. 0 means never set.
            return Inst.getData(name + endTail_Int, 0);
        }
        public static int rMonthlyGiftRemainDays(string name)
        {
            // -1 marks a gift that was never set. Otherwise the result is the end day minus today:
            // end 110 on day 100 gives 10, and 0 or less means expired.
            var endDay = getEndDate(name);
            if (endDay == 0)
            {
                return -1;
            }
            return endDay - rDateOnServer.Days;
        }

        public static void activeMonthlyGift(string name)
        {
            // If the gift is still running, keepDays are added to its current end day with no
            // rewards: end 110 on day 100 with 30 keep days becomes 140.
            var lastDay = getEndDate(name);
            // 如果不是第一次购买则叠加天数
            if (lastDay > rDateOnServer.Days)
            {
                Inst.setData(name + endTail_Int, lastDay + keepDays);
                return;
            }
            // The two named gifts grant their rewards and stamp their collect times only on a new
            // or lapsed activation. Any other name just gets its end day set below.
            if (name == "s6MonGift")
            {
                rwLastS6MonthlyAwardCollect = rTimeOnServer;
                Season6.S6Dao.AddHoe(MonMineBoosterConfig.Data._holeCount);
                Season6.S6Dao.AddDrillBit(MonMineBoosterConfig.Data._drillBitCount);
                Season6.S6Dao.AddBomb(MonMineBoosterConfig.Data._bombCount);
                Ex.showTip(CommonCode.Ex.local("tip_shop_s6MonthlyGiftSent"), Color.green);
            } else if (name == "monGift1") {
                rwLastMonthlyAwardCollect = rTimeOnServer;
                rwLootTimeFreeTimes++;
                rwGem += (int)Vals.Inst._exVals._monthlyAwardGem;
                Ex.showTip(CommonCode.Ex.local("tip_shop_monthlyGiftSent"), Color.green);
            }
            // Clears a leftover float value, then sets the end to today plus keepDays.
            Inst.delData(name + endTail);
            Inst.setData(name + endTail_Int, rDateOnServer.Days + keepDays);
        }

        /// <summary>
        /// 添加指定的天数
        /// </summary>
        /// <param name="days"></param>
        public static void AddMonthlyGiftDays(int days)
        {
            // Same stacking as activeMonthlyGift, but for monGift1 only, with a caller-given day
            // count and no rewards or collect stamp.
            var name = "monGift1";
            var lastDay = getEndDate(name);
            // 如果不是第一次购买则叠加天数
            if (lastDay > rDateOnServer.Days)
            {
                Inst.setData(name + endTail_Int, lastDay + days);
                return;
            }
            Inst.setData(name + endTail_Int, rDateOnServer.Days + days);
        }

        public static void clearMonGift()
        {
            // Deletes both end-day keys and any entry stored under the bare name.
            var name = "monGift1";
            Inst.delData(name + endTail);
            Inst.delData(name + endTail_Int);
            Inst.delData(name);
        }

        #endregion

        #region Purchase Recpit

        /// <summary>
        /// Pending receipts are kept as an array of JSON strings. The new one replaces any entry
        /// with the same receipt string and goes last. A game log entry with the item id is sent
        /// after storing.
        /// </summary>
        public static void addIOSPurchaseRecipt(ReceiptContents_GP content)
        {
            var receipts = getIOSPurchaseRecipts();
            var newReceipts = receipts.addContent(content);
            Inst.setData(IOSPurchaseReciptKey, newReceipts);
            Ex_DataNetOp.SendGameLog(LogTag.Action, "内购", "发放失败记录补发定单:" + content.itemId, LogScene.IAP, LogSourceType.None, null, true);
        }

        /// <summary>
        /// Deletes the key outright once no receipts remain, so a later read gets the empty
        /// default.
        /// </summary>
        public static void removeIOSPurchaseRecipt(ReceiptContents_GP content)
        {
            var receipts = getIOSPurchaseRecipts();
            var newReceipts = receipts.removeContent(content);
            if (newReceipts.Length < 1)
            {
                Inst.delData(IOSPurchaseReciptKey);
            }
            else
            {
                Inst.setData(IOSPurchaseReciptKey, newReceipts);
            }
        }

        public static ReceiptContents_GP[] getIOSPurchaseRecipts()
        {
            // Each string is parsed back to a receipt. Entries that parse to null or have an empty
            // receipt are dropped by removeEmpty.
            var receipts = Inst.getData(IOSPurchaseReciptKey, new string[0]);
            if (receipts.Length < 1)
            {
                return new ReceiptContents_GP[0];
            }
            var result = new ReceiptContents_GP[receipts.Length];
            for (var i = 0; i < receipts.Length; i++)
            {
                result[i] = JsonRW.loadStr<ReceiptContents_GP>(receipts[i], false);
            }
            return result.removeEmpty();
        }

        static ReceiptContents_GP[] removeEmpty(this ReceiptContents_GP[] receipts)
        {
            var tempList = new List<ReceiptContents_GP>();
            foreach (var receipt in receipts)
            {
                if (receipt != null && receipt.receipt.isNotNull())
                {
                    tempList.Add(receipt);
                }
            }
            return tempList.ToArray();
        }
        /// <summary>
        /// Re-serializes every valid entry except the one whose receipt string equals the new one,
        /// then appends the new one. Null or empty entries are dropped along the way.
        /// </summary>
        static string[] addContent(this ReceiptContents_GP[] receipts, ReceiptContents_GP content)
        {
            var tempList = new List<string>();
            foreach (var receipt in receipts)
            {
                if (receipt != null && receipt.receipt.isNotNull())
                {
                    if (receipt.receipt != content.receipt)
                    {
                        tempList.Add(JsonRW.saveStr(receipt, false));
                    }
                }
            }
            tempList.Add(JsonRW.saveStr(content, false));
            return tempList.ToArray();
        }
        /// <summary>
        /// Same filtering as addContent without the append, so every entry matching the receipt
        /// string is removed.
        /// </summary>
        static string[] removeContent(this ReceiptContents_GP[] receipts, ReceiptContents_GP content)
        {
            var tempList = new List<string>();
            foreach (var receipt in receipts)
            {
                if (receipt != null && receipt.receipt.isNotNull())
                {
                    if (receipt.receipt != content.receipt)
                    {
                        tempList.Add(JsonRW.saveStr(receipt, false));
                    }
                }
            }
            return tempList.ToArray();
        }

        #endregion

        #region  Equipment Pack

        /// <summary>
        /// Voucher counts are per pack id, encoded with Sec_Bit. A missing entry decodes as 0.
        /// </summary>
        public static int getEquipPackVoucher(int id)
        {
            return Sec_Bit.decode(Inst.getData(_equipPackKey,
                                               _equipPackVoucher + id.ToString(),
                                               Sec_Bit.encode(0, _secKey)), _secKey);
        }
        public static void addEquipPackVoucher(int id, int count = 1)
        {
            // No clamp is applied, so a negative count can take the total below zero.
            var current = getEquipPackVoucher(id) + count;
            Inst.setData(_equipPackKey, _equipPackVoucher + id.ToString(), Sec_Bit.encode(current, _secKey));
        }

        /// <summary>
        /// Day number of the last roll, used by getCurrentEquipPackItems and getEquipPackTimeLeft.
        /// It is one value shared by every pack id.
        /// </summary>
        public static long rwEquipPackKeepDate
        {
            get { return Inst.getData(_equipPackKey, _equipPackDateKey, 0L); }
            set { Inst.setData(_equipPackKey, _equipPackDateKey, value); }
        }

        /// <summary>
        /// Returns the list of items already rolled for this pack id, or an empty array when
        /// nothing is stored.
        /// </summary>
        public static RefGameObject[] getEquipPackBands(int id)
        {
            var result = Inst.getData(_equipPackBandKey, id.ToString(), string.Empty);
            if (!result.isNull())
            {
                return JsonRW.loadStr<RefGameObject[]>(result, false);
            }
            return new RefGameObject[0];
        }
        /// <summary>
        /// Appends the new items to the end of the stored list for the id and writes it back as
        /// JSON.
        /// </summary>
        public static void addEquipPackBands(int id, RefGameObject[] items)
        {
            var bands = getEquipPackBands(id);
            var index = bands.Length;
            Array.Resize(ref bands, index + items.Length);
            for (var i = 0; i != items.Length; ++i)
            {
                bands[index++] = items[i];
            }
            var save = JsonRW.saveStr(bands, false);
            Inst.setData(_equipPackBandKey, id.ToString(), save);
        }
        public static void clearEquipPackBands(int id)
        {
            Inst.delData(_equipPackBandKey, id.ToString());
        }

        public static RefGameObject[] getLoacalEquipPackItems(int id)
        {
            var tmp = Inst.getData(_equipPackKey, id.ToString(), string.Empty);
            if (tmp.isNull())
            {
                return new RefGameObject[0];
            }
            return JsonRW.loadStr<RefGameObject[]>(tmp, false);
        }
        /// <summary>
        /// The items are rerolled when none are stored for the id or the server day number has
        /// passed the keep date.
        /// </summary>
        public static RefGameObject[] getCurrentEquipPackItems(int id)
        {
            var lastTime = rwEquipPackKeepDate;
            var now = rDateOnServer.Days;

            var items = getLoacalEquipPackItems(id);
            var randNew = false;
            if (items.Length < 1 || now > lastTime)
            {
                randNew = true;
            }

            if (randNew)
            {
                var bands = getEquipPackBands(id);
                // The history of earlier rolls for this id is passed to randLoot. The new roll is
                // then added to that history, the keep date set to today, and the items stored for
                // the id.
                items = Vals.Inst.randLoot(bands, _itemCount, id, true);
                addEquipPackBands(id, items);

                rwEquipPackKeepDate = now;

                var tmp = JsonRW.saveStr(items, false);
                Inst.setData(_equipPackKey, id.ToString(), tmp);
            }

            return items;
        }

        public static float getEquipPackTimeLeft()
        {
            // Fraction of the current day left before the next roll: keep date 100 at 100.25 total
            // days gives 0.75. After a day has passed without a reroll, the value goes negative.
            return (float)(rwEquipPackKeepDate + 1 - rDateOnServer.TotalDays);
        }

        public static int getEquipPackLevel(int id)
        {
            return Sec_Bit.decode(Inst.getData(_equipPackLevelKey, id.ToString(), Sec_Bit.encode(0,_secKey)),_secKey);
        }
        public static void setEquipPackLevel(int id, int count)
        {
            Inst.setData(_equipPackLevelKey, id.ToString(), Sec_Bit.encode(count,_secKey));
        }

        #endregion

        #region glb_data

        /// <summary>
        /// A positive count adds that many copies of the string. A negative count removes one copy
        /// per step: -2 removes two, and each copy not found is logged instead. Zero changes
        /// nothing.
        /// </summary>
        public static void addBreakupItem(string itemStr, int count = 1)
        {
            for (; count > 0; count--)
            {
                _breakupItemList.Add(itemStr);
            }
            while (count < 0)
            {
                count++;
                if (_breakupItemList.Contains(itemStr))
                {
                    _breakupItemList.Remove(itemStr);
                }
                else
                {
                    CommonCode.Ex.log("未找到需要移除分解列表的装备：" + itemStr, Color.yellow);
                }
            }
        }

        public static int getBreakupItemNum()
        {

            return _breakupItemList.Count;
        }

        public static int getBreakupItemScore()
        {
            return _breakupItemList.Count;
        }

        public static void clearBreakupItems()
        {
            _breakupItemList.Clear();
        }
        #endregion

        #region random params

        public static float rwBreakupScores
        {
            // Until a value is stored, each read returns a new random value between 0 and 0.001.
            get { return Inst.getData(_key_glbData, _breakupScoreKey, CommonCode.Ex.rand(0f, 0.001f)); }
            set { Inst.setData(_key_glbData, _breakupScoreKey, value); }
        }

        public static int rwResetPerkCode
        {
            get { return Inst.getData(_resetPerkCodeKey, 0); }
            set { Inst.setData(_resetPerkCodeKey, value); }
        }

        public static int rwResetRandProp
        {
            get { return Inst.getData(_resetRandPropKey, 0); }
            set { Inst.setData(_resetRandPropKey, value); }
        }

        #endregion

        #region
        /// <summary>
        /// 当前补丁号
        /// </summary>
        public static int rwPatchCode
        {
            // Defaults to 5 when no patch code has been stored.
            get { return Inst.getData(_patchCode, 5); }
            set { Inst.setData(_patchCode, value); }
        }
        #endregion

        #region Monster Hp On Head
        public static bool showGhostTip
        {
            get { return Inst.getData("showGhostTip", true); }
            set { Inst.setData("showGhostTip", value); }
        }
        public static bool showFloorBoxTip
        {
            get { return Inst.getData("showFloorBoxTip", true); }
            set { Inst.setData("showFloorBoxTip", value); }
        }
        public static bool showDamageValue
        {
            get { return Inst.getData("showDamageValue", true); }
            set { Inst.setData("showDamageValue", value);}
        }
        public static bool showBuffValue
        {
            get { return Inst.getData("showBuffValue", true); }
            set { Inst.setData("showBuffValue", value); }
        }
        public static bool showHitHpRestore
        { 
            get { return Inst.getData("showHitHpRestore", true); }
            set { Inst.setData("showHitHpRestore", value); }
        }
        #endregion

        #region Joystick Mode
        /// <summary>
        /// 选择操作模式
        /// </summary>
        public static bool hasSelectOperationMode
        {
            get { return Inst.getData("hasSelectOperationMode", false); }
            set { Inst.setData("hasSelectOperationMode", value); }
        }

        /// <summary>
        /// Always false for the VersionAone version type, whatever is stored. The setter still
        /// writes the value.
        /// </summary>
        public static bool isJoystick
        {
            get {
                if (Vals.Inst._versionType._curVersion == versionType.VersionAone)
                {
                    return false;
                }

                return Inst.getData("isJoystick", false);
            }
            set { Inst.setData("isJoystick", value); }
        }
        public static bool autoFindPath
        {
            get { return Inst.getData("autoFindPath", false); }
            set { Inst.setData("autoFindPath", value); }
        }
        #endregion

        #region Boss Session
        public static bool isSkipBossEnter
        {
            get { return Inst.getData("isSkipBossEnter", false); }
            set { Inst.setData("isSkipBossEnter", value); }
        }

        public static bool isSkipGuide
        {
            get { return Inst.getData("isSkipGuide", false); }
            set { Inst.setData("isSkipGuide", value); }
        }

        public static bool isSkipPlotGuidance
        {
            get { return Inst.getData("isSkipPlotGuidance", false); }
            set { Inst.setData("isSkipPlotGuidance", value); }
        }
        #endregion

        #region Space
        public static bool isSkipSpaceRoom
        {
            get { return Inst.getData("isSkipSpaceRoom", false); }
            set { Inst.setData("isSkipSpaceRoom", value); }
        }

        public static bool isAutoEnterSpaceRoom
        {
            get { return Inst.getData("isAutoEnterSpaceRoom", false); }
            set { Inst.setData("isAutoEnterSpaceRoom", value); }
        }
        #endregion

        #region Endless event mode

        /// <summary>
        /// 获取和设置当前副本事件模式状态
        /// </summary>
        public static List<EndlessEventMod> rwEndlessEventModes
        {
            get
            {
                var result = new List<EndlessEventMod>();
                // Stored as one comma-separated string of enum ints, such as "2,5,2". Order and
                // duplicates are kept.
                var str = Inst.getData(_key_glbData, _endlessEventModes, null as string);
                if (!string.IsNullOrEmpty(str))
                {
                    // A part that fails to parse ends parsing. Modes read before it stay in the
                    // result and the rest are lost.
                    try
                    {
                        var strs = str.Split(',');
                        foreach (var st in strs)
                        {
                            var m = int.Parse(st);
                            result.Add((EndlessEventMod)m);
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
                _tempSb.Clear();
                // A null or empty list stores null in place of an empty string. The shared _tempSb
                // is cleared before each use.
                if (value == null || value.Count == 0)
                {
                    Inst.setData(_key_glbData, _endlessEventModes, null);
                }
                else
                {
                    _tempSb.Append((int)value[0]);
                    for (var i = 1; i < value.Count; i++)
                    {
                        _tempSb.Append(',');
                        _tempSb.Append((int)value[i]);
                    }
                    Inst.setData(_key_glbData, _endlessEventModes, _tempSb.ToString());
                }
            }
        }

        public static int rwDayTrialTimes
        {
            get { return Inst.getData(_key_glbData, "trialTimes", 0); }
            // Negative values are stored as 0.
            set { Inst.setData(_key_glbData, "trialTimes", CommonCode.Ex.max(value, 0)); }
        }
        #endregion

        #region Endless day counter

        public static int rwDayEndlessCount
        {
            // With nothing stored, the configured day count is returned. dailyReset writes the
            // same value each day.
            get { return Inst.getData(_key_glbData, _endlessDayCount, (int)Vals.Inst._exVals._endlessDayCount); }
            set { Inst.setData(_key_glbData, _endlessDayCount, CommonCode.Ex.max(value, 0)); }
        }

        public static int rwFireDayEndlessCount
        {
            get { 
                // Below privilege level 2, the getter returns 0 whatever is stored. Otherwise it
                // falls back to the level-2 package value.
                if(rwPrivilegePackageSeasonLevelLv < 2)
                {
                    return 0;
                }
                return Inst.getData(_key_glbData, _fireEndlessDayCount, (int)(PrivilegePackageIapConfig.instance.GetSeasonLevelPackageData(2))._value); 
            }
            set { Inst.setData(_key_glbData, _fireEndlessDayCount, CommonCode.Ex.max(value, 0)); }
        }
        #endregion

        public static float GetEndlessEventModeAddRate(EndlessEventMod mode)
        {
            // Each repeat of the mode adds its rate once on top of the base rate. Example: the
            // mode appears twice, rate 0.1, base 0.05 → 2 × 0.1 + 0.05 = 0.25.
            var modes = rwEndlessEventModes; 
            var count = 0;
            foreach (var m in modes)
            {
                if (m == mode)
                {
                    count++;
                }
            }
            return count * Vals_Season.Inst.endlessModSet.GetRate(mode) + Vals_Season.Inst.endlessModSet.GetBaseRate(mode);
        }


        public static int[] rwRandPropClearAddItems
        {
            get { return randPropClearAddItems; }
            set { randPropClearAddItems = value; }
        }

        public static bool rIsRandPropClear
        {
            get
            {
                // True as soon as any entry is above zero. All zeros or an empty array give false.
                foreach (var i in randPropClearAddItems)
                {
                    if (i > 0)
                        return true;
                }
                return false;
            }
        }

        public static bool rwHasDungeonResetS5
        {
            get { return Inst.getData(_dungeonResetS5, false); }
            set { Inst.setData(_dungeonResetS5, true); }
        }

        public static int rwSeasonIndex
        {
            // Kept in PlayerPrefs, not in the save data, with one key per net save slot. The
            // default is 1.
            get { return PlayerPrefs.GetInt("rwSeasonIndex" + rwNetSaveSlot, 1); }
            set
            {
                PlayerPrefs.SetInt("rwSeasonIndex" + rwNetSaveSlot, value);
            }
        }

         public static int rwLocalSeasonID
        {
            get { return Inst.getData("rwLocalSeasonID", 1); }
            set
            {
                // Flags a new-season push only when the value rises and the season is unlocked.
                // The setter saves immediately.
                if (value > rwLocalSeasonID && Check.isSeasonUnlocked())
                {
                    rwNeedPushNewSeason = true;
                }
                Inst.setData("rwLocalSeasonID", value);
                save();
            }
        }

        public static bool rwNeedPushNewSeason
        {
            // True is stored as 1. False deletes the key and so reads back as false.
            get { return Inst.getData("rwNeedPushNewSeason", 0) == 1; }
            set
            {
                if (value)
                {
                    Inst.setData("rwNeedPushNewSeason", 1);
                }
                else
                {
                    Inst.delData("rwNeedPushNewSeason");
                }
            }
        }

        public static SeasonInfoData rRoleSeasonData
        {
            get
            {
                // A new object is built on every read from the current season index and
                // achievement score.
                var tmpData  = new SeasonInfoData()
                {
                    _sId    = rwSeasonIndex,
                    _sScore = achievementScore,
                };

                return tmpData;
            }
        }

        public static void resetSeason()
        {
            // 创建并保存新的成就数据
            clearSeasonAchvData();
            //保存新的赛季数据
            ResetSeasonSaveData();
            //新赛季解锁
            isShowSeasonReturnBox = true;
            // For this rank id, the season 1502 new-player rank is set back to -2, the same value
            // its getter returns when nothing is stored.
            if (Vals_Season.Inst._seasonRankID == 1602)
            {
                SetSeasonNewPlayRank(1502, -2);
            }
        }
    }
}
