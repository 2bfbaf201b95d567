/*
 * Static access layer for season two save data. It builds a PlayerPrefs key per account and slot,
 * encodes and decodes Season2Entity, and applies gameplay changes to the loaded data in
 * Season2Data.Data. Data is written as prefixed JSON, then compressed, then encrypted. Loading
 * reverses those steps and upgrades unprefixed old data to the paged layout. AddMoney and
 * AddDispute clamp their values and log one entry when crossing the high threshold and another
 * when later falling to the low one. SwitchPage records when a page is left and, on return, moves
 * that page's timers forward by the time it was away. Save writes only while the account and slot
 * still match those captured by OnLogin.
 */
using System;
using CommonCode;
using JalmeDex;
using UnityEngine;

namespace Season2
{
    public class Season2Dao
    {
        /// <summary>
        /// Rebuilt on every read from the current account and slot. Account abc with slot 2 gives
        /// abc_2_season2_data.
        /// </summary>
        public static string DATA_KEY => Game_SaveLoad.rLocalAccountId + "_" + Game_SaveLoad.rwNetSaveSlot + "_season2_data";

        /// <summary>
        /// 只有登陆时才更新
        /// </summary>
        private static string _nowAccountId;
        private static int _nowSlot;
        
        /// <summary>
        /// Raised at the end of SwitchPage, after the entered page's timers have been shifted.
        /// </summary>
        public static Action onSwitchPageEvent;
        
        public static void OnLogin()
        {
            _nowAccountId = Game_SaveLoad.rLocalAccountId;
            _nowSlot = Game_SaveLoad.rwNetSaveSlot;
        }

        /// <summary>
        /// False once the account or slot has changed since the last OnLogin, and Save then refuses
        /// to write.
        /// </summary>
        public static bool IsRightAccount()
        {
            return _nowAccountId == Game_SaveLoad.rLocalAccountId &&
                   _nowSlot == Game_SaveLoad.rwNetSaveSlot;
        }
        
        public static void SendGADeptsInfo()
        {
        }

        public static bool HasLocalData()
        {
            return PlayerPrefs.HasKey(DATA_KEY);
        }

        /// <summary>
        /// A null string returns null. Otherwise the string is decrypted with the given key, slot
        /// and account, decompressed if it starts with "gzip_1_", and parsed. The New_Archive_Pre
        /// prefix selects the paged layout, and anything else goes through the old-layout upgrade.
        /// </summary>
        public static Season2Entity DeserializeData(string str, string account, string pKey, int slot)
        {
            if (str != null)
            {
                str = SaveSecurityUtil.Decrypt(str, pKey, slot, account);
                if (str.StartsWith("gzip_1_"))
                {
                    str = SG_GZIP.Decompress(str);
                }

                Season2Entity data;
                if (str.StartsWith(New_Archive_Pre))
                {
                    str = str.Substring(New_Archive_Pre.Length);
                    data = JsonUtility.FromJson<Season2Entity>(str);
                }
                else
                {
                    // The same JSON is parsed twice. The Season2Entity parse keeps root fields
                    // whose names match, such as nextId, freeMembers, log and specialTypes. The
                    // S2OldEntity parse supplies the old root values, which then become the only
                    // page, at index 0.
                    data = JsonUtility.FromJson<Season2Entity>(str);
                    //尝试从旧结构加载 并 转为新结构
                    var tempData = JsonUtility.FromJson<S2OldEntity>(str);
                    data.nowPageIndex = 0;
                    data.pages.Clear();
                    var newPage = new S2PageEntity();
                    newPage.groups = tempData.groups;
                    newPage.money = tempData.money;
                    newPage.dispute = tempData.dispute;
                    newPage.lastCalMoneyTime = tempData.lastCalMoneyTime;
                    data.pages.Add(newPage);
                }

                return data;
            }

            return null;
        }

        /// <summary>
        /// The steps are prefix, then compress, then encrypt. DeserializeData undoes them in
        /// reverse and checks the prefix only after decompressing.
        /// </summary>
        public static string SerializeData(Season2Entity data)
        {
            string str = JsonUtility.ToJson(data);
            str = New_Archive_Pre + str;
            str = SG_GZIP.Compress(str);
            str = SaveSecurityUtil.EncryptByNowLoginInfo(str, -1);
            return str;
        }

