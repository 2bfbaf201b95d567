/*
 * Runs the recharge-draw event. Purchases made while it runs add to an accumulated payment value,
 * and the unspent part decides whether a draw is possible. Prize pools come from
 * _data._prizeItems, each with a weight and a list of items with limited counts. The number of
 * each item id already won is stored as a JSON array under the drawnItem sub-key, and every
 * remaining-count helper compares configured counts against that record by item id. GivePrizes
 * picks a pool by weight, then an item inside it, drops pools as they run out, and grants and
 * records each item at the end.
 */
using CommonCode;
using System.Collections.Generic;
using UnityEngine;
using static JalmeDex.RechargeDrawDataCfg;

namespace JalmeDex
{
    /// <summary>
    /// 充值抽奖活动数据
    /// </summary>
    [System.Serializable]
    public partial class Game_ActivityRechargeDraw : Game_Activity
    {
        public RechargeDrawAniData _aniData;
        public RechargeDrawDataCfg _data;

        /// <summary>
        /// Sub-keys under _saveKey for the accumulated value, spent value, skip-animation flag and
        /// drawn-item list.
        /// </summary>
        private string _keyTaskProgress = "taskProgress"; //累计充值
        private string _keyValue = "value"; //累计价值
        private string _keyExpendValue = "expendValue"; //已消耗累计价值
        private string _keySkipAni = "skipAni"; //是否跳过动画展示
        private string _keyDrawnItem = "drawnItem"; //已抽到的道具数据

        public Game_ActivityRechargeDraw()
        {
            _saveKey = "_key_RechargeDraw";
        }

        public void AddAccumulateIap(float cost)
        {
            // Payments made while the activity isn't running are not counted.
            if (!rIsStartingActivity)
            {
                return;
            }
            rwAccumulatedPayValue = rwAccumulatedPayValue + cost;
        }
        /// <summary>
        /// 玩家累计充值的价值
        /// </summary>
        public float rwAccumulatedPayValue
        {
            get
            {
                return Game_SaveLoad.GetActivitiesData(_saveKey, _keyValue, 0);
            }
            set
            {
                Game_SaveLoad.SetActivitiesData(_saveKey, _keyValue, value);
            }
        }
        /// <summary>
        /// 是否跳过抽取动画展示
        /// </summary>
        public bool rwSkipAni
        {
            get
            {
                return Game_SaveLoad.GetActivitiesData(_saveKey, _keySkipAni, false);
            }
            set
            {
                Game_SaveLoad.SetActivitiesData(_saveKey, _keySkipAni, value);
            }
        }

        /// <summary>
        /// 玩家累计消耗的价值
        /// </summary>
        public float rwExpendValue
        {
            get
            {
                return Game_SaveLoad.GetActivitiesData(_saveKey, _keyExpendValue, 0);
            }
            set
            {
                Game_SaveLoad.SetActivitiesData(_saveKey, _keyExpendValue, value);
            }
        }
        /// <summary>
        /// 玩家当前可抽奖的价值
        /// </summary>
        public float rRemainValue
        {
            get
            {
                // Payment value not yet spent on draws.
                return rwAccumulatedPayValue - rwExpendValue;
            }
        }
        /// <summary>
        /// 是否可抽奖
        /// </summary>
        public bool rIsCanLottery
        {
            get
            {
                // Whole draws affordable with the unspent value. Example: paid 25, spent 10, cost
                // 6 gives 15 / 6 = 2.5, truncated to 2, so the result is true; with only 5 unspent
                // the result truncates to 0 and is false.
                return (int)((rwAccumulatedPayValue - rwExpendValue) / _data._expendCost) > 0;
            }
        }
        /// <summary>
        /// 获得已经抽到的道具数据
        /// </summary>
        /// <returns></returns>
        public List<DrawnItemInfo> GetDrawnItems()
        {
            // A missing entry and a null parse result both yield an empty list.
            var listJson = Game_SaveLoad.GetActivitiesData<string>(_saveKey, _keyDrawnItem, null);
            if (CommonCode.Ex.isNull(listJson))
            {
                return new List<DrawnItemInfo>();
            }
            var itemList = CommonCode.JsonRW.loadStr<DrawnItemInfo[]>(listJson);
            if (itemList == null)
            {
                return new List<DrawnItemInfo>();
            }
            return new List<DrawnItemInfo>(itemList);
        }

