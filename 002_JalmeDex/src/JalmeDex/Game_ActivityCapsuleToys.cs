/*
 * Capsule machine for a festival. Normal and high ticket balances are stored encoded through
 * Sec_Bit, and every change is reported to the game log. GetResultData draws prizes by weighted
 * random choice from the pools a ticket kind may use; it skips prizes whose saved draw count, plus
 * draws already picked in the same batch, has reached their stock. Per-prize draw counts, per-pack
 * purchase counts and a flag for the ad prompt are kept as JSON under the save key. While the
 * activity runs, CheckRefreshData clears the ad flag once per day, counted from the start time.
 */
using System.Collections.Generic;
using System;
using CommonCode;
using DataNet;

namespace JalmeDex
{
    /// <summary>
    /// 节日扭蛋机
    /// </summary>
    [Serializable]
    public class Game_ActivityCapsuleToys : Game_Activity
    {
        
        public TicketJackpot            _ticketJackpot;                 // 扭蛋机奖池数据
        public JackpotDataCfg[]         _jackpotDataCfgs;               // 扭蛋机奖池数据

        /// <summary>
        /// The key passed to Sec_Bit for both balances; encoding and decoding must use the same key
        /// for saved values to read back correctly.
        /// </summary>
        private const int               _secKey_s = 4273;               // 扭蛋币秘密数
        protected string                _keyluckDrawCount = "luckDrawCount";//扭蛋机抽取奖池的次数
        protected string                _keyTicket = "ticket";          //扭蛋币
        protected string                _keyHighTicket = "highTicket";  //高级扭蛋币
        protected string                _keyIsShowAD = "isShowAD";      //是否显示广告界面
        protected string                _keyBuyCount = "buyCount";      //购买个数

        public Game_ActivityCapsuleToys() {
            _saveKey = "_key_CapsuleToysActivity";
        }

        #region 读写
        public int rwTicket {
            // Missing data falls back to an encoded 0, so a new save reads 0 tickets.
            get { return Sec_Bit.decode(Game_SaveLoad.GetActivitiesData(_saveKey, _keyTicket, Sec_Bit.encode(0, _secKey_s)), _secKey_s); }
            set {
                // The old value is read before the write, so the log records the old value, the
                // change and the newly read value.
                int oldValue = rwTicket;
                int changeValue = value - oldValue;
                Game_SaveLoad.SetActivitiesData(_saveKey, _keyTicket, Sec_Bit.encode(value, _secKey_s));
                Ex_DataNetOp.SendGameLog(LogTag.Resource, "普通扭蛋币", string.Format("old:{0},change:{1},new:{2}", oldValue, changeValue, rwTicket));
            }
        }

        public int rwHighTicket {
            get { return Sec_Bit.decode(Game_SaveLoad.GetActivitiesData(_saveKey, _keyHighTicket, Sec_Bit.encode(0, _secKey_s)), _secKey_s); }
            set {
                int oldValue = rwHighTicket;
                int changeValue = value - oldValue;
                Game_SaveLoad.SetActivitiesData(_saveKey, _keyHighTicket, Sec_Bit.encode(value, _secKey_s));
                Ex_DataNetOp.SendGameLog(LogTag.Resource, "高级扭蛋币", string.Format("old:{0},change:{1},new:{2}",oldValue,changeValue, rwHighTicket));
            }
        }

        /// <summary>
        /// A negative num subtracts through the same setter, so spending is logged too.
        /// </summary>
        public void AddTicket(bool isHigh, int num) {
            if (isHigh) {
                rwHighTicket += num;
            }
            else {
                rwTicket += num;
            }
        }

