/*
 * Server-wide race activity for players flagged as new in the season. Boss first kills, mine depth
 * and dungeon stars are reported to the server through FirstKillDao, together with a small JSON
 * info block that carries the role name. The best level sent for each race type and the
 * claimed-reward flags are saved as JSON Hashtables under this class's key. Local progress
 * advances only after the server accepts a submission or reports a full table. GetAllServerData
 * fetches the board for every configured tag and caches it in memory for _gapRefreshTime minutes;
 * ResetLastTime forces the next call to fetch again.
 */
using System.Collections.Generic;
using System;
using CommonCode;
using DataNet;
using Season;

namespace JalmeDex {
    [Serializable]
    public class Game_ActivityAllServerRacing : Game_Activity {
        /// <summary>
        /// Used by rIsShowActivity as the end of the visible window.
        /// </summary>
        public string _showEndTime;                                     //显示结束时间
        public AllServerRacingCfg[] _cfg;

        [UnityEngine.HideInInspector] public string _keyProgress = "progress";
        [UnityEngine.HideInInspector] public string _keyAwardStatus = "awardStatus";

        /// <summary>
        /// Board rows from the last successful fetch. Null until then, which forces a fetch.
        /// </summary>
        List<FirstKillEntity> _allServerData;
        /// <summary>
        /// Server ticks at the last successful fetch; 0 forces the next call to fetch again.
        /// </summary>
        [UnityEngine.HideInInspector] private Int64 _lastGetDataTime = 0;
        //再发送数据时满了的活动无需再次向服务器请求
        private Dictionary<string, bool> _isNotSendData = new Dictionary<string, bool>();
        /// <summary>
        /// Compared with the minutes component of the elapsed time in GetAllServerData.
        /// </summary>
        public long _gapRefreshTime = 30;                                      //刷新时间间隔分钟

        public Game_ActivityAllServerRacing() {
            _saveKey = "_key_AllServerRacingActivityA";
        }

        public enum eAllServerRacingModel {
            BossFirst,          //boss首杀
            MineDepth,          //矿山层数
            DungeonsStar,       //副本星数
        }

        public enum eAllServerRacingType {
            boss500,
            boss_s3_high2,
            boss_s3_high1,
            boss_s3_final,
            mineDepth,
            dungeonsStar,
        }

        /// <summary>
        /// The window runs from _startTime to _showEndTime, inclusive at both ends. The shortcut
        /// for empty times tests _startTime and _endTime.
        /// </summary>
        public bool rIsShowActivity {
            get {
                if (!_activitySwitch) {
                    return _activitySwitch;
                }

                if (CommonCode.Ex.isNull(_startTime) || CommonCode.Ex.isNull(_endTime)) {
                    return true;
                }

                var startTime = DateTime.Parse(_startTime);
                var endTime = DateTime.Parse(_showEndTime);
                var time = new DateTime(Game_SaveLoad.rTimeOnServer);
                var isStart = startTime <= time && time <= endTime;

                // As in rIsStartingActivity, being inside the window triggers CheckActivityCode.
                if (isStart) {
                    CheckActivityCode();
                }

                return isStart;
            }
        }

        #region 数据操作

        /// <summary>
        /// 保存服务器奖励记录
        /// </summary>
        public void SaveAwardToServer(string tag, Action onSucceed, Action onFailed) {
            // 如果不是开服活动
            if (!SeasonDataOp.rwIsNewRoleInSeason) {
                return;
            }
            // Code 0 calls onSucceed; every other code calls onFailed.
            FirstKillDao.saveAwardLog(Game_SaveLoad.rwRoleId_real, tag, "", _code, (code) => {
                if (code == 0) {
                    onSucceed?.Invoke();
                } else {
                    onFailed?.Invoke();
                }
            });
        }

