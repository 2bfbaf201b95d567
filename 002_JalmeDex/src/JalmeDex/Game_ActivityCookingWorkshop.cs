/*
 * Keeps the saved state of a grid-based reward activity: normal and high hammer counts (stored
 * encoded with a fixed key), the current stage index, a bonus flag that switches stage tables, a
 * 6x6 board of gift cells stored as JSON, the opened cell indexes, per-type prop appearance counts
 * and pack purchase counts. ResetGiftBoxData builds the board for the current stage: goal cells
 * first, then prize cells drawn by weight, then shuffled into cell slots, saved, and the
 * opened-index list is cleared. rwCurGiftBox builds a board on first read when none is saved. Prop
 * cells are attached later through randProp and SetGiftBoxProp, and HasProp and AddPropNum cap how
 * often each prop type appears.
 */
using CommonCode;
using DataNet;
using System;
using System.Collections.Generic;

namespace JalmeDex
{
    [Serializable]
    public class Game_ActivityCookingWorkshop : Game_Activity
    {
        public CookingWorkshopPrizeCfg[] _prizePool;
        public CookingWorkshopPropsCfg[] _propPool;
        public CookingWorkshopCfg[] _cfgs;
        public CookingWorkshopCfg[] _bonusCfgs;

        public enum eCookingWorkshopPropType
        {
            crossShaped,        //十字形
            transverseLine,     //横线
        }

        public WH _wh = new WH() { x = 6, y = 6 };
        public WH _whBigHammer = new WH() { x = 3, y = 3 };
        private const int _secKey_s = 4273;

        protected string _keyTicket = "ticket";
        protected string _keyHighTicket = "highTicket";
        protected string _keyCurIndex = "curIndex";
        protected string _keyGiftBox = "giftBox";
        protected string _keyGiftBoxOpenIndex = "giftBoxOpenIndex";
        protected string _keyPropsAppearList = "propsAppearList";
        protected string _keyBuyCount = "buyCount";
        protected string _keyIsShowAD = "isShowAD";
        protected string _keyIsBonus = "isBonus";


        public Game_ActivityCookingWorkshop()
        {
            _saveKey = "_key_CookingWorkshop";
        }

        /// <summary>
        /// The bonus flag picks which stage table rwCurIndex indexes into, so flipping IsBonus
        /// changes the meaning of the saved index.
        /// </summary>
        public CookingWorkshopCfg[] rCurCfg => IsBonus ? _bonusCfgs : _cfgs;

        public int rwTicket
        {
            get
            {
                // The default is passed already encoded, so a missing entry decodes to 0.
                return Sec_Bit.decode(Game_SaveLoad.GetActivitiesData(_saveKey, _keyTicket, Sec_Bit.encode(0, _secKey_s)), _secKey_s);
            }
            set
            {
                // The old value is read before the write so that the log line can report old
                // value, delta and new value; the new value is read back through the getter after
                // saving.
                var old = rwTicket;
                var add = value - old;
                Game_SaveLoad.SetActivitiesData(_saveKey, _keyTicket, Sec_Bit.encode(value, _secKey_s));
                Ex_DataNetOp.SendGameLog(LogTag.Resource
                  , $"普通锤子"
                  , $"老:{old},变量:{add},新:{rwTicket}"
                  );
            }
        }

        public int rwHighTicket
        {
            get
            {
                return Sec_Bit.decode(Game_SaveLoad.GetActivitiesData(_saveKey, _keyHighTicket, Sec_Bit.encode(0, _secKey_s)), _secKey_s);
            }
            set
            {
                var old = rwHighTicket;
                var add = value - old;
                
                Game_SaveLoad.SetActivitiesData(_saveKey, _keyHighTicket, Sec_Bit.encode(value, _secKey_s));
                Ex_DataNetOp.SendGameLog(LogTag.Resource
                  , $"高级锤子"
                  , $"老:{old},变量:{add},新:{rwHighTicket}");
            }
        }
        public void AddTicket(bool isHigh,int num)
        {
            // The += goes through the getter and setter, so every addition is saved and logged as
            // one resource change.
            if (isHigh)
                rwHighTicket += num;
            else
                rwTicket += num;
        }

        public int rwCurIndex
        {
            get
            {
                return Game_SaveLoad.GetActivitiesData(_saveKey, _keyCurIndex, 0);
            }
            set
            {
                Game_SaveLoad.SetActivitiesData(_saveKey, _keyCurIndex, value);
            }
        }

