/*
 * Drives the full-screen season-7 guild menu. Opening it sets game time to almost zero, halves
 * music volume and hides the battle UI, then routes to the gang canvas or the join-or-create
 * canvas from inside the S7Dao.CheckReload callback. While the component is enabled it takes over
 * the scene: it locks the light and camera to this transform, records the current fog and light,
 * freezes roles and blocks mana and damage. OnDisable undoes that from the recorded state. Hide
 * destroys the canvas, restores time, volume and battle UI when no Ui_Menu exists, and raises
 * OnHideCanvasEvent.
 */
using UnityEngine;
using JalmeDex;
using CommonCode;

namespace Season7
{
    public class S7Canvas : Ui_Generic_ex
    {
        private static S7Canvas _instance;

        /// <summary>
        /// Raised at the end of every Hide call, after menu and camera state have been restored.
        /// </summary>
        public static System.Action OnHideCanvasEvent;

        /// <summary>
        /// Resolves the singleton lazily: it uses an existing scene object first and otherwise
        /// clones the Canvas_S7/S7Canvas resource, so reading this property can create the canvas.
        /// </summary>
        public static S7Canvas instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = FindObjectOfType<S7Canvas>();

                    if (_instance == null)
                    {
                        _instance = Instantiate(ResLoader.Load<S7Canvas>("Canvas_S7/S7Canvas"));
                    }
                }

