/*
 * Connects Season 7 data to the game's load and save cycle. After Init subscribes its handlers, a
 * game data load first loads this season's save from the server and then the player's gang info.
 * Both steps are coroutines that wait on callbacks and show a retry dialog on failure. A game save
 * uploads the season data only when it differs from the last successful upload. Loading the main
 * scene refreshes either the gang invites or the battle info, depending on whether the player has
 * a gang.
 */
using CommonCode;
using DataNet;
using JalmeDex;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;

namespace Season7
{
    public class S7DataLoadListener : ABaseS7Listener
    {
        /// <summary>
        /// Season id sent with every request; Init replaces it with the configured SeasonNum unless
        /// ban is set.
        /// </summary>
        public static int SEASON_NUM = 701;

        /// <summary>
        /// Last successfully uploaded JSON, score and tag; LoadSelfData resets _oldData so the
        /// first save after a load uploads again.
        /// </summary>
        private static string _oldData;
        private static int _oldScore;
        private static string _oldTag;

        public static event Action onLoadDataEvent;

        /// <summary>
        /// Set before the ban check, so a banned Init is never retried.
        /// </summary>
        private static bool _inited;
        public static void Init()
        {
            if (_inited)
            {
                return;
            }
            _inited = true;
            Debug.Log("初始化赛季参数：S7");
            if (ban)
            {
                return;
            }
            SEASON_NUM = S7Config.instance.SeasonNum;
            loadingManager.onAfterLoadDataEvent += LoadSeasonData;
            Game_SaveLoad.OnSaveDataToServerEvent += OnSaveData;
            SceneManager.sceneLoaded += OnLoadScene;
        }

        private static void OnLoadScene(Scene scene, LoadSceneMode mode)
        {
            if (scene.name == "main" && Game_SaveLoad.rCurSlotRoleInfo != null)
            {
                if (!S7Data.Data.HasGang())
                {
                    S7Dao.LoadMyInvites(null);
                }
                else
                {
                    S7Dao.ReloadBattleInfo(null);
                }
            }
        }

        public static void OnSaveData(Action onOk, Action onFail)
        {
            GangMemberEntity info = S7Data.Data.GetMyMemberInfo();
            if (info != null)
            {
                // Pushes level, name or head changes to the gang member record, without waiting
                // for the result.
                if (info.playerLv != Game_SaveLoad.rwRoleLv || info.gameUserName != Game_SaveLoad.rwRoleName || info.playerHead != Game_SaveLoad.rwHeadIconId)
                {
                    GangNetDao.updateMemberInfo(info.id, Game_SaveLoad.rwRoleLv, Game_SaveLoad.rwRoleName, Game_SaveLoad.rwHeadIconId, null);
                }
            }


            var slot = Game_SaveLoad.rwNetSaveSlot;

            // A null save means nothing to upload, which is reported as success.
            var data = S7Dao.Save(false);
            if (data == null)
            {
                onOk?.Invoke();
                return;
            }
            // The dirty flag is cleared before the upload and is not set again if the upload
            // fails.
            S7Dao.dirty = false;
            var tag = Game_SaveLoad.rMainEquipType.ToString();
            var jsonStr = S7Dao.GetJsonData();
            // Skips the upload when the JSON, the endless record level and the equip tag all match
            // the last upload.
            if (jsonStr.Equals(_oldData) && _oldScore == Game_SaveLoad.rwEndlessRecordLevel && _oldTag == tag)
            {
                onOk?.Invoke();
                return;
            }
            var score = Game_SaveLoad.rwEndlessRecordLevel;
            SeasonNetDao.SetAllData(
                slot, SEASON_NUM, score, data, tag, code =>
                {
                    // 3001 is reported as success without updating the cache, so the next save
                    // tries the upload again.
                    if (code == 3001)
                    {
                        onOk?.Invoke();
                        return;
                    }
                    if (code == 0)
                    {
                        _oldData = jsonStr;
                        _oldScore = score;
                        _oldTag = tag;
                        onOk?.Invoke();
                        return;
                    }
                    onFail?.Invoke();
                });
        }

        private static void TriggerLoadEvent()
        {
            if (onLoadDataEvent != null)
            {
                // Each subscriber is invoked separately through its own delegate.
                foreach (Action invocationListEvent in onLoadDataEvent.GetInvocationList())
                {
                    invocationListEvent.DynamicInvoke();
                }
            }
        }

        private static IEnumerator LoadSeasonData(bool isUseServerData)
        {
            // Gang state is cleared first, then the self data and the gang info load in that
            // order.
            S7Data.Data.ClearGang();
            yield return LoadSelfData(isUseServerData);
            yield return LoadGangInfo();
        }

        private static IEnumerator LoadSelfData(bool isUseServerData)
        {
            _oldData = null;
            yield return null;
            if (S7Data.ban)
            {
                TriggerLoadEvent();
                yield break;
            }

            // -1 means the callback has not arrived yet; the loop below waits frame by frame with
            // no timeout.
            var tempCode = -1;
            SeasonNetDao.GetAllData(Game_SaveLoad.rwNetSaveSlot, SEASON_NUM, (code, entity) =>
            {
                tempCode = code;

                if (code == 0)
                {
                    try
                    {
                        S7Dao.OnLogin();
                        // Empty server data is passed to SetData as it is; otherwise server data
                        // wins when isUseServerData is set or no local data exists, else the local
                        // data is reloaded.
                        if (string.IsNullOrEmpty(entity.data))
                        {
                            S7Dao.SetData(entity.data);
                        }
                        else
                        {
                            var serverData = entity.data;
                            if (isUseServerData || !S7Dao.HasLocalData())
                            {
                                S7Dao.SetData(serverData);
                            }
                            else
                            {
                                S7Data.instance.ReLoad();
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                        // An exception while applying the data is turned into failure code 1 so
                        // the retry dialog appears.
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
                var bRetry = false;
                Game_ExFunc.popMsgBox("error", "error_msgBox_getS7Info_fail", "retry", true, () => { bRetry = true; });
                while (!bRetry)
                {
                    yield return null;
                }
                // Retry restarts the whole load, clearing the gang again; yield break afterwards
                // stops the load event from firing twice.
                yield return LoadSeasonData(isUseServerData);
                yield break;
            }


            TriggerLoadEvent();
            // Subscribers are notified before InitGangParams runs.
            S7Dao.InitGangParams();
        }

        public static IEnumerator LoadGangInfo()
        {
            if (S7Data.ban)
            {
                yield break;
            }
            var tempCode = -1;
            GangNetDao.GetMyGangInfo((result, entity) =>
            {
                tempCode = result;
                if (result == 0)
                {
                    S7Data.Data.LoadGangInfo(entity);
                }
                else if (result == 10005 || result == 10003)
                {
                    S7Data.Data.LoadGangInfo(null);
                    tempCode = 0;
                    Debug.Log("公会信息为空:" + result);
                }
            });

            while (tempCode < 0)
            {
                yield return null;
            }

            if (tempCode != 0)
            {
                var bRetry = false;
                Game_ExFunc.popMsgBox("error", "error_msgBox_getGangInfo_fail", "retry", true, () => { bRetry = true; });
                while (!bRetry)
                {
                    yield return null;
                }
                // A retry here repeats only the gang info request.
                yield return LoadGangInfo();
                yield break;
            }
        }
    }
}
