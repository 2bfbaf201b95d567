/*
 * Runs a season map screen in Unity. MapCanvas is a singleton: on enable it saves camera, light,
 * fog, weather and skill state, pauses battle, and hands the camera to the map; on disable it puts
 * that state back. Between those two points it draws the map data and runs a chained sequence of
 * guides, then a replay of a just-finished capture, then server reloads, repeating the reload
 * every minute while also granting the physical resource over elapsed time. MarkBttsRoot lets only
 * the leader pick points to mark or look at, charges their cost, and sends the merged lists as
 * JSON. After a successful send it refreshes node and edge visuals. Both classes read and write
 * the shared static Season4Data.Data.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using CommonCode;
using DataNet;
using DG.Tweening;
using FENNERA;
using UnityEngine;
using UnityEngine.UI;
using Season2;
using Season3;
using JalmeDex;

namespace Season4
{
    /// <summary>
    /// Its single tracked instance lives in _instance, which the getter, Start and DestroyIfNotNull
    /// all assign, so these static helpers and the instance methods always act on the same object.
    /// </summary>
    public class MapCanvas : MonoBehaviour
    {
        /// <summary>
        /// Raised from OnDisable after the camera and light restore steps and before the
        /// saved-skill replay, so subscribers see the world camera state already handed back.
        /// </summary>
        static public event Action OnHideEvent;
        private static MapCanvas _instance;
        public Transform camLookPoint;
        public MapRenderer      mapRender;
        public S4MapPhysicalShow phyShow;
        public MarkBttsRoot     markBtts;
        public MapScrollController scrollController;
        public PointWorldNameManager worldName;
        public S4MoneyShowController moneyShowController;
        public GameObject       closeBtt;
        public RectTransform    uiWorld;
        public MapFirstGuide    firstGuide;
        public MapTimeAndPhyGuide timePhyGuide;
        public MapMarkGuid      markGuid;
        public MapAffixGuide    affixGuid;
        public MapAreaTaskGuide areaTaskGuid;
        public string normalCamTag = "s4_uiMap";
        public string dragCamTag = "s4_drag";
        public string enterBattleCamTag = "s4_enterBattle";
        /// <summary>
        /// OnEnable writes camFieldView to Camera.main; OnDisable writes oldCamFieldView, a
        /// configured value rather than one read back from the camera, so the two settings must
        /// match what the rest of the game expects.
        /// </summary>
        public float  camFieldView = 85;
        public float  oldCamFieldView = 30;
        [Header("测试")]
        public int seed;
        public bool autoSeed;
        
        /// <summary>
        /// Lazy accessor: it first looks for an existing MapCanvas in the scene and only
        /// instantiates the prefab from resources when none is found. Any static call that touches
        /// instance can therefore create the canvas as a side effect.
        /// </summary>
        public static MapCanvas instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = GameObject.FindObjectOfType<MapCanvas>();
                    if (_instance == null)
                    {
                        _instance = GameObject.Instantiate(ResLoader.Load<MapCanvas>("Canvas_S4/MapCanvas"));

                    }
                }
                return _instance;
            }
        }

        /// <summary>
        /// Tests the backing field directly, so unlike the instance getter it never finds or
        /// creates a canvas.
        /// </summary>
        public static bool IsNotNull()
        {
            return _instance != null;
        }

        /// <summary>
        /// Hides only an instance that already exists; a null field is left alone, so no canvas is
        /// created just to hide it.
        /// </summary>
        public static void HideIfNotNull()
        {
            if (_instance != null)
            {
                _instance.Hide();
            }
        }

        /// <summary>
        /// Clearing the field after Destroy means the next instance access builds a fresh canvas
        /// instead of returning the destroyed object.
        /// </summary>
        public static void DestroyIfNotNull()
        {
            if (_instance != null)
            {
                Destroy(_instance.gameObject);
                _instance = null;
            }
        }

        public void ShowCloseBtt(bool value)
        {
            closeBtt.SetActive(value);
        }

        /// <summary>
        /// A map with fewer than three areas is regenerated from config before drawing;
        /// CheckNotEnoughTimeLog later requires exactly three areas and reads areas[2]. InitMap
        /// also runs from Show, but its map-id guard keeps the map from being drawn twice for the
        /// same id.
        /// </summary>
        private void Start()
        {
            _instance = this;
            if (Season4Data.Data.@global.mapData.areas.Count < 3)
            {
                Season4Data.Data.@global.mapData = SingletonConfig<Season4Config>.instance.BuildMapData();
            }
            InitMap();
        }

        /// <summary>
        /// Each guide receives the next step as its completion callback, so the steps run strictly
        /// in this order and a later step starts only when the one before it calls back. The
        /// just-battle replay runs after all five guides, and the server reload runs last.
        /// </summary>
        public void Check()
        {
            firstGuide.GuidEnter(() =>
            {
                timePhyGuide.GuidEnter(() =>
                {
                    areaTaskGuid.GuidEnter(() =>
                    {
                        affixGuid.GuidEnter(() =>
                        {
                            markGuid.GuidEnter(() =>
                            {
                                CheckJustBattle(() =>
                                {
                                   CheckServerData(); 
                                });
                            });
                        });
                    });
                });
            });
        }

        /// <summary>
        /// Whatever the outcome of the two network calls, OcqRewardCanvas.Check runs exactly once
        /// per call. On full success it runs only after ToProxyCanvas.CheckProxies finishes. The
        /// renderer is refreshed only while it is active, so a hidden map is not redrawn.
        /// </summary>
        private void CheckServerData()
        {
            LoadBattles((value) =>
            {
                if (value && mapRender != null && mapRender.gameObject.activeInHierarchy)
                {
                    mapRender.Refresh();
                }
                if (value)
                {
                    // This point is reached only when LoadBattles reported true, which requires
                    // HasClub(), so clubInfo is expected to be set here.
                    ClubNetDao.GetClubMembers(Season4Data.Data.clubInfo.id, (result, domain) =>
                    {
                        if(result == 0)
                        {
                            Season4Data.Data.clubMembers = domain.list;
                            ToProxyCanvas.CheckProxies(() =>
                            {
                                OcqRewardCanvas.Check();
                            });
                        }
                        else
                        {
                            OcqRewardCanvas.Check();
                        }
                    });
                }
                else
                {
                    OcqRewardCanvas.Check();
                }
            });
        }

        private void CheckJustBattle(Action onFinish)
        {
            StartCoroutine(DoCheckJustBattle(onFinish));
        }

        /// <summary>
        /// The first yield defers the scroll and node lookups to the next frame instead of running
        /// them inside the guide callback chain.
        /// </summary>
        IEnumerator DoCheckJustBattle(Action onFinish)
        {
            yield return null;
            // A negative justBattleGpIndex means there is nothing to replay. A handled index is
            // reset to -1 and saved, so the replay happens once.
            if (Season4Data.Data.justBattleGpIndex >= 0)
            {
                var gpIndex = Season4Data.Data.justBattleGpIndex;
                var node = mapRender.GetNode(gpIndex);
                scrollController.MoveToPos(node.transform.position);
                var point = Season4Data.Data.@global.mapData.GetPos(gpIndex);
                // The animation plays only when the point changed status since the battle started
                // and is now Occupied; a lost or unchanged battle just recentres the view.
                if (point.status != Season4Data.Data.justBPOldStatus && point.status == MapPointStatus.Occupied)
                {
                    // Converts the global point index into a local point index and an area index;
                    // neighbors, GetEdge and GetNode on the area renderer all use local indices.
                    MapData.ChangeGlobalToLocal(gpIndex, out var pIndex, out var mapIndex);
                    var aRender = mapRender.renders[mapIndex];
                    var percent = point.progress;
                    // The point is briefly set to Found with 95 progress, and the node, its edges
                    // and its neighbor nodes are refreshed so they draw the pre-capture look. The
                    // real status and progress are restored before the first wait, so any other
                    // refresh during the animation reads correct data.
                    point.status = MapPointStatus.Found;
                    point.progress = 95f;
                    node.Refresh();
                    foreach (var i in point.neighbors)
                    {
                        var edge = aRender.GetEdge(pIndex, i);
                        if(edge != null)edge.Refresh();
                        var neNode = aRender.GetNode(i);
                        if(neNode != null)neNode.Refresh();
                    }
                    point.status = MapPointStatus.Occupied;
                    point.progress = percent;
                    // WaitForSeconds uses scaled time; DoDelayShow has already set Time.timeScale
                    // to 1, so the 0.7 and 0.5 second pauses play at normal speed.
                    yield return new WaitForSeconds(0.7f);
                    node.ChangeToOcp();
                    yield return new WaitForSeconds(0.5f);
                    foreach (var i in point.neighbors)
                    {
                        var edge = aRender.GetEdge(pIndex, i);
                        if(edge != null)edge.ChangeToOcp(gpIndex);
                        var neNode = aRender.GetNode(i);
                        if(neNode != null)neNode.ChangeByNeighborOcp(pIndex);
                    }
                }

                // Reset and save happen whether or not the capture animation played. If the canvas
                // is disabled mid-animation, StopAllCoroutines skips this reset and onFinish.
                Season4Data.Data.justBattleGpIndex = -1;
                Season4Dao.SaveSelfToServer();
            }
            onFinish?.Invoke();
        }

        /// <summary>
        /// Reports true only for an existing instance that is active in the hierarchy, and never
        /// creates one.
        /// </summary>
        public static bool IsInstanceShow()
        {
            if (_instance != null && _instance.gameObject.activeInHierarchy)
            {
                return true;
            }
            return false;
        }
        
        /// <summary>
        /// Copies the current fog values from the camera background and shader values, and the
        /// light values from the light manager, into the given setting. OnDisable later restores
        /// fog and light using only the recorded _tag fields.
        /// </summary>
        static void RecordEnvrionmentSet(Season3.EnvironmentSetting set)
        {
            var camMgr = Game_CamMgr.Inst;
            var sVal = Game_ShaderVals.Inst;
            var lightMgr = Game_LightMgr.Inst;
            set.fog._color = camMgr.rCam.backgroundColor;
            set.fog._density = sVal.rwFogDensity;
            set.fog._range = sVal.rwFogRange;
            set.fog._skyFogDensity = sVal.rwSkyFogDensity;
            set.fog._skyFogColor = sVal.rwSkyFogColor;
            set.fog._skyFogType = sVal.rwSkyFogType;
            set.fog._skyFogSpd = sVal.rwSkyFogSpd;
            set.fog._tag = lightMgr.curFogStateTag;
            set.light._ambColor = RenderSettings.ambientLight;
            set.light._color = lightMgr.rLight.color;
            set.light._range = lightMgr.rLight.range;
            set.light._power = lightMgr.rLight.intensity;
            set.light._offset = lightMgr.rwOffset;
            set.light._tag = lightMgr.curLightStateTag;
        }

        /// <summary>
        /// A negative time, including the default -1, means the setting's own crossTime is used.
        /// The instance access can create the canvas, and any exception from the light manager is
        /// swallowed, leaving the environment unchanged.
        /// </summary>
        public static void SwitchEnvironment(Season3.EnvironmentSetting envSet, float time = -1f)
        {
            try
            {
                if (time < 0f)
                {
                    time = envSet.crossTime;
                }
                var lightMgr = Game_LightMgr.Inst;
                lightMgr.ChangeFogState(instance.transform, envSet.fog, envSet.fog._tag, time);
                lightMgr.ChangeLightState(instance.transform, envSet.light, envSet.light._tag, true, time);
            }
            catch 
            {
                
            }
        }
        
        /// <summary>
        /// StartCoroutine runs this body synchronously up to its only yield, which is at the end,
        /// so all old state is captured during OnEnable. _hasRecordOld is set right after the
        /// environment is recorded, and OnDisable restores the light and fog only when it is set.
        /// </summary>
        IEnumerator DoDelayShow()
        {
            EnableBattle(false);
            FreeRoles();
            Season4Canvas.instance.camPosSet.SetCamPos();
            var lightMgr = Game_LightMgr.Inst;
            lightMgr.setCgMode(true);
            _oldLightChase = lightMgr.rwChaseTrans;
            lightMgr.rwChaseTrans = null;
            EnableBattle(false);
            FreeRoles();
            // Both Unity and DOTween time scales are forced to 1, so map animations and the replay
            // waits run at normal speed whatever speed battle was using.
            Time.timeScale = 1f;
            DOTween.timeScale = 1f;
            RecordEnvrionmentSet(_oldEvn);
            _hasRecordOld = true;
            var camMgr = Game_CamMgr.Inst;
            // _oldCamTag ends up holding the current camera state tag, which OnDisable passes back
            // to changeCamState.
            if (_oldCamTag != camMgr.rCurStateTag)
            {
                _oldCamTag = camMgr.rCurStateTag;
            }
            // The previous look target is stored here, but OnDisable points the camera at the
            // player's transform instead of reading it back.
            _oldCamLook = camMgr.rwLookTrans;
            camMgr.rwLookTrans = camLookPoint;
            camMgr.enabled = true;
            // The camera state is locked with this transform as owner and released by UnLockState
            // in OnDisable. DirectMoveToLookTrans snaps the camera to camLookPoint instead of
            // moving it gradually.
            camMgr.LockState(transform);
            camMgr.changeCamState(transform, normalCamTag);
            camMgr.DirectMoveToLookTrans();
            yield return null;

        }

        private string _oldCamTag;
        private Transform _oldCamLook;
        private Transform _oldLightChase;
        private Vector3 _oldLightOffSet;
        private bool _hasRecordOld;
        private EnvironmentSetting _oldEvn = new EnvironmentSetting();
        
        /// <summary>
        /// Static, so the one-minute reload timer in Update is shared across canvas instances.
        /// InitMap resets it to the current real time.
        /// </summary>
        static private float _lastUpdateDataTime;

        /// <summary>
        /// Fetches club members only when the player has a club; a non-zero result is ignored and
        /// leaves the stored members as they were.
        /// </summary>
        void LoadMembers()
        {
            if (Season4Data.Data.HasClub())
            {
                ClubNetDao.GetClubMembers(Season4Data.Data.clubInfo.id, (result, domain) =>
                {
                    if (result == 0)
                    {
                        Season4Data.Data.LoadMemers(domain.list);
                    }
                });
            }
        }
        
        /// <summary>
        /// The light manager is locked and its offset saved before DoDelayShow records the rest.
        /// _nextCheckRpsTime is reset to 0 so the first Update after enabling recalculates the
        /// physical regeneration right away.
        /// </summary>
        private void OnEnable()
        {
            var lightMgr = Game_LightMgr.Inst;
            lightMgr.Lock(transform);
            _oldLightOffSet = lightMgr.rwOffset;
            Camera.main.fieldOfView = camFieldView;
            LoadMembers();
            Ui_Guide.hideGuide();
            StartCoroutine(DoDelayShow());
            CheckNotEnoughTimeLog();
            this._nextCheckRpsTime = 0f;
            try
            {
                // The current weather object is hidden while the map is open and reactivated in
                // OnDisable; a failed cast or missing object is swallowed by the empty catch.
                if (Game_Env._curWeather != null)
                {
                    var comb = (MonoBehaviour)Game_Env._curWeather;
                    if (comb != null)
                    {
                        comb.gameObject.SetActive(false);
                    }
                }
            }
            catch
            {
                
            }
            
            this._skillActiveList.Clear();
            var level = Game_Level.rwInst;
            var player = level.rPlayer;
            if (player != null)
            {
                var skills = player.rRtSkills;
                // Skill slots 1 to 6 are read through getVal(i + 1), but zero-based indices are
                // stored. For example, an active slot 3 stores 2, and OnDisable calls getVal(3) on
                // it again.
                for (int i = 0; i < 6; i++)
                {
                    var s = skills.getVal(i + 1);
                    if (s != null && s.isActived())
                    {
                        s.use(true);
                        this._skillActiveList.Add(i);
                    }
                }
            }
            
        }

        /// <summary>
        /// Every restore step sits in one try with an empty catch, so an exception at any step
        /// skips all the steps after it, including the skill replay and clearing _skillActiveList.
        /// </summary>
        private void OnDisable()
        {
            try
            {
                if (Game_Env._curWeather != null)
                {
                    var comb = (MonoBehaviour)Game_Env._curWeather;
                    if (comb != null)
                    {
                        comb.gameObject.SetActive(true);
                    }
                }
                Camera.main.fieldOfView = oldCamFieldView;
                // Stops DoCheckJustBattle and DoDelayShow if they are still running; the mark
                // coroutines belong to MarkBttsRoot and are not affected.
                StopAllCoroutines();
                if (_hasRecordOld)
                {
                    _hasRecordOld = false;
                    var lightMgr = Game_LightMgr.Inst;
                    lightMgr.UnLock();
                    // Fog and light go back to the recorded tags with zero cross time, so the
                    // world view returns instantly rather than fading.
                    lightMgr.changeFog(_oldEvn.fog._tag, 0f);
                    lightMgr.changeLightState(_oldEvn.light._tag, true, 0f);
                    lightMgr.setCgMode(false);
                    lightMgr.rwChaseTrans = _oldLightChase;
                    lightMgr.rwOffset = _oldLightOffSet;
                }

                EnableBattle(true);
                UnFreeRoles();
                var camMgr = Game_CamMgr.Inst;
                camMgr.UnLockState();
                camMgr.changeCamState(_oldCamTag);
                if (Game_Level.rwInst != null && Game_Level.rwInst.rPlayer != null)
                {
                    Game_CamMgr.Inst.rwLookTrans = Game_Level.rwInst.rPlayer.transform;
                    camMgr.DirectMoveToLookTrans();
                }
                RightFloatCanasManager.HideNowCanvas();
                OnHideEvent?.Invoke();
                gameObject.SetActive(false);
                // The player's data is saved each time the map closes.
                Season4Dao.SaveSelf(false);
                if (Game_Level.rwInst != null)
                {
                    var player = Game_Level.rwInst.rPlayer;
                    if (player != null)
                    {
                        var skills = player.rRtSkills;
                        foreach (var id in _skillActiveList)
                        {
                            var s = skills.getVal(id + 1);
                            if (s != null)
                            {
                                // banSound is raised only around this use(true) call and lowered
                                // right after, so replaying the saved skills makes no sound while
                                // keeping the effect controller's normal setting.
                                var fc = s.GetComponent<Game_RoleSkillEvt_FxCtrl>();
                                if (fc != null)
                                {
                                    fc.banSound = true;
                                }
                                s.use(true);
                                if (fc != null)
                                {
                                    fc.banSound = false;
                                }
                            }
                        }
                    }
                }
                _skillActiveList.Clear();
            }
            catch
            {
                
            }
        }

        /// <summary>
        /// The flag starts false, so the first EnableBattle(false) returns at once without touching
        /// anything; the stop flags are still set by FreeRoles, which DoDelayShow calls right
        /// after.
        /// </summary>
        private bool _battleEnable;
        public void EnableBattle(bool value)
        {
            if (_battleEnable == value)
            {
                return;
            }
            _battleEnable = value;
            try
            {
                if (value)
                {
                    Game_GlbRtData._gStopManaCost = false;
                    Game_GlbRtData._gStopCalDamage = false;
                    Ui_Battle.Inst.wCanTouch = true;
                }
                else
                {
                    Game_GlbRtData._gStopManaCost = true;
                    Game_GlbRtData._gStopCalDamage = true;
                    Ui_Battle.Inst.wCanTouch = false;
                }
            }
            catch 
            {
                
            }
        }
        
        /// <summary>
        /// Besides the stop flags, this halts the player's current action, turns its AI off,
        /// releases its position lock, plays an empty animation name, and freezes all roles through
        /// GameRolesManager.
        /// </summary>
        public void FreeRoles()
        {
            Game_GlbRtData._gStopManaCost = true;
            Game_GlbRtData._gStopCalDamage = true;
            if (Game_Level.rwInst != null)
            {
                var player = Game_Level.rwInst.rPlayer;
                if (player != null)
                {
                    player.actionStop();
                    player.rAi.to(false);
                    player.rAi.freePosLock();
                    player.changeAni("", true, true);
                }
            }

            GameRolesManager.freeze = true;
        }
        /// <summary>
        /// Undoes only the flags, the AI and the global freeze; the player's action and animation
        /// are left as FreeRoles set them.
        /// </summary>
        public  void UnFreeRoles()
        {
            Game_GlbRtData._gStopManaCost = false;
            Game_GlbRtData._gStopCalDamage = false;
            if (Game_Level.rwInst != null)
            {
                var player = Game_Level.rwInst.rPlayer;
                if (player != null)
                {
                    player.rAi.to(true);
                }
            }
            GameRolesManager.freeze = false;
        }

        /// <summary>
        /// SetActive triggers OnEnable before the canvas is reparented under Season4Canvas and
        /// zeroed. InitMap redraws only when the map id has changed, and the current area's
        /// environment is applied last.
        /// </summary>
        public void Show()
        {
            gameObject.SetActive(true);
            transform.SetParent(Season4Canvas.instance.transform);
            transform.localPosition = Vector3.zero;
            InitMap();
            scrollController.ApplyNowAreaEvn();
        }

        private List<int> _skillActiveList = new List<int>();
        
        private string _oldMapId;
        /// <summary>
        /// _oldMapId starts null, so the first call always draws. Later calls redraw and rerun the
        /// whole Check chain only when the global map id differs, so the guide and replay chain
        /// runs once per map id for this instance.
        /// </summary>
        private void InitMap()
        {
            _lastUpdateDataTime = Time.realtimeSinceStartup;
            if (_oldMapId != Season4Data.Data.@global.mapData.id)
            {
                _oldMapId = Season4Data.Data.@global.mapData.id;
                mapRender.Init(Season4Data.Data.@global.mapData);
                Check();
            }
            
        }
        
        public void ExitMenu()
        {
            Season4Canvas.instance.ExitMenu();
        }

        public void Hide()
        {
            gameObject.SetActive(false);
        }

        public void ShowClubCanvas()
        {
            AComCanvas<ClubCanvas>.instance.Show();
        }

        /// <summary>
        /// Every 60 real seconds after the last reset, server data and the low-time log are checked
        /// again. CheckRps is called every frame but gates itself with _nextCheckRpsTime.
        /// </summary>
        void Update()
        {
            if (_lastUpdateDataTime + 60f < Time.realtimeSinceStartup)
            {
                _lastUpdateDataTime = Time.realtimeSinceStartup;
                CheckServerData();
                CheckNotEnoughTimeLog();
            }
            CheckRps();
        }

        /// <summary>
        /// Returns seconds per physical point: the config rate divided by (GetRpmAdd() + 1), minus
        /// a buff value, and clamped at 0. For example, base 300 with an add of 1 gives 150, and a
        /// minus of 30 gives 120.
        /// </summary>
        private float GetRps()
        {
            float rps = SingletonConfig<Season4Config>.instance.data.rps;
            var more = Season4Data.Data.GetRpmAdd();
            rps *= 1f / (more + 1);
            rps -= Season7.S7BuffDao.GetS4PhyRpsMinus();
            rps = Mathf.Max(0f, rps);
            return rps;
        }

        private float _nextCheckRpsTime;

        /// <summary>
        /// Elapsed time comes from the game clock, but the next check is scheduled on real time.
        /// With rps 120 and 250 seconds elapsed, addNum is 2 and missSec is 10; lastRpTime moves to
        /// now minus 10 seconds, and the next check falls 110 seconds later.
        /// </summary>
        private void CheckRps()
        {
            if (_nextCheckRpsTime < Time.realtimeSinceStartup)
            {
                var now = Game_SaveLoad.rDateNow;
                // If the stored time cannot be parsed, it is reset to now. oldTime is also set to
                // now for this pass.
                if (!DateUtil.TryParseDateTime(Season4Data.Data.self.lastRpTime, out var oldTime))
                {
                    oldTime = now;
                    var oldTimeStr = DateUtil.FormateDateTime(now);
                    Season4Data.Data.self.lastRpTime = oldTimeStr;
                }
                var rps = GetRps();
                var oldDTime = now - oldTime;
                var oldS = (int)oldDTime.TotalSeconds;
                var addNum = (int)(oldS / rps);
                var missSec = oldS - (addNum * rps);
                _nextCheckRpsTime = Time.realtimeSinceStartup + rps - missSec;
                // With fewer than one full interval elapsed, nothing is granted and lastRpTime
                // stays put. For example, 50 seconds at rps 120 schedules the next check 70
                // seconds later.
                if (addNum > 0)
                {
                    var newTimeStr = DateUtil.FormateDateTime(now.AddSeconds(-missSec));
                    Season4Data.Data.self.lastRpTime = newTimeStr;
                    Season4Dao.AddPhy(addNum);
                }
            }
        }

        /// <summary>
        /// A result of 0 counts as success and loads the battle and mark data. Without a club, no
        /// request is made and the callback receives false at once.
        /// </summary>
        private void LoadBattles(Action<bool> onFinish = null)
        {
           if(Season4Data.Data.HasClub()){
               ClubNetDao.LoadAllBattleData(Season4Data.Data.userGId, (int result, S4AllBattlesEntity entity) =>
               {
                   if (result == 0)
                   {
                       Season4Data.Data.LoadBattleData(entity.userDatas, entity.markData);
                   }
               
                   onFinish?.Invoke(result == 0);
               });
            }
            else
            {
                onFinish?.Invoke(false);
            }
        }

        /// <summary>
        /// Logs the time warning at most once, because the notEnoughTime flag is checked first and
        /// set on logging. It needs a three-area map and skips when the castle point of the third
        /// area is already occupied.
        /// </summary>
        private void CheckNotEnoughTimeLog()
        {
            if (!Season4Data.Data.self.log.notEnoughTime)
            {
                if (Season4Data.Data.@global.mapData == null || Season4Data.Data.@global.mapData.areas.Count != 3)
                {
                    return;
                }

                var castleArea = Season4Data.Data.@global.mapData.areas[2];
                if (castleArea.points[castleArea.castleP].status == MapPointStatus.Occupied)
                {
                    return;
                }
                var expTime = DateUtil.ParseDateTimeOrZero(Season4Data.Data.@global.mapData.expiredTime);
                var now = Game_SaveLoad.rDateNow;
                // The log is added only while the expiry is still in the future and closer than
                // the configured minutes. For example, with 30 minutes configured the threshold is
                // 1800 seconds, so 20 minutes left triggers it.
                if (expTime.Ticks > now.Ticks)
                {
                    var deltaTime = expTime - now;
                    if (deltaTime.TotalSeconds < SingletonConfig<Season4Config>.instance.data.logNotEnoughTimeM * 60)
                    {
                        Season4Data.Data.self.log.notEnoughTime = true;
                        S4LogDao.AddLog(S4LogType.TimeNotEnough,null);
                    }
                }
            }
        }
    }
    
    /// <summary>
    /// Holds the leader's marking controls. The root panel slides between hidePos and showPos, and
    /// normalBtt, sureBtt and exitBtt are switched so that exactly one is active.
    /// </summary>
    public class MarkBttsRoot : MonoBehaviour
    {
        [NonSerialized]
        public List<int> tempMarkPoints = new List<int>();
        public RectTransform    root;
        public Vector2          hidePos;
        public Vector2          showPos;
        public GameObject   normalBtt;
        public GameObject   sureBtt;
        public GameObject   exitBtt;
        public Text         markCostTxt;
        private bool _inMarkMode;

        private AMapNode _nowSelectNode;
        public bool isMarkMode()
        {
            return _inMarkMode;
        }

        void Start()
        {
            // Assigns the main camera as this Canvas's world camera when the component starts.
            GetComponent<Canvas>().worldCamera = Camera.main;
        }
        
        /// <summary>
        /// Each enable leaves mark mode and clears the pending points. A non-leader deactivates the
        /// object from inside its own OnEnable, so the controls never show for them.
        /// </summary>
        private void OnEnable()
        {
            ExitMarkMode();
            _nowSelectNode = null;
            tempMarkPoints.Clear();
            normalBtt.SetActive(true);
            sureBtt.SetActive(false);
            exitBtt.SetActive(false);
            if (Season4Data.Data.IsLeader())
            {
                gameObject.SetActive(true);
                root.anchoredPosition = hidePos;
            }
            else
            {
                gameObject.SetActive(false);
            }
        }

        private void OnDisable()
        {
            if (_inMarkMode)
            {
                ExitMarkMode();
            }
        }

        /// <summary>
        /// Showing point info slides the panel in and moves the affix button out of its normal
        /// position. Hiding slides the panel out and drops the selected node.
        /// </summary>
        public void OnPointInfoShow(bool value)
        {
            if (value)
            {
                root.anchoredPosition = showPos;
            }
            else
            {
                root.anchoredPosition = hidePos;
                _nowSelectNode = null;
            }
            S4AreaAffixBtt.instance.ShowAsNormalPos(!value);
            RefreshBtts();
        }

        /// <summary>
        /// Out of mark mode only the normal button shows; in mark mode the confirm button shows
        /// when points are pending, and the exit button shows when none are.
        /// </summary>
        void RefreshBtts()
        {
            if (_inMarkMode)
            {
                if (tempMarkPoints.Count > 0)
                {
                    normalBtt.SetActive(false);
                    sureBtt.SetActive(true);
                    exitBtt.SetActive(false);
                }
                else
                {
                    normalBtt.SetActive(false);
                    sureBtt.SetActive(false);
                    exitBtt.SetActive(true);
                }
            }
            else
            {
                normalBtt.SetActive(true);
                sureBtt.SetActive(false);
                exitBtt.SetActive(false);
            }
        }

        /// <summary>
        /// Registering with Game_SaveLoad.addUIItem passes ExitMarkMode as the callback for that UI
        /// item; ExitMarkMode removes the registration again.
        /// </summary>
        public void EnterMarkMode()
        {
            _inMarkMode = true;
            tempMarkPoints.Clear();
            normalBtt.SetActive(false);
            sureBtt.SetActive(false);
            exitBtt.SetActive(true);
            markCostTxt.text = "0";
            MapCanvas.instance.scrollController.ShowFlash(true);
            PointInfoCanvasUtil.OnMarkModeChange();
            Game_SaveLoad.addUIItem(gameObject,ExitMarkMode);
        }
        
        /// <summary>
        /// tempMarkPoints and the temp tips are left untouched here; OnEnable and EnterMarkMode
        /// clear the list, and the send callback hides the tips. The MapCanvas calls are wrapped
        /// because the instance getter may fail or create a canvas during teardown.
        /// </summary>
        void ExitMarkMode()
        {
            Game_SaveLoad.removeUIItem(gameObject);
            normalBtt.SetActive(true);
            sureBtt.SetActive(false);
            exitBtt.SetActive(false);
            _inMarkMode = false;
            try
            {
                MapCanvas.instance.scrollController.ShowFlash(false);
                PointInfoCanvasUtil.OnMarkModeChange();
            }
            catch
            {
                
            }
        }

        /// <summary>
        /// Only the leader reaches the rest. A nearFound point in mark mode opens the look
        /// confirmation instead of toggling. Points that are nearFound, occupied or already marked
        /// are otherwise ignored, and in mark mode any other point toggles in or out of the pending
        /// list.
        /// </summary>
        public void OnPointClick(AMapNode node)
        {
            if (!Season4Data.Data.IsLeader())
            {
                return;
            }
            _nowSelectNode = node;
            var gpIndex = node.gpIndex;
            var point = Season4Data.Data.@global.mapData.GetPos(gpIndex);
            if (point.nearFound && _inMarkMode)
            {
                AComCanvas<SureLookPointCanvas>.instance.Show(gpIndex,OnSureLook);
                return;
            }
            RefreshBtts();
            if (point.nearFound || point.status == MapPointStatus.Occupied || Season4Data.Data.@global.markData.markPoints.Contains(gpIndex))
            {
                return;
            }
            if (_inMarkMode)
            {
                if (tempMarkPoints.Contains(gpIndex))
                {
                    tempMarkPoints.Remove(gpIndex);
                    node.HideTempMarkTip();
                    JalmeDex.Ex.fmod_play("","event:/s4/sign_cancel");
                }
                else
                {
                    tempMarkPoints.Add(gpIndex);
                    node.ShowTempMarkTip();
                    JalmeDex.Ex.fmod_play("","event:/s4/sign_place");
                }

                // Cost is the pending count times markCost; for example, three points at 5 each
                // display "-15", and an empty list displays "0".
                var cost = tempMarkPoints.Count * SingletonConfig<Season4Config>.instance.data.markCost;
                if (cost > 0)
                {
                    markCostTxt.text = "-" + cost;
                }
                else
                {
                    markCostTxt.text = "0";
                }
                RefreshBtts();
            }
        }

        public void OnSureBttClick()
        {
            SureMarkPoints();
        }

        /// <summary>
        /// Existing marks and pending points are merged without duplicates. Physical is checked
        /// against the cost before sending; if it is short, a tip is shown and mark mode stays open
        /// with the pending points kept. lookPoints are sent unchanged.
        /// </summary>
        private void SureMarkPoints()
        {
            if (tempMarkPoints.Count == 0)
            {
                ExitMarkMode();
                return;
            }
            var lPoints = new List<int>();
            lPoints.AddRange(Season4Data.Data.@global.markData.markPoints);
            foreach (var i in tempMarkPoints)
            {
                if (!lPoints.Contains(i))
                {
                    lPoints.Add(i);
                }
            }

            var cost = tempMarkPoints.Count * SingletonConfig<Season4Config>.instance.data.markCost;
            if(cost > Season4Data.Data.self.physical){
                JalmeDex.Ex.showTip("s4_phyNotEnough".local());
                return;
            }
            var data = new MarkDataEnttiy
            {
                markPoints = lPoints,
                lookPoints = Season4Data.Data.@global.markData.lookPoints
            };
            var dataJson = JsonUtility.ToJson(data);
            Game_GlbFunc.screenLock("", true, eScreenLock.msgBlink);
            // The screen stays locked until the callback runs. Physical is deducted and local
            // markPoints are replaced only after the server accepts the send.
            StartCoroutine(DoSendMarkData(Season4Data.Data.userGId, dataJson, (result) =>
            {
                Game_GlbFunc.screenLock("", false, eScreenLock.msgBlink);
                ExitMarkMode();
                _inMarkMode = false;
                foreach (var p in tempMarkPoints)
                {
                    var node = MapRenderer.instance.GetNode(p);
                    node.HideTempMarkTip();
                }

                if (result)
                {
                    JalmeDex.Ex.fmod_play("","event:/s4/sign_confirm");
                    Season4Data.Data.self.physical -= cost;
                    Season4Data.Data.@global.markData.markPoints = lPoints;
                    Season4Data.Data.RefreshPointsStatus();
                    MapRenderer.instance.Refresh();
                    foreach (var p in tempMarkPoints)
                    {
                        var nn = MapRenderer.instance.GetNode(p);
                        nn.PlayMarkedEffect();
                        
                        var point = Season4Data.Data.@global.mapData.GetPos(p);
                        MapData.ChangeGlobalToLocal(p, out var pIndex, out var mapIndex);
                        var area = Season4Data.Data.@global.mapData.areas[mapIndex];
                        var aRenders = MapRenderer.instance.renders[mapIndex];
                        // Marked edge effects play only toward neighbors whose status is not Free;
                        // OnSureLook does the opposite and plays found effects toward Free
                        // neighbors.
                        foreach (var n in point.neighbors)
                        {
                            if (area.points[n].status != MapPointStatus.Free)
                            {
                                var edge = aRenders.GetEdge(pIndex, n);
                                if (edge != null)
                                {
                                    edge.PlayMarkedEffect();
                                }
                            }
                        }
                    }
                }
                else
                {
                    JalmeDex.Ex.showTip("s4_optFailed".local());
                }
                tempMarkPoints.Clear();
            }));
        }

        /// <summary>
        /// code starts at -1 and is polled every frame, so any negative result from the callback
        /// also keeps the loop waiting. Codes 1 and 2 show a retry box and resend the same data
        /// after the user presses retry, with no limit on attempts. Any other non-zero code shows a
        /// tip and reports false, and 0 reports true.
        /// </summary>
        IEnumerator DoSendMarkData(string userGId, string data, Action<bool> onFinish)
        {
            var code = -1;
            ClubNetDao.SetMarkData(userGId, data, (result) =>
            {
                code = result;
            });
            while (code < 0)
            {
                yield return null;
            }
            if (code == 1 || code == 2)
            {
                var bRetry = false;
                Game_ExFunc.popMsgBox("error", "s4_optFailed", "retry", true, () =>
                {
                    bRetry = true;
                });
                while (!bRetry)
                {
                    yield return null;
                }
                yield return DoSendMarkData(userGId, data, onFinish);
            }
            else if (code != 0)
            {
                JalmeDex.Ex.showTip("s4_optFailed".local());
                onFinish?.Invoke(false);
            }
            else
            {
                onFinish?.Invoke(true);
            }
            
        }
        
        /// <summary>
        /// nearFound is checked again because the point may have changed while the confirm dialog
        /// was open. The index is appended to the look list without a duplicate check, and
        /// RefreshBtts runs whether the send succeeds or fails.
        /// </summary>
        void OnSureLook(int gpIndex)
        {
            var point = Season4Data.Data.@global.mapData.GetPos(gpIndex);
            if (!point.nearFound)
            {
                return;
            }

            var cost = SingletonConfig<Season4Config>.instance.data.lookCost;
            if(cost > Season4Data.Data.self.physical)
            {
                JalmeDex.Ex.showTip("s4_phyNotEnough".local());
                return;
            }
            
            var lLooks = new List<int>();
            lLooks.AddRange(Season4Data.Data.@global.markData.lookPoints);
            lLooks.Add(gpIndex);
            var data = new MarkDataEnttiy
            {
                markPoints = Season4Data.Data.@global.markData.markPoints,
                lookPoints = lLooks
            };
            var dataJson = JsonUtility.ToJson(data);
            Game_GlbFunc.screenLock("", true, eScreenLock.msgBlink);
            StartCoroutine(DoSendMarkData(Season4Data.Data.userGId, dataJson, (result) =>
            {
                Game_GlbFunc.screenLock("", false, eScreenLock.msgBlink);
                if (result)
                {
                    // Cost is compared as read from config but deducted after an int cast, so any
                    // fractional part of lookCost is not taken from physical.
                    Season4Data.Data.self.physical -= (int)cost;
                    Season4Data.Data.@global.markData.lookPoints = lLooks;
                    Season4Data.Data.RefreshPointsStatus();
                    MapRenderer.instance.Refresh();
                    var node = MapRenderer.instance.GetNode(gpIndex);
                    node.Refresh();
                    node.PlayLookedEffect();
                    JalmeDex.Ex.fmod_play("","event:/s4/sign_newArea");
                    node.RefreshSelectShowPos();
                    MapData.ChangeGlobalToLocal(gpIndex, out var pIndex, out var mapIndex);
                    var area = Season4Data.Data.@global.mapData.areas[mapIndex];
                    var aRenders = MapRenderer.instance.renders[mapIndex];
                    foreach (var n in point.neighbors)
                    {
                        if (area.points[n].status == MapPointStatus.Free)
                        {
                            var edge = aRenders.GetEdge(pIndex, n);
                            if (edge != null)
                            {
                                edge.PlayFoundEffect();
                            }
                        }
                    }
                }
                else
                {
                    JalmeDex.Ex.showTip("s4_optFailed".local());
                }
                RefreshBtts();
            }));
        }
    }

}
