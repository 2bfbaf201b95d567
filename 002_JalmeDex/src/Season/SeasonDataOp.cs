/*
 * Keeps the season's save data for the current save slot: inventory counts, timers, book and
 * progress entries, season records, and other player records. It also keeps an in-memory table of
 * flags shared by all slots, and a rank cache stored in PlayerPrefs. Every slot-bound read and
 * write goes through Inst and a group key made by appending Game_SaveLoad.rwNetSaveSlot to a fixed
 * prefix, so changing the slot changes which group is touched. Season records ("s1_" keys) sit
 * inside the book group, so clearing the book group clears them too. Most timer keys hold seconds
 * as strings, but "S1Time" holds server ticks. Most writers call Game_SaveLoad.save right after
 * the change unless needSave is false.
 */
using System.Collections;
using System.Collections.Generic;
using CommonCode;
using Season1;
using JalmeDex;
using UnityEngine;

namespace Season
{
    public static class SeasonDataOp
    {
        /// <summary>
        /// The single cached save component; it stays null until Inst is first read.
        /// </summary>
        private static SeasonSaveData _inst;

        /// <summary>
        /// Group prefixes; each is combined with the current save slot number by the _curKey_
        /// properties below, so "S1Item" in slot 2 becomes "S1Item2".
        /// </summary>
        private static string _key_s1Item = "S1Item";
        private static string _key_s1Timer = "S1Timer";
        private static string _key_s1Book = "S1Book";
        private static string _key_s1Other = "S1Other";

        public const string _season1_CG = "_season1_CG";
        public const string _guide_s1_uncle = "_guide_s1_uncle";
        public const string _guide_s1_catalogue = "_guide_s1_catalogue";

        /// <summary>
        /// Creates the component on first use: it instantiates the "SaveData_S1" prefab, keeps it
        /// across scene loads with DontDestroyOnLoad, and caches its SeasonSaveData. Unity's
        /// overloaded null check also treats a destroyed object as null, so a destroyed instance is
        /// rebuilt on the next read.
        /// </summary>
        static private SeasonSaveData Inst
        {
            get
            {
                if (_inst == null)
                {
                    //仅提供一个实例
                    CommonCode.Ex.log("新创建赛季数据实列", Color.red);
                    GameObject perf = GameObject.Instantiate(CommonCode.ResLoader.Load<GameObject>("SaveData_S1"));
                    perf.name = "SaveData_S1";
                    GameObject.DontDestroyOnLoad(perf);
                    _inst = perf.GetComponent<SeasonSaveData>();
                }
                return _inst;
            }
        }


        static private string _curKey_s1Item
        {
            get
            {
                return _key_s1Item + Game_SaveLoad.rwNetSaveSlot;
            }
        }

        static private string _curKey_s1Timer
        {
            get
            {
                return _key_s1Timer + Game_SaveLoad.rwNetSaveSlot;
            }
        }

        /// <summary>
        /// 是否在页面上显示【上限】标记
        /// </summary>
        public static bool _isShowMaxHint = true;

        static private string _curKey_s1Book
        {
            get
            {
                return _key_s1Book + Game_SaveLoad.rwNetSaveSlot;
            }
        }

        static private string _curKey_s1Other
        {
            get
            {
                return _key_s1Other + Game_SaveLoad.rwNetSaveSlot;
            }
        }


        #region 清除数据相关
        /// <summary>
        /// 清除指定插槽中赛季的缓存数据
        /// </summary>
        /// <param name="slotIndex"></param>
        public static void clearSeasonData(int slotIndex)
        {
            // Unlike the other members, this takes an explicit slot index instead of using the
            // current slot.
            Inst.clearData(slotIndex);
        }

        /// <summary>
        /// 重设赛季中【重设时需要重设】的数据
        /// 1. 自动保存一次
        /// </summary>
        public static void resetSeasonData()
        {
            // Drops the whole book and timer groups of the current slot, which includes every
            // "s1_" record and the "S1Time" countdown. The item and other groups are kept, and
            // then the game is saved.
            Inst.delData(_curKey_s1Book);
            Inst.delData(_curKey_s1Timer);
            Game_SaveLoad.save();
        }
        #endregion

        /// <summary>
        /// 保存当前缓存的赛季数据到本地
        /// </summary>
        /// <returns>成功则返回JSON数据字符串，失败则返回空串</returns>
        public static string saveSeasonData()
        {
            return Inst.save();
        }

        /// <summary>
        /// 获取赛季数据的JSON字符串
        /// </summary>
        /// <returns></returns>
        public static string GetJsonData()
        {
            return Inst.GetJsonData();
        }