        /// <summary>
        /// Merges by item id: an existing entry's count grows, otherwise a new entry is added. The
        /// whole list is then written back.
        /// </summary>
        public void AddDrawnItem(int itemId, int count = 1)
        {
            List<DrawnItemInfo> itemList = GetDrawnItems();
            var curItem = itemList.Find((val) => { return val.itemId == itemId; });
            if (curItem == null)
            {
                var itemData = new DrawnItemInfo();
                itemData.itemId = itemId;
                itemData.count = count;
                itemList.Add(itemData);
            }
            else
            {
                curItem.count += count;
            }
            var listJson = CommonCode.JsonRW.saveStr(itemList.ToArray());
            Game_SaveLoad.SetActivitiesData(_saveKey, _keyDrawnItem, listJson);
        }
        /// <summary>
        /// 全部剩余奖品数
        /// </summary>
        /// <returns></returns>
        public int GetAllRemainCount()
        {
            var totality = 0;
            var drawItems = GetDrawnItems();
            // Drawn counts are matched by item id, so items in different pools that share an id
            // also share one drawn count.
            foreach (var prize in _data._prizeItems)
            {
                foreach (var item in prize._items)
                {
                    var drawItem = drawItems.Find((var) => { return var.itemId == item._itemId; });
                    var count = item._count;
                    if (drawItem != null)
                    {
                        // Clamped so an item drawn more often than configured adds 0 rather than a
                        // negative amount.
                        count = CommonCode.Ex.max(item._count - drawItem.count, 0);
                    }
                    totality += count;
                }
            }
            return totality;
        }
        /// <summary>
        /// 获得剩余次数和总数
        /// </summary>
        /// <param name="prize"></param>
        /// <param name="remainCount"></param>
        /// <param name="totality"></param>
        public void GetRemainAndTotality(RechargeDrawPrizeCfg prize, out int remainCount, out int totality)
        {
            // remainCount is the stock left in this pool after stored draws.
            remainCount = 0;  //该奖池还剩余多少数量
            totality = 0;
            var drawItems = GetDrawnItems();
            foreach (var item in prize._items)
            {
                var drawItem = drawItems.Find((var) => { return var.itemId == item._itemId; });
                var count = item._count;
                if (drawItem != null)
                {
                    count = CommonCode.Ex.max(item._count - drawItem.count, 0);
                }
                remainCount += count;
                // totality is the configured count, with no draws subtracted.
                totality += item._count;
            }
        }
        /// <summary>
        /// 剩余次数
        /// </summary>
        /// <param name="prize"></param>
        /// <returns></returns>
        public int GetRemainCount(RechargeDrawPrizeCfg prize)
        {
            var remainCount = 0;
            var drawItems = GetDrawnItems();
            foreach (var item in prize._items)
            {
                var drawItem = drawItems.Find((var) => { return var.itemId == item._itemId; });
                var count = item._count;
                if (drawItem != null)
                {
                    count = CommonCode.Ex.max(item._count - drawItem.count, 0);
                }
                remainCount += count;
            }
            return remainCount;
        }

        /// <summary>
        /// 获得可以抽取的奖池（动态调整奖池的概率）
        /// </summary>
        /// <returns></returns>
        public List<RechargeDrawPrizeCfg> GetPrizesList()
        {
            var newPrizeList = new List<RechargeDrawPrizeCfg>();
            var drawItems = GetDrawnItems();
            //动态调整奖池的概率
            foreach (var prize in _data._prizeItems)
            {
                foreach (var item in prize._items)
                {
                    var drawItem = drawItems.Find((var) => { return var.itemId == item._itemId; });
                    var itemCount = 0;
                    if (drawItem != null)
                    {
                        itemCount = drawItem.count;

                    }
                    // A pool stays in the list if any of its items still has stock; its weight is
                    // used unchanged, so exhausted pools drop out and the rest share the total.
                    if (item._count > itemCount)
                    {
                        newPrizeList.Add(prize);
                        break;
                    }
                }
            }
            return newPrizeList;
        }