        /// <summary>
        /// 增加转盘结果消耗库存
        /// </summary>
        public void AddConsumptionStock(int luckyDrawId, int count = 1) {
            // Counts live in one JSON object keyed by the prize id as a string.
            string old = Game_SaveLoad.GetActivitiesData(_saveKey, _keyluckDrawCount, string.Empty);
            var hash = GetHash(old);
            int needCount = 0;
            if (hash.ContainsKey(luckyDrawId.ToString())) {
                needCount = (int)hash[luckyDrawId.ToString()];
            }

            // A negative count is raised to 0, so this method never lowers the saved count.
            needCount += count.max(0);
            hash[luckyDrawId.ToString()] = needCount;
            Game_SaveLoad.SetActivitiesData(_saveKey, _keyluckDrawCount, JsonRW.saveStr(hash, false));
        }

        /// <summary>
        /// 获取转盘结果消耗库存
        /// </summary>
        public int GetConsumptionStock(int luckyDrawId) {
            string old = Game_SaveLoad.GetActivitiesData(_saveKey, _keyluckDrawCount, string.Empty);
            var hash = GetHash(old);
            int needCount = 0;
            // An unknown id has consumed nothing.
            if (!hash.ContainsKey(luckyDrawId.ToString())) {
                return needCount;
            }
            return (int)hash[luckyDrawId.ToString()];
        }

        /// <summary>
        /// 获取抽奖数据
        /// </summary>
        public List<ResultData> GetResultData(int count, bool isHigh) {
            List<ResultData> result = new List<ResultData>();
            //抽取count次结果
            for (int i = 0; i < count; i++) {
                // The pool is rebuilt for every draw, so stock limits see prizes already picked
                // earlier in this batch.
                var tickets = isHigh ? _ticketJackpot.rHighTicket : _ticketJackpot.rTicket;
                int totalRate = 0;
                Dictionary<ResultData, int> nowData = new Dictionary<ResultData, int>();
                //对应产出抽取该类型产出物品
                for (int j = 0; j < _jackpotDataCfgs.Length; j++) {
                    // Only pools whose type appears in the list for this ticket kind take part.
                    if (tickets.findIndex(val => val == _jackpotDataCfgs[j].rType) >= 0) {
                        var type = _jackpotDataCfgs[j].rType;
                        //随机个数内该类型数量是否符合库存限制
                        for (int k = 0; k < _jackpotDataCfgs[j]._data.Length; k++) {
                            var data = _jackpotDataCfgs[j]._data[k];
                            //result里同id物品
                            var sameIdData = (result.FindAll((val) => { return val.data._luckyDrawId == data._luckyDrawId; }));
                            int sameIdNum = sameIdData == null ? 0 : sameIdData.Count;
                            //符合抽取条件
                            if (data._stockCount < 0 || GActivity_CapsuleToysConfig.rInfo.GetConsumptionStock(data._luckyDrawId) + sameIdNum  < data._stockCount) {
                                // Each eligible prize stores the running total of rates as its
                                // upper bound. Example: rates 50, 30 and 20 give bounds 50, 80 and
                                // 100.
                                totalRate = totalRate + data._rate;
                                ResultData resultData = new ResultData();
                                resultData.type = type;
                                resultData.data = data;
                                nowData.Add(resultData, totalRate);
                            }
                        }
                    }
                }
                // The integer overload of UnityEngine.Random.Range excludes the maximum, so the
                // roll lies in 0..totalRate-1. A roll of 65 against bounds 50, 80 and 100 selects
                // the second prize.
                int randomNum = UnityEngine.Random.Range(0, totalRate);
                foreach (var item in nowData) {
                    // Takes the first entry whose bound exceeds the roll. With no eligible prize
                    // the dictionary is empty and this draw adds nothing, so the result can hold
                    // fewer than count items.
                    if (item.Value > randomNum && item.Key != null) {
                        result.Add(item.Key);
                        break;
                    }
                }
            }

            return result;
        }

        public bool rwIsShowAD {
            // Defaults to true, and reads false whenever the activity is not running.
            get => Game_SaveLoad.GetActivitiesData(_saveKey, _keyIsShowAD, true) && this.rIsStartingActivity;
            // Any assignment stores false; only ClearTaskData, by removing the key, brings back
            // the true default.
            set => Game_SaveLoad.SetActivitiesData(_saveKey, _keyIsShowAD, false);
        }