        /// <summary>
        /// 从本地读取赛季数据
        /// </summary>
        public static void loadLocalData()
        {
            CommonCode.Ex.log("加载版本赛季数据",Color.red);
            Inst.loadLocalData();
            loadLocalRankCache();
        }

        /// <summary>
        /// 从字符串载入赛季数据
        /// </summary>
        /// <param name="saveStr"></param>
        /// <returns></returns>
        public static bool loadFromStr(string saveStr)
        {
            return Inst.loadFromStr(saveStr);
        }

        #region 背包相关
        /// <summary>
        /// 获取背包物品ID集合，背包数据不存在时创建
        /// </summary>
        /// <returns>物品ID</returns>
        private static ICollection getS1Items()
        {
            // If the item group is missing, a synchronized Hashtable with capacity 128 is created
            // and registered under the current item key before its keys are returned.
            var data = Inst.getData<Hashtable>(_curKey_s1Item);

            if (data == null)
            {
                data = new Hashtable(128).sync();
                CommonCode.Ex.log(string.Format("设置背包数量 {0}:{1}", _curKey_s1Item, data.Count),Color.red);
                Inst.setData(_curKey_s1Item, data);
            }
            // Only the item IDs are returned here; the counts are read separately through
            // getItemNum.
            return data.Keys;
        }

        /// <summary>
        /// 获取背包物品
        /// 1. 传入比较方法时按该方法排序
        /// </summary>
        /// <param name="cmpFunc">物品的比较排序方式</param>
        /// <returns>物品ID</returns>
        public static string[] getItems(System.Comparison<string> cmpFunc = null)
        {
            var data = getS1Items();

            // Copies the key collection into an array. Sorting is skipped when there are fewer
            // than two items or no comparer was given; otherwise the array returned by the sort
            // extension is used.
            string[] res = new string[data.Count];

            data.CopyTo(res, 0);

            if (res.Length < 2)
                return res;

            if (cmpFunc == null)
                return res;
            else
                return res.sort(cmpFunc);
        }

        /// <summary>
        /// 获取背包物品数量
        /// </summary>
        /// <param name="itemID"></param>
        /// <returns></returns>
        public static int getItemNum(string itemID)
        {
            // An item with no entry reads as 0, which is what lets addItem treat a new item and an
            // existing item the same way.
            return Inst.getData(_curKey_s1Item, itemID, 0);
        }

        /// <summary>
        /// 从背包中删除物品
        /// </summary>
        /// <param name="itemID"></param>
        public static void delItem(string itemID)
        {
            Inst.delData(_curKey_s1Item, itemID);
        }

        /// <summary>
        /// 修改背包物品
        /// 1. 增加则addCnt为正，减少则addCnt为负
        /// 2. 如果本来物品数量为0，增加时自动加入背包
        /// 3. 调整数量后，如果数量为0或负数，则自动清除相应的物品，相当于删除
        /// </summary>
        /// <param name="itemID">物品ID</param>
        /// <param name="addCnt">增加数量</param>
        /// <param name="isNew">true-增加时计入成就进度</param>
        /// <param name="isBuy">true-不登记图鉴，不计算成就和任务</param>
        /// <param name="needSave">是否立即保存</param>
        public static void addItem(string itemID, int addCnt = 1, bool isNew = true, bool isBuy = false, bool needSave = true)
        {
            // Worked case: a stored count of 3 with addCnt -5 gives -2, so the entry is removed
            // rather than stored as negative. A count of 0 with addCnt 2 stores 2.
            int curCnt = getItemNum(itemID) + addCnt;

            if (curCnt < 1)
            {
                Inst.delData(_curKey_s1Item, itemID);
            }
            else
            {
                Inst.setData(_curKey_s1Item, itemID, curCnt);
            }

            // A purchase (isBuy) still changes the count and still saves, but it skips the
            // collection, achievements and task events.
            if (!isBuy)
            {
                //登记图鉴.
                if (addCnt > 0)
                {
                    // The collection is registered for any positive addCnt, even when isNew is
                    // false.
                    addCollection(itemID);
                }

                //获取图鉴成就计算
                if (addCnt > 0 & isNew)
                {
                    if(itemID.Contains("potion"))
                    {
                        Game_SaveLoad.AddSeasonAchvProgress(eActiveAchvType.S1PotionCnt, addCnt);
                    }
                    else if (itemID.Contains("plant"))
                    {
                        Game_SaveLoad.AddSeasonAchvProgress(eActiveAchvType.S1PlantMatCnt, addCnt);
                    }
                    else if (itemID.Contains("animal"))
                    {
                        Game_SaveLoad.AddSeasonAchvProgress(eActiveAchvType.S1AnimMatCnt, addCnt);
                    }
                }


                //消耗魔药展示/魔药存活时，触发相应的任务事件
                if (itemID == "potion_rare_show" && addCnt < 0)
                {
                    Vals_Task.Inst.TaskEvent(Vals_Task.eTaskType.magicDevelop, 0, -1, -addCnt);
                }
                else if (itemID == "potion_common_alive" && addCnt < 0)
                {
                    Vals_Task.Inst.TaskEvent(Vals_Task.eTaskType.magicReality, 0, -1, -addCnt);
                }
            }

            if (needSave)
            {
                Game_SaveLoad.save();
            }
        }

