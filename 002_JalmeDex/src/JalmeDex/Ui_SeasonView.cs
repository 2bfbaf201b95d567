/*
 * Runs the season hub screen, where each tab button shows one sub-view through BtnShowView.
 * BtnShowView keeps exactly one selected button state and one visible view. onInit hides every
 * view, opens the achievements tab, preloads the competition list, registers the global instance
 * and queues the first-run guide, which OnEnable starts after a short delay. The race tab checks
 * the unlock and the server-time window and creates an entry canvas by competition mode. The
 * static OpenSeasonRace and OpenWildpark open the screen behind a loading lock. ui_destroy tears
 * down the rank and race objects and clears the global instance.
 */
using DataNet;
using System;
using System.Collections;
using System.Collections.Generic;
using CommonCode;
using DG.Tweening;
using Season;
using Season2;
using SeasonWildpark;
using UnityEngine;
using UnityEngine.UI;
using Random = System.Random;

namespace JalmeDex
{
    public class Ui_SeasonView : Ui_Generic_ex //赛季界面
    {
        [SerializeField]
        private GameObject _title;
        [SerializeField]
        private Text _textTime;
        /// <summary>
        /// Shared placeholder view for locked, empty or not-yet-open tabs; its text is set by
        /// ShowUnopenView.
        /// </summary>
        [SerializeField]
        private GameObject _uiUnopen;
        [SerializeField]
        private Text _unopenMsgText;
        [SerializeField]
        private GameObject _uiSeasonAchv;
        [SerializeField]
        private GameObject _uiSeasonJourney;
        [SerializeField]
        private GameObject _uiSeasonWildpark;
        [SerializeField]
        private GameObject _uiSeasonProperty;

        [SerializeField]
        private CustomUiState _stateSeasonJourney;
        [SerializeField]
        private CustomUiState _stateSeasonAchv;
        [SerializeField]
        private CustomUiState _stateSeasonRace;
        [SerializeField]
        private CustomUiState _stateSeasonActivity;
        [SerializeField]
        private CustomUiState _stateSeasonRank;
        [SerializeField]
        private CustomUiState _stateSeasonProperty;
        [SerializeField]
        private CustomCanvas _centerCanvas;
        [SerializeField]
        private GameObject _centerRoot;
        [SerializeField]
        private GameObject _bottomRoot;

        /// <summary>
        /// Created on demand rather than assigned in the inspector; the race field holds the entry
        /// canvas's object and the rank UI is instantiated on the first rank tab.
        /// </summary>
        private GameObject _uiSeasonRace;
        private SeasonRankUI _uiSeasonRank;

        /// <summary>
        /// The currently selected tab state and its view; BtnShowView reads and replaces both.
        /// </summary>
        private CustomUiState _curSelBtnState;
        private GameObject _curShowView;
        
        /// <summary>
        /// Guide coroutines, run one after another by coCheckGuide.
        /// </summary>
        private List<IEnumerator> _guideList = new List<IEnumerator>();

        //--- logics ---
        protected override void onInit()
        {
            base.onInit();
            // Resets DOTween's global time scale to 1, which OnSCEnterHide also does when leaving
            // for a race.
            DOTween.timeScale = 1;
            // All views must start hidden, because BtnShowView hides only the previously shown
            // view.
            HideAllView();

            RefreshTime();
            BtnShowSeasonAchv();

            //预加载赛季赛信息
            NetSeasonRace.rInst.LoadCompetList();
            
            // Registers this screen globally; ui_destroy sets the reference back to null.
            Glb<Ui_SeasonView>.Inst = this;

            AddCheckGuide();
        }

        public override void ui_destroy()
        {
            base.ui_destroy();
            // The rank UI and race canvas live outside this object, so they are destroyed
            // explicitly here.
            if (_uiSeasonRank)
            {
                Ex_GameObject.safeDestory(_uiSeasonRank.gameObject);
            }
            if (_uiSeasonRace)
            {
                Ex_GameObject.safeDestory(_uiSeasonRace.gameObject);
                // Battle and camera culling are restored only when a race canvas had been created.
                ComBattleUtil.EnableBattle(true);
                ResetCamera();
            }
            // Normal time and the battle UI come back only when this screen is the last open UI.
            if (Game_SaveLoad.IsLastUI(this.gameObject))
            {
                Game_ExFunc.timeScaleSet(1);
                Glb<Ui_Battle>.Inst.gameObject.SetActive(true);
            }

            Glb<Ui_SeasonView>.Inst = null;
        }

