/*
 * Holds the hunting-ground season config asset, lets hot-update text files replace its serialized
 * data at init, answers lookups by event type or boss id, and hands out end-of-event rank rewards.
 * OnInit reads four JSON files through SG_HotFix in a fixed order. A missing file keeps the
 * asset's serialized value, while a file that parses to null stops the remaining reads.
 * GetCoinCount and GetRankCoin share one table of level brackets. CheckRankAward runs a coroutine
 * that first settles each finished event's board and then each earlier season's total board,
 * calling HuntingBossDao with up to three attempts, granting items, saving a claimed flag and
 * waiting for each reward dialog to close.
 */
using Season2;
using JalmeDex;
using DataNet;
using CommonCode;
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Ex = CommonCode.Ex;

namespace SeasonWildpark
{
    [CreateAssetMenu(fileName = "SWConfig", menuName = "SeasonWildpark/SWConfig")]
    [ConfigPath("Config/SWConfig")]
    public partial class SWConfig : SingletonConfig<SWConfig>
    {
        /// <summary>
        /// Serialized defaults, each replaceable at init by its own hot-update file; _data,
        /// _shopData and _rankAwardData are swapped for the parsed object, while _bossData stays
        /// the same object and is filled through LoadCfg.
        /// </summary>
        [SerializeField] SWData _data;
        [SerializeField] SWShopData _shopData;
        [SerializeField] SWBossData _bossData;
        [SerializeField] SWRankAward _rankAwardData;

        protected override void OnInit()
        {
            // Runs at singleton init, so lookups made after it see the hot-updated data.
            HotReadData();
        }

        void HotReadData ()
        {
            // SynRead hands back the file text directly; when Ex.isNotNull rejects it, the
            // serialized _data stays in use.
            string str = SingletonUnity<SG_HotFix>.Instance.SynRead("swData.txt");
            if (Ex.isNotNull(str))
            {
                SWData sWData = JsonRW.loadStr<SWData>(str);
                if (sWData == null)
                {
                    // A null parse returns from the whole method, so the shop, boss and rank files
                    // are not read either; the same holds at each later step.
                    return;
                }
                _data = sWData;
            }

            str = SingletonUnity<SG_HotFix>.Instance.SynRead("swShop.txt");
            if (Ex.isNotNull(str))
            {
                SWShopData sWShopData = JsonRW.loadStr<SWShopData>(str);
                if (sWShopData == null)
                {
                    return;
                }
                _shopData = sWShopData;
            }

            str = SingletonUnity<SG_HotFix>.Instance.SynRead("swBoss.txt");
            if (Ex.isNotNull(str))
            {
                // Boss data has its own JSON shape and is passed to LoadCfg on the existing
                // _bossData rather than assigned.
                SWBossData_Json sWBossData = JsonRW.loadStr<SWBossData_Json>(str);
                if (sWBossData == null)
                {
                    return;
                }
                _bossData.LoadCfg(sWBossData);
            }

            str = SingletonUnity<SG_HotFix>.Instance.SynRead("swRankAward.txt");
            if (Ex.isNotNull(str))
            {
                SWRankAward sWRankAward = JsonRW.loadStr<SWRankAward>(str);
                if (sWRankAward == null)
                {
                    return;
                }
                _rankAwardData = sWRankAward;
            }
        }
        
        /// <summary>
        /// Config subfolder for this feature under the shared root directory.
        /// </summary>
        protected static string rCfgDir => $"{Vals.rCfgRootDir}/SeasonWildpark";

        //每天上传任务次数
        public int rUploadingCount => _data._dayUploadCount;

        //获得指定类型的赛事信息
        public SWInfo GetInfo(eSWType type)
        {
            // Matches on rType, which parses _typeStr each time it is read.
            return Ex.find(_data._info, val => val.rType == type);
        }

        //获得指定类型的商店信息
        public SWShopInfo GetShopInfo(eSWType type)
        {
            return Ex.find(_shopData._info, val => val.rType == type);
        }

        //获取野外狩猎boss信息
        public SWBossInfo GetBossInfo(int bossId)
        {
            return _bossData.GetBossInfo(bossId);
        }