        /// <summary>
        /// 当增加物品时，如果是第一次获得，要登记图鉴数据
        /// </summary>
        /// <param name="itemID"></param>
        public static void addCollection(string itemID)
        {
            // The collection is one comma-joined string stored under "s1_collectItems" in the book
            // group. The first append to an empty string produces ",id", so the split result
            // starts with an empty entry.
            if (CommonCode.Ex.isNull(itemID))
                return;

            string col = getS1Data("collectItems", string.Empty);
            if (!CommonCode.Ex.contains(col.Split(','), itemID))
            {
                col += "," + itemID;
                saveS1Data("collectItems", col);
            }
        }

        public static string[] getCollectItems()
        {
            // Returns the split list as stored. An empty store yields an array holding a single
            // empty string.
            string col = getS1Data("collectItems", string.Empty);
            return col.Split(',');
        }

        public static string[] getNewCollectItems()
        {
            // Reads "s1_newCollectItems" in the same comma-joined form. After resetNewCollectItems
            // deletes it, this returns one empty string.
            string col = getS1Data("newCollectItems", string.Empty);
            return col.Split(',');
        }

        public static void resetNewCollectItems()
        {
            delS1Data("newCollectItems");
        }
        #endregion

        #region 时间相关
        /// <summary>
        /// 赛季开始时间，按存档插槽保存
        /// </summary>
        public static string rwSeasonStartTime
        {
            // Kept directly in PlayerPrefs under a slot-suffixed key rather than in the save
            // component, so resetSeasonData leaves it alone; "--:--:--" is returned when nothing
            // is stored.
            get
            {
                return UnityEngine.PlayerPrefs.GetString("rwSeasonStartTime" + Game_SaveLoad.rwNetSaveSlot, "--:--:--");
            }
            set
            {
                UnityEngine.PlayerPrefs.SetString("rwSeasonStartTime" + Game_SaveLoad.rwNetSaveSlot, value);
            }
        }

        /// <summary>
        /// 获取计时数据
        /// 1. 没有数据时为0
        /// </summary>
        /// <param name="key">数据键名</param>
        /// <returns>秒数</returns>
        public static long getSaveTimeInSec(this string key)
        {
            // Values are kept as strings. A missing key reads as "0", and unparsable text also
            // yields 0 because TryParse sets tm to 0 on failure.
            string val = Inst.getData(_curKey_s1Timer, key, "0");
            long tm = 0;

            long.TryParse(val, out tm);

            return tm;
        }

        /// <summary>
        /// 设置计时数据
        /// </summary>
        /// <param name="key">数据键名</param>
        /// <param name="newTime">秒数</param>
        public static void setSaveTimeInSec(this string key, long newTime)
        {
            // Every call saves immediately, so setting several timers in a row triggers several
            // saves.
            Inst.setData(_curKey_s1Timer, key, newTime.ToString());
            Game_SaveLoad.save();
        }