        private void OnEnable()
        {
            // The guide check starts 0.2 seconds after each enable.
            CommonCode.Ex.delayCallAbs(0.2f, () =>
            {
                StartCoroutine(coCheckGuide());
            });
        }

        public void RefreshTime()
        {
            _textTime.textSet(Season.SeasonDataOp.rwSeasonStartTime);
            _textTime.MyBestFit();
        }

        public void ShowDescWindow()
        {
            Game_ExFunc.popMsgBox("ui_season_name1", "ui_season_desc1");
        }

        private void ShowUnopenView(CustomUiState uiState, string msg = "ui_comingsoon")
        {
            BtnShowView(uiState, _uiUnopen);
            _title.SetActive(false);
            _unopenMsgText.textSetLocal(msg);
            _unopenMsgText.MyBestFit();
        }

        //========== 赛季赛 ==========
        public void BtnShowSeasonRace()
        {
            // A locked season shows coming soon. With no current competition it starts a fetch and
            // shows the no-race message meanwhile. Outside the time window it shows the same
            // message, and inside it shows the entry canvas, creating it once, and hides the title
            // and centre and bottom bars.
            if (Check.isSeasonCompetUnlocked())
            {
                if (NetSeasonRace.rInst.rCurCompet != null)
                {
                    SeasonCompetEntity entity = NetSeasonRace.rInst.rCurCompet;
                    // The server time value is used as ticks for the DateTime constructor.
                    DateTime curTime = new DateTime(Game_SaveLoad.rTimeOnServer);
                    DateTime beginTime = DateTime.Parse(entity.beginTime);
                    DateTime endTime = DateTime.Parse(entity.endTime);
                    // The comparisons are strict, so the exact begin or end instant counts as
                    // closed.
                    if (beginTime < curTime && endTime > curTime)
                    {
                        if (!_uiSeasonRace)
                        {
                            // Only the RogueLike and Trial modes create a canvas; both report back
                            // through OnSCEnterHide.
                            switch (entity.mode)
                            {
                                case "RogueLike":
                                    AComCanvas<SCompet.SCEEnterCanvas>.instance.Show(OnSCEnterHide);
                                    _uiSeasonRace = AComCanvas<SCompet.SCEEnterCanvas>.instance.gameObject;
                                    break;
                                case "Trial":
                                    AComCanvas<SCTrial.SCTrialEnterCanvas>.instance.Show(OnSCEnterHide);
                                    _uiSeasonRace = AComCanvas<SCTrial.SCTrialEnterCanvas>.instance.gameObject;
                                    break;
                            }
                        }

                        BtnShowView(_stateSeasonRace, _uiSeasonRace);
                        _title.SetActive(false);
                        OpenCenterAndBottom(false);
                    }
                    else
                    {
                        ShowUnopenView(_stateSeasonRace, "ui_seasonView_seasonRace_null");
                    }
                }
                else
                {
                    StartCoroutine(InitSeasonRace());
                    ShowUnopenView(_stateSeasonRace, "ui_seasonView_seasonRace_null");
                }
            }
            else
            {
                ShowUnopenView(_stateSeasonRace, "ui_comingsoon");
            }
        }

        /// <summary>
        /// Retries GetCompetList until the success callback sets code to 0, then re-enters
        /// BtnShowSeasonRace if a competition is now current, which replaces the placeholder with
        /// the canvas.
        /// </summary>
        private IEnumerator InitSeasonRace()
        {
            if (NetSeasonRace.rInst.rCurCompet == null)
            {
                int code;
                do
                {
                    // -1 means waiting, 0 success and 1 failure, which triggers another request.
                    code = -1;
                    yield return NetSeasonRace.rInst.GetCompetList(() => { code = 0; },() => { code = 1; } );
                    
                    while (code < 0)
                    {
                        yield return null;
                    }
                } while (code != 0);
            }

            if (NetSeasonRace.rInst.rCurCompet != null)
            {
                BtnShowSeasonRace();
            }
        }

