/*
 * Root of this mode's UI as a lazy singleton that finds an existing Season4Canvas or loads its
 * prefab. Show routes by club state. With a club, it requests club info, then shows either
 * ClubCanvas plus a map reload, or MapCanvas when already in battle on the same map. Without a
 * club, it shows ClubCreateCanvas. CheckClubStatus runs after the club request and handles pending
 * disband or kick notices. ExitMenu destroys the canvas, restores the game mode UI and camera
 * manager, releases configs and saves.
 */
using UnityEngine;
using JalmeDex;
using CommonCode;
using DataNet;
using Season2;

namespace Season4
{
    public class Season4Canvas : Ui_Generic
    {
        private static Season4Canvas _instance;

        public static Season4Canvas instance
        {
            get
            {
                // Unity's null check also treats a destroyed canvas as null, so the getter
                // rebuilds it after DestroyIfNotNull.
                if (_instance == null)
                {
                    _instance = GameObject.FindObjectOfType<Season4Canvas>();
                    if (_instance == null)
                    {
                        var pre = CommonCode.ResLoader.Load<Season4Canvas>("Canvas_S4/Season4Canvas");
                        _instance = GameObject.Instantiate(pre);
                    }
                }

                return _instance;
            }
        }

        public static bool IsActive()
        {
            // Returns false when the canvas was never created, was destroyed, or is inactive.
            if (_instance != null && _instance.gameObject.activeInHierarchy)
            {
                return true;
            }
            return false;
        }
        
        public static void DestroyIfNotNull()
        {
            if (_instance != null)
            {
                GameObject.Destroy(_instance.gameObject);
            }
        }
        
        public static void Release()
        {
            // Called from ExitMenu after the canvas is scheduled for destruction, dropping the six
            // config singletons this mode loads.
            SingletonConfig<S4EventConfig>.Release();
            SingletonConfig<S4ResConfig>.Release();
            SingletonConfig<S4ShopConfig>.Release();
            SingletonConfig<S4TaskConfig>.Release();
            SingletonConfig<Season4BattleConfig>.Release();
            SingletonConfig<Season4Config>.Release();
        }
        
        public S4UICameraPosSet camPosSet;

        void ReCreateMap()
        {
            var config = SingletonConfig<Season4Config>.instance;
            // Builds a fresh map from config, stores it as the global map data and uploads its
            // JSON. The server reply is only logged.
            MapData map = config.BuildMapData();
            Season4Data.Data.@global.mapData = map;
            string gId = Season4Data.Data.userGId;
            string json = map.GetSaveData();
            ClubNetDao.CreateMapData(gId, map.id, json, (int result) =>
            {
                Debug.Log("重建:" + result);
            });
        }

        /// <summary>
        /// 加入联盟后，第一次进入的页面
        /// </summary>
        public void Show()
        {
            gameObject.SetActive(true);
            // 是否加入联盟
            if(Season4Data.Data.HasClub())
            {
                // 读取联盟数据
                LoadClub();
                // 如果活动是第一次进入
                if (!Season4Data.Data.IsSameToLastMap() || !Season4Data.Data.IsInBattle())
                {
                    // Any leftover MapCanvas is destroyed before the club screen opens. LoadClub's
                    // request runs asynchronously alongside this.
                    MapCanvas.DestroyIfNotNull();
                    // 展示联盟界面
                    Season2.AComCanvas<ClubCanvas>.instance.Show();
                    // 读取地图数据
                    LoadMap();
                }
                else
                {
                    // Already fighting on the same map, so the map opens straight away without
                    // reloading map data.
                    MapCanvas.instance.Show();
                }
            }
            else // 若未加入联盟
            {
                MapCanvas.DestroyIfNotNull();
                // 展示联盟创建界面
                Season2.AComCanvas<ClubCreateCanvas>.instance.Show();
                // Still run without a club, so a pending disband or kick status gets reported and
                // cleared.
                CheckClubStatus();
            }

        }

        private void LoadMap()
        {
            ClubNetDao.LoadMapData(Season4Data.Data.userGId, (int result, S4ReplyMapDataEntty entity) =>
            {
                // Any non-zero result is ignored: no map data is loaded and the current screen
                // stays.
                if (result == 0)
                {
                    try
                    {
                        MapData map = null;
                        var mapFinish = false;
                        if (entity != null)
                        {
                            // A null entity passes a null map and mapFinish false to LoadMapData.
                            mapFinish = entity.mapFinish;
                        }
                        if (entity != null && !string.IsNullOrEmpty(entity.mapData))
                        {
                            map = JsonUtility.FromJson<MapData>(entity.mapData);
                        }
                        Season4Data.Data.LoadMapData(map, mapFinish);
                        // Re-checked after loading, because the fetched data can put the player in
                        // battle on the same map, which switches to MapCanvas.
                        if (Season4Data.Data.HasClub() && Season4Data.Data.IsInBattle() && Season4Data.Data.IsSameToLastMap())
                        {
                            MapCanvas.instance.Show();
                            // 地图默认显示
                        }
                    }
                    catch (System.Exception e)
                    {
                        Debug.LogException(e);
                    }
                }
            });
        }