        /// <summary>
        /// 获取计时已完成的数据数量
        /// </summary>
        /// <param name="getNextSaveTime">读取每个计时数据时的回调</param>
        /// <returns>num</returns>
        public static int getAllTimeInSecNum(System.Action<long> getNextSaveTime = null)
        {
            // Counts the refine and plant timers that have finished, skipping "S1Time" and
            // "Pharmacy" and any non-string key or value. The optional callback receives the raw
            // stored time for each entry whose time left is actually checked.
            Hashtable ht = Inst.getData(_curKey_s1Timer) as Hashtable;
            if (ht == null)
                return 0;

            IDictionaryEnumerator dicItor = ht.GetEnumerator();
            if (dicItor == null)
                return 0;

            int num = 0;
            while (dicItor.MoveNext())
            {
                // The "as string" casts turn non-string entries into null, and the isNull checks
                // below then skip those entries.
                string tKey = dicItor.Key as string;
                string tVal = dicItor.Value as string;

                if (CommonCode.Ex.isNull(tKey)
                    || CommonCode.Ex.isNull(tVal)
                    || tKey == "S1Time" || tKey == "Pharmacy") //赛季倒计时
                    continue;

                // For example, "Refine2" maps to "pot2_statu", which is read as "s1_pot2_statu"
                // from the book group. Finish counts at once, Refining counts only when its time
                // left is at or below zero, and any other status counts nothing.
                if (tKey.IndexOf("Refine") >= 0) //精炼数据
                {
                    string statuKey = tKey.Replace("Refine", "");
                    statuKey = "pot" + statuKey + "_statu";

                    ePotStatus pot_s = (ePotStatus)getS1Data(statuKey, 0);
                    if (pot_s == ePotStatus.Finish)
                    {
                        num++;
                    }
                    else if (pot_s == ePotStatus.Refining)
                    {
                        if (getTimeLeft(tKey, getNextSaveTime) <= 0)
                            num++;
                    }
                }
                else if (tKey.IndexOf("mat_plant") >= 0) //植物数据
                {
                    // val starts at 1, so a plant whose stage suffix does not match its status is
                    // never counted. Only the first character after the tag is parsed as the plant
                    // index, so it must be a single digit. For "mat_plant_hide_3_2" the index is 3
                    // + 79 = 82, its status key is "plant82_statu", and the last character '2' is
                    // compared against the status.
                    long val = 1;
                    string tag = tKey.IndexOf("mat_plant_hide_") < 0 ? "mat_plant_" : "mat_plant_hide_";
                    string itemData = tKey.Replace(tag, "");

                    int itemIdx = int.Parse(itemData[0].ToString());
                    if (tag != "mat_plant_")
                        itemIdx += 79;

                    // A plant with no stored status is treated as Adult.
                    string p_s = getS1Data(string.Format("plant{0}_statu", itemIdx), ePlantStatus.Adult.ToString());
                    if (p_s == ePlantStatus.Adult.ToString())
                    {
                        if (itemData[itemData.Length - 1].ToString() == "2")
                            val = getTimeLeft(tKey, getNextSaveTime);
                    }
                    else if (p_s == ePlantStatus.Old.ToString())
                    {
                        if (itemData[itemData.Length - 1].ToString() == "3")
                            val = getTimeLeft(tKey, getNextSaveTime);
                    }
                    else if (p_s == ePlantStatus.Young.ToString())
                    {
                        if (itemData[itemData.Length - 1].ToString() == "1")
                            val = getTimeLeft(tKey, getNextSaveTime);
                    }

                    if (val <= 0)
                        num++;
                }
            }

            return num;
        }

        /// <summary>
        /// 获取计时数据
        /// 秒数为正的数字时，表示到这个时间点时出现的数据，已经出现时，数据为负数
        ///     数据设置为 JalmeDex.Game_SaveLoad.rTimeNowInSec + 剩余的时间间隔
        /// </summary>
        /// <param name="key">数据键名</param>
        /// <returns>秒数</returns>
        public static long getTimeLeft(this string key, System.Action<long> getSaveTime = null)
        {
            // Returns the stored time minus now: stored 1000 with now 900 gives 100, and the
            // result turns negative once the time has passed. A missing key reads as 0, so it
            // gives minus the current time, which counts as finished. The callback sees the stored
            // value before the subtraction.
            long save = getSaveTimeInSec(key);
            if (getSaveTime != null)
                getSaveTime(save);

            long cur = Game_SaveLoad.rTimeNowInSec;
            return save - cur;
        }

        /// <summary>
        /// 设置剩余时间
        /// </summary>
        /// <param name="key">数据键名</param>
        /// <param name="timeLeft">剩余秒数</param>
        public static void setTimeLeft(this string key, long timeLeft)
        {
            // Converts a duration into an absolute time: now 900 and timeLeft 60 store 960, and
            // then save.
            setSaveTimeInSec(key, Game_SaveLoad.rTimeNowInSec + timeLeft);
        }

        /// <summary>
        /// 获取赛季剩余时间（游戏时间）
        /// </summary>
        /// <returns></returns>
        public static int getS1TimeInSeconds()
        {
            // "S1Time" is kept in rTimeOnServer ticks, not in seconds. When nothing is stored, the
            // end time is computed on the fly as server time plus ChallengeDays, but it is not
            // written back. With 7 days and no saved value this returns 604800 seconds; the
            // difference is truncated to int.
            long save = getSaveTimeInSec("S1Time");
            if (save == 0)
                save = Game_SaveLoad.rTimeOnServer + System.TimeSpan.FromDays(Vals_Season.Inst.getS1Data().ChallengeDays).Ticks;


            System.TimeSpan savetimespan = System.TimeSpan.FromTicks(save);
            System.TimeSpan nowtimespan = System.TimeSpan.FromTicks(Game_SaveLoad.rTimeOnServer);

            return (int)(savetimespan.TotalSeconds - nowtimespan.TotalSeconds);
        }

