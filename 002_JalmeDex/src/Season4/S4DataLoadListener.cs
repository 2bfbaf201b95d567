/*
 * Hooks season work into the game's load and save events. Init runs once and is skipped when the
 * config bans the season; otherwise it copies two season numbers from the config and subscribes
 * LoadS4Data and OnSaveData. LoadS4Data chains six steps in order. Each step that sends a request
 * waits frame by frame until its callback stores a result code, and on a non-zero code it shows a
 * retry box and runs itself again. The static _old fields hold the last upload the server
 * accepted, so OnSaveData can skip unchanged saves.
 */
using System;
using System.Collections;
using DataNet;

namespace Season4
{
    public class S4DataLoadListener : UnityEngine.MonoBehaviour
    {
        /// <summary>
        /// These are defaults, kept when Init returns early. Otherwise Init replaces both from
        /// Season4Config.
        /// </summary>
        public static int SEASON_NUM = 31;
        public static int s5Num = 501;
        
        /// <summary>
        /// This is a snapshot of the last save the server accepted. A value of -1 means none yet,
        /// so the next comparison cannot match an earlier upload unless saveTime is itself -1.
        /// </summary>
        private static long _oldSaveTime = -1;
        private static int _oldScore;
        private static string _oldTag;
        /// <summary>
        /// The flag is set before the ban check, so a second Init never subscribes the handlers
        /// twice and never looks at the config again.
        /// </summary>
        private static bool _inited;
        
        public static void Init()
        {
            if (_inited)
            {
                return;
            }

            _inited = true;
            
            if (SingletonConfig<Season4Config>.instance.ban)
            {
                return;
            }
            
            SEASON_NUM = SingletonConfig<Season4Config>.instance.SeasonNum;
            s5Num = SingletonConfig<Season4Config>.instance.s5Num;
            
            JalmeDex.loadingManager.onAfterLoadDataEvent += LoadS4Data;
            JalmeDex.Game_SaveLoad.OnSaveDataToServerEvent += OnSaveData;
        }