        /// <summary>
        /// 开服战力榜信息保存
        /// </summary>
        public void UpdateKillInfo() {

            // Both the running window and the new-in-season flag must hold; otherwise nothing is
            // sent.
            if (!rIsStartingActivity || !SeasonDataOp.rwIsNewRoleInSeason) {
                return;
            }
            AllServerRacingInfo info = new AllServerRacingInfo() {
                playerName = Game_SaveLoad.rwRoleName,
            };
            string infoString = JsonRW.saveStr(info, false);

            // The result is only logged; no local state changes.
            FirstKillDao.updateKillInfo(Game_SaveLoad.rwRoleId_real, this._code, infoString, (code) => {
                if (code == 0) {
                    // Succeeded
                    UnityEngine.Debug.Log("AllServerRacing:活动Info信息上传成功！");
                } else {
                    // Failure
                    UnityEngine.Debug.Log("AllServerRacing:活动Info信息上传失败！");
                }
            });
        }
        /// <summary>
        /// 记录服务器数据
        /// </summary>
        public void SaveSeverData(eAllServerRacingModel model, string tag, int level,  bool isFailureRetry = true) {
            if (!rIsStartingActivity || !SeasonDataOp.rwIsNewRoleInSeason) {
                return;
            }
            // With no config entry for the model, nothing is sent.
            AllServerRacingCfg cfg = _cfg.find((val)=> { return val.rModel == model; });
            if (cfg == null) {
                return;
            }
            //boss击杀
            if (model == eAllServerRacingModel.BossFirst) {
                // Boss races need an exact tag match among the model's entries.
                AllServerRacingData data = cfg._data.find((val) => { 
                    return val._tag == tag; 
                });
                if (data == null) {
                    return;
                }
                // A tag that the server reported full earlier on this instance is not sent again.
                if (_isNotSendData.ContainsKey(tag) && _isNotSendData[tag]) {
                    UnityEngine.Debug.Log("AllServerRacing " + model.ToString() + "_" + tag + ":活动数据库已满，不再发送数据");
                    return;
                }
                // Only a level above the saved best is sent; equal or lower levels stop here,
                // before any request.
                if (GetProgress(tag.toEnum<eAllServerRacingType>()) >= level) {
                    return;
                }
                // 战榜信息
                AllServerRacingInfo info = new AllServerRacingInfo() {
                    playerName = Game_SaveLoad.rwRoleName,
                };
                string inforString = JsonRW.saveStr(info, false);

                //信息发送
                FirstKillDao.saveFirstKill(Game_SaveLoad.rwRoleId_real, tag, inforString, level.min(data._target), 1, this._code, (code) => {
                    // Local progress is saved with the uncapped level only on success or on a
                    // full-table answer, so a failed send can be repeated by a later call.
                    if (code == 0) {
                        // 本地进度保存
                        SetProgress(tag.toEnum<eAllServerRacingType>(), level);
                        // Succeeded
                        UnityEngine.Debug.Log("AllServerRacing " + model.ToString() + "_" + tag + ":活动数据保存成功！");
                    } else if (code == 1) {
                        // 失败重试，仅一次
                        if (isFailureRetry) {
                            // The retry passes false, so each original call makes at most one
                            // extra attempt, and that attempt runs all the checks above again.
                            SaveSeverData(model, tag, level, false);
                        }
                        // Failure
                        UnityEngine.Debug.Log("AllServerRacing " + model.ToString() + "_" + tag + ":活动数据保存失败！");
                    } else if(code == 2102) {
                        // Add is reached only for an unmarked tag, because a marked tag returns
                        // early above. A full table still saves local progress, so the same level
                        // is not sent again.
                        _isNotSendData.Add(tag, true);
                        // 本地进度保存
                        SetProgress(tag.toEnum<eAllServerRacingType>(), level);
                        // Failure
                        UnityEngine.Debug.Log("AllServerRacing " + model.ToString() + "_" + tag + ":活动数据库已满！");
                    }
                });
                return;
            }

            //矿山层数，地下城星数
            if (model == eAllServerRacingModel.MineDepth || model == eAllServerRacingModel.DungeonsStar) {
                // Depth and star races do not look up the tag; they pick an entry by level
                // instead.
                if (GetProgress(tag.toEnum<eAllServerRacingType>()) >= level) {
                    return;
                }
                // Scanning from the end picks the highest entry whose _target is at or below
                // level, provided entries ascend by _target. Example: targets 10, 20 and 30 with
                // level 25 pick the 20 entry and send 20 with target 20. Level 5 matches none,
                // falls back to entry 0 and sends 5 with target 10.
                AllServerRacingData data = cfg._data[0];
                for (int i = cfg._data.Length - 1; i >= 0; i--) {
                    if (cfg._data[i]._target <= level) {
                        data = cfg._data[i];
                        break;
                    }
                }
                // 战榜信息
                AllServerRacingInfo info = new AllServerRacingInfo() {
                    playerName = Game_SaveLoad.rwRoleName,
                };
                string inforString = JsonRW.saveStr(info, false);

                //信息发送
                FirstKillDao.saveFirstKill(Game_SaveLoad.rwRoleId_real, data._tag, inforString, level.min(data._target), data._target, this._code, (code) => {
                    if (code == 0) {
                        // 本地进度保存
                        SetProgress(tag.toEnum<eAllServerRacingType>(), level);
                        // Succeeded
                        UnityEngine.Debug.Log("AllServerRacing " + model.ToString() + "_" + tag + ":活动数据保存成功！");
                    } else if (code == 1) {
                        // 失败重试，仅一次
                        if (isFailureRetry) {
                            SaveSeverData(model, tag, level, false);
                        }
                        // Failure
                        UnityEngine.Debug.Log("AllServerRacing " + model.ToString() + "_" + tag + ":活动数据保存失败！");
                    } else if(code == 2102) {
                        // Marked under the chosen entry's tag; the indexer overwrites any existing
                        // key.
                        _isNotSendData[data._tag] = true;
                        // 本地进度保存
                        SetProgress(tag.toEnum<eAllServerRacingType>(), level);
                        // Failure
                        UnityEngine.Debug.Log("AllServerRacing " + model.ToString() + "_" + tag + ":活动数据库已满！");
                    }
                });
                return;
            }
        }