        /// <summary>
        /// 赛季结束时，自动开启新赛季后，重设倒计时
        /// </summary>
        public static void reSetS1Time()
        {
            // Stores the same end time that getS1TimeInSeconds computes when the key is missing,
            // and saves.
            setSaveTimeInSec("S1Time", Game_SaveLoad.rTimeOnServer + System.TimeSpan.FromDays(Vals_Season.Inst.getS1Data().ChallengeDays).Ticks);
        }

        /// <summary>
        /// 普通精炼的倒计时
        /// </summary>
        public static long rwS1Refine1Ticks
        {
            // Reads and writes the "Refine1" entry in the timer group; the value is whatever the
            // caller sets, and each set saves.
            get
            {
                return getSaveTimeInSec("Refine1");
            }
            set
            {
                setSaveTimeInSec("Refine1", value);
            }
        }

        /// <summary>
        /// 普通精炼时间相关
        /// </summary>
        public static void rwS1Refine1Del()
        {
            // Removes the "Refine1" entry from the book group through delBookData, without a save
            // call.
            delBookData("Refine1");
        }

        /// <summary>
        /// 稀有精炼的倒计时
        /// </summary>
        public static long rwS1Refine2Ticks
        {
            get
            {
                return getSaveTimeInSec("Refine2");
            }
            set
            {
                setSaveTimeInSec("Refine2", value);
            }
        }

        /// <summary>
        /// 稀有精炼时间相关
        /// </summary>
        public static void rwS1Refine2Del()
        {
            delBookData("Refine2");
        }

        /// <summary>
        /// 绝品精炼时间相关
        /// </summary>
        public static long rwS1Refine3Ticks
        {
            get
            {
                return getSaveTimeInSec("Refine3");
            }
            set
            {
                setSaveTimeInSec("Refine3", value);
            }
        }

        /// <summary>
        /// 绝品精炼时间相关
        /// </summary>
        public static void rwS1Refine3Del()
        {
            delBookData("Refine3");
        }

        /// <summary>
        /// 药坊的倒计时
        /// </summary>
        public static long rwS1RefinePharmacyTicks
        {
            // "Pharmacy" is excluded from the finished-timer count in getAllTimeInSecNum.
            get
            {
                return getSaveTimeInSec("Pharmacy");
            }
            set
            {
                setSaveTimeInSec("Pharmacy", value);
            }
        }





        #endregion



        #region 图鉴缓存相关
        /// <summary>
        /// Writes into the current slot's book group; despite its name, defVal is the value that
        /// gets stored.
        /// </summary>
        public static void saveBookData(this string key, object defVal, bool needSave = true)
        {
            Inst.setData(_curKey_s1Book, key, defVal);
            if (needSave)
                Game_SaveLoad.save();
        }

        /// <summary>
        /// The default handling and any type conversion are left to SeasonSaveData.getData.
        /// </summary>
        public static T getBookData<T>(this string key, T defVal)
        {
            return Inst.getData(_curKey_s1Book, key, defVal);
        }

        /// <summary>
        /// Removes the entry without a save call.
        /// </summary>
        public static void delBookData(this string key)
        {
            Inst.delData(_curKey_s1Book, key);
        }

        /// <summary>
        /// 设置物品为真物品
        /// </summary>
        /// <param name="key"></param>
        public static void setReal(this string key)
        {
            // Marks the item real and saves, then drops its progress record; that deletion is not
            // followed by a save call here.
            saveBookData(key + "_Real", 1);

            delBookData(key + "_Progress");
        }

        /// <summary>
        /// 物品是否被设置为真物品
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public static bool isReal(this string key)
        {
            // Only a stored 1 counts as real; a missing entry reads as 0.
            var res = getBookData(key + "_Real", 0);
            return res == 1;
        }

        /// <summary>
        /// 保存物品的进度数据
        /// </summary>
        /// <param name="key"></param>
        /// <param name="progress"></param>
        public static void setProgress(this string key, ItemProcessInfo progress)
        {
            // Progress is stored as the JSON of the flattened entity, four ints per liquid.
            string val = JsonRW.saveStr(progress.getInfo());
            saveBookData(key + "_Progress", val);
        }

        /// <summary>
        /// 获取物品的进度数据
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public static ItemProcessInfo getProgress(this string key)
        {
            // A missing record passes "" to the JSON loader. If the parsed entity is null, setInfo
            // leaves the defaults, so an empty ItemProcessInfo is returned.
            ItemProcessInfo itemProgress = new ItemProcessInfo();

            string resStr = getBookData(key + "_Progress", "");
            var resObj = JsonRW.loadStr<ItemProcessInfoEntity>(resStr);
            itemProgress.setInfo(resObj);

            return itemProgress;
        }

        /// <summary>
        /// 删除物品的进度记录
        /// </summary>
        /// <param name="key"></param>
        public static void delProgress(this string key)
        {
            delBookData(key + "_Progress");
        }
        #endregion