        public bool IsBonus
        {
            get => Game_SaveLoad.GetActivitiesData(_saveKey, _keyIsBonus, false);
            set => Game_SaveLoad.SetActivitiesData(_saveKey, _keyIsBonus, value);
        }

        public GiftBoxData[] rwCurGiftBox
        {
            get
            {
                // When nothing is saved yet a fresh board is generated, which also writes it to
                // the save.
                var strData = Game_SaveLoad.GetActivitiesData(_saveKey, _keyGiftBox, string.Empty);
                GiftBoxData[] giftBoxDatas = null;
                if (Ex.isNull(strData))
                    giftBoxDatas = ResetGiftBoxData();
                else
                    giftBoxDatas = JsonRW.loadStr<GiftBoxData[]>(strData, false);
                return giftBoxDatas;
            }
        }

        public void SetGiftBoxProp(int index,GiftData propData)
        {
            var datas = rwCurGiftBox;
            // The board is read (possibly generated) and then fully rewritten; index must be a
            // valid cell position in that array.
            datas[index]._propData = propData;
            Game_SaveLoad.SetActivitiesData(_saveKey, _keyGiftBox, JsonRW.saveStr(datas, false, -1));
        }

        public GiftBoxData[] ResetGiftBoxData()
        {
            var curCfg = rCurCfg;
            // Past the last stage no new board is generated: the saved board is returned
            // unchanged, or an empty array when none exists.
            if (rwCurIndex >= curCfg.Length)
            {
                var savedData = Game_SaveLoad.GetActivitiesData(_saveKey, _keyGiftBox, string.Empty);
                return Ex.isNull(savedData) ? new GiftBoxData[0] : JsonRW.loadStr<GiftBoxData[]>(savedData, false);
            }

            List<GiftData> giftDatas = new List<GiftData>();
            int goalIconIndex = 0;
            // Goal icons continue from earlier stages: each earlier stage adds its goal count,
            // capped at _uiGoalNum. Example with _uiGoalNum 3 and stage goals [2, 5]: at stage 1
            // the offset is min(2, 3) = 2.
            for (int i = 0; i < rwCurIndex; i++)
            {
                goalIconIndex += curCfg[i]._goals.min(GActivity_CookingWorkshop.instance._uiGoalNum);
            }
            var curGiftboxCfg = curCfg[rwCurIndex];
            for (int i = 0; i < curGiftboxCfg._goals; i++)
            {
                var giftData = new GiftData();
                giftData._type = eGiftBoxType.goal;

                // The first _uiGoalNum goals get consecutive icons; the rest repeat one of those
                // at random. Continuing the example with 4 icons: ids 2, 3, 0, then two more
                // picked from 2, 3, 0.
                if (i < GActivity_CookingWorkshop.instance._uiGoalNum)
                    giftData._id = (goalIconIndex + i) % GActivity_CookingWorkshop.instance._goalIcons.Count;
                else
                    giftData._id = (goalIconIndex + UnityEngine.Random.Range(0, GActivity_CookingWorkshop.instance._uiGoalNum)) % GActivity_CookingWorkshop.instance._goalIcons.Count;
                giftDatas.Add(giftData);
            }

            List<GiftData> cross = new List<GiftData>();
            int totalRate = 0;
            // The pool is deep-cloned so that decrementing _num and removing entries only affects
            // this board, not the configuration.
            var prizePool = new List<CookingWorkshopPrizeCfg>(_prizePool.deepClone());
            for (int i = 0; i < prizePool.Count; i++)
            {
                totalRate += prizePool[i]._rate;
            }

            // Every cell not taken by a goal gets a prize, so a stage's _goals fills that many of
            // the 36 cells.
            for (int i = giftDatas.Count; i < _wh.x * _wh.y; i++)
            {
                // Weighted pick: the roll is subtracted by each entry's weight in turn, and the
                // entry where the remainder reaches the threshold is taken.
                var rate = UnityEngine.Random.Range(0, totalRate);
                for (int j = 0; j < prizePool.Count; j++)
                {
                    rate -= prizePool[j]._rate;
                    if (rate <= 1)
                    {
                        var data = new GiftData() { _type = eGiftBoxType.prize, _id = prizePool[j]._prizeId };
                        giftDatas.Add(data);
                        prizePool[j]._num--;
                        // An entry whose copies run out is dropped and its weight removed from the
                        // total, so later rolls only cover what remains.
                        if (prizePool[j]._num <= 0)
                        {
                            totalRate -= prizePool[j]._rate;
                            prizePool.RemoveAt(j);
                        }
                            break;
                    }
                }
            }

            var giftBoxDatas = new List<GiftBoxData>();
            for (int i = 0; i < _wh.x * _wh.y; i++)
            {
                var giftBoxData = new GiftBoxData();
                giftBoxData._index = i;
                // Drawing a random remaining gift for each cell in order and removing it shuffles
                // goals and prizes across the grid.
                giftBoxData._giftData = giftDatas.randGet();
                giftDatas.Remove(giftBoxData._giftData);
                giftBoxDatas.Add(giftBoxData);
            }

            var list = giftBoxDatas.deepClone();
            for (int i=0;i< cross.Count;)
            {
                if (list.Count <= 0)
                {
                    break;
                }
                var idx = list.randGet();
                list.Remove(idx);
                giftBoxDatas[idx._index]._propData = cross[i];
                cross.RemoveAt(i);
            }

            var data_save = giftBoxDatas.ToArray();
            Game_SaveLoad.SetActivitiesData(_saveKey, _keyGiftBox, JsonRW.saveStr(data_save, false, -1));

            // A new board starts with no cells opened.
            Game_SaveLoad.ClearActivityData(_saveKey, _keyGiftBoxOpenIndex);
            return data_save;
        }