        /// <summary>
        /// 将奖励发放到玩家身上
        /// </summary>
        public Dictionary<RechargeDrawPrizeCfg.PrizeItemCfg, int> GivePrizes(int count)
        {
            // Returns null, granting nothing, when all pools together hold fewer prizes than the
            // draws requested.
            if (GetAllRemainCount() < count)
            {
                return null;
            }
            var prizeList = GetPrizesList();

            var result = new Dictionary<RechargeDrawPrizeCfg.PrizeItemCfg, int>();

            // Builds the cumulative weight table for the pools that still have stock.
            GetRateDic(prizeList, out int totalityRate, out Dictionary<int, RechargeDrawPrizeCfg> dicRate);

            for (var i = 0; i < count; i++)
            {
                var isChange = false;
                // The roll falls in [0, totalityRate); with pool weights 10 and 30 the bounds are
                // 10 and 40, so a roll of 25 selects the second pool.
                var randRate = UnityEngine.Random.Range(0, totalityRate);
                foreach (var item in dicRate)
                {
                    // The first entry whose cumulative bound exceeds the roll chooses the pool.
                    if (randRate < item.Key)
                    {
                        RechargeDrawDataCfg.RechargeDrawPrizeCfg.PrizeItemCfg itemCfg = null;
                        if (item.Value._items.Length == 1)
                        {
                            itemCfg = item.Value._items[0];
                        }
                        else if (item.Value._items.Length > 1)
                        {
                            // RandPrize is given this call's picks so far, so it won't choose an
                            // item those picks have used up.
                            itemCfg = RandPrize(item.Value, result);
                        }
                        if (result.ContainsKey(itemCfg))
                        {
                            result[itemCfg]++;
                        }
                        else
                        {
                            result.Add(itemCfg, 1);
                        }
                        // The pool's stored remaining stock, minus picks made in this call,
                        // decides whether the pool stays in play.
                        var remainCount = GetRemainCount(item.Value);
                        foreach (var preItem in item.Value._items)
                        {
                            if (result.ContainsKey(preItem))
                            {
                                remainCount -= result[preItem];
                            }
                        }
                        if (remainCount > 0)
                        {
                            break;
                        }
                        else
                        {
                            isChange = true;
                            // An emptied pool leaves the list, and the weight table is rebuilt
                            // after this draw, so later rolls can't land on it.
                            prizeList.Remove(item.Value);
                            break;
                        }
                    }
                }
                if (isChange)
                {
                    GetRateDic(prizeList, out totalityRate, out dicRate);
                }
            }
            // Items are granted only after all rolls, one unit at a time, and each unit is
            // recorded as drawn right after it is added.
            foreach (var data in result)
            {
                for (int i = 0; i < data.Value; i++)
                {
                    Game_CompositeItem.AddItem(data.Key._item);
                    this.AddDrawnItem(data.Key._itemId);
                }
            }
            return result;
        }
        /// <summary>
        /// 获得抽取序列
        /// </summary>
        /// <param name="list"></param>
        /// <param name="totalityRate"></param>
        /// <param name="dicRate"></param>
        private void GetRateDic(List<RechargeDrawPrizeCfg> list, out int totalityRate, out Dictionary<int, RechargeDrawPrizeCfg> dicRate)
        {
            // Example: weights 10 and 30 give entries {10: first, 40: second} and a total of 40.
            totalityRate = 0;
            dicRate = new Dictionary<int, RechargeDrawPrizeCfg>();
            foreach (var item in list)
            {
                totalityRate += item._rate;
                dicRate.Add(totalityRate, item);
            }
        }