        #region 赛季-历程数据
        /// <summary>
        /// The "s1_" prefix routes season records into the book group: "collectItems" is stored as
        /// "s1_collectItems", so resetSeasonData clears it as well.
        /// </summary>
        public static void saveS1Data(this string key, object data, bool needSave = true)
        {
            saveBookData("s1_" + key, data, needSave);
        }

        public static T getS1Data<T>(this string key, T defVal)
        {
            return getBookData("s1_" + key, defVal);
        }

        public static void delS1Data(this string key)
        {
            delBookData("s1_" + key);
        }




        /// <summary>
        /// Setting this to true stores the flag in the slot-independent runtime table, wipes the
        /// book and timer groups, saves, and bumps resetTime. Setting it to false only stores the
        /// flag.
        /// </summary>
        public static bool isSeasonDataReset
        {
            get
            {
                return getS1LocalData("SeasonDataReset", false);
            }
            set
            {
                setS1LocalData("SeasonDataReset", value);
                if (value)
                {
                    resetSeasonData();
                    resetTime++;
                }
            }
        }


        /// <summary>
        /// In-memory counter that starts at 0 and is part of every hasPageReseted key.
        /// </summary>
        static int resetTime = 0;

        /// <summary>
        /// Returns false on the first call for a key within each reset generation and true
        /// afterwards. With key "Book" and resetTime 1, the first call reads "resetBook1" as false
        /// and marks it; the second call returns true. After another reset, "resetBook2" starts
        /// fresh.
        /// </summary>
        public static bool hasPageReseted(this string key)
        {
            var res = getS1LocalData(string.Format("reset{0}{1}", key, resetTime), false);
            setS1LocalData(string.Format("reset{0}{1}", key, resetTime), true);
            return res;
        }


        #endregion





        #region 玩家记录1

        /// <summary>
        /// 保存赛季玩家数据
        /// </summary>
        /// <param name="key"></param>
        /// <param name="defVal"></param>
        public static void saveOtherData(this string key, object defVal)
        {
            // Every write saves immediately. This group is not touched by resetSeasonData.
            Inst.setData(_curKey_s1Other, key, defVal);
            Game_SaveLoad.save();
        }

        public static T getOtherData<T>(this string key, T defVal)
        {
            return Inst.getData(_curKey_s1Other, key, defVal);
        }

        public static void delOtherData(this string key)
        {
            // Removes the entry without a save call.
            Inst.delData(_curKey_s1Other, key);
        }
        #endregion


        #region 赛季-引导记录
        /// <summary>
        /// 判断引导是否完成
        /// </summary>
        /// <param name="key"></param>
        /// <param name="isSkip"></param>
        /// <returns></returns>
        public static bool isGuideComplete(string key, bool isSkip = true)
        {
            // When skipping is allowed and the global skip flag is on, the guide is recorded as
            // complete (which saves) and true is returned. Otherwise the stored flag is returned,
            // defaulting to false.
            if (isSkip && Game_SaveLoad.isSkipGuide)
            {
                //设置为已完成
                setGuideComplete(key);
                return true;
            }
            return getOtherData(key, false);
        }

        /// <summary>
        /// 设置引导为完成
        /// </summary>
        /// <param name="key"></param>
        public static void setGuideComplete(string key)
        {
            saveOtherData(key, true);
        }

        #endregion


        #region 重要数据
        /// <summary>
        /// When set, this replaces the whole drop decision in rIsBlessDrop.
        /// </summary>
        public static System.Func<bool> BlessDropCheckProxy;

        /// <summary>
        /// 是否是无尽新高分
        /// </summary>
        public static bool rwIsNewEndlessRecord
        {
            get
            {
                // Stored in the runtime table, which is not written to disk by this class.
                return getS1LocalData("isNewRecord", false);
            }
            set
            {
                setS1LocalData("isNewRecord", value);
            }
        }

        /// <summary>
        /// 无尽玩家击杀 /眼 概率
        /// </summary>
        public static float rwEndLessBlessRate
        {
            get
            {
                // Outside endless levels the rate is 0. Otherwise the stored rate is used, falling
                // back to Vals_Season._blessRate cast to float.
                if (!Check.isInEndlessLevel)
                    return 0;

                return getS1LocalData("endLessBlessPower", (float)Vals_Season.Inst._blessRate);
            }
            set
            {
                setS1LocalData("endLessBlessPower", value);
            }
        }