        /// <summary>
        /// 重置拉取时间
        /// </summary>
        public void ResetLastTime() {
            // Elapsed time from tick 0 spans far more than a day, so the next GetAllServerData
            // call fetches again.
            _lastGetDataTime = 0;
        }

        /// <summary>
        /// 获取全服数据
        /// </summary>
        public void GetAllServerData(Action<List<FirstKillEntity>> onSucceed, Action<int> onFailed, bool isReresh = false) {
            // 先判断时间是否合理、如果超过时间则刷新服务器数据
            var curTime         = TimeSpan.FromTicks(Game_SaveLoad.rTimeOnServer);
            var lastTime        = TimeSpan.FromTicks(_lastGetDataTime);
            var timeDif         = curTime - lastTime;
            // Fetches again when nothing is cached, when the hours or days component of the
            // elapsed time is non-zero, or when the minutes component reaches _gapRefreshTime.
            // Example: 45 minutes elapsed with a gap of 30 fetches again; 20 minutes reuses the
            // cache.
            if (_allServerData == null || timeDif.Hours >= 1 || timeDif.Days >= 1 || timeDif.Minutes >= _gapRefreshTime) {
                // Requests every tag of every config entry in one call.
                List<string> tags = new List<string>();
                for (int i = 0; i < _cfg.Length; i++) {
                    for (int j = 0; j < _cfg[i]._data.Length; j++) {
                        AllServerRacingData data = _cfg[i]._data[j];
                        tags.Add(data._tag);
                    }
                }
                FirstKillDao.getNewFirstKill(tags, _code, (code, list) => {
                    if (code == 0) {
                        // Succeeded
                        _allServerData = list.rows;
                        _lastGetDataTime = Game_SaveLoad.rTimeOnServer;
                        onSucceed?.Invoke(_allServerData);
                    } else if (code == 2101) {
                        // Code 2101 is reported as success with a null list and leaves the cache
                        // unchanged.
                        onSucceed?.Invoke(null);
                    } else {
                        // Failure
                        onFailed(code);
                    }
                });
            } else {
                // The cached path calls back before this method returns.
                onSucceed(_allServerData);
            }

        }