        /// <summary>
        /// 获得购买次数
        /// </summary>
        public int GetBuyCount(int packIndex) {
            string old = Game_SaveLoad.GetActivitiesData(_saveKey, _keyBuyCount, string.Empty);
            var hash = GetHash(old);
            if (!hash.ContainsKey(packIndex.ToString())) {
                return 0;
            }
            return (int)hash[packIndex.ToString()];
        }

        public void AddBuyCount(int packIndex, int addCount = 1) {
            string old = Game_SaveLoad.GetActivitiesData(_saveKey, _keyBuyCount, string.Empty);
            var hash = GetHash(old);
            int count = 0;
            if (hash.ContainsKey(packIndex.ToString())) {
                count = (int)hash[packIndex.ToString()];
            }

            count += addCount;
            // The saved total is clamped at 0, so a negative addCount can lower it but not below
            // zero.
            hash[packIndex.ToString()] = count.max(0);
            Game_SaveLoad.SetActivitiesData(_saveKey, _keyBuyCount, JsonRW.saveStr(hash, false));
        }


        #endregion

        #region 写
        public override void CheckRefreshData() {
            if (rIsStartingActivity)
            {
                // Uses a one-day period anchored at _startTime; ClearTaskData stamps the refresh
                // time, which moves the next boundary forward.
                CheckActivityRefresh(_keyLastTime, 1, ClearTaskData);
            }
        }

        /// <summary>
        /// 清理任务数据
        /// </summary>
        public void ClearTaskData() {
            // Removing the key restores the default true for rwIsShowAD.
            Game_SaveLoad.ClearActivityData(_saveKey, _keyIsShowAD);        //第一次进入活动界面汇报消息
            // Without this stamp the last refresh would stay on or before the start day, and every
            // check would clear again.
            SetActivityLastTime(_keyLastTime, Game_SaveLoad.rTimeOnServer);
        }

        #endregion

        #region 数据
        [Serializable]
        public class JackpotDataCfg {
            public string                   _type;
            public LuckyDrawDataCfg[]       _data;

            public LuckyDrawType rType {
                // Parses the config string so it can be compared with the ticket lists in
                // GetResultData.
                get => _type.toEnum<LuckyDrawType>();
            }
        }

        [Serializable]
        public class LuckyDrawDataCfg {
            public int                      _luckyDrawId;      //抽取幸运奖id
            /// <summary>
            /// A negative value means no stock limit in GetResultData.
            /// </summary>
            public int                      _stockCount;       //库存次数
            /// <summary>
            /// A relative weight; a prize's chance is its weight over the sum of the eligible
            /// weights.
            /// </summary>
            public int                      _rate;      //概率
            public CompositeItemData        _item;             //物品
        }


        /// <summary>
        /// 奖池票据类型
        /// </summary>
        [Serializable]
        public class TicketJackpot {
            public string[]                 _ticket;
            public string[]                 _highTicket;

            /// <summary>
            /// Builds a new array on every read; GetResultData reads it once per draw.
            /// </summary>
            public LuckyDrawType[] rTicket {
                get { 
                    LuckyDrawType[] num = new LuckyDrawType[_ticket.Length];
                    for (int i = 0; i < _ticket.Length; i++) {
                        num[i] = _ticket[i].toEnum<LuckyDrawType>();
                    }
                    return num;
                }
            }

            public LuckyDrawType[] rHighTicket {
                get {
                    LuckyDrawType[] num = new LuckyDrawType[_highTicket.Length];
                    for (int i = 0; i < _highTicket.Length; i++) {
                        num[i] = _highTicket[i].toEnum<LuckyDrawType>();
                    }
                    return num;
                }
            }
        }

        /// <summary>
        /// 結果
        /// </summary>
        public class ResultData {
            public LuckyDrawType            type;
            public LuckyDrawDataCfg         data;
        }


        //扭蛋统计type
        [Serializable]
        public enum LuckyDrawType {
            worst,  // 次数不合法
            little, // 小奖
            middle, // 中奖
            big,    // 大奖
        }
        #endregion
    }
}