        /// <summary>
        /// 无尽模式中是否掉落
        /// </summary>
        public static bool rIsBlessDrop
        {
            get
            {
                // The checks run in this order: the proxy, then the not-endless check, then the
                // boss-level check, and only then a random roll. With a rate of 0.25, a roll below
                // 0.25 drops; a rate of 0 never drops.
                if (BlessDropCheckProxy != null)
                    return BlessDropCheckProxy();

                if (!Check.isInEndlessLevel)
                    return false;

                if (Check.isInEndlessBossLevel)
                    return false;

                return UnityEngine.Random.Range(0f, 1f) < (rwEndLessBlessRate);
            }
        }

        static endlessChallengeInfo _challengeInfo = null;
        /// <summary>
        /// 无尽挑战数据
        /// </summary>
        public static endlessChallengeInfo ChallengeInfo
        {
            // Created on first read with start level 200. Setting it to null makes the next read
            // create a fresh instance with a new start time.
            get
            {
                if (_challengeInfo == null)
                    _challengeInfo = new endlessChallengeInfo(200);
                return _challengeInfo;
            }
            set
            {
                _challengeInfo = value;
            }
        }

        /// <summary>
        /// 赛季新手标识
        /// </summary>
        public static bool rwIsNewRoleInSeason
        {
            get
            {
                return getS1LocalData("rwIsNewRoleInSeason", false);
            }
            set
            {
                setS1LocalData("rwIsNewRoleInSeason", value);
            }
        }

        #endregion


        #region 全局的赛季运行时数据(不同赛季，不用区分存档)
        /// <summary>
        /// Shared by all slots and held only in memory; the Hashtable is wrapped by the sync
        /// extension.
        /// </summary>
        private static Hashtable _sLocalData = new Hashtable(256).sync();

        /// <summary>
        /// 设置本地数据缓存
        /// </summary>
        /// <param name="key"></param>
        /// <param name="val"></param>
        public static void setS1LocalData(this string key, object val)
        {
            _sLocalData[key] = val;
        }

        /// <summary>
        /// A missing or null entry returns defVal, and an entry of the exact type is cast directly.
        /// Other primitive values go through Convert.ChangeType, so an int 1 read as float gives
        /// 1f. Object-typed values are cast directly, and any cast or conversion failure returns
        /// defVal.
        /// </summary>
        public static T getS1LocalData<T>(this string key, T defVal)
        {
            var res = _sLocalData[key];
            if (res == null)
                return defVal;

            if (res is T)
                return (T)res;
            else
            {
                try
                {
                    System.TypeCode typeCode = System.Convert.GetTypeCode(res);
                    switch (typeCode)
                    {
                        //非基础类型不做转换
                        case System.TypeCode.Empty:
                        case System.TypeCode.Object:
                            return (T)res;
                        default:
                            return (T)System.Convert.ChangeType(res, typeof(T));
                    }
                }
                catch
                {
                    return defVal;
                }
            }
        }

        public static void delS1LocalData(this string key)
        {
            // A key that CommonCode.Ex.isNull reports as null clears the whole table instead of
            // removing a single entry.
            if (CommonCode.Ex.isNull(key))
            {
                _sLocalData.Clear();
                return;
            }

            _sLocalData.Remove(key);
        }
        #endregion



        #region 排行榜
        /// <summary>
        /// Maps "serverName_userId" to the JSON of a rank entry.
        /// </summary>
        private static Dictionary<string, string> _rankData = new Dictionary<string, string>();

        /// <summary>
        /// 排行榜缓存
        /// </summary>
        public static void loadLocalRankCache()
        {
            // Leaves the current dictionary untouched when nothing is stored. A parse that returns
            // null resets it to an empty dictionary. This runs from loadLocalData after the slot
            // data is loaded.
            string rawData = PlayerPrefs.GetString("LocalRankCache", "");
            if (CommonCode.Ex.isNull(rawData))
                return;
            _rankData = JsonRW.load<Dictionary<string, string>>(rawData, true);

            if (_rankData == null)
                _rankData = new Dictionary<string, string>();

            foreach (var v in _rankData)
            {
                CommonCode.Ex.log(v, Color.red);
            }
        }
        /// <summary>
        /// Must be called explicitly: AddLocalRankRole only changes the in-memory dictionary.
        /// </summary>
        public static void saveLocalRankCache()
        {
            string rawData = JsonRW.saveStr(_rankData);
            PlayerPrefs.SetString("LocalRankCache", rawData);
        }

        /// <summary>
        /// 缓存排行榜角色
        /// </summary>
        /// <param name="info"></param>
        public static void AddLocalRankRole(DataNet.GlobalRankUserDataEntity info)
        {
            // For example, server "s1" with userId 42 gives the key "s1_42"; an existing entry
            // under that key is overwritten.
            string key = info.serverName + "_" + info.userId.ToString();
            CommonCode.Ex.log("存 key = " + key, Color.red);
            if (_rankData.ContainsKey(key))
            {
                _rankData[key] = JsonRW.saveStr(info);
                return;
            }
            _rankData.Add(key, JsonRW.saveStr(info));
        }

