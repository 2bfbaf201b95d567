/*
 * Hooks season 2 data into the game's load and save flow. Init subscribes once to the loading
 * manager's before- and after-load hooks, the server-save event and scene loads. After a load,
 * LoadS2Data fetches the season entity from the server and applies either the server data or the
 * local data. It retries through a message box until a pass succeeds, then raises onLoadDataEvent.
 * OnSaveData uploads the season data plus the endless record level, and skips the upload when
 * neither has changed since the last successful upload, which _oldData and _oldScore remember.
 */
using DataNet;
using JalmeDex;
using UnityEngine;
using System.Collections;
using System;
using UnityEngine.SceneManagement;
using Season1;

namespace Season2
{
    public class DataLoadListener : ABaseS2Listener
    {
        /// <summary>
        /// Replaced from Season2Config in Init; used as the season key for both the fetch and the
        /// upload.
        /// </summary>
        public static int SEASON_NUM = 2;

        /// <summary>
        /// JSON from the last successful upload; LoadS2Data nulls it, so the first save after a
        /// load always uploads.
        /// </summary>
        private static string _oldData;

        private static int _oldScore;

        private static bool _inited;

        public static event Action onLoadDataEvent;

        public static void Init()
        {
            if (_inited)
            {
                return;
            }
            // Set before the ban check, so a banned season also makes later Init calls return at
            // once.
            _inited = true;
            if (ban)
            {
                return;
            }
            SEASON_NUM = SingletonConfig<Season2Config>.instance.SeasonNum;
            loadingManager.onBeforeLoadDataEvent += LoadS2Info;
            loadingManager.onAfterLoadDataEvent += LoadS2Data;
            Game_SaveLoad.OnSaveDataToServerEvent += OnSaveData;
            SceneManager.sceneLoaded += OnSceneLoad;
        }

        private static void OnSceneLoad(Scene scene, LoadSceneMode mode)
        {
            if (scene.name == "main")
            {
                // A MoneyAndDisputeListener is created each time a scene named main loads.
                MoneyAndDisputeListener.CreateInstance();
            }
        }

        private static void OnSaveData(Action onOk, Action onFail)
        {
            Debug.Log("保存赛季2数据到服务器");
            if (!Season2Dao.IsRightAccount())
            {
                Debug.LogError("存档错乱。。。。");
                onOk?.Invoke();
                return;
            }
            int nTargetSaveSlot = Game_SaveLoad.rwNetSaveSlot;
            String str = Season2Dao.Save(false);
            // A null save result also counts as success, with nothing uploaded.
            if (str == null)
            {
                onOk?.Invoke();
                return;
            }
            Season2Dao.dirty = false;
            String strData = Season2Dao.GetJsonData();
            // Change detection compares GetJsonData and the record level against the last upload,
            // while the payload sent is the string returned by Save.
            if (_oldData == strData && _oldScore == Game_SaveLoad.rwEndlessRecordLevel)
            {
                onOk?.Invoke();
                return;
            }
            int score = Game_SaveLoad.rwEndlessRecordLevel;
            SeasonNetDao.SetAllData(nTargetSaveSlot, SEASON_NUM, score, str, delegate (int code)
            {
                // The cache is updated only on code 0, so after a failure the next save sees a
                // difference and uploads again.
                if (code == 0)
                {
                    _oldData = strData;
                    _oldScore = score;
                    onOk?.Invoke();
                }
                else
                {
                    onFail?.Invoke();
                }
            });
        }

        private static IEnumerator LoadS2Info()
        {
            Debug.Log("加载赛季2信息.................................");
            yield break;
        }

        private static void TriggerLoadEvent()
        {
            if (onLoadDataEvent != null)
            {
                // Each subscriber is invoked in turn; an exception from one propagates, and the
                // remaining subscribers are not called.
                Delegate[] invocationList = onLoadDataEvent.GetInvocationList();
                for (int i = 0; i < invocationList.Length; i++)
                {
                    invocationList[i].DynamicInvoke();
                }
            }
        }

        private static IEnumerator LoadS2Data(bool isUseServerData)
        {
            Debug.Log("加载LoadS2Data,使用服务器数据:" + isUseServerData);
            _oldData = null;
            yield return null;
            if (Season2Data.ban)
            {
                TriggerLoadEvent();
                yield break;
            }
            // -1 means the server callback has not run yet; the loop below polls it once per
            // frame.
            int tempCode = -1;
            SeasonNetDao.GetAllData(Game_SaveLoad.rwNetSaveSlot, SEASON_NUM, delegate (int code, UserSeasonEntity entity)
            {
                tempCode = code;
                if (code == 0)
                {
                    try
                    {
                        Season2Dao.OnLogin();
                        // An empty server payload is applied as it is. Otherwise the server data
                        // wins when isUseServerData is set or no local data exists, and in every
                        // other case the local data is reloaded.
                        if (string.IsNullOrEmpty(entity.data))
                        {
                            Season2Dao.SetData(entity.data);
                        }
                        else
                        {
                            String strData = entity.data;
                            if (isUseServerData || !Season2Dao.HasLocalData())
                            {
                                Season2Dao.SetData(strData);
                            }
                            else
                            {
                                Season2Data.instance.ReLoad();
                            }
                        }
                    }
                    catch (Exception exc)
                    {
                        Debug.LogException(exc);
                        // Overrides the 0 set above so the failed apply goes through the retry path.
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
                Game_ExFunc.popMsgBox("error", "error_msgBox_getSeasonInfo_fail", "retry", true, delegate
                {
                    bRetry = true;
                }, null);
                while (!bRetry)
                {
                    yield return null;
                }
                // The whole load, including the fetch, runs again as a nested coroutine, so
                // onLoadDataEvent fires only after a pass that succeeds.
                yield return LoadS2Data(isUseServerData);
            }
            else
            {
                TriggerLoadEvent();
            }
        }
    }
}