        public Dictionary<string,int> GetPropNumDic()
        {
            var strData = Game_SaveLoad.GetActivitiesData(_saveKey, _keyPropsAppearList, string.Empty);
            Dictionary<string, int> dic = new Dictionary<string, int>();
            // A missing or unreadable entry yields an empty dictionary; keys are the enum names
            // from ToString.
            if (Ex.isNotNull(strData))
            {
                var s = JsonRW.loadStr<Dictionary<string, int>>(strData, false);
                if (s != null)
                    dic = s;
            }
            return dic;
        }

        public void AddPropNum(eCookingWorkshopPropType type)
        {
            var dic = GetPropNumDic();
            if (!dic.ContainsKey(type.ToString()))
                dic.Add(type.ToString(), 0);
            // Each call records one appearance of that prop type.
            dic[type.ToString()]++;
            Game_SaveLoad.SetActivitiesData(_saveKey, _keyPropsAppearList, JsonRW.saveStr(dic, false, -1));
        }

        public bool HasProp(eCookingWorkshopPropType type)
        {
            var dic = GetPropNumDic();
            var cfg = _propPool.find(val => val._type == type);
            if (cfg == null)
                return false;

            // A type is available only while it has a config entry and its recorded count is below
            // that entry's _num. Example: _num 1, after one AddPropNum the type is no longer
            // available.
            if (dic.ContainsKey(type.ToString()) && dic[type.ToString()] >= cfg._num)
                return false;
            return true;
        }

        public GiftData randProp(out eCookingWorkshopPropType propType)
        {
            propType = eCookingWorkshopPropType.crossShaped;
            var pool = _propPool;
            // Entries are tried in configuration order with an independent roll each, so earlier
            // entries take precedence. Random.Range(0, 100) gives 0 to 99, so _rate 30 succeeds on
            // 30 of 100 values.
            foreach (var t in pool)
            {
                if (!HasProp(t._type))
                    continue;

                var rate = UnityEngine.Random.Range(0, 100);

                if (t._rate > rate)
                {
                    var giftData = new GiftData();
                    giftData._type = eGiftBoxType.prop;
                    giftData._id = t._propId;
                    propType = t._type;
                    // Picking a prop does not record an appearance; counts change only through
                    // AddPropNum.
                    return giftData;
                }
            }

            // When no prop is chosen, propType keeps the crossShaped default, so callers should
            // check for null rather than the out value.
            return null;
        }