        /// <summary>
        /// Any exception during reading or decoding is caught, and null is returned just as when
        /// the key is missing.
        /// </summary>
        public static Season2Entity LoadData()
        {
            Season2Entity s2Entity = null;
            try
            {
                if (PlayerPrefs.HasKey(DATA_KEY))
                {
                    var str = PlayerPrefs.GetString(DATA_KEY);
                    var account = Game_SaveLoad.rLocalAccountPkey;
                    var pKey = Game_SaveLoad.rLocalAccountId;
                    var slot = Game_SaveLoad.rwNetSaveSlot;
                    
                    s2Entity = DeserializeData(str, pKey, account, slot);
                }
            }
            catch
            {
            }

            return s2Entity;
        }

        public static event Action<SpyFindData> onFindASpyEvent;

        /// <summary>
        /// Marks one cavalier as leaked. A leader finding uses groupIndex only, and a training
        /// finding uses the trainee of depts[deptIndex]. Any other finding uses
        /// members[memberIndex]. All indexes refer to the groups of the current page.
        /// </summary>
        public static void FindASpy(SpyFindData findData)
        {
            if (findData.leader)
            {
                var group = Season2Data.Data.groups[findData.groupIndex];
                group.leader.leak = true;
            }
            else
            {
                if (findData.inTraining)
                {
                    var deptEntity = Season2Data.Data.groups[findData.groupIndex].depts[findData.deptIndex];
                    // Assumes the department has a trainee, because trainingMember returns null
                    // when it has none.
                    deptEntity.trainingMember.leak = true;
                }
                else
                {
                    var deptEntity = Season2Data.Data.groups[findData.groupIndex].depts[findData.deptIndex];
                    deptEntity.members[findData.memberIndex].leak = true;
                }
            }

            onFindASpyEvent?.Invoke(findData);
        }

        /// <summary>
        /// Counts only the groups of the current page.
        /// </summary>
        public static int GetAllMemberCount()
        {
            var count = 0;
            for (var i = 0; i < Season2Data.Data.groups.Count; i++)
            {
                count += GetGroupMemberCount(i);
            }

            return count;
        }

        /// <summary>
        /// Starts at 1 for the leader, and each department adds its members plus one for a trainee.
        /// One department with 3 members and a trainee and another with 2 members give 1 + 4 + 2 =
        /// 7.
        /// </summary>
        public static int GetGroupMemberCount(int groupIndex)
        {
            var count = 1;
            foreach (var dept in Season2Data.Data.groups[groupIndex].depts)
            {
                count += dept.members.Count;
                if (dept.trainingMember != null)
                {
                    count += 1;
                }
            }

            return count;
        }

        /// <summary>
        /// Stores the given string under DATA_KEY exactly as passed, without encoding, then asks
        /// Season2Data to reload.
        /// </summary>
        public static void SetData(string dataStr)
        {
            PlayerPrefs.SetString(DATA_KEY, dataStr);
            PlayerPrefs.Save();
            Season2Data.instance.ReLoad();
        }
        
        
        public static string GetData()
        {
            return SerializeData(Season2Data.Data);
        }

        /// <summary>
        /// Plain JSON without the prefix, compression or encryption used for stored data.
        /// </summary>
        public static string GetJsonData()
        {
            return JsonUtility.ToJson(Season2Data.Data);
        }

        /// <summary>
        /// Set to true whenever Save gets past the auto-save and account checks, even if no data is
        /// loaded after that.
        /// </summary>
        public static bool dirty;
        
        /// <summary>
        /// Returns null when auto-save is off and force is false, when the account or slot has
        /// changed, or when no data is loaded. Otherwise it writes the encoded string and returns
        /// it.
        /// </summary>
        public static string Save(bool force = false)
        {
            if (!force && !SaveLoad._allowAutoSave)
            {
                return null;
            }

            if (!IsRightAccount())
            {
                return null;
            }

            dirty = true;

            if (Season2Data.Data == null)
            {
                return null;
            }

            string data = GetData();
            PlayerPrefs.SetString(DATA_KEY, data);
            PlayerPrefs.Save();

            return data;
        }

