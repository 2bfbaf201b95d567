/*
 * Serializable endless-mode save records. SCEndlessEntity holds a daily buy-money counter and one
 * SCEndlessDifModeEntity per difficulty. Each of those keeps seed, money, floor records, the
 * per-floor affix list, bag, shop stock and last battle progress. Helpers find items by index with
 * linear scans, keep the bag free of empty entries, count affix stacks below a floor, and reset
 * state on death or after settlement.
 */
using System;
using System.Collections.Generic;
using CommonCode;
using JalmeDex;
using UnityEngine;

namespace SCompet {

    /// <summary>rogulike模式下赛季的存储数据</summary>
    [Serializable]
    public class SCEndlessEntity {


        public string lastBuyMoneyTime;
        public int    buyMoneyCount;

        public int GetTodayBuyMoneyCount() {
            var dataTimeNow  = JalmeDex.Game_SaveLoad.rDateNow;
            // An empty or unparsable date yields a zero date, which fails the same-day test. A
            // count saved on an earlier day also reads as 0 but is not reset.
            var dataTimeLast = Season2.DateUtil.ParseDateTimeOrZero(lastBuyMoneyTime);
            if (!Season2.DateUtil.IsSameDay(dataTimeNow, dataTimeLast)) {
                return 0;
            }

            return buyMoneyCount;
        }

        /// <summary>每个难度模式各自的存储数据</summary>
        public SCEndlessDifModeEntity normal = new SCEndlessDifModeEntity();
        public SCEndlessDifModeEntity hard = new SCEndlessDifModeEntity();

        public void Clear() {
            normal = new SCEndlessDifModeEntity();
            hard   = new SCEndlessDifModeEntity();
        }

        public SCEndlessDifModeEntity GetDifModeData(SCDifficultyMode difMode) {
            // Any mode other than Normal maps to hard.
            if (difMode == SCDifficultyMode.Normal) {
                return normal;
            }

            return hard;
        }
    }

    [Serializable]
    public class SCEndlessBagItem {

        public int    index;
        public DInt   count = 0;
    }

    [Serializable]
    public class SCShopItemEntity {
        public int index;

        /// <summary>剩余多少个购买次数</summary>
        public int leftCount;
    }

    /// <summary>单个难度模式下的store</summary>
    [Serializable]
    public class SCEndlessDifModeEntity {
        public int   seed;
        public DInt  money;
        public DInt  floor;
        public DInt  maxFloorRecord;
        public DInt  rewardFloor;

        public List<int> floorAffixes    = new List<int>();
        public List<SCEndlessBagItem> bag = new List<SCEndlessBagItem>();
        
        public List<SCShopItemEntity> shop = new List<SCShopItemEntity>();

        /// <summary>下一关死亡，弄个标记，让isdie无效</summary>
        public bool willDie;

        /// <summary>
        /// Excluded from serialization, so it is never persisted.
        /// </summary>
        [NonSerialized]
        public List<string> floorAffixTags = new List<string>();

        public float lastProgress;

        public void CheckBag() {

        }

        public int GetBagItemCount(int itemIndex) {
            foreach (var item in bag) {
                if (item.index == itemIndex) {
                    return (int)item.count;
                }
            }
            return 0;
        }

        /// <summary>
        /// Both lookups return 0 when no entry has the index.
        /// </summary>
        public int GetShopLeftCount(int itemIndex) {
            foreach (var item in shop) {
                if (item.index == itemIndex) {
                    return item.leftCount;
                }
            }
            return 0;
        }

        /// <summary>
        /// Only adds to an existing entry, stopping at the first match. An index with no entry is
        /// left unchanged.
        /// </summary>
        public void AddShopItem(int itemIndex, int count) {
            foreach (var item in shop) {
                if (item.index == itemIndex) {
                    item.leftCount += count;
                    break;
                }
            }
        }

        public void ClearInvalidItem() {
            // Walking backwards keeps RemoveAt from shifting entries not yet checked. Entries are
            // dropped when their index is past the configured shop items or their count is zero or
            // less.
            for (int i = bag.Count - 1; i >= 0; i--) {
                var bagItem = bag[i];
                if (bagItem.index >= SingletonConfig<SCEndlessConfig>.instance.shopSet.items.Count || bagItem.count <= 0) {
                    bag.RemoveAt(i);
                }
            }
        }

        public void AddBagItem(int itemIndex, int count) {
            SCEndlessBagItem itemDomain = null;
            foreach (var item in bag) {
                if (item.index == itemIndex) {
                    itemDomain = item;
                    break;
                }
            }

            if (itemDomain == null) {
                itemDomain = new SCEndlessBagItem();
                itemDomain.index = itemIndex;
                bag.Add(itemDomain);
            }

            // count may be negative. An entry at or below zero afterwards is removed, e.g. 2 plus
            // -2.
            itemDomain.count += count;

            if (itemDomain.count <= 0) {
                bag.Remove(itemDomain);
            }
        }

        /// <summary>
        /// Counts floors below nowFloor that hold this global index, skipping floors past the
        /// list's end. With [5, 5, 7] and nowFloor 4, index 5 gives 2. The -1 of a removed affix
        /// and any negative index give 0.
        /// </summary>
        public int GetAffixMul(int index, int nowFloor) {
            if (index < 0) {
                return 0;
            }
            int getCount = 0;
            for (int i = 0; i < nowFloor; i++) {
                if (i < floorAffixes.Count && floorAffixes[i] == index) {
                    getCount++;
                }
            }

            return getCount;
        }

        public void ClearForDie(float leftMoneyMul) {
            seed = 0;
            // Keeps the given fraction of money, truncated: 150 with 0.5 leaves 75.
            money = (int)(money * leftMoneyMul);
            floor = 0;
            lastProgress = 0;
            floorAffixes.Clear();
            willDie = false;
            bag.Clear();

            bag.Clear();
            shop.Clear();
        }

        /// <summary>完成结算后调用，及玩家要重新开始了</summary>
        public void ClearForFinish() {
            // Unlike ClearForDie, this keeps money, seed, floor, records and progress.
            floorAffixes.Clear();
            bag.Clear();
            bag.Clear();
            shop.Clear();
        }
    }
}
