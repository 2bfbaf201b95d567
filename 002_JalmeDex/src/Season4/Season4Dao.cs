/*
 * Static access layer for the player's season save. It stores the self record in PlayerPrefs under
 * a key built from account id and save slot, merges a server copy by comparing save times, and
 * updates stamina, money, buffs and battle progress. Saved text is JSON, compressed and then
 * encrypted with the current login info. Loading decrypts first and decompresses only when the
 * text starts with "gzip_1_". OnLogin must run before saving, because SaveSelf refuses to write
 * unless the recorded account and slot still match. Network loads run as coroutines on a
 * caller-supplied MonoBehaviour, then invoke an optional callback.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Season4
{
    public class Season4Dao
    {
        /// <summary>
        /// Raised only through TriggerUpdateEvent. The event is static, so handlers stay attached
        /// until they are removed.
        /// </summary>
        public static event Action onUpdateDataEvent;

        public static string DATA_KEY
        {
            get
            {
                // For example, account "abc" on slot 2 gives "abc_2_season4_data", so each account
                // and slot keeps a separate entry.
                return JalmeDex.Game_SaveLoad.rLocalAccountId + "_" + JalmeDex.Game_SaveLoad.rwNetSaveSlot.ToString() + "_season4_data";
            }
        }

        private static string _nowAccountId;
        private static int _nowSlot;

        public static void OnLogin()
        {
            // Snapshot that IsRightAccount compares against. It keeps a save from landing under
            // another login's key after the account or slot changes.
            _nowAccountId = JalmeDex.Game_SaveLoad.rLocalAccountId;
            _nowSlot = JalmeDex.Game_SaveLoad.rwNetSaveSlot;
        }

        public static bool IsRightAccount()
        {
            return _nowAccountId == JalmeDex.Game_SaveLoad.rLocalAccountId 
                && _nowSlot == JalmeDex.Game_SaveLoad.rwNetSaveSlot;
        }

        public static void OnChangeRoleName()
        {
            // Nothing happens for a null role name. The club server hears of the new name only
            // when the player belongs to a club.
            if (JalmeDex.Game_SaveLoad.rwRoleName == null)
            {
                return;
            }
            Season4Data.Data.userName = JalmeDex.Game_SaveLoad.rwRoleName;
            if (Season4Data.Data.HasClub())
            {
                int teamVersion = Vals_Season.Inst._teamVersion;
                DataNet.ClubNetDao.SetMemberInfo(Season4Data.Data.userGId,Season4Data.Data.serverName, Season4Data.Data.userName, teamVersion, null);
            }
        }

        public static void TriggerUpdateEvent()
        {
            if (onUpdateDataEvent != null)
            {
                onUpdateDataEvent();
            }
        }

        public static bool HasLocalData()
        {
            return PlayerPrefs.HasKey(DATA_KEY);
        }

        // 激活商店道具
        public static void ActiveShopSkill(int index)
        {
            // An index that already has a buff returns here, so repeat activations neither add a
            // second entry nor extend the expiry.
            if (Season4Data.Data.self.GetBuff(index) != null)
            {
                return;
            }

            S4SelfBuffEntity buffEntity = new S4SelfBuffEntity();
            buffEntity.index = index;
            DateTime now = JalmeDex.Game_SaveLoad.rDateNow;
            // Expiry is now plus shopBuffTime seconds, stored as formatted text.
            DateTime overDate = now.AddSeconds(SingletonConfig<Season4Config>.instance.data.shopBuffTime);
            buffEntity.expiredTime = Season2.DateUtil.FormateDateTime(overDate);
            Season4Data.Data.self.buffs.Add(buffEntity);

            // The task counter is set to the number of buffs currently in the list, not
            // incremented.
            int max = Season4Data.Data.self.buffs.Count;
            Season4Data.Data.self.SetTaskFinishedCount(S4TaskType.ShopBuffActive, max);
        }

        /// <summary>
        /// Returns null when no key is saved, and also when decrypting, decompressing or parsing
        /// throws, because the catch swallows every exception. After parsing, duplicate guide keys
        /// are removed and the first-seen order is kept.
        /// </summary>
        public static S4SelfDataEntity LoadSelfData()
        {
            S4SelfDataEntity selfData = null;
            try
            {
                if (PlayerPrefs.HasKey(DATA_KEY))
                {
                    string jsonStr = PlayerPrefs.GetString(DATA_KEY);
                    if (jsonStr != null)
                    {
                        jsonStr = JalmeDex.SaveSecurityUtil.DecryptByNowLoginInfo(jsonStr);
                        if (jsonStr.StartsWith("gzip_1_"))
                        {
                            jsonStr = CommonCode.SG_GZIP.Decompress(jsonStr);
                        }
                    }
                    selfData = JsonUtility.FromJson<S4SelfDataEntity>(jsonStr);

                    List<string> list = new List<string>();
                    for (int i = 0; i < selfData.guides.Count; i++)
                    {
                        if (!list.Contains(selfData.guides[i]))
                        {
                            list.Add(selfData.guides[i]);
                        }
                    }
                    selfData.guides = list;
                }
            }
            catch
            {

            }
            return selfData;
        }

        /// <summary>
        /// Clamps only from above. For example, with physical 95 and maxPhy 100, AddPhy(10) leaves
        /// 100. A negative count is not clamped at zero.
        /// </summary>
        public static void AddPhy(int count)
        {
            Season4Data.Data.self.physical += count;
            int max = Season4Data.Data.self.maxPhy;
            if (Season4Data.Data.self.physical > max)
            {
                Season4Data.Data.self.physical = max;
            }
        }

        /// <summary>
        /// A negative count only lowers money. A positive count also raises totalMoney, teamMoney
        /// and the TotalMoney task counter.
        /// </summary>
        public static void AddMoney(int count)
        {
            Season4Data.Data.self.money += count;
            if (count > 0)
            {
                Season4Data.Data.self.totalMoney += count;
                Season4Data.Data.self.teamMoney += count;
                Season4Data.Data.self.AddTaskFinishedCount(S4TaskType.TotalMoney, count);
            }
        }

        public static void SaveAllInfoToServer()
        {
            int teamVersion = Vals_Season.Inst._teamVersion;
            // Sends teamMoney and totalMoney cast to int, together with the current team version.
            DataNet.ClubNetDao.SetMemberAllInfo(Season4Data.Data.userGId,Season4Data.Data.serverName, Season4Data.Data.userName, (int)Season4Data.Data.self.teamMoney, (int)Season4Data.Data.self.totalMoney, teamVersion, null);
        }

        public static string SaveSelf(bool force=false)
        {
            // Returns null without writing when auto-save is off and force is false, when the
            // login no longer matches OnLogin, or when no data is loaded.
            if (!force && !CommonCode.SaveLoad._allowAutoSave)
            {
                return null;
            }
            if (!IsRightAccount())
            {
                return null;
            }

            if (Season4Data.Data == null)
            {
                return null;
            }

            // saveTime is stamped before serializing, so the stored copy carries it for the
            // comparison in TryLoadServerData.
            Season4Data.Data.self.saveTime = JalmeDex.Game_SaveLoad.rTimeOnServer;
            string ssCache = GetSelfData();
            PlayerPrefs.SetString(DATA_KEY, ssCache);
            PlayerPrefs.Save();

            return ssCache;
        }

        // 保存自己的数据到服务器
        public static void SaveSelfToServer()
        {
            S4DataLoadListener.OnSaveData(null, null);
        }

        public static string GetSelfJsonData()
        {
            // Plain JSON, with none of the compression or encryption that GetSelfData applies.
            return JsonUtility.ToJson(Season4Data.Data.self);
        }

        public static void TryLoadServerData(string dataStr, bool useServerData)
        {
            // Reloads the self data before comparing, so the local saveTime comes from the current
            // stored copy. Exceptions in the body are swallowed, and the local data is kept.
            Season4Data.instance.ReLoadSelf();
            try
            {
                if (dataStr != null)
                {
                    dataStr = JalmeDex.SaveSecurityUtil.DecryptByNowLoginInfo(dataStr);
                    if (dataStr.StartsWith("gzip_1_"))
                    {
                        dataStr = CommonCode.SG_GZIP.Decompress(dataStr);
                    }
                }
                if (!string.IsNullOrEmpty(dataStr))
                {
                    S4SelfDataEntity tempData = JsonUtility.FromJson<S4SelfDataEntity>(dataStr);


                    List<string> list = new List<string>();
                    for(int i = 0;i < tempData.guides.Count;i ++)
                    {
                        if(!list.Contains(tempData.guides[i]))
                        {
                            list.Add(tempData.guides[i]);
                        }
                    }
                    tempData.guides = list;


                    // The server copy is re-serialized after its guide keys are deduplicated, and
                    // that string is what gets stored.
                    dataStr = JsonUtility.ToJson(tempData);
                    // For example, local 100 and server 120: the server wins. Local 0 with
                    // useServerData true: the server wins whatever its time. Equal non-zero times
                    // keep the local copy.
                    if (tempData.saveTime > Season4Data.Data.self.saveTime || (Season4Data.Data.self.saveTime == 0 && useServerData))
                    {
                        PlayerPrefs.SetString(DATA_KEY, dataStr);
                        PlayerPrefs.Save();
                        Season4Data.instance.ReLoadSelf();
                    }
                }
            }
            catch
            {
            }


        }

        private static string GetSelfData()
        {
            // 目前使用gzip和加密
            string ssDrString = CommonCode.SG_GZIP.Compress(JsonUtility.ToJson(Season4Data.Data.self));
            // Encryption runs after compression; the load paths undo these steps in reverse order.
            ssDrString = JalmeDex.SaveSecurityUtil.EncryptByNowLoginInfo(ssDrString, -1);

            return ssDrString;
        }

        // 加载
        public static void LoadClubInfo(MonoBehaviour obj, Action onFinish)
        {
            // The coroutine runs on obj. If obj is destroyed or its GameObject is deactivated
            // first, the coroutine stops and onFinish never runs.
            obj.StartCoroutine(DoLoadClubInfo(onFinish));
        }

        private static System.Collections.IEnumerator DoLoadClubInfo(Action onFinish)
        {
            // onFinish is called only after the yielded load coroutine finishes.
            yield return S4DataLoadListener.LoadClubInfo();
            if (onFinish != null)
            {
                onFinish();
            }
        }

        // 不分地图加载战绩
        public static void LoadBattleData(MonoBehaviour obj, Action onFinish)
        {
            obj.StartCoroutine(DoLoadBattleData(onFinish));
        }
        private static System.Collections.IEnumerator DoLoadBattleData(Action onFinish)
        {
            yield return S4DataLoadListener.LoadBattleData();
            if (onFinish != null)
            {
                onFinish();
            }
        }

        public static void LoadMapAndBattleData(MonoBehaviour obj, Action onFinish)
        {
            obj.StartCoroutine(DoLoadMapAndBattleData(onFinish));
        }
        private static System.Collections.IEnumerator DoLoadMapAndBattleData(Action onFinish)
        {
            yield return S4DataLoadListener.LoadMapAndBattleData();
            if (onFinish != null)
            {
                onFinish();
            }
        }

        /// <summary>
        /// Applies one battle at a point. It updates the same-point streak, adds progress to the
        /// player's own record, estimates the shared finish progress, and uploads the player's
        /// points when IsRightMap holds. If the shared progress crosses 100 at a HomeTown or
        /// Village whose area affix is S4NailislAffix, it refunds rebackPhy stamina. Finally it
        /// updates task counters.
        /// </summary>
        public static void FinishOneBattle(MonoBehaviour obj, int gpIndex)
        {
            // Repeating the last point increments the streak. A new point resets it to 0, so the
            // count is the number of repeats after the first battle.
            if (gpIndex == Season4Data.Data.self.lastBattleP)
            {
                Season4Data.Data.self.continueSameBPCount++;
            }
            else
            {
                Season4Data.Data.self.lastBattleP = gpIndex;
                Season4Data.Data.self.continueSameBPCount = 0;
            }
            MapPointData posData = Season4Data.Data.global.mapData.GetPos(gpIndex);
            float nowProgress = Season4Data.Data.self.GetProgress(gpIndex);
            float battleProgressAdd = SingletonConfig<Season4Config>.instance.data.GetBattleProgress(posData.type);
            // The bonus is computed from the base before doubling. For example, base 10, bonus 3
            // and the double buff active give 10*2+3 = 23.
            float AcAddAdd = Season4Data.Data.GetBattleProgressAdd(gpIndex, battleProgressAdd);
            if(Season4Data.Data.IsActiveShopBuff<S4BattleProgressDoubleBuff>())
            {
                battleProgressAdd *= 2;
            }
            battleProgressAdd += AcAddAdd;
            nowProgress += battleProgressAdd;

            Season4Data.Data.justBattleGpIndex = gpIndex;
            // Records the point and its status before this battle for other code to read.
            Season4Data.Data.justBPOldStatus = posData.status;

            float oldProgress = Season4Data.Data.global.GetFinishProgress(gpIndex);
            // A local estimate of the shared progress: the stored global value plus this battle's
            // gain. This method never writes it back.
            float nowFinishProgress = oldProgress + battleProgressAdd;

            Season4Data.Data.self.SetProgress(gpIndex, nowProgress);

            int cbCount = Season4Data.Data.self.GetContinueBattleCount(gpIndex);
            // The count restarts at 1 when the tracked point differs, because
            // GetContinueBattleCount then returns 0.
            Season4Data.Data.self.SetContinueBattleCount(gpIndex, cbCount+1);

            int localMapIndex;
            int localGpIndex;
            MapData.ChangeGlobalToLocal(gpIndex, out localGpIndex, out localMapIndex);

            // The points are tagged with nowMapId, then uploaded with up to three attempts by
            // SaveMemberBattleData.
            if (Season4Data.Data.IsRightMap())
            {
                Season4Data.Data.self.points.mapId = Season4Data.Data.self.nowMapId;
                string pointsJsonStr = JsonUtility.ToJson(Season4Data.Data.self.points);
                obj.StartCoroutine(SaveMemberBattleData(3, Season4Data.Data.userGId, Season4Data.Data.global.mapData.id, pointsJsonStr));
            }

            // Captured before RefreshPointsStatus so that CheckFinishTask sees the status as it
            // was before this battle.
            MapPointStatus oldStatus = posData.status;
            Season4Data.Data.RefreshPointsStatus();

            // Fires only on the battle that crosses 100. For example, 95 plus a gain of 10
            // triggers it; a point already at 100 never does.
            if (oldProgress < 100 && nowFinishProgress >= 100)
            {
                if (posData.type == MapPointType.HomeTown || posData.type == MapPointType.Village)
                {
                    // localMapIndex from ChangeGlobalToLocal picks the area whose affix is
                    // checked.
                    int affix = Season4Data.Data.global.mapData.areas[localMapIndex].affix;
                    AS4NodeAffix affixData = SingletonConfig<Season4Config>.instance.affixes.GetAffix(affix);
                    if (affixData is S4NailislAffix)
                    {
                        AddPhy(((S4NailislAffix)affixData).rebackPhy);
                    }
                }
            }
            CheckFinishTask(gpIndex, oldStatus);
        }

        /// <summary>
        /// Area 0 counts A0 tasks, area 1 counts A1 tasks plus battles at Debuff towers, and any
        /// other area counts A2 tasks plus distinct Debuff towers. A help is counted when the point
        /// was not Occupied and the shared progress still exceeds the player's own progress, which
        /// by now includes this battle's gain.
        /// </summary>
        private static void CheckFinishTask(int gpIndex, MapPointStatus oldStatus)
        {
            int localMapIndex;
            int localGpIndex;
            MapData.ChangeGlobalToLocal(gpIndex, out localGpIndex, out localMapIndex);
            float oldProgress = Season4Data.Data.global.GetFinishProgress(gpIndex);
            float nowProgress = Season4Data.Data.self.GetProgress(gpIndex);
            if (localMapIndex == 0)
            {
                Season4Data.Data.self.AddTaskFinishedCount(S4TaskType.A0Battle, 1);
                if (oldStatus != MapPointStatus.Occupied && oldProgress > nowProgress)
                {
                    Season4Data.Data.self.AddTaskFinishedCount(S4TaskType.A0Help, 1);
                }
            }
            else if (localMapIndex == 1)
            {
                Season4Data.Data.self.AddTaskFinishedCount(S4TaskType.A1Battle, 1); 
                if (oldStatus != MapPointStatus.Occupied && oldProgress > nowProgress)
                {
                    Season4Data.Data.self.AddTaskFinishedCount(S4TaskType.A1Help, 1);

                }
                if(Season4Data.Data.global.mapData.GetPos(gpIndex).towerType == TowerType.Debuff)
                {
                    Season4Data.Data.self.AddTaskFinishedCount(S4TaskType.A1BattleInDT, 1);
                }
            }
            else
            {
                Season4Data.Data.self.AddTaskFinishedCount(S4TaskType.A2Battle, 1);
                if (oldStatus != MapPointStatus.Occupied && oldProgress > nowProgress)
                {
                    Season4Data.Data.self.AddTaskFinishedCount(S4TaskType.A2Help, 1);
                }
                if(Season4Data.Data.global.mapData.GetPos(gpIndex).towerType == TowerType.Debuff)
                {
                    // Each Debuff tower counts once, and the counter is set to the number of
                    // distinct towers recorded.
                    if(!Season4Data.Data.self.difBattleDT.Contains(gpIndex))
                    {
                        Season4Data.Data.self.difBattleDT.Add(gpIndex);
                        Season4Data.Data.self.SetTaskFinishedCount(S4TaskType.A2BattleInDifDT, Season4Data.Data.self.difBattleDT.Count);
                    }
                }
            }
        }

        /// <summary>
        /// Sends the data and waits one frame at a time until the callback reports a code. Codes 1
        /// and 2 retry while attempts remain, so a starting tryCount of 3 allows at most three
        /// requests. Any other code ends the coroutine.
        /// </summary>
        private static System.Collections.IEnumerator SaveMemberBattleData(int tryCount, string userGId, string mapId, string data)
        {
            if (tryCount <= 0)
            {
                yield break;
            }
            tryCount--;
            // Starts at -1 so the loop keeps waiting until the callback sets a non-negative code.
            int code = -1;
            DataNet.ClubNetDao.SaveMemberBattle(userGId, mapId, data, (result) => { code = result; } );
            while (code < 0)
            {
                yield return null;
            }
            if (code == 1 || code == 2)
            {
                yield return SaveMemberBattleData(tryCount, userGId, mapId, data);
            }
        }
    }
}
