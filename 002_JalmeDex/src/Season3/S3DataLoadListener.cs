/*
 * Hooks season 3 data into the game's load, save and item-grant flows, and Init subscribes these
 * hooks once. After the main data loads, LoadS3Data fetches the season record from the server,
 * chooses server or local data, and then raises onLoadDataEvent. Each server save uploads the
 * encrypted data with the score and equipment tag, unless nothing has changed since the last
 * successful upload. Item grants named for season 3 tickets are routed to Season3Dao.
 */
using CommonCode;
using DataNet;
using JalmeDex;
using System;
using System.Collections;
using UnityEngine;

namespace Season3
{
    public class S3DataLoadListener : ABaseS3Listener
    {
        /// <summary>
        /// Default season number, replaced in Init by the configured value.
        /// </summary>
        public static int SEASON_NUM = 31;

        /// <summary>
        /// Last successfully uploaded JSON, score and tag, compared on each save to skip unchanged
        /// uploads.
        /// </summary>
        private static string _oldData;
        private static int _oldScore;
        private static string _oldTag;
        private static bool _inited = false;
        public static void Init()
        {
            // _inited is set before ban is checked, so a second call never subscribes the handlers
            // twice.
            if (_inited) { return; }
            _inited = true;
            if (ABaseS3Listener.ban)
            {
                return;
            }
            SEASON_NUM = SingletonConfig<Season3Config>.instance.SeasonNum;
            loadingManager.onAfterLoadDataEvent += LoadS3Data;
            Game_SaveLoad.OnSaveDataToServerEvent += OnSaveData;
            Game_SaveLoad.addItemProxy += AddItem;
        }
        private static void OnSaveData(Action onOk, Action onFail)
        {
            int slot = Game_SaveLoad.rwNetSaveSlot;
            string data = Season3Dao.Save();
            // Save returns null when auto-save is off, when the account or slot has changed since
            // login, or when there is no data. In those cases the hook reports success without
            // uploading.
            if (data == null)
            {
                onOk?.Invoke();
                return;
            }

            string tag = Game_SaveLoad.rMainEquipType.ToString();
            string jsonStr = Season3Dao.GetJsonData();
            if (jsonStr.Equals(_oldData) && _oldScore == Game_SaveLoad.rwEndlessRecordLevel && _oldTag == tag)
            {
                // 没数据变化 同时评分也没有变化，本来打算遇到评分变化就请求，考虑到游戏中途评分变化也比较随机，别乱请求了
                onOk?.Invoke();
                return;
            }
            int score = Game_SaveLoad.rwEndlessRecordLevel;
            SeasonNetDao.SetAllData(slot, SEASON_NUM, score, data, tag, (code) =>
            {
                if (code == 0)
                {
                    // The cache is updated only on code 0, so after a failed upload the same data
                    // is sent again on the next save.
                    _oldData = jsonStr;
                    _oldScore = score;
                    _oldTag = tag;
                    onOk?.Invoke();
                }
                else
                {
                    onFail?.Invoke();
                }
            });
        }
        private static bool AddItem(string itemName, int count)
        {
            // Returns true only for names handled here. s3_ticket adds tickets and saves locally.
            // Names starting with s3_BossTicket_ have that prefix stripped and are accepted only
            // if the config knows the remaining boss name.
            if (itemName.Equals("s3_ticket"))
            {
                Season3Dao.AddTicket(count);
                Season3Dao.Save();
                return true;
            }
            else if (itemName.StartsWith("s3_BossTicket_"))
            {
                string realName = itemName.Substring("s3_BossTicket_".Length);
                if (SingletonConfig<Season3BattleConfig>.instance.GetBossDataLevel(realName) != null)
                {
                    Season3Dao.AddBossTicketCount(realName, count);
                    return true;
                }
            }

            return false;
        }


        public static event Action onLoadDataEvent;
        private static void TriggerLoadEvent()
        {
            if (onLoadDataEvent != null)
            {
                // Handlers run in subscription order with no arguments; an exception from one
                // surfaces as a TargetInvocationException and skips the remaining handlers.
                Delegate[] array = onLoadDataEvent.GetInvocationList();
                for (int i = 0; i < array.Length; i++)
                {
                    object[] args = new object[]{
                    };
                    array[i].DynamicInvoke(args);
                }
            }
        }
        private static IEnumerator LoadS3Data(bool isUseServerData)
        {
            // Clearing _oldData makes the first save after a load always upload.
            _oldData = null;
            yield return null;

            if (Season3Data.ban)
            {
                TriggerLoadEvent();
                yield break;
            }
            // -1 means the server reply has not arrived yet; the loop below polls until the
            // callback sets a code.
            int tempCode = -1;
            SeasonNetDao.GetAllData(Game_SaveLoad.rwNetSaveSlot, SEASON_NUM, (code, entity) =>
            {
                tempCode = code;
                if (code == 0)
                {
                    try
                    {
                        Season3Dao.OnLogin();
                        // An empty server record is passed straight to SetData. Otherwise the
                        // server data is used when requested or when no local copy exists, and the
                        // local data is reloaded in the remaining case.
                        if (string.IsNullOrEmpty(entity.data))
                        {
                            Season3Dao.SetData(entity.data);
                        }
                        else
                        {
                            string data = entity.data;
                            if (isUseServerData || !Season3Dao.HasLocalData())
                            {
                                Season3Dao.SetData(data);
                            }
                            else
                            {
                                // 读取
                                Season3Data.instance.ReLoad();
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                        // Marks the load as failed so the retry dialog is shown.
                        tempCode = 1;
                    }
                }
            });

            while (tempCode < 0)
            {
                yield return null;
            }

            if (tempCode != 0)
            {
                bool bRetry = false;
                Game_ExFunc.popMsgBox(eText_Language.error.ToString()
                    , eText_Language.error_msgBox_getSeasonInfo_fail.ToString()
                    , eText_Language.retry.ToString(), true, () =>
                    {
                        bRetry = true;
                    }, null);

                // After the player taps retry the whole load runs again recursively, and
                // onLoadDataEvent fires only once it succeeds.
                while (!bRetry)
                {
                    yield return null;
                }

                yield return LoadS3Data(isUseServerData);
                yield break;
            }
            TriggerLoadEvent();
        }
    }
}