        public static DataNet.GlobalRankUserDataEntity getLocalRankRole(int userId, string serverName)
        {
            string key = serverName + "_" + userId.ToString();
            CommonCode.Ex.log("取 key = " + key, Color.red);
            if (_rankData.ContainsKey(key))
            {
                // The parsed entry is returned only if its server name and user ID match the
                // request; otherwise the result is null.
                DataNet.GlobalRankUserDataEntity info = JsonRW.loadStr<DataNet.GlobalRankUserDataEntity>(_rankData[key]);
                if (info.serverName == serverName && info.userId == userId)
                {
                    return info;
                }
                return null;
            }

            return null;
        }
        #endregion
    }

    /// <summary>
    /// Runtime form of an item's progress: a type and a list of liquid placements, converted to and
    /// from the flat entity used for storage.
    /// </summary>
    public class ItemProcessInfo
    {
        public Season1.eItemType_S1 _type;
        public List<liquidInfo> _liquidPoses = new List<liquidInfo>();

        public void setInfo(ItemProcessInfoEntity info)
        {
            // A null entity is ignored, and the previous type and list are kept.
            if (info == null) return;

            _type = info._type;

            _liquidPoses.Clear();

            // Reads four ints per liquid: index, anchor x, anchor y and rotation. A trailing
            // partial group is skipped, so a length-9 array yields two entries.
            for (int i = 0; i * 4 + 3 < info._liquidPoses.Length; ++i)
            {
                int index = info._liquidPoses[i * 4];
                Vector2Int anchPos = new Vector2Int(info._liquidPoses[i * 4 + 1], info._liquidPoses[i * 4 + 2]);
                int rotateZ = info._liquidPoses[i * 4 + 3];

                _liquidPoses.Add(new liquidInfo() { _index = index, _anchPos = anchPos, _rotateZ = rotateZ });
            }
        }

        public ItemProcessInfoEntity getInfo()
        {
            ItemProcessInfoEntity entity = new ItemProcessInfoEntity();
            entity._type = _type;

            // Flattens in the same order setInfo reads: one liquid {2, (5,-1), 90} becomes [2, 5,
            // -1, 90].
            entity._liquidPoses = new int[_liquidPoses.Count * 4];
            int index = 0;
            foreach (liquidInfo pos in _liquidPoses)
            {
                entity._liquidPoses[index++] = pos._index;
                entity._liquidPoses[index++] = pos._anchPos.x;
                entity._liquidPoses[index++] = pos._anchPos.y;
                entity._liquidPoses[index++] = pos._rotateZ;
            }

            return entity;
        }
    }

    public class liquidInfo
    {
        public int _index;
        public Vector2Int _anchPos = Vector2Int.zero;
        public int _rotateZ;
    }

    /// <summary>
    /// Storage form of ItemProcessInfo; _liquidPoses holds groups of four ints per liquid.
    /// </summary>
    public class ItemProcessInfoEntity
    {
        public Season1.eItemType_S1 _type;
        public int[] _liquidPoses = new int[0];
    }

    /// <summary>
    /// Counters for one endless challenge, with its start time taken from rTimeNowInSec at
    /// construction. Gold and equip counts are exposed as strings.
    /// </summary>
    public class endlessChallengeInfo
    {
        int _startLevel = 201;
        DInt _killCount = 0;
        DInt _goldCount = 0;
        DInt _equipCount = 0;
        long _timeStart;
        public int StartLevel
        {
            get
            {
                return _startLevel;
            }
        }

        public int KillCount
        {
            get
            {
                return _killCount;
            }
        }

        public string GoldCount
        {
            get
            {
                return _goldCount.ToString();
            }
        }
        public string EquipCount
        {
            get
            {
                return _equipCount.ToString();
            }
        }

        /// <summary>
        /// Overwrites the field defaults and records the current time as the start.
        /// </summary>
        public endlessChallengeInfo(int level)
        {
            _startLevel = level;
            _timeStart = Game_SaveLoad.rTimeNowInSec;
            _killCount = 0;
            _goldCount = 0;
            _equipCount = 0;
        }

        public void addKill(int count = 1)
        {
            _killCount += count;
        }

        public void addGold(int count)
        {
            _goldCount += count;
        }

        public void addEquip(int count = 1)
        {
            _equipCount += count;
        }

        public int[] getTime()
        {
            // Returns whole minutes and leftover seconds since construction: 125 seconds gives [2,
            // 5].
            long pass = Game_SaveLoad.rTimeNowInSec - _timeStart;

            return new int[] { (int)(pass / 60), (int)(pass % 60) };
        }
    }
}