        //获得赛季奖励信息
        public Ui_RankRewardPresentation.RankData[] GetRankAwardInfo(eSWType type)
        {
            // Picks the hunting-ground entry by type and returns its reward tiers.
            return Ex.find(_rankAwardData._wildparkData, val => val.rType == type)._data;
        }

        //获得赛季总排行奖励信息
        public Ui_RankRewardPresentation.RankData[] GetAllRankAwardInfo()
        {
            // Season-wide tiers, shared by every season id checked in coCheckAllRankAward.
            return _rankAwardData._totalDamageData;
        }

        //根据boss等级，获得奖励的狩猎币数量
        public int GetCoinCount(int bossLv)
        {
            // Levels of zero or below earn nothing and never touch the table.
            if (bossLv <= 0)
            {
                return 0;
            }
            // Keeps the bracket with the highest _bossLv not above bossLv, starting from entry 0,
            // so _damageToCoin needs at least one entry.
            SWDamageToCoin baseValue = _data._damageToCoin[0];
            SWDamageToCoin nearValue = null;
            for (int i = 0; i < _data._damageToCoin.Length; i++)
            {
                SWDamageToCoin val = _data._damageToCoin[i];
                if (bossLv >= val._bossLv)
                {
                    if (baseValue == null || baseValue._bossLv < val._bossLv)
                    {
                        baseValue = val;
                    }
                }
                else
                {
                    if (nearValue == null || nearValue._bossLv > val._bossLv)
                    {
                        nearValue = val;
                    }
                }
            }
            // Example: brackets {lv 1, base 10, add 2} and {lv 10, base 40, add 5} with bossLv 13
            // pick lv 10, so diffLv is 3 and the result is 40 + 5 * 3 = 55. A level below every
            // bracket keeps entry 0 and gives a negative diffLv.
            int diffLv = bossLv - baseValue._bossLv;
            int coinCount = baseValue._baseCoin + (baseValue._addCoin * diffLv);
            return coinCount;
        }

        //根据boss等级，获得排行奖励的狩猎币数量
        public int GetRankCoin(int bossLv)
        {
            if (bossLv <= 0)
            {
                return 0;
            }
            // Same bracket search as GetCoinCount, but the rank fields _baseRankCoin and
            // _addRankCoin feed the formula.
            SWDamageToCoin baseValue = _data._damageToCoin[0];
            SWDamageToCoin nearValue = null;
            for (int i = 0; i < _data._damageToCoin.Length; i++)
            {
                SWDamageToCoin val = _data._damageToCoin[i];
                if (bossLv >= val._bossLv)
                {
                    if (baseValue == null || baseValue._bossLv < val._bossLv)
                    {
                        baseValue = val;
                    }
                }
                else
                {
                    if (nearValue == null || nearValue._bossLv > val._bossLv)
                    {
                        nearValue = val;
                    }
                }
            }
            int diffLv = bossLv - baseValue._bossLv;
            int coinCount = baseValue._baseRankCoin + (baseValue._addRankCoin * diffLv);
            return coinCount;
        }
                
        //检查排行奖励和结算
        public void CheckRankAward()
        {
            // SWConfig is a ScriptableObject asset, not a component, so it cannot start coroutines
            // itself and hands the work to Glb.startCo.
            Glb.startCo(coCheckRankAward());
        }

        public IEnumerator coCheckRankAward()
        {
            // The total-board stage starts only after the per-ground stage has finished, so their
            // reward dialogs come one after another.
            yield return coCheckWildparkRankAward();
            yield return coCheckAllRankAward();
        }