        private void LoadClub()
        {
            ClubNetDao.GetClubInfo(Vals_Season.Inst._teamVersion,Season4Data.Data.userGId, Season4Data.Data.self.clubId,
            (int result, S4GetClubInfoReplyEntity entity) =>
            {
                if (result == 0)
                {
                    // memberId and club data update only on success, but CheckClubStatus runs
                    // either way.
                    Season4Data.Data.memberId = entity.memberId;
                    Season4Data.Data.LoadClub(entity);
                }
                
                CheckClubStatus();
            });
        }

        void CheckClubStatus()
        {
            // Status 1 shows the disband tip and status 2 shows the kicked message box. Both reset
            // status to 0 and save to the server, so each notice appears only once.
            if (Season4Data.Data.self.status == 1)
            {
                Season4Data.Data.self.status = 0;
                
                JalmeDex.Ex.showTip(CommonCode.Ex.local("s4_team_disband"));
                
                Season4Dao.SaveSelfToServer();
            }
            else if(Season4Data.Data.self.status == 2)
            {
                Season4Data.Data.self.status = 0;
                
                Season4Dao.SaveSelfToServer();
                
                //弹出信息
                Game_ExFunc.popMsgBox("hint", CommonCode.Ex.local("s4_kicked"), "ok", true, delegate //参数：成功回调
                                      {
                                          // When the box is confirmed, the screen is chosen from
                                          // club state, with the same rules as Show.
                                          if (Season4Data.Data.HasClub())
                                          {
                                              if (!Season4Data.Data.IsSameToLastMap() || !Season4Data.Data.IsInBattle())
                                              {
                                                  AComCanvas<ClubCanvas>.instance.Show();
                                              }
                                              else
                                              {
                                                  MapCanvas.instance.Show();
                                              }
                                          }
                                          else
                                          {
                                              MapCanvas.DestroyIfNotNull();
                                              AComCanvas<ClubCreateCanvas>.instance.Show();
                                          }
                                      },
                                      null,
                                      0,
                                      TextAnchor.UpperLeft);
            }
            else 
            {
                // For any other status, only a player without a club is sent to the create screen.
                if (!Season4Data.Data.HasClub())
                {
                    MapCanvas.DestroyIfNotNull();
                    AComCanvas<ClubCreateCanvas>.instance.Show();
                }
            }

        }

        private void EscExit()
        {
            // 在推searching,findmonster,attackmonster时屏蔽返回
            if (MapCanvas.IsNotNull() && MapCanvas.instance.scrollController.enteringBattle)
            {
                return;
            }
            
            ExitMenu();
        }
        
        /// <summary>
        /// 0：最外层退出
        /// </summary>
        public void ExitMenu()
        {
            // Destroy is deferred to the end of the frame, so the rest of ExitMenu still runs on
            // this component.
            DestroyIfNotNull();
            Game_ExFunc.timeScaleSet(0.0001f);
            Game_GlbRtData._gStopLootTimeCost = false;
            if (!CommonCode.Glb<Ui_GameMode>.hasInst)
            {
                // No Ui_GameMode exists, so one is created from the loaded prefab reference and
                // activated, and the bgm volume is set.
                CommonCode.Glb.glbInst(Vals.Inst._ui_refs._uiGameMode.loaded).gameObject.SetActive(true);
                JalmeDex.Ex.fmod_volume("bgm", 0.5f);

                //timeScale会被设置成0，导致界面动效播放不出来，因此需要再次设置一下
                DG.Tweening.DOTween.timeScale = 1f;
            }
            else
            {
                CommonCode.Glb<Ui_GameMode>.Inst.gameObject.SetActive(true);
            }

            // Re-enables the camera manager. The camera pose itself is restored by
            // S4UICameraPosSet.OnDisable when this canvas goes away.
            camPosSet.OnExitMenu();
            
            Release();
            
            Season4Dao.SaveSelf(false);
        }

        void OnEnable()
        {
            TempleCanvas.HideIfNotNull();
            // Registers EscExit as this object's back action. OnDisable removes it, so a hidden or
            // destroyed canvas no longer receives Esc.
            Game_SaveLoad.addUIItem(gameObject, EscExit);
        }

        void OnDisable()
        {
            Game_SaveLoad.removeUIItem(gameObject);
        }
        
        public void ShowClubCanvas()
        {
            // Each Show method opens one of the three sub-canvases and hides the other two if they
            // exist.
            AComCanvas<ClubCanvas>.instance.Show();
            MapCanvas.HideIfNotNull();
            ClubCreateCanvas.HideIfNotNull();
        }

        public void ShowMapCanvas()
        {
            ClubCanvas.HideIfNotNull();
            MapCanvas.instance.Show();
            ClubCreateCanvas.HideIfNotNull();
        }

        public void ShowCreateCanvas()
        {
            ClubCanvas.HideIfNotNull();
            MapCanvas.HideIfNotNull();
            AComCanvas<ClubCreateCanvas>.instance.Show();
        }
    }
}
