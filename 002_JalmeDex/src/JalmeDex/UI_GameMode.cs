/*
 * Drives the game-mode selection screen and the switch from it into the dungeon, arena and season
 * UIs. On init it converts old save data, turns camera culling off, registers itself as the global
 * Ui_GameMode, and may preload the arena map. Each time it is enabled it puts unlocked mode
 * entries ahead of locked ones. The static Open methods check that a living player exists, nearly
 * freeze time, and show the target UI behind a loading screen lock. Teardown restores time scale,
 * music volume, tween speed and camera culling, then shows the menu or battle UI again. A
 * coroutine scrolls the list to one mode and walks the player through two guide steps.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;
using CommonCode;
using DG.Tweening;
using Rewired;
using Season2;
using Season3;
using Season4;
using Season6;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace JalmeDex
{
    public class Ui_GameMode : Ui_Generic_ex
    {
        /// <summary>
        /// Mode entries: OnEnable reorders them as siblings, and coGuide searches them by rMode.
        /// </summary>
        [SerializeField] public Ui_GameMode_AMode[] _modeList;
        /// <summary>
        /// Scroll content whose anchored position coGuide tweens to bring a mode entry into view.
        /// </summary>
        [SerializeField] RectTransform _content;
        /// <summary>
        /// Rule popup, filled and shown by ShowRuleView and hidden by CloseRuleView and on every
        /// enable.
        /// </summary>
        [SerializeField] GameObject _ruleView;
        [SerializeField] Text _ruleTitle;
        [SerializeField] Text _ruleMsg;
        /// <summary>
        /// Only used here to expose its scTab through the scTab property.
        /// </summary>
        [SerializeField] Ui_GameMode_RaceMode _scMode;
        [SerializeField] ScrollRect _scrollRect;

        public ScrollRect scrollRect
        {
            get { return _scrollRect; }
        }

        public SCompet.SCEnterBttTab scTab
        {
            get { return _scMode.scTab; }
        }

        /// <summary>
        /// Entry passed to the latest RefreshSelectState call; that call deselects the one stored
        /// before it.
        /// </summary>
        private Ui_GameMode_AMode _curSelectMode;
        /// <summary>
        /// When false, ui_destroy does not reactivate the battle UI after teardown.
        /// </summary>
        public bool _isShowBattleUi = true;

        protected override void onInit()
        {
            base.onInit();
            // The save-data conversion check runs first, on every init.
            Game_SaveLoad.CheckGameModeOldDataConversion();
            //关掉相机的Cull，避免截图中都是背景
            SetCamera();
            //添加静态引用
            Glb<Ui_GameMode>.Inst = this;
            // The arena UI is fetched and its map preloaded only when the save flag asks for a
            // reload; a missing Ui_Arena component is skipped.
            if (Game_SaveLoad.rwNeedPreReload)
            {
                var uiArena = Vals.Inst._ui_refs._uiArena.loaded.glbInst().GetComponent<Ui_Arena>();
                if (uiArena != null)
                {
                    uiArena.preLoadArenaMap();
                }
            }
        }

        /// <summary>
        /// Does nothing without a camera manager; it is called from onInit and from the Open
        /// callbacks when no Ui_GameMode instance exists.
        /// </summary>
        public static void SetCamera()
        {
            var cam = Glb<Game_CamMgr>.Inst;
            if (cam != null)
            {
                cam.setCull(false);
                cam.enabled = true;
            }
        }

        /// <summary>
        /// Culling comes back on only if a camera manager exists; unused assets are unloaded one
        /// second later, and any exception from scheduling that call is swallowed so teardown goes
        /// on.
        /// </summary>
        public static void ResetCamera()
        {
            if (Glb<Game_CamMgr>.hasInst)
                Glb<Game_CamMgr>.Inst.setCull(true);

            try
            {
                Ex.delayCallAbs(1.0f, ReleaseResources);
            }
            catch
            {
            }
        }

        /// <summary>
        /// With a live instance it clears the item cache, forces a collection, sets game time
        /// scale, bgm volume and DOTween time scale back to 1, destroys the screen and clears the
        /// global reference so hasInst turns false; without one it only resets the camera.
        /// </summary>
        public static void onDestroy()
        {
            if (Glb<Ui_GameMode>.hasInst)
            {
                ResetCamera();
                //destory itemDraw prefab
                Game_ItemEquip_Save.clearCache();
                GC.Collect();
                Game_ExFunc.timeScaleSet(1.0f);
                Ex.fmod_volume("bgm", 1.0f);
                DG.Tweening.DOTween.timeScale = 1f;
                Glb<Ui_GameMode>.Inst.gameObject.safeDestory();
                Glb<Ui_GameMode>.Inst = null;
            }
            else
            {
                ResetCamera();
            }
        }

        public override void ui_destroy()
        {
            // onDestroy sets time scale to 1 first, so the menu branch below must come afterwards
            // to leave time nearly frozen at 0.00001.
            onDestroy();
            //显示ui_menu ui_homepage
            if (Glb<Ui_Menu>.hasInst)
            {
                Glb<Ui_Menu>.Inst.gameObject.SetActive(true);
                Game_ExFunc.timeScaleSet(0.00001f);
            }
            else if (Glb<Ui_Battle>.hasInst && _isShowBattleUi)
            {
                Glb<Ui_Battle>.Inst.gameObject.to(true);
                Glb<Ui_Battle>.Inst.slowUpdate();
            }
        }

        void OnEnable()
        {
            // Stable partition: for entries [A locked, B unlocked, C locked, D unlocked] the
            // result is B, D, A, C, each group keeping its list order.
            List<Ui_GameMode_AMode> lockItem = new List<Ui_GameMode_AMode>();
            int index = 0;
            foreach (var i in _modeList)
            {
                // Each entry refreshes before its unlock state is read.
                i.Refresh();
                if (i.GetUnlockState())
                    i.transform.SetSiblingIndex(index++);
                else
                    lockItem.Add(i);
            }

            foreach (var i in lockItem)
            {
                i.transform.SetSiblingIndex(index++);
            }

            _ruleView.gameObject.SetActive(false);
        }

        private static void ReleaseResources()
        {
            Resources.UnloadUnusedAssets();
        }
        /// <summary>
        /// Only the previous entry is deselected and refreshed; the new entry's _isSelect is not
        /// changed here. Passing the same entry again deselects it and then stores it again.
        /// </summary>
        public void RefreshSelectState(Ui_GameMode_AMode selectMode)
        {
            if (_curSelectMode != null)
            {
                _curSelectMode._isSelect = false;
                _curSelectMode.Refresh();
            }

            _curSelectMode = selectMode;
        }

        /// <summary>
        /// Both texts are set through textSetLocal and fitted before the popup is shown; the
        /// message also gets the LangPack.rFontS font.
        /// </summary>
        public void ShowRuleView(string ruleTitle, string ruleMsg)
        {
            //title
            _ruleTitle.textSetLocal(ruleTitle);
            _ruleTitle.MyBestFit();
            //msg
            _ruleMsg.textSetLocal(ruleMsg, LangPack.rFontS);
            _ruleMsg.MyBestFit();
            _ruleView.gameObject.SetActive(true);
        }

        public void CloseRuleView()
        {
            _ruleView.gameObject.SetActive(false);
        }

        //显示出副本ui
        public static void OpenDungeonUi()
        {
            // Without a level, a player, or a living player, nothing changes.
            if (Game_Level.rwInst == null || Game_Level.rwInst.rPlayer == null || !Game_Level.rwInst.rPlayer.rIsAlive)
                return;
            // Time is slowed to 0.0001 rather than stopped.
            Game_ExFunc.timeScaleSet(0.0001f);
            Game_GlbFunc.screenLock("ui_loading", true, eScreenLock.msgBlink, "uiFx_seasonLoading",
                () =>
                {
                    if (Glb<Ui_GameMode>.hasInst)
                        Glb<Ui_GameMode>.Inst.gameObject.SetActive(false);
                    else
                        SetCamera();

                    Vals.Inst._ui_refs._uiDungeon.loaded.glbInst().SetActive(true);
                    Game_GlbFunc.screenLock("ui_loading", false, eScreenLock.msgBlink);
                });
        }

        //显示出竞技场ui
        public static void OpenArenaUi()
        {
            if (Game_Level.rwInst == null || Game_Level.rwInst.rPlayer == null || !Game_Level.rwInst.rPlayer.rIsAlive)
                return;
            Game_ExFunc.timeScaleSet(0.0001f);

            // The map-generation lock is used when the map is out of date or the arena content is
            // shorter than 100. Its message key ends in rArenaLv when out of date and in
            // rwArenaMapLv otherwise. For example, a current map with content height 50 uses
            // rwArenaMapLv.
            if (Check.isArenaMapOutOfDate() ||
                Vals.Inst._ui_refs._uiArena.loaded.glbInst().GetComponent<Ui_Arena>().getContentHeigh() < 100)
                Game_GlbFunc.screenLock($"ui_arena_msgGenMap{(Check.isArenaMapOutOfDate() ? Game_SaveLoad.rArenaLv : Game_SaveLoad.rwArenaMapLv)}",
                    true, eScreenLock.msgBlink, "uiFx_arenaLoading",
                    () =>
                    {
                        if (Glb<Ui_GameMode>.hasInst)
                            Glb<Ui_GameMode>.Inst.gameObject.SetActive(false);
                        else
                            SetCamera();

                        Vals.Inst._ui_refs._uiArena.loaded.glbInst().to(true);
                    });
            else
                Game_GlbFunc.screenLock("ui_loading", true, eScreenLock.msgBlink, "uiFx_seasonLoading",
                    () =>
                    {
                        if (Glb<Ui_GameMode>.hasInst)
                            Glb<Ui_GameMode>.Inst.gameObject.SetActive(false);
                        else
                            SetCamera();

                        Vals.Inst._ui_refs._uiArena.loaded.glbInst().to(true);
                        Game_GlbFunc.screenLock("ui_loading", false, eScreenLock.msgBlink);
                    });
        }

        //显示出S6canvas
        public static void OpenS6Ui()
        {
            if (Game_Level.rwInst == null || Game_Level.rwInst.rPlayer == null || !Game_Level.rwInst.rPlayer.rIsAlive)
                return;
            Game_ExFunc.timeScaleSet(0.0001f);

            Game_GlbFunc.screenLock("ui_loading", true, eScreenLock.msgBlink, "uiFx_seasonLoading",
                () =>
                {
                    if (Glb<Ui_GameMode>.hasInst)
                        Glb<Ui_GameMode>.Inst.gameObject.SetActive(false);
                    else
                        SetCamera();
                    // The battle UI is hidden before the season canvas is shown.
                    Glb<Ui_Battle>.Inst.gameObject.to(false);
                    Season6.S6Canvas.instance.Show();
                    Game_GlbFunc.screenLock("ui_loading", false, eScreenLock.msgBlink);
                });
        }
        
        //显示出S4canvas
        public static void OpenS4Ui()
        {
            if (Game_Level.rwInst == null || Game_Level.rwInst.rPlayer == null || !Game_Level.rwInst.rPlayer.rIsAlive)
                return;
            Game_ExFunc.timeScaleSet(0.0001f);

            Game_GlbFunc.screenLock("ui_loading", true, eScreenLock.msgBlink, "uiFx_seasonLoading",
                () =>
                {
                    if (Glb<Ui_GameMode>.hasInst)
                        Glb<Ui_GameMode>.Inst.gameObject.SetActive(false);
                    else
                        SetCamera();

                    Glb<Ui_Battle>.Inst.gameObject.to(false);
                    Season4.Season4Canvas.instance.Show();
                    Game_GlbFunc.screenLock("ui_loading", false, eScreenLock.msgBlink);
                });
        }

        //显示出S3canvas
        public static void OpenS3Ui()
        {
            if (Game_Level.rwInst == null || Game_Level.rwInst.rPlayer == null || !Game_Level.rwInst.rPlayer.rIsAlive)
                return;
            Game_ExFunc.timeScaleSet(0.0001f);

            Game_GlbFunc.screenLock("ui_loading", true, eScreenLock.msgBlink, "uiFx_seasonLoading",
                () =>
                {
                    if (Glb<Ui_GameMode>.hasInst)
                        Glb<Ui_GameMode>.Inst.gameObject.SetActive(false);
                    else
                        SetCamera();

                    Glb<Ui_Battle>.Inst.gameObject.to(false);
                    Season3.Season3Canvas.instance.Show();
                    // Season 3 also initializes its boss info canvas after showing the main
                    // canvas.
                    Season2.AComCanvas<Season3.BossInfoCanvas>.instance.Init();
                    Game_GlbFunc.screenLock("ui_loading", false, eScreenLock.msgBlink);
                });
        }

        public void ShowGuide(eGameMode mode, int animDataId = 1)
        {
            StartCoroutine(coGuide(mode, animDataId));
        }

        IEnumerator coGuide(eGameMode mode, int animDataId)
        {
            // Waits until any running guide has finished.
            while (Ui_Guide.isInGuide())
                yield return null;

            var modeItem = _modeList.find(val => val.rMode == mode);
            // If no entry has the requested mode, the coroutine ends without a guide.
            if (modeItem == null)
                yield break;

            var modeItemRectT = modeItem.transform as RectTransform;

            // Entry x plus half its width. At x 1700 with width 400, pos is 1900 and the content
            // returns to 0. At x 2100, pos is 2300 and the content moves to -380.
            var pos = modeItemRectT.anchoredPosition.x + modeItemRectT.sizeDelta.x / 2f;
            var contentRect = _content.transform as RectTransform;
            // Stops any running tween on the content before a new one starts.
            contentRect.DOKill();
            bool isOk = false;
            // Input stays off until the scroll tween completes.
            UIEventSystem.EnableInput = false;
            var dotweenTime = 0.5f;
            if (pos <= 1920)
            {
                // SetUpdate(true) makes the tween ignore time scale, which the Open methods may
                // have lowered.
                contentRect.DOAnchorPos(Vector3.zero, dotweenTime).SetUpdate(true).OnComplete(() =>
                {
                    UIEventSystem.EnableInput = true;
                    isOk = true;
                });
            }
            else
            {
                var offset = 1920 - pos;
                contentRect.DOAnchorPos(new Vector3(offset, 0, 0), dotweenTime).SetUpdate(true)
                    .OnComplete(() =>
                    {
                        UIEventSystem.EnableInput = true;
                        isOk = true;
                    });
            }

            // Watchdog on unscaled time: after 1.5 seconds, DOKill(true) forces the tween to
            // complete, so its OnComplete still re-enables input and ends the wait.
            float time = 0;
            while (!isOk)
            {
                time += Time.unscaledDeltaTime;
                if (time >= dotweenTime + 1)
                {
                    contentRect.DOKill(true);
                }

                yield return null;
            }

            // The same flag is reused to wait for each guide step.
            isOk = false;

            // Step one points at the mode entry with the localized mode name in the text; tapping
            // it selects the mode.
            var guideInfos =
                new GuideInfos(
                    string.Format("ui_guide_gameModeDesc1".local(), modeItem.rModeName.local()));
            guideInfos.posType = GuidePos.RightUp;
            guideInfos.opArea = new[] { modeItemRectT.position, new Vector3(250, 350) };
            guideInfos.animDataId = animDataId;
            guideInfos.onOpSucc = eventData =>
            {
                modeItem.btnSelect();
                isOk = true;
            };
            Ui_Guide.showGuide(guideInfos, EInputAction.None);

            while (!isOk)
            {
                yield return null;
            }

            isOk = false;

            // Step two points at the entry's OK button and starts the mode on tap; the coroutine
            // ends without waiting for it.
            guideInfos = new GuideInfos("ui_guide_gameModeDesc2");
            guideInfos.posType = GuidePos.LeftUp;
            guideInfos.opArea = new[] { modeItem.rBtnOk.transform.position, new Vector3(150, 100) };
            guideInfos.animDataId = animDataId;
            guideInfos.onOpSucc = eventData =>
            {
                modeItem.ui_btnGo();
                isOk = true;
            };
            Ui_Guide.showGuide(guideInfos, EInputAction.None);
        }
    }
}