        /// <summary>
        /// 从多种道具中随机
        /// </summary>
        /// <param name="prizeCfg"></param>
        /// <param name="existsPrize"></param>
        /// <returns></returns>
        private RechargeDrawPrizeCfg.PrizeItemCfg RandPrize(RechargeDrawPrizeCfg prizeCfg, Dictionary<RechargeDrawPrizeCfg.PrizeItemCfg, int> existsPrize)
        {
            // Picks one item from a multi-item pool by item weight, using only items whose
            // configured count, minus stored draws and minus picks pending in existsPrize, is
            // still positive.
            var poolList = new List<RechargeDrawPrizeCfg.PrizeItemCfg>();
            var totalityRate = 0;
            var remainCount = GetRemainCount(prizeCfg);//实时刷新该奖池 的剩余物品数
            var drawItems = GetDrawnItems();
            foreach (var item in prizeCfg._items)
            {
                var drawItem = drawItems.Find((val) => { return val.itemId == item._itemId; });
                var itemCount = item._count;
                if (drawItem != null)
                {
                    itemCount -= drawItem.count;
                }
                if (existsPrize.ContainsKey(item))
                {
                    itemCount -= existsPrize[item];
                }
                // remainCount is the pool's stock before this call's picks, while itemCount also
                // subtracts the pending picks.
                if (itemCount > 0 && remainCount > 0)
                {
                    poolList.Add(item);
                    totalityRate += item._rate;
                }
            }

            // Same weighted roll as the pool choice: item weights 2 and 6 give bounds 2 and 8, so
            // rolls 0 to 1 pick the first item and 2 to 7 the second.
            var randRate = UnityEngine.Random.Range(0, totalityRate);
            var newRate = 0;
            foreach (var item in poolList)
            {
                newRate += item._rate;
                if (randRate < newRate)
                {
                    return item;
                }
            }
            // Returns null when no item was eligible or every eligible weight is 0.
            return null;
        }
    }

    [System.Serializable]
    public class IconData
    {
        /// <summary>
        /// Display data for a prize: icon id and sprite, plus localization keys for the name and
        /// the reward description.
        /// </summary>
        public string _iconId; //商品图标
        public Sprite _icon;

        public string _langName; //名字描述

        public string _langDesc;//奖励描述
    }

    [System.Serializable]
    public class RechargeDrawAniData
    {
        /// <summary>
        /// 中随机奖品时 奖品大小展示的曲线
        /// </summary>
        [UnityEngine.Header("中随机奖品时 奖品大小展示的曲线")]
        public AnimationCurve randPrizeScaleCurve;
        /// <summary>
        /// 中随机奖品时 奖品透明度展示的曲线
        /// </summary>
        [UnityEngine.Header("中随机奖品时 奖品透明度展示的曲线")]
        public AnimationCurve randPrizeAlphaCurve;
        /// <summary>
        /// 开始的初始速度 匀速的速度-随机加速次数 停留的时长（越小越快）
        /// </summary>
        [UnityEngine.Header("最慢速度(开始的初始速度 停留的时间（越小越快）)")]
        public float beginMinSpeed = 1.0f;
        /// <summary>
        /// 结束的速度 匀速的速度-随机加速次数 停留的时长（越小越快）
        /// </summary>
        [UnityEngine.Header("最慢速度(结束的速度 停留的时间（越小越快）)")]
        public float endMinSpeed = 1.0f;
        /// <summary>
        /// 最快的时候（匀速） 停留的时长（越小越快）
        /// </summary>
        [UnityEngine.Header("最快速度(最快的时候（匀速） 停留的时间（越小越快）)")]
        public float maxSpeed = 0.2f;
        /// <summary>
        /// 匀速多久开奖 （由于匀速到减速地会有距离，所以实际数值会大于配置值）
        /// </summary>
        [UnityEngine.Header("匀速多久开奖(由于匀速到减速地会有距离，所以实际数值会大于配置值)")]
        public float speedCutTime = 1.0f;
        /// <summary>
        /// 加速到最快的过程 时间曲线上要用到的格数
        /// </summary>
        [UnityEngine.Header("加速到最快,用到的格数（随机区间）")]
        public int speedUpMinCount = 3;
        /// <summary>
        /// Upper end of the random range whose lower end is speedUpMinCount.
        /// </summary>
        public int speedUpMaxCount = 5;
        /// <summary>
        /// 减速到停下的过程 时间曲线上要用到的格数
        /// </summary>
        [UnityEngine.Header("减速到停下，用到的格数（随机区间）")]
        public int speedCutMinCount = 3;
        /// <summary>
        /// Upper end of the random range whose lower end is speedCutMinCount.
        /// </summary>
        public int speedCutMaxCount = 5;
        [UnityEngine.Header("匀速遇到大奖时停顿的时间")]
        public float stopTime = 0.5f;

        [UnityEngine.Header("中随机奖品时 动画的播放时长")]
        public float randPrizeAniTime = 1f;
    }
}