        public static event Action onAddMoneyEvent;
        
        /// <summary>
        /// Adds the value, then clamps money to the range from 0 to maxMoney before raising the
        /// event. Money 10 with a value of -25 becomes -15 and is set to 0.
        /// </summary>
        public static void AddMoney(int value)
        {
            Season2Data.Data.money += value;
            if ((int)Season2Data.Data.money < 0)
            {
                Season2Data.Data.money = (DInt)0;
            }
            else if ((int)Season2Data.Data.money > SingletonConfig<Season2Config>.instance.data.moneySet.maxMoney)
            {
                Season2Data.Data.money = (DInt)SingletonConfig<Season2Config>.instance.data.moneySet.maxMoney;
            }

            onAddMoneyEvent?.Invoke();

            // The highMoney flag makes the logging latch. A gain that brings money to
            // highMoneyThreshold or above logs once. Only a later loss that brings it to
            // lowMoneyThreshold or below clears the flag and logs LowMoney. A value of 0 logs
            // nothing.
            if (value > 0)
            {
                if (!Season2Data.Data.log.highMoney)
                {
                    if ((int)Season2Data.Data.money >= SingletonConfig<Season2Config>.instance.data.moneySet.highMoneyThreshold)
                    {
                        Season2Data.Data.log.highMoney = true;
                        var logData = new LogDomain()
                        {
                            logType = LogType.HighMoney,
                            createTime = Season2Util.GetNowTimeStr(),
                        };
                        var bean = new HighMoneyLogInfoBean();
                        var set = LangSingletonConfig<Season2LogLangConfig>.instance.GetInfoSet(LogType.HighMoney);
                        // Random.Range with integers excludes the maximum, so the index runs from
                        // 0 to Count - 1; an empty list yields 0.
                        bean.desIndex = UnityEngine.Random.Range(0, set.desList.Count);
                        logData.info = bean.GetInfoString();
                        LogDao.AddLog(logData);
                    }
                }
            }
            else if (value < 0)
            {
                if (Season2Data.Data.log.highMoney)
                {
                    if ((int)Season2Data.Data.money <= SingletonConfig<Season2Config>.instance.data.moneySet.lowMoneyThreshold)
                    {
                        Season2Data.Data.log.highMoney = false;
                        var logData = new LogDomain()
                        {
                            logType = LogType.LowMoney,
                            createTime = Season2Util.GetNowTimeStr(),
                        };
                        var bean = new LowMoneyLogInfoBean();
                        var set = LangSingletonConfig<Season2LogLangConfig>.instance.GetInfoSet(LogType.LowMoney);
                        bean.desIndex = UnityEngine.Random.Range(0, set.desList.Count);
                        logData.info = bean.GetInfoString();
                        LogDao.AddLog(logData);
                    }
                }
            }
        }
        
        public static event Action onAddDisputeEvent;