                return _instance;
            }
        }

        /// <summary>
        /// Checks only the cached field, so unlike instance it never searches the scene or
        /// instantiates.
        /// </summary>
        public static bool IsNullInstance()
        {
            return _instance == null;
        }

        protected override void onInit()
        {
            base.onInit();
            
            // Clears the new-unlock state of the s7 menu function as soon as the canvas
            // initialises.
            Game_SaveLoad.SetFunctionNewUnlockState(eMenuFunctionType.s7.ToString(), false);
        }

        /// <summary>
        /// Releases the S7Config singleton, then destroys the canvas object if one is cached.
        /// </summary>
        public static void Release()
        {
            SingletonConfig<S7Config>.Release();
            
            DestroyIfNotNull();
        }

        /// <summary>
        /// Returns false both when no instance is cached and when it exists but is inactive in the
        /// hierarchy.
        /// </summary>
        public static bool IsActive()
        {
            if (_instance != null && _instance.gameObject.activeInHierarchy)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Unity defers Destroy to the end of the frame, so callers such as Hide keep running after
        /// this call.
        /// </summary>
        public static void DestroyIfNotNull()
        {
            if (_instance != null)
            {
                Destroy(_instance.gameObject);
            }
        }

        /// <summary>
        /// Closing through the generic UI path goes through Hide, so the same restore steps run.
        /// </summary>
        public override void ui_destroy()
        {
            Hide();
        }

        /// <summary>
        /// Opens through DoShow with panel index 4 and skips the chat and boss-status hiding that
        /// Show does.
        /// </summary>
        public void ShowBattlePanel()
        {
            DoShow(4);
        }

        /// <summary>
        /// True only when the S7GangCanvas is showing and also reports its battle panel as shown.
        /// </summary>
        public bool IsShowingBattlePanel()
        {
            return Season2.AComCanvas<S7GangCanvas>.IsShowing() && Season2.AComCanvas<S7GangCanvas>.instance.IsShowingBattlePanel();
        }

        /// <summary>
        /// The default -1 is passed on unchanged to the gang canvas when the player has a gang.
        /// </summary>
        public void Show(int initGangPanelIndex = -1)
        {
            DoShow(initGangPanelIndex);

            Season2.AComCanvas<S7OutFloatChatCanvas>.instance.Hide();
            Ui_BossStatus.EnableCanvasIfNotNull(false);
        }

        /// <summary>
        /// Game time is set to 0.0001 rather than 0, music to half volume, and loot time cost is
        /// stopped. Hide is where these are set back.
        /// </summary>
        private void DoShow(int panelIndx = -1)
        {
            gameObject.SetActive( true);

            Game_ExFunc.timeScaleSet(0.0001f);
            JalmeDex.Ex.fmod_volume("bgm", 0.5f);
            Game_GlbRtData._gStopLootTimeCost = true;

            if (Glb<Ui_Battle>.hasInst)
            {
                Glb<Ui_Battle>.Inst.gameObject.to(false);
            }


            // The routing below runs inside the S7Dao.CheckReload callback, so the gang or join
            // canvas opens only when that call invokes it.
            S7Dao.CheckReload(this, () =>
                {
                    if (S7Data.Data.HasGang())
                    {
                        Season2.AComCanvas<S7GangCanvas>.instance.Show(panelIndx);
                    }
                    else
                    {
                        // A positive oldGangId with no current gang means the player was removed
                        // from the guild. The id is zeroed and saved so the kicked tip is shown
                        // once, then the join-or-create canvas opens.
                        if (!S7Data.Data.HasGang() && S7Data.Data.self.oldGangId > 0)//是被踢出公会
                        {
                            S7Data.Data.self.oldGangId = 0;
                            S7Dao.Save(false);

                            JalmeDex.Ex.showTip(CommonCode.Ex.local("s7_tip_kicked"));
                        }

                        ShowJoinOrCreateCanvas();
                    }
                }
                , 30
            );
        }

        /// <summary>
        /// The gang canvas is destroyed first so it is not up at the same time as the
        /// join-or-create canvas.
        /// </summary>
        public void ShowJoinOrCreateCanvas()
        {
            AS7ComCanvas<S7GangCanvas>.DestroyIfNotNull();
            Season2.AComCanvas<S7JoinOrCreateCanvas>.instance.Show();
        }

        /// <summary>
        /// Reverse of ShowJoinOrCreateCanvas: drops the join canvas and reopens through Show with
        /// no panel index.
        /// </summary>
        public void ShowGangCanvas()
        {
            AS7ComCanvas<S7JoinOrCreateCanvas>.DestroyIfNotNull();
            Show();
        }

        /// <summary>
        /// Destroying the canvas, including from Hide, always ends in ui_close.
        /// </summary>
        private void OnDestroy()
        {
            ui_close();
        }

        /// <summary>
        /// Time scale, DOTween time scale, music volume and the battle UI are reset only when no
        /// Ui_Menu exists and this is the last UI. With a menu present, Hide just reactivates the
        /// menu. In both cases the camera manager is re-enabled with culling on.
        /// </summary>
        public void Hide()
        {
            Ui_BossStatus.EnableCanvasIfNotNull(true);
            DestroyIfNotNull();
            Game_GlbRtData._gStopLootTimeCost = false;

            if (Glb<Ui_Menu>.hasInst)
            {
                Glb<Ui_Menu>.Inst.gameObject.SetActive(true);
            }
            else if (Game_SaveLoad.IsLastUI(gameObject))
            {
                Game_ExFunc.timeScaleSet(1f);
                DG.Tweening.DOTween.timeScale = 1f;
                JalmeDex.Ex.fmod_volume("bgm", 1f);
                if (Glb<Ui_Battle>.hasInst)
                {
                    Glb<Ui_Battle>.Inst.gameObject.to(true);
                    Glb<Ui_Battle>.Inst.slowUpdate();
                }
            }

            var cc = Glb<Game_CamMgr>.Inst;
            if (cc != null)
            {
                cc.setCull(true);
                cc.enabled = true;
            }

            camPosSet.OnExitMenu();

            OnHideCanvasEvent?.Invoke();
        }

        /// <summary>
        /// Copies the camera background colour, the shader fog values, the ambient light, the main
        /// light's settings and the current fog and light state tags into set. Nothing is copied
        /// when no Game_LightMgr exists.
        /// </summary>
        static void RecordEnvrionmentSet(Season3.EnvironmentSetting set)
        {
            var cm = Glb<Game_CamMgr>.Inst.rCam;
            var sv = Glb<Game_ShaderVals>.Inst;
            var lm = Glb<Game_LightMgr>.Inst;
            if (lm == null)
            {
                return;
            }

            //雾的
            set.fog._color = cm.backgroundColor;
            set.fog._density = sv.rwFogDensity;
            set.fog._range = sv.rwFogRange;
            set.fog._skyFogDensity = sv.rwSkyFogDensity;
            set.fog._skyFogColor = sv.rwSkyFogColor;
            set.fog._skyFogType = sv.rwSkyFogType;
            set.fog._skyFogSpd = sv.rwSkyFogSpd;
            set.fog._tag = lm.curFogStateTag;

            //光照的
            set.light._ambColor = RenderSettings.ambientLight;
            set.light._color = lm.rLight.color;
            set.light._range = lm.rLight.range;
            set.light._power = lm.rLight.intensity;
            set.light._offset = lm.rwOffset;
            set.light._tag = lm.curLightStateTag;
        }
        /// <summary>
        /// A negative time, including the default -1, means envSet.crossTime is used. Reading
        /// instance can find or create the canvas, whose transform is passed to the light manager.
        /// Any exception is swallowed silently.
        /// </summary>
        public static void SwitchEnvironment(Season3.EnvironmentSetting envSet, float time = -1f)
        {
            try
            {
                if (time < 0f)
                {
                    time = envSet.crossTime;
                }

                Game_LightMgr lm = Glb<Game_LightMgr>.Inst;
                lm.ChangeFogState(instance.transform, envSet.fog, envSet.fog._tag, time); //切换场景环境
                lm.ChangeLightState(instance.transform, envSet.light, envSet.light._tag, true, time);
            }
            catch
            {
                // ignored
            }
        }

        /// <summary>
        /// Takes control of the scene while the canvas is active. The light manager is cleared,
        /// locked to this transform, put in CG mode, detached from its chase target and
        /// deactivated, and its chase target and offset are saved for OnDisable. The current
        /// environment is recorded into _oldEvn, and the camera is locked looking at camLookPoint.
        /// </summary>
        void OnEnable()
        {
            var cam = Glb<Game_CamMgr>.Inst;
            var light = Glb<Game_LightMgr>.Inst;
            if (light != null)
            {
                light.clear();
                light.Lock(transform);
                light.setCgMode(true);
                _oldLightChase = light.rwChaseTrans;
                light.rwChaseTrans = null;
                light.gameObject.SetActive(false);
                _oldLightOffSet = light.rwOffset;
            }
            UnityEngine.Camera.main.fieldOfView = camFieldView;

            // _battleEnable starts false, so this call acts only if battle was enabled earlier.
            // FreeRoles sets the same mana and damage flags regardless.
            EnableBattle(false);
            FreeRoles();

            camPosSet.SetCamPos();
            RecordEnvrionmentSet(_oldEvn);
            _hasRecordOld = true;

            //记录镜头状态
            if (_oldCamTag != cam.rCurStateTag)
            {
                _oldCamTag = cam.rCurStateTag;
            }
            cam.rwLookTrans = camLookPoint;
            cam.enabled = false;
            cam.LockState(transform);
        }

        /// <summary>
        /// Field of view applied on enable. OnDisable writes back oldCamFieldView, not the value
        /// that was there before.
        /// </summary>
        public float camFieldView = 85f;
        public float oldCamFieldView = 30f;
        public Season4.S4UICameraPosSet camPosSet;
        public Transform camLookPoint;

        /// <summary>
        /// Saved state that OnDisable restores. The environment restore runs only when
        /// _hasRecordOld is set.
        /// </summary>
        string _oldCamTag;
        Transform _oldLightChase;
        Vector3 _oldLightOffSet;
        readonly Season3.EnvironmentSetting _oldEvn = new Season3.EnvironmentSetting();
        bool _hasRecordOld;

        /// <summary>
        /// Reactivates the current weather object, resets the field of view and stops coroutines.
        /// If OnEnable recorded state, it also unlocks the light and snaps fog and light back to
        /// the saved tags with zero fade. Battle and roles are then re-enabled, and the camera
        /// returns to its saved state tag looking at the player. The whole body sits in one try, so
        /// an exception at any step silently skips every later step.
        /// </summary>
        void OnDisable()
        {
            try
            {
                if (Game_Env._curWeather != null)
                {
                    var mono = (MonoBehaviour)(object)Game_Env._curWeather;
                    if (mono != null)
                    {
                        mono.gameObject.SetActive(true);
                    }
                }

                Camera.main.fieldOfView = oldCamFieldView;
                StopAllCoroutines();
                if (_hasRecordOld)
                {
                    // Cleared first so a second disable does not restore again.
                    _hasRecordOld = false;
                    //还原场景环境
                    var light = Glb<Game_LightMgr>.Inst;
                    if (light != null)
                    {
                        light.UnLock();
                        light.changeFog(_oldEvn.fog._tag, 0f);
                        light.changeLightState(_oldEvn.light._tag, true, 0f);
                        light.setCgMode(false);
                        light.rwChaseTrans = _oldLightChase;
                        light.rwOffset = _oldLightOffSet;
                        light.gameObject.SetActive(true);
                    }
                }


                EnableBattle(true);
                UnFreeRoles();

                //还原镜头
                var cam = Glb<Game_CamMgr>.Inst;
                cam.enabled = true;
                cam.UnLockState();
                cam.changeCamState(_oldCamTag, -1, false, null);
                if (Game_Level.rwInst != null && Game_Level.rwInst.rPlayer != null)
                {
                    Glb<Game_CamMgr>.Inst.rwLookTrans = Game_Level.rwInst.rPlayer.transform;
                    cam.DirectMoveToLookTrans();
                }

                Season2.RightFloatCanasManager.HideNowCanvas();
            }
            catch
            {
                // ignored
            }
        }

        /// <summary>
        /// Holds the last applied value, and a call with the value already held returns at once.
        /// Each branch sets the mana and damage stop flags and the battle UI's touch flag, and any
        /// exception is swallowed.
        /// </summary>
        bool _battleEnable;
        public void EnableBattle(bool value)
        {
            if (_battleEnable == value)
            {
                return;
            }
            _battleEnable = value;
            
            if (value)
            {
                try
                {
                    Game_GlbRtData._gStopManaCost = false;
                    Game_GlbRtData._gStopCalDamage = false;
                    Glb<Ui_Battle>.Inst.wCanTouch = true;
                }
                catch
                {
                }
            }
            else
            {
                try
                {
                    Game_GlbRtData._gStopManaCost = true;
                    Game_GlbRtData._gStopCalDamage = true;
                    Glb<Ui_Battle>.Inst.wCanTouch = false;
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Stops the player's current action, turns off its AI and frees its position lock, then
        /// sets the global GameRolesManager.freeze flag. Mana cost and damage are stopped as well.
        /// </summary>
        public void FreeRoles()
        {
            Game_GlbRtData._gStopManaCost = true;
            Game_GlbRtData._gStopCalDamage = true;
            if (Game_Level.rwInst != null)
            {
                var rplayer = Game_Level.rwInst.rPlayer;
                if (rplayer != null)
                {
                    rplayer.actionStop();
                    rplayer.rAi.to(false);
                    rplayer.rAi.freePosLock();

                    rplayer.changeAni("", true, true);
                }
            }

            GameRolesManager.freeze = true;
        }

        /// <summary>
        /// Turns the player's AI back on and clears the freeze and stop flags. The action stopped
        /// in FreeRoles is not resumed here.
        /// </summary>
        public void UnFreeRoles()
        {
            Game_GlbRtData._gStopManaCost = false;
            Game_GlbRtData._gStopCalDamage = false;
            if (Game_Level.rwInst != null)
            {
                var rplayer = Game_Level.rwInst.rPlayer;
                if (rplayer != null)
                {
                    rplayer.rAi.to(true);
                }
            }

            GameRolesManager.freeze = false;
        }
    }
}