        /// <summary>
        /// True means the player entered the race: the menu is hidden, time, music and tween speed
        /// are restored, the loot time flag is cleared, the camera is reset and this screen is
        /// destroyed. False refreezes time, shows the menu again and reopens the race tab.
        /// </summary>
        private void OnSCEnterHide(bool result)
        {
            if (result)
            {
                if (Glb<Ui_Menu>.hasInst)
                {
                    Glb<Ui_Menu>.Inst.gameObject.SetActive(false);
                    Game_ExFunc.timeScaleSet(1);
                    Ex.fmod_volume("bgm", 1);
                    DOTween.timeScale = 1f;
                    Game_GlbRtData._gStopLootTimeCost = false;
                }
                ResetCamera();

                ui_destroy();
            }
            else
            {
                Game_ExFunc.timeScaleSet(0.00001f);
                if (Glb<Ui_Menu>.hasInst)
                {
                    Glb<Ui_Menu>.Inst.gameObject.SetActive(true);
                }

                Glb.glbInst(Vals_Season.Inst._uiSeasonView.loaded).GetComponent<Ui_SeasonView>().BtnShowSeasonRace();
            }
        }

        public static void OpenSeasonRace()
        {
            // Does nothing unless a level with a living player exists.
            if (Game_Level.rwInst == null || Game_Level.rwInst.rPlayer == null || !Game_Level.rwInst.rPlayer.rIsAlive)
            {
                return;
            }

            // The screen is opened inside the loading lock's callback; the lock is then released
            // and time set to 0.0001.
            Game_GlbFunc.screenLock("ui_loading", true, eScreenLock.msgBlink, "uiFx_seasonLoading", () =>
            {
                Glb.glbInst(Vals_Season.Inst._uiSeasonView.loaded).GetComponent<Ui_SeasonView>().BtnShowSeasonRace();
                if (Glb<Ui_Menu>.hasInst)
                {
                    Glb<Ui_Menu>.Inst.gameObject.SetActive(true);
                }

                Game_GlbFunc.screenLock("ui_loading", false);
                Game_ExFunc.timeScaleSet(0.0001f);
            });
        }
        //==========

        //========== 荒野前线 ==========
        public static void OpenWildpark()
        {
            if (Game_Level.rwInst == null || Game_Level.rwInst.rPlayer == null || !Game_Level.rwInst.rPlayer.rIsAlive)
            {
                return;
            }
            
            Game_GlbFunc.screenLock("ui_loading", true, eScreenLock.msgBlink, "uiFx_seasonLoading", () =>
            {
                Glb.glbInst(Vals_Season.Inst._uiSeasonView.loaded).GetComponent<Ui_SeasonView>().BtnShowWildpark();
                if (Glb<Ui_Menu>.hasInst)
                {
                    Glb<Ui_Menu>.Inst.gameObject.SetActive(true);
                }

                // The wildpark canvas is shown only when the boss info loads with result 0, but
                // the lock is released either way.
                var info = SingletonConfig<SWConfig>.instance.GetInfo(SWBattleManager.Instance.rSWType);
                SWBattleManager.Instance.LoadBossInfo(info._bossId, info.rType, result =>
                {
                    if (result == 0)
                    {
                        AComCanvas<SeasonWildparkCanvas>.instance.Show(info);
                    }

                    Game_GlbFunc.screenLock("ui_loading", false);
                    Game_ExFunc.timeScaleSet(0.0001f);
                });
            });
        }

        private void ResetCamera()
        {
            if (Glb<Game_CamMgr>.hasInst)
            {
                Glb<Game_CamMgr>.Inst.setCull(true);
            }
            // Assets are unloaded one second later; any exception from scheduling that call is
            // swallowed.
            try
            {
                CommonCode.Ex.delayCallAbs(1, ReleaseResources);
            }
            catch
            {
                return;
            }
        }

        private void ReleaseResources()
        {
            Resources.UnloadUnusedAssets();
        }
        
        public void OpenCenterAndBottom(bool isOpen)
        {
            _centerRoot.gameObject.SetActive(isOpen);
            _bottomRoot.gameObject.SetActive(isOpen);
        }
        //==========

        //========== 荒野前线 ==========
        public void BtnShowWildpark()
        {
            if (Check.isSeasonUnlocked())
            {
                BtnShowView(_stateSeasonActivity, _uiSeasonWildpark);
                OpenCenterAndBottom(true);
                _title.SetActive(false);
            }
            else
            {
                ShowUnopenView(_stateSeasonActivity, "ui_comingsoon");
                OpenCenterAndBottom(true);
            }
        }
        //==========
        
        //========== 赛季属性 ==========
        public void BtnShowProperty()
        {
            if(Check.isSeasonUnlocked())
            {
                BtnShowView(_stateSeasonProperty, _uiSeasonProperty);
                OpenCenterAndBottom(true);
                _title.SetActive(false);
            }
            else
            {
                ShowUnopenView(_stateSeasonProperty, "ui_comingsoon");
                OpenCenterAndBottom(true);
            }
        }
        //==========