        /// <summary>
        /// This save hook reports success at once when SaveSelf returns null or when nothing has
        /// changed since the last accepted upload. Otherwise it sends two records and reports the
        /// outcome of the SEASON_NUM one only.
        /// </summary>
        public static void OnSaveData(Action onOk, Action onFail)
        {
            //每次都要记录极限硬核季4积分
            int netSlot = JalmeDex.Game_SaveLoad.rwNetSaveSlot;
            var selfStr = Season4Dao.SaveSelf(false);
            if (selfStr == null)
            {
                onOk?.Invoke();
                return;
            }

            var tag = JalmeDex.Game_SaveLoad.rMainEquipType.ToString();
            var nowSaveTime = Season4Data.Data.self.saveTime;
            // The send is skipped only when the save time, the endless record level and the main
            // equipment type string all match the last accepted upload.
            if (nowSaveTime == _oldSaveTime && _oldScore == JalmeDex.Game_SaveLoad.rwEndlessRecordLevel && _oldTag == tag)
            {
                onOk?.Invoke();
                return;
            }

            var score = JalmeDex.Game_SaveLoad.rwEndlessRecordLevel;
            // The s5Num record gets the score and tag with empty data and no callback, so its
            // result never affects onOk or onFail.
            SeasonNetDao.SetAllData(netSlot, s5Num, score, "", tag,null);
            // The snapshot is updated only on code 0. A failure leaves it unchanged, so the next
            // save sends again.
            SeasonNetDao.SetAllData(netSlot, SEASON_NUM, score, selfStr, tag, (int code) =>
            {
                if (code == 0)
                {
                    _oldSaveTime = nowSaveTime;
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

        /// <summary>
        /// Order matters. LoadClubInfo reads userGId, which LoadUserInfo fills, and reads Data.self
        /// fields, so it follows both loads. The last two steps test the club info that
        /// LoadClubInfo leaves in Data.
        /// </summary>
        private static IEnumerator LoadS4Data(bool isUseServerData)
        {
            yield return LoadClubServerUrl();
            yield return LoadUserInfo();
            yield return LoadSelfData(isUseServerData);
            yield return LoadClubInfo();
            yield return LoadMapAndBattleData();
            yield return LoadProxiesData();
        }

        private static IEnumerator LoadClubServerUrl()
        {
            // The value -1 marks a request still in flight. The callback replaces it with the
            // server code, where 0 means success.
            var tempCode = -1;
            ClubNetDao.LoadClubServerUrl((result) =>
            {
                tempCode = result;
            });

            // Polls once per frame and ends only after the callback has stored a code of 0 or
            // above.
            while (tempCode < 0)
            {
                yield return null;
            }

            // On failure the user must press retry in the box. The step then yields a fresh run of
            // itself, and this repeats with no limit for as long as the request keeps failing.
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

                yield return LoadClubServerUrl();
            }
        }

        private static IEnumerator LoadUserInfo()
        {
            var tempCode = -1;
            UserNetDao.GetInfoByOrder(JalmeDex.Game_SaveLoad.rwNetSaveSlot, (result, entity) =>
            {
                tempCode = result;
                if (result == 0)
                {
                    Season4Data.Data.userId = entity.id;
                    Season4Data.Data.userName = entity.userName;
                    // A null user name falls back to "Player", so later calls such as
                    // SetMemberAllInfo receive a name.
                    if (entity.userName == null)
                    {
                        Season4Data.Data.userName = "Player";
                    }

                    Season4Data.Data.userGId = entity.globalId;
                    Season4Data.Data.serverName = DataNetManager.nowServerName;
                }
            });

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

                yield return LoadUserInfo();
            }
        }

        public static IEnumerator LoadClubInfo()
        {
            var tempCode = -1;
            // Reads the club id from Data.self here and the money fields below, so LoadSelfData
            // has to finish first.
            var playerClubId = Season4Data.Data.self.clubId;
            var teamVersion = Vals_Season.Inst._teamVersion;
            ClubNetDao.GetClubInfo(teamVersion, Season4Data.Data.userGId, playerClubId, (result, entity) =>
            {
                tempCode = result;
                if (result == 0)
                {
                    Season4Data.Data.memberId = entity.memberId;
                    Season4Data.Data.LoadClub(entity);
                    // When the entity has a club, the member's current and total team money are
                    // sent, cast to int, without waiting for or checking the reply.
                    if (entity.club != null)
                    {
                        var money = Season4Data.Data.self.teamMoney;
                        var totalMoney = Season4Data.Data.self.totalMoney;
                        ClubNetDao.SetMemberAllInfo(Season4Data.Data.userGId, Season4Data.Data.serverName, Season4Data.Data.userName, (int)money, (int)totalMoney, teamVersion, null);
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
                JalmeDex.Game_ExFunc.popMsgBox("error", "error_msgBox_getSeasonInfo_fail", "retry", true, () =>
                {
                    bRetry = true;
                }, null);

                while (!bRetry)
                {
                    yield return null;
                }

                yield return LoadClubInfo();
            }
        }

        public static IEnumerator LoadBattleData()
        {
            // Without a club (clubInfo is null or its id is 0 or below), empty battle data is
            // loaded and no request is sent.
            if (Season4Data.Data.clubInfo == null || Season4Data.Data.clubInfo.id <= 0)
            {
                Season4Data.Data.LoadBattleData(null, null);
                yield break;
            }
            
            var tempCode = -1;
            ClubNetDao.LoadAllBattleData(Season4Data.Data.userGId, (result, entity) =>
            {
                tempCode = result;

                if (result == 0)
                {
                    Season4Data.Data.LoadBattleData(entity.userDatas, entity.markData);
                }
            });

            while (tempCode < 0)
            {
                yield return null;
            }

            if (tempCode != 0)
            {
                bool bRetry = false;
                JalmeDex.Game_ExFunc.popMsgBox("error", "s4_loadFailed", "retry", true, () =>
                {
                    bRetry = true;
                }, null);

                while (!bRetry)
                {
                    yield return null;
                }

                yield return LoadBattleData();
            }
        }

        public static IEnumerator LoadMapAndBattleData()
        {
            // Without a club, map and battle data are reset from null inputs and no request is
            // sent.
            if (Season4Data.Data.clubInfo == null || Season4Data.Data.clubInfo.id <= 0)
            {
                Season4Data.Data.LoadMapData(null, false);
                Season4Data.Data.LoadBattleData(null, null);
                yield break;
            }

            var tempCode = -1;
            ClubNetDao.LoadMapAndBattleData(Season4Data.Data.userGId, (result, entity) =>
            {
                tempCode = result;

                if (result == 0)
                {
                    // Parsing runs inside the callback after tempCode is already 0. A bad map
                    // string is only logged and does not bring up the retry box, and an exception
                    // in LoadMapData also skips LoadBattleData.
                    try
                    {
                        MapData mapData = null;
                        // A null or empty mapData string gives a null map rather than a parse
                        // error.
                        if (!string.IsNullOrEmpty(entity.mapData))
                        {
                            mapData = UnityEngine.JsonUtility.FromJson<MapData>(entity.mapData);
                        }

                        Season4Data.Data.LoadMapData(mapData, entity.mapFinish);
                        Season4Data.Data.LoadBattleData(entity.userDatas, entity.markData);
                    }
                    catch (Exception e)
                    {
                        UnityEngine.Debug.LogException(e);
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
                JalmeDex.Game_ExFunc.popMsgBox("error", "error_msgBox_getSeasonInfo_fail", "retry", true, () =>
                {
                    bRetry = true;
                }, null);

                while (!bRetry)
                {
                    yield return null;
                }

                yield return LoadMapAndBattleData();
            }
        }

        public static IEnumerator LoadProxiesData()
        {
            // Without a club, proxies are loaded from null and no request is sent.
            if (Season4Data.Data.clubInfo == null || Season4Data.Data.clubInfo.id <= 0)
            {
                Season4Data.Data.LoadAllProxies(null);
                yield break;
            }

            var tempCode = -1;

            ClubNetDao.GetAllProxies(Season4Data.Data.userGId, (result, entity) =>
            {
                tempCode = result;

                if (result == 0)
                {
                    Season4Data.Data.LoadAllProxies(entity);
                }
            });

            while (tempCode < 0)
            {
                yield return null;
            }

            if (tempCode != 0)
            {
                bool bRetry = false;
                JalmeDex.Game_ExFunc.popMsgBox("error", "s4_loadFailed", "retry", true, () => 
                {
                    bRetry = true;
                },null);

                while (!bRetry)
                {
                    yield return null;
                }

                yield return LoadProxiesData();
            }
        }

        private static IEnumerator LoadSelfData(bool isUseServerData)
        {
            // This is cleared on every load, so the first OnSaveData afterwards does not treat the
            // server as already holding this save.
            _oldSaveTime = -1;
            yield return null;
            
            // A banned season stops at this step, but LoadS4Data still runs the later steps.
            if (Season4Data.ban)
            {
                yield break;
            }
            
            var tempCode = -1;
            SeasonNetDao.GetAllData(JalmeDex.Game_SaveLoad.rwNetSaveSlot, SEASON_NUM, (code, entity) =>
            {
                if (code == 0)
                {
                    // OnLogin runs before the server data is applied, and isUseServerData is
                    // passed on unchanged.
                    Season4Dao.OnLogin();
                    Season4Dao.TryLoadServerData(entity.data, isUseServerData);
                }

                // tempCode is set after the data is applied, so the wait loop does not move on
                // before that work is done.
                tempCode = code;
            });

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

                yield return LoadSelfData(isUseServerData);
            }
        }
    }
}