        //检查野外排行奖励
        public IEnumerator coCheckWildparkRankAward()
        {
            for (int i = 0; i < _data._info.Length; i++)
            {
                SWInfo info = _data._info[i];
                DateTime startTime = DateTime.Parse(info._startTime);
                DateTime endTimeeTime = DateTime.Parse(info._endTime);
                DateTime nowTime = Game_SaveLoad.rDateNow;
                // Only events that have started and whose end time is now or past are settled;
                // both times are parsed on each pass and compared with the saved clock
                // Game_SaveLoad.rDateNow.
                if (startTime <= nowTime && nowTime >= endTimeeTime)
                {
                    // The saved per-type flag marks a board as settled, whether a reward was given
                    // or the player fell outside the tiers.
                    if (!Game_SaveLoad.GetSWRankAwardState(info._typeStr))
                    {
                        BossRankList mRankList = null;
                        bool isFail = false;
                        bool isWait = false;
                        int failCount = 0;
                        // Asks the server for this type's board in the current season and polls
                        // isWait once per frame until the callback clears it. A non-zero result
                        // counts as a failure, and the request is tried at most three times in
                        // all.
                        do
                        {
                            isWait = true;
                            isFail = false;
                            mRankList = null;
                            HuntingBossDao.GetBossRank((int)info.rType, Vals_Season.Inst._seasonID, (result, rankList) =>
                            {
                                if (result == 0)
                                {
                                    mRankList = rankList;
                                }
                                else
                                {
                                    isFail = true;
                                }
                                isWait = false;
                            });
                            while (isWait)
                            {
                                yield return null;
                            }
                            failCount++;
                        }
                        while (isFail && failCount < 3);
                        if (isFail)
                        {
                            // After three failures the event is skipped without setting its flag,
                            // so the next CheckRankAward tries it again.
                            continue;
                        }
                        int rank = -1;
                        //获得最高排名
                        {
                            // maxRank is the largest _rank bound in this type's tiers; the
                            // player's place is their 0-based index in rows, matched by role id
                            // and server name.
                            int maxRank = 0;
                            SWWildparkRankAwardData wildparkInfo = Ex.find(_rankAwardData._wildparkData, val => val._typeStr == info._typeStr);
                            foreach (var item in wildparkInfo._data)
                            {
                                if (item._rank > maxRank)
                                {
                                    maxRank = item._rank;
                                }
                            }
                            if (mRankList != null && mRankList.rows != null && mRankList.rows.Count > 0)
                            {
                                //从前往后，找到自己的名次
                                rank = mRankList.rows.FindIndex(val => val.userId == Game_SaveLoad.rwRoleId_real && val.serverName == Ex_DataNetOp.getServerName());
                            }
                            // Not on the board (-1) or past the last tier: the board is marked
                            // settled so it is not fetched again.
                            if (rank < 0 || rank > maxRank)
                            {
                                Game_SaveLoad.SetSWRankAwardState(info._typeStr);
                                continue;
                            }
                        }
                        //检查排行奖励
                        Ui_RankRewardPresentation.RankData rankData = null;
                        // Chooses the tier with the smallest _rank greater than the 0-based place,
                        // which is the tier whose bound covers place rank + 1. Example: with
                        // bounds 1, 3 and 10, index 0 gets tier 1, index 2 gets tier 3 and index 3
                        // gets tier 10.
                        SWWildparkRankAwardData wildparkData = Ex.find(_rankAwardData._wildparkData, val => val._typeStr == info._typeStr);
                        foreach (var item in wildparkData._data)
                        {
                            if (item != null && item._rank > rank)
                            {
                                if (rankData == null || rankData._rank > item._rank)
                                {
                                    rankData = item;
                                }
                            }
                        }
                        if (rankData != null)
                        {
                            string title = string.Format(Ex.local("ui_swRankAwardCanvas"), Ex.local("seasonWildpark_" + info._typeStr));
                            string msg = string.Format(Ex.local("ui_swRankAwardCanvas_msg"), Ex.local("seasonWildpark_" + info._typeStr));
                            // Items are granted and the flag is saved before the dialog opens, so
                            // a restart while the dialog is open finds the board already settled.
                            foreach (var item in rankData._item)
                            {
                                Game_CompositeItem.AddItem(item);
                            }
                            Game_SaveLoad.SetSWRankAwardState(info._typeStr);
                            Game_SaveLoad.save();
                            AComCanvas<SWRankAwardCanvas>.instance.Show(rankData._item, title, msg);
                            // Sends one resource log per granted item, tagged with the numeric
                            // event type.
                            foreach (var item in rankData._item)
                            {
                                Ex_DataNetOp.SendGameLog(LogTag.Resource, $"狩猎场排行_{(int)info.rType}", $"{item.itemID}[{item.typeStr}]:{item.num}", LogScene.SeasonWildpark);
                            }
                            // Waits for the dialog to close before the next event, so reward
                            // dialogs do not stack.
                            while (AComCanvas<SWRankAwardCanvas>.IsShowing())
                            {
                                yield return null;
                            }
                        }
                    }
                }
            }
        }