        //========== 排行榜 ==========
        public void BtnShowRank()
        {
            //--- datas ---
            if (_uiSeasonRank == null)
            {
                // On close the rank UI deselects its button and clears _curSelBtnState, so the
                // next tab press, rank included, passes BtnShowView's same-state check.
                _uiSeasonRank = Glb.glbInst(Vals_Season.Inst._uiSeasonRank.loaded).GetComponent<SeasonRankUI>();
                _uiSeasonRank.OnClose += () =>
                {
                    _curSelBtnState.Change("notSelect");
                    _curSelBtnState = null;
                };

                // The rank list is requested only once, when the UI is created; the reply is
                // ignored if this screen was destroyed or disabled or the rank UI is gone, using
                // Unity's null check for destroyed objects.
                Ex_DataNetOp.getTotalRankList((rankEntity) =>
                {
                    if (this == null || !this.isActiveAndEnabled || _uiSeasonRank == null)
                    {
                        return;
                    }

                    _uiSeasonRank.RefreshRankPair(0);
                    _uiSeasonRank.InitRankList(rankEntity);
                });
            }

            BtnShowView(_stateSeasonRank, _uiSeasonRank.gameObject);
            OpenCenterAndBottom(true);
            _title.SetActive(false);
        }
        //==========

        //========== 成就 ==========
        public void BtnShowSeasonAchv()
        {
            BtnShowView(_stateSeasonAchv, _uiSeasonAchv);
            OpenCenterAndBottom(true);
            _title.SetActive(true);
        }
        //==========

        //========== 赛季通行证
        public void BtnShowSeasonJourney()
        {
            BtnShowView(_stateSeasonJourney, _uiSeasonJourney);
            OpenCenterAndBottom(true);
            _title.SetActive(false);
        }

        //========== 底部input ==========

        private void BtnShowView(CustomUiState state, GameObject view)
        {
            // Pressing the already selected tab does nothing. For example, going from achievements
            // to journey deselects the achievements button, hides its view, selects the journey
            // button and shows its view. A locked tab shows _uiUnopen in its place.
            if (_curSelBtnState != state)
            {
                if(_curSelBtnState != null)
                {
                    _curSelBtnState.Change("notSelect");
                }
                if(_curShowView != null)
                {
                    _curShowView.gameObject.SetActive(false);
                }
                _curSelBtnState = state;
                _curShowView = view;

                _curSelBtnState.Change("select");
                view.gameObject.SetActive(true);
                
            }
        }

        private void HideAllView()
        {
            _uiSeasonJourney.SetActive(false);
            _uiSeasonAchv.SetActive(false);
            _uiSeasonWildpark.SetActive(false);
            _uiSeasonProperty.SetActive(false);
            _uiUnopen.SetActive(false);
            if (_uiSeasonRank)
            {
                _uiSeasonRank.gameObject.SetActive(false);
            }
            // When the race canvas exists, hiding it also restores camera culling and schedules
            // the asset unload.
            if (_uiSeasonRace)
            {
                _uiSeasonRace.gameObject.SetActive(false);
                ResetCamera();
            }
        }

        //--- funcs ---
        private IEnumerator coCheckGuide()
        {
            // Runs each queued guide in order and waits between them until no guide is on screen.
            foreach (var item in _guideList)
            {
                yield return item;
                while (Ui_Guide.isInGuide())
                {
                    yield return null;
                }
            }
        }

        private void AddCheckGuide()
        {
            _guideList.Add(coGuideFirst());
        }

        private IEnumerator coGuideFirst()
        {
            // Skipped while the season is locked or once the guide is saved as complete.
            if (!Check.isSeasonUnlocked() || Game_SaveLoad.isGuideComplete("_guide_seasonView", false))
            {
                yield break;
            }

            // Set by the guide's success callback; the guide is saved as complete only after the
            // player acknowledges it.
            bool isOk = false;
            Ui_Guide.showGuide(
            new GuideInfos("ui_guide_seasonView_3")
            {
                opType = GuideOpType.NoOp,
                posType = GuidePos.RightCenter_Down,
                onOpSucc = (UnityEngine.EventSystems.PointerEventData eventData) => { isOk = true; },
            }, EInputAction.None);

            while (!isOk)
            {
                yield return null;
            }

            Game_SaveLoad.setGuideComplete("_guide_seasonView");
        }

    }
}