        public List<int> rwGiftBoxOpenIndex
        {
            get
            {
                // The getter returns a new list each time; changes only persist when the list is
                // assigned back through the setter.
                var strData = Game_SaveLoad.GetActivitiesData(_saveKey, _keyGiftBoxOpenIndex, string.Empty);
                if (Ex.isNull(strData))
                    return new List<int>();
                int[] data = JsonRW.loadStr<int[]>(strData, false);
                if (data == null)
                    return new List<int>();
                return new List<int>(data);
            }
            set
            {
                Game_SaveLoad.SetActivitiesData(_saveKey, _keyGiftBoxOpenIndex, JsonRW.saveStr(value.ToArray(), false, -1));
            }
        }

        public int GetBuyCount(int packIndex)
        {
            var data = Game_SaveLoad.GetActivitiesData(_saveKey, _keyBuyCount, string.Empty);
            // Counts are keyed by the pack index as a string.
            var hash = GetHash(data);
            if (!hash.ContainsKey(packIndex.ToString()))
                return 0;
            return (int)hash[packIndex.ToString()];
        }

        public void AddBuyCount(int packIndex, int addCount = 1)
        {
            var data = Game_SaveLoad.GetActivitiesData<string>(_saveKey, _keyBuyCount, string.Empty);
            var hash = GetHash(data);
            int buyCount = 0;
            if (hash.ContainsKey(packIndex.ToString()))
            {
                buyCount = (int)hash[packIndex.ToString()];
            }
            buyCount += addCount;
            // The stored count is clamped at zero. Example: count 1 with addCount -3 stores 0.
            hash[packIndex.ToString()] = buyCount.max(0);
            Game_SaveLoad.SetActivitiesData(_saveKey, _keyBuyCount, JsonRW.saveStr(hash, false, -1));
        }

        public bool rwIsShowAD
        {
            get
            {
                // The flag defaults to true when unset and is only reported while the activity is
                // running.
                return Game_SaveLoad.GetActivitiesData(_saveKey, _keyIsShowAD, true)
                    && rIsStartingActivity;
            }
            set
            {
                Game_SaveLoad.SetActivitiesData(_saveKey, _keyIsShowAD, false);
            }
        }

        public override void CheckRefreshData()
        {
            if (rIsStartingActivity)
                CheckActivityRefresh(_keyLastTime, 1, ClearTaskData);
        }

        public void ClearTaskData()
        {
            // Clearing the flag lets the getter fall back to its true default, and the
            // last-refresh time is set to server time so the next period starts now.
            Game_SaveLoad.ClearActivityData(_saveKey, _keyIsShowAD);
            SetActivityLastTime(_keyLastTime, Game_SaveLoad.rTimeOnServer);
        }

        public bool rIsOpen(int index)
        {
            return rwGiftBoxOpenIndex.FindIndex(val => val == index) >= 0;
        }

        public void AddGiftBoxOpen(int index)
        {
            // The index is added only once, so opening a cell twice leaves a single entry.
            var datas = rwGiftBoxOpenIndex;
            if (!datas.Contains(index))
                datas.Add(index);
            rwGiftBoxOpenIndex = datas;
        }

        [Serializable]
        public class CookingWorkshopCfg
        {
            /// <summary>
            /// Number of goal cells placed on the board for this stage.
            /// </summary>
            public int _goals;
            public CompositeItemData _bigPrize;
        }

        [Serializable]
        public class CookingWorkshopPrizeCfg
        {
            public int _prizeId;
            public CompositeItemData _item;
            /// <summary>
            /// Relative weight in the prize draw; _num is how many copies one board may contain.
            /// </summary>
            public int _rate;
            public int _num = 1;
        }

        [Serializable]
        public class CookingWorkshopPropsCfg
        {
            public int _propId;
            public eCookingWorkshopPropType _type;
            /// <summary>
            /// Chance out of 100 per roll in randProp; _num is the appearance cap checked by
            /// HasProp.
            /// </summary>
            public int _rate;
            public int _num = 1;
        }

        public enum eGiftBoxType
        {
            prop,
            goal,
            prize,
        }

        [Serializable]
        public class GiftData
        {
            public eGiftBoxType _type;
            public int _id;
        }

        [Serializable]
        public class GiftBoxData
        {
            /// <summary>
            /// Cell position on the board, from 0 to x * y - 1.
            /// </summary>
            public int _index;
            public GiftData _giftData;
            /// <summary>
            /// Optional prop attached to the cell on top of its gift, set through SetGiftBoxProp.
            /// </summary>
            public GiftData _propData;
        }

        [Serializable]
        public class WH
        {
            public int x;
            public int y;
        }
    }
}