        //检查赛季总排行奖励
        public IEnumerator coCheckAllRankAward()
        {
            int[] seasonIds = Game_SaveLoad.GetSWParticipatedSeasonId();
            if (seasonIds == null || seasonIds.Length == 0)
            {
                yield break;
            }
            for (int i = 0; i < seasonIds.Length; i++)
            {
                int seasonId = seasonIds[i];
                // Only seasons before the current one are checked, and any season already claimed
                // is skipped.
                if (seasonId >= Vals_Season.Inst._seasonID)
                {
                    //只要比当前赛季数小就可以
                    continue;
                }
                if (Game_SaveLoad.GetSWAllRankAwardState(seasonId))
                {
                    continue;
                }
                bool isWait;
                bool isFail;
                int rankScore;
                int failCount = 0;
                while (true)
                {
                    isWait = true;
                    isFail = false;
                    rankScore = -1;
                    // Fetches the player's 1-based total rank for that season, with the same
                    // poll-and-retry pattern as the per-ground check. After three failures it
                    // gives up without marking the season, so the season is tried again on a later
                    // check.
                    HuntingBossDao.GetBossAllRankScore(seasonId, Game_SaveLoad.rwRoleId_real, (result, score) =>
                    {
                        if (result == 0)
                        {
                            rankScore = score - 1;//服务器是从1开始排名，这里改成从0开始
                        }
                        else
                        {
                            isFail = true;
                        }
                        isWait = false;
                    });
                    while (isWait)
                    {
                        yield return null;
                    }
                    if (isFail)
                    {
                        failCount++;
                        if (failCount < 3)
                        {
                            continue;//失败重试，达到次数就直接放弃获取
                        }
                        break;
                    }
                    int rank = -1;
                    //获得最高排名
                    {
                        int maxRank = 0;
                        foreach (var item in _rankAwardData._totalDamageData)
                        {
                            if (item._rank > maxRank)
                            {
                                maxRank = item._rank;
                            }
                        }
                        rank = rankScore;
                        // A server rank of 0 becomes -1 here and, like a place past the last tier,
                        // marks the season settled with no reward.
                        if (rank < 0 || rank > maxRank)
                        {
                            Game_SaveLoad.SetSWAllRankAwardState(seasonId);
                            break;
                        }
                    }
                    //检查排行奖励
                    Ui_RankRewardPresentation.RankData rankData = null;
                    // Same smallest-bound-above-rank tier choice as the per-ground check, taken
                    // over _totalDamageData.
                    foreach (var item in _rankAwardData._totalDamageData)
                    {
                        if (item != null && item._rank > rank)
                        {
                            if (rankData == null || rankData._rank > item._rank)
                            {
                                rankData = item;
                            }
                        }
                    }
                    if (rankData == null)
                    {
                        break;
                    }
                    string title = Ex.local("ui_swRankAwardCanvas_allRankTitle");
                    string msg = Ex.local("ui_swRankAwardCanvas_allRankMsg");
                    foreach (var item in rankData._item)
                    {
                        Game_CompositeItem.AddItem(item);
                    }
                    Game_SaveLoad.SetSWAllRankAwardState(seasonId);
                    Game_SaveLoad.save();
                    AComCanvas<SWRankAwardCanvas>.instance.Show(rankData._item, title, msg);
                    foreach (var item in rankData._item)
                    {
                        Ex_DataNetOp.SendGameLog(LogTag.Resource, $"狩猎场总排行", $"{item.itemID}[{item.typeStr}]:{item.num}", LogScene.SeasonWildpark);
                    }
                    while (AComCanvas<SWRankAwardCanvas>.IsShowing())
                    {
                        yield return null;
                    }
                    // The while loop exists only for retries; a successful fetch leaves it here or
                    // earlier.
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Root of swData.txt: the daily upload limit, the coin brackets read by GetCoinCount and
    /// GetRankCoin, and one SWInfo per hunting-ground event.
    /// </summary>
    [Serializable]
    public class SWData
    {
        public int _dayUploadCount = 2;//每天上传任务次数，超过这个次数的就不给算伤害，1开始
        public SWDamageToCoin[] _damageToCoin;
        public SWInfo[] _info;
    }

    /// <summary>
    /// One hunting-ground event: its type string, a time window kept as strings for DateTime.Parse,
    /// boss ids and an optional blessing skill prefab name.
    /// </summary>
    [Serializable]
    public class SWInfo
    {
        public string _typeStr;//类型 wind/fire/water
        public string _startTime;//开始时间
        public string _endTime;//结束时间
        public int[] _bossId;
        public string _blessingSkill;//祝福技能

        /// <summary>
        /// Parses _typeStr on every read; the result is not cached.
        /// </summary>
        public eSWType rType
        {
            get
            {
                return _typeStr.toEnum<eSWType>();
            }
        }

        /// <summary>
        /// Builds a new RefGameObject on every read; an empty _blessingSkill leaves the asset path
        /// unset, otherwise the path points under pfb/skill.
        /// </summary>
        public RefGameObject rBlessingSkill
        {
            get
            {
                if (_blessingSkill.isNull())
                {
                    return new RefGameObject();
                }
                var sWell = new RefGameObject();
                string skillPath = $"pfb/skill/{_blessingSkill}";
                sWell.rwAssetPath = skillPath;
                return sWell;
            }
        }
    }

    /// <summary>
    /// One level bracket: at _bossLv the reward equals the base value, and each level above it adds
    /// the matching add value.
    /// </summary>
    [Serializable]
    public class SWDamageToCoin
    {
        public int _bossLv;
        public int _baseCoin;
        public int _addCoin;
        public int _baseRankCoin;//排行奖励的基础取整值
        public int _addRankCoin;//排行奖励的递增值
    }

    /// <summary>
    /// Root of swRankAward.txt: per-ground tier tables plus one season-total tier table.
    /// </summary>
    [Serializable]
    public class SWRankAward
    {
        public SWWildparkRankAwardData[] _wildparkData;//各个狩猎场的排行榜奖励
        public Ui_RankRewardPresentation.RankData[] _totalDamageData;//赛季总伤害排行奖励
    }

    [Serializable]
    public class SWWildparkRankAwardData
    {
        public string _typeStr;//类型 前往：wind/fire/water，赛季总排行榜rank_all
        public Ui_RankRewardPresentation.RankData[] _data;

        public eSWType rType
        {
            get
            {
                return _typeStr.toEnum<eSWType>();
            }
        }
    }

    /// <summary>
    /// Root of swShop.txt, holding one shop per event type.
    /// </summary>
    [Serializable]
    public class SWShopData
    {
        public SWShopInfo[] _info;
    }

    [Serializable]
    public class SWShopInfo
    {
        public string _typeStr;//类型 wind/fire/water
        public SWShopItemInfo[] _itemInfo;

        public eSWType rType
        {
            get
            {
                return _typeStr.toEnum<eSWType>();
            }
        }
    }

    [Serializable]
    public class SWShopItemInfo
    {
        public string _itemId;
        public CompositeItemData _itemData;
        public int _coin;
        public int _exchangeCount;//兑换次数，-1不限制兑换次数
        public bool _isEnterShow;//是否进入商店就显示
    }

    /// <summary>
    /// Pairs a shop item id with a count; unlike the config classes above, it has no [Serializable]
    /// attribute.
    /// </summary>
    public class SWShopSaveData
    {
        public string _itemId;
        public int _count;
    }
}