        /// <summary>
        /// Same clamp and latch as AddMoney, using disputeSet's maxValue, highThreshold and
        /// lowThreshold and the highDispute flag.
        /// </summary>
        public static void AddDispute(int value)
        {
            Season2Data.Data.dispute += value;
            if ((int)Season2Data.Data.dispute < 0)
            {
                Season2Data.Data.dispute = (DInt)0;
            }
            else if ((int)Season2Data.Data.dispute > (int)SingletonConfig<Season2Config>.instance.data.disputeSet.maxValue)
            {
                Season2Data.Data.dispute = SingletonConfig<Season2Config>.instance.data.disputeSet.maxValue;
            }

            onAddDisputeEvent?.Invoke();

            if (value > 0)
            {
                if (!Season2Data.Data.log.highDispute)
                {
                    if ((int)Season2Data.Data.dispute >= (int)SingletonConfig<Season2Config>.instance.data.disputeSet.highThreshold)
                    {
                        Season2Data.Data.log.highDispute = true;
                        var logData = new LogDomain()
                        {
                            logType = LogType.HighDispute,
                            createTime = Season2Util.GetNowTimeStr(),
                        };
                        var bean = new HighDisputeLogInfoBean();
                        var set = LangSingletonConfig<Season2LogLangConfig>.instance.GetInfoSet(LogType.HighDispute);
                        bean.desIndex = UnityEngine.Random.Range(0, set.desList.Count);
                        logData.info = bean.GetInfoString();
                        LogDao.AddLog(logData);
                    }
                }
            }
            else if (value < 0)
            {
                if (Season2Data.Data.log.highDispute)
                {
                    if ((int)Season2Data.Data.dispute <= (int)SingletonConfig<Season2Config>.instance.data.disputeSet.lowThreshold)
                    {
                        Season2Data.Data.log.highDispute = false;
                        var logData = new LogDomain()
                        {
                            logType = LogType.LowDispute,
                            createTime = Season2Util.GetNowTimeStr(),
                        };
                        var bean = new LowDisputeLogInfoBean();
                        var set = LangSingletonConfig<Season2LogLangConfig>.instance.GetInfoSet(LogType.LowDispute);
                        bean.desIndex = UnityEngine.Random.Range(0, set.desList.Count);
                        logData.info = bean.GetInfoString();
                        LogDao.AddLog(logData);
                    }
                }
            }
        }

        public static void SetLastCalMoneyTime(string timeStr)
        {
            Season2Data.Data.lastCalMoneyTime = timeStr;
        }

        /// <summary>
        /// Adds a page without switching to it.
        /// </summary>
        public static void AddOnePage()
        {
            Season2Data.Data.AddOnePage();
        }

        /// <summary>
        /// Switching to the current index does nothing. offTime is stamped on the page being left
        /// before nowPageIndex changes. The page being entered then has its own offTime from the
        /// last time it was left.
        /// </summary>
        public static void SwitchPage(int pageIndex)
        {
            if (pageIndex == Season2Data.Data.nowPageIndex)
            {
                return;
            }
            
            Season2Data.Data.nowPage.offTime = Season2Util.GetNowTimeStr();
            Season2Data.Data.nowPageIndex = pageIndex;

            var nowPage = Season2Data.Data.nowPage;
            // A page that was never left has no parseable offTime, so nothing is shifted. The time
            // away is clamped at 0. For example, leaving at 10:00 and returning at 10:05 gives 300
            // seconds, and a lastCalMoneyTime of 09:58 becomes 10:03.
            if (DateUtil.TryParseDateTime(nowPage.offTime, out var okTime))
            {
                var overTime = Season2Util.GetNowTime() - okTime;
                var overSeconds = (float)overTime.TotalSeconds;
                overSeconds = Mathf.Max(0, overSeconds);
                if (DateUtil.TryParseDateTime(nowPage.lastCalMoneyTime, out var lastMoneyTime))
                {
                    var newLastMoneyTime = DateUtil.FormateDateTime(lastMoneyTime.AddSeconds(overSeconds));
                    nowPage.lastCalMoneyTime = newLastMoneyTime;
                }

                // Season2Data.Data.groups now returns the entered page's groups, since
                // nowPageIndex was already changed.
                foreach (var g in Season2Data.Data.groups)
                {
                    foreach (var deptEntity in g.depts)
                    {
                        // Only departments whose design is an ATimeDeptDesign and whose
                        // lastCalTime parses are moved forward.
                        if (SingletonConfig<Season2Config>.instance.GetDeptDesignByName(deptEntity.deptName) is ATimeDeptDesign &&
                            DateUtil.TryParseDateTime(deptEntity.lastCalTime, out var deptTime))
                        {
                            var newDeptTime = DateUtil.FormateDateTime(deptTime.AddSeconds(overSeconds));
                            deptEntity.lastCalTime = newDeptTime;
                        }
                    }
                }
            }

            onSwitchPageEvent?.Invoke();
        }

        /// <summary>
        /// Marks data saved in the paged layout; DeserializeData treats data without it as the old
        /// single-page layout.
        /// </summary>
        public const string New_Archive_Pre = "_s2New_";
    }
}
