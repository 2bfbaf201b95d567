/*
 * Connects the Season 6 save data to the game's load and save cycle. Init runs once and hooks
 * three handlers: LoadSeasonData runs after the main data loads, OnSaveData runs on each server
 * save, and AddItem takes granted Season 6 items. LoadSeasonData fetches the season record and
 * retries through a message box until it succeeds. It fires onLoadDataEvent only after a
 * successful load or when S6Data.ban is set. OnSaveData skips the network call when the JSON,
 * score and tag match the last save the server accepted with code 0.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DataNet;

namespace Season6
{
    /// <summary>
    /// 赛季数据读写管理
    /// </summary>
    public class S6DataLoadListener : ABaseS6Listener
    {
        /// <summary>
        /// 601 is the default; Init replaces it with the configured season number.
        /// </summary>
        public static int SEASON_NUM = 601;
        public static event Action onLoadDataEvent;

        /// <summary>
        /// These hold the last data, score and tag the server accepted with code 0; OnSaveData uses
        /// them to skip identical uploads.
        /// </summary>
        private static string _oldData;
        private static int _oldScore;
        private static string _oldTag;
        static bool _inited = false;
        public static void Init()
        {
            // The _inited guard keeps repeat calls from subscribing the handlers twice.
            if (_inited) { return; }
            _inited = true;
            Debug.Log("初始化赛季参数：S6");
            if (S6DataLoadListener.ban)
            {
                return;
            }
            SEASON_NUM = S6Config.instance.SeasonNum;
            JalmeDex.loadingManager.onAfterLoadDataEvent += LoadSeasonData;
            JalmeDex.Game_SaveLoad.OnSaveDataToServerEvent += OnSaveData;
            JalmeDex.Game_SaveLoad.addItemProxy += AddItem;
        }

        //存档时调用
        public static void OnSaveData(Action onOk, Action onFail)
        {
            // dirty is cleared before the save is attempted, so it stays cleared even when the
            // upload later fails.
            S6Dao.dirty = false;
            var slot = JalmeDex.Game_SaveLoad.rwNetSaveSlot;
            var seasonData = S6Dao.Save(false);
            // No season data means there is nothing to upload, and the save counts as successful.
            if (seasonData == null)
            {
                if (onOk != null) onOk();
                return;
            }

            string tag = JalmeDex.Game_SaveLoad.rMainEquipType.ToString();

            var jsonOldData = S6Dao.GetJsonData();
            //如果连续2 次存储一样的数据，则不进行网络请求
            if (jsonOldData.Equals(_oldData)
                && _oldScore == JalmeDex.Game_SaveLoad.rwEndlessRecordLevel
                && _oldTag == tag)
            {
                if (onOk != null) onOk();
                return;
            }
            var score = JalmeDex.Game_SaveLoad.rwEndlessRecordLevel;
            SeasonNetDao.SetAllData(slot, SEASON_NUM, score, seasonData, tag, (code) =>
            {
                // Code 3001 reports success without updating the cache, so the next save with the
                // same data is sent again; only code 0 updates the cache, and any other code calls
                // onFail.
                if (code == 3001)
                {
                    if (onOk != null)
                    {
                        onOk();
                    }
                    return;
                }
                if (code == 0)
                {
                    _oldData = jsonOldData;
                    _oldScore = score;
                    _oldTag = tag;
                    if (onOk != null)
                    {
                        onOk();
                    }
                    return;
                }
                if (onFail != null) onFail();
            });
        }

        static bool AddItem(string itemName, int count)
        {
            // Each Season 6 item name is applied to S6Dao and saved locally; true tells the caller
            // the item was handled, and false lets it handle names not listed here.
            if (itemName == "s6_hoe")
            {
                S6Dao.AddHoe(count);
                S6Dao.Save(false);
                return true;
            }
            if (itemName == "s6_ore1")
            {
                S6Dao.AddOre(S6OreType.Ore1, count);
                S6Dao.Save(false);
                return true;
            }
            if (itemName == "s6_ore2")
            {
                S6Dao.AddOre(S6OreType.Ore2, count);
                S6Dao.Save(false);
                return true;
            }
            if (itemName == "s6_ore3")
            {
                S6Dao.AddOre(S6OreType.Ore3, count);
                S6Dao.Save(false);
                return true;
            }
            if (itemName == "s6_ore4")
            {
                S6Dao.AddOre(S6OreType.Ore4, count);
                S6Dao.Save(false);
                return true;
            }
            if (itemName == "s6_drillBit")
            {
                S6Dao.AddDrillBit(count);
                S6Dao.Save(false);
                return true;
            }
            if (itemName == "s6_bomb")
            {
                S6Dao.AddBomb(count);
                S6Dao.Save(false);
                return true;
            }
            if (itemName == "s6_sweepCard")
            {
                S6Data.Data.rwSweepCount += count;
                S6Dao.Save(false);
                return true;
            }
            return false;
        }

        //进游戏后只会触发一次
        static void TriggerLoadEvent()
        {
            if (onLoadDataEvent != null)
            {
                // Each subscriber is invoked one by one through its own delegate.
                foreach (var func in onLoadDataEvent.GetInvocationList())
                {
                    func.DynamicInvoke();
                }
            }
        }

        //进游戏后只会触发一次
        static IEnumerator LoadSeasonData(bool isUseServerData)
        {
            // Clearing _oldData means the first save after a load is not skipped as a repeat.
            _oldData = null;
            yield return null;
            if (S6Data.ban)
            {
                TriggerLoadEvent();
                yield break;
            }

            //读取赛季信息
            int tempCode = -1;
            // tempCode stays at -1 until a reply arrives; the callback then sets the server code,
            // or 1 if applying the data threw.
            SeasonNetDao.GetAllData(JalmeDex.Game_SaveLoad.rwNetSaveSlot,
                SEASON_NUM, (code, entity) =>
                {
                    tempCode = code;
                    if (code == 0)
                    {
                        try
                        {
                            S6Dao.OnLogin();
                            if (string.IsNullOrEmpty(entity.data))
                            {
                                S6Dao.SetData(entity.data);
                            }
                            else
                            {
                                var sdata = entity.data;
                                //避免本地新手数据没有被保存的情况
                                if (isUseServerData || !S6Dao.HasLocalData())
                                {
                                    S6Dao.SetData(sdata);
                                }
                                else
                                {
                                    // In this case the server copy is not applied, and S6Data
                                    // reloads its own data instead.
                                    S6Data.instance.ReLoad();
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            Debug.LogException(e);
                            tempCode = 1;
                        }
                    }
                });
            // This polls each frame until the callback has set tempCode.
            while (tempCode < 0)
            {
                yield return null;
            }
            if (tempCode != 0)
            {
                bool bRetry = false;
                JalmeDex.Game_ExFunc.popMsgBox("error", "error_msgBox_getSeasonInfo_fail", "retry", true, () =>
                {
                    bRetry = true;
                }, null);
                while (!bRetry)
                {
                    yield return null;
                }
                // After the player taps retry, the whole load restarts as a nested run with the
                // same flag; onLoadDataEvent fires only once a run succeeds.
                yield return LoadSeasonData(isUseServerData);
                yield break;
            }
            TriggerLoadEvent();
        }
    }
}