        /// <summary>
        /// 设置进度
        /// </summary>
        public void SetProgress(eAllServerRacingType type, int count) {
            // 如果不是开服活动
            if (!SeasonDataOp.rwIsNewRoleInSeason) {
                return;
            }
            // Progress is one JSON object keyed by race type name; each call reads it, changes one
            // key and rewrites the whole object.
            string old = Game_SaveLoad.GetActivitiesData(_saveKey, _keyProgress, string.Empty);
            var hash = GetHash(old);
            // Overwrites without comparing; in SaveSeverData it is reached only after that
            // method's own higher-level check.
            hash[type.ToString()] = count;
            Game_SaveLoad.SetActivitiesData(_saveKey, _keyProgress, JsonRW.saveStr(hash, false));
        }

        /// <summary>
        /// 返回进度
        /// </summary>
        public int GetProgress(eAllServerRacingType type) {
            string old = Game_SaveLoad.GetActivitiesData(_saveKey, _keyProgress, string.Empty);
            var hash = GetHash(old);
            int progress = 0;
            if (hash.ContainsKey(type.ToString())) {
                // A missing type reads as 0, so any positive level counts as new progress.
                progress = (int)hash[type.ToString()];
            }
            return progress;
        }

        /// <summary>
        /// 设置领取状态
        /// </summary>
        public void SetAwardStatus(string tag) {
            // 如果不是开服活动
            if (!SeasonDataOp.rwIsNewRoleInSeason) {
                return;
            }
            string old = Game_SaveLoad.GetActivitiesData(_saveKey, _keyAwardStatus, string.Empty);
            var hash = GetHash(old);
            // Flags are only ever set to true; only ClearAllActivityData, wiping the save key,
            // removes them.
            hash[tag] = true;
            Game_SaveLoad.SetActivitiesData(_saveKey, _keyAwardStatus, JsonRW.saveStr(hash, false));
        }

        /// <summary>
        /// 获取领取状态
        /// </summary>
        public bool GetAwardStatus(string tag) {
            string old = Game_SaveLoad.GetActivitiesData(_saveKey, _keyAwardStatus, string.Empty);
            var hash = GetHash(old);
            if (!hash.ContainsKey(tag)) {
                // Unclaimed or unknown tags read as false.
                return false;
            }
            return (bool)hash[tag];
        }

        #endregion

        #region Data枚举类
        [Serializable]
        public class AllServerRacingCfg {
            public string _model = "";                                              //活动模式
            public AllServerRacingData[] _data;                                            //活动奖励

            public eAllServerRacingModel rModel {
                // SaveSeverData picks the config entry whose parsed model matches the requested
                // one.
                get => _model.toEnum<eAllServerRacingModel>();
            }
        }

        [Serializable]
        public class AllServerRacingData{
            public string _tag = "";
            /// <summary>
            /// Compared with the reported level in SaveSeverData, and also the cap on the value
            /// sent.
            /// </summary>
            public int _target;
            public CompositeItemData[] _items;                                       //活动奖励
        }


        /// <summary>
        /// 开服战力榜
        /// </summary>
        public class AllServerRacingInfo {
            /// <summary>
            /// The only field written into the JSON info string sent with kills and updates.
            /// </summary>
            public string playerName = "";
        }

        #endregion
    }
}
