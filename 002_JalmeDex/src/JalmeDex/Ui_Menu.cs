/*
 * Builds and drives the in-game menu panel: it lays out one button per menu function type,
 * switches between its sub-views, and runs the step-by-step guide sequences that point the player
 * at specific buttons. RefreshFunctionItem fills a reusable pool of items cloned from a hidden
 * template, and the guide coroutines later search that pool for active items of a given type. Only
 * one sub-view is shown at a time, tracked in _curOpenView and destroyed when the menu closes.
 * Closing restores the music volume, the DOTween time scale and the loot-time flag, and while a
 * battle UI exists the menu asks it to recheck its state once per second.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using CommonCode;
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using FENNERA;

namespace JalmeDex
{
    public class Ui_Menu : Ui_Generic_ex
    {
        public static Ui_Menu Inst { get { return Glb<Ui_Menu>.Inst; } }
        [SerializeField] private Ui_Menu_FunctionItem _item;
        [SerializeField] private Ui_Settings_Season _seasonView;
        [SerializeField] private Ui_Settings_Account _accountView;
        [SerializeField] private UI_Settings_Guide _helpView;
        [SerializeField] private Ui_Settings_System _settingsView;
        [SerializeField] private Ui_Settings_CodeGift _codeGiftView;
        [SerializeField] private GameObject _mask;
        /// <summary>
        /// Enum names compared against eMenuFunctionType.ToString(); a type listed here gets no
        /// button, and a null array hides nothing.
        /// </summary>
        [SerializeField] private string[] _hideFunctionTypeStr;

        /// <summary>
        /// Pool of button clones; it only grows, and entries beyond the current visible count stay
        /// inactive for reuse.
        /// </summary>
        private List<Ui_Menu_FunctionItem> _functionItemList = new List<Ui_Menu_FunctionItem>();
        
        [Header("新手引导")]
        [SerializeField] private RectTransform _btnAccount;
        [SerializeField] private RectTransform _btnSettings;
        [SerializeField] private RectTransform _btnOperationMod;
        [SerializeField] private RectTransform _autoFundPathTrans;
        [SerializeField] private GameObject _btnCode;
        /// <summary>
        /// The one sub-view currently shown; ShowView hides it before showing another, and closing
        /// the menu destroys it.
        /// </summary>
        private GameObject _curOpenView;
        private UIMenuUIInput m_menuUIInput;
        /// <summary>
        /// Countdown in unscaled seconds; starting at 0, the first battle check fires on the first
        /// Update.
        /// </summary>
        private float timeStamp;

        public UIMenuUIInput MenuUIInput=>m_menuUIInput;

        /// <summary>
        /// The input wrapper is created only once, so re-initialising keeps the same instance;
        /// OnEnable and OnDisable call into it.
        /// </summary>
        protected override void onInit()
        {
            if (m_menuUIInput == null)
            {
                m_menuUIInput = new UIMenuUIInput(this);
            }
            base.onInit();
            // The template stays hidden; visible buttons are clones placed under the same parent.
            _item.gameObject.SetActive(false);
            RefreshFunctionItem();
            Glb<Ui_Menu>.Inst = this;
            _btnCode.SetActive(!Ex_DataNetOp.isCloseCode);
        }

        /// <summary>
        /// Unscaled delta keeps the one-second check running even when the game time scale is
        /// lowered while the menu is open.
        /// </summary>
        private void Update()
        {
            if(!Glb<Ui_Battle>.hasInst)
            {
                return;
            }
            timeStamp -= Time.unscaledDeltaTime;
            if (timeStamp < 0)
            {
                Glb<Ui_Battle>.Inst.CheckMenuState();
                timeStamp = 1;
            }
            
        }

        private void OnEnable()
        {
            m_menuUIInput.Enable();
        }

        private void OnDisable()
        {
            m_menuUIInput.Disable();
        }

        /// <summary>
        /// Calls the base teardown directly, so unlike the ui_destroy override it does not disable
        /// input, reset the game time scale or re-show the battle UI.
        /// </summary>
        public void HideMenu()
        {
            base.ui_destroy();
            Glb<Ui_Menu>.Inst = null;
            Ex.fmod_volume("bgm", 1);
            DOTween.timeScale = 1f;
            Game_GlbRtData._gStopLootTimeCost = false;
            Ex_GameObject.safeDestory(_curOpenView);
        }

        /// <summary>
        /// Undoes the menu's global side effects in one place: input off, game and tween time
        /// scales back to 1, music volume back to 1, loot timing resumed, and the open sub-view
        /// destroyed.
        /// </summary>
        public override void ui_destroy()
        {
            base.ui_destroy();
            m_menuUIInput.Disable();
            Glb<Ui_Menu>.Inst = null;
            Game_ExFunc.timeScaleSet(1f);
            Ex.fmod_volume("bgm", 1);
            DOTween.timeScale = 1f;
            Game_GlbRtData._gStopLootTimeCost = false;
            Ex_GameObject.safeDestory(_curOpenView);
            // The battle UI is reactivated and refreshed right away so it does not wait for its
            // next update.
            if (Glb<Ui_Battle>.hasInst)
            {
                Glb<Ui_Battle>.Inst.gameObject.to(true);
                Glb<Ui_Battle>.Inst.slowUpdate();
            }
        }

        /// <summary>
        /// Places buttons manually in rows of four, unlocked functions first and locked ones after,
        /// with the grid layout switched off while positions and sibling order change. Example with
        /// 6 unlocked and 3 locked: row 0 gets unlocked 0 to 3, row 1 gets unlocked 4 and 5 and
        /// then locked 0 and 1, row 2 gets locked 2; the item at column 1, row 1 sits at pos +
        /// (itemWidth + 3, -(itemHeight + 3)).
        /// </summary>
        public void RefreshFunctionItem()
        {
            int count = 0;
            var layout = _item.transform.parent.GetComponent<ReversedGridLayout>();
            layout.enabled = false;
            var openFunctionList = new List<Ui_Menu_FunctionItem>();
            var closeFunctionList = new List<Ui_Menu_FunctionItem>();
            Vector2 pos = new Vector3(93f, -68.9f);
            Vector2 itemSize = ((RectTransform)_item.transform).sizeDelta;
            float horizontalMax = 4;
            var hOffset = 3;
            var vOffset = 3;
            var h = 0;
            var v = 0;
            // Every pooled item is hidden first, so types hidden since the last refresh do not
            // stay visible.
            foreach (var item in _functionItemList)
            {
                item.gameObject.SetActive(false);
            }

            foreach (eMenuFunctionType type in Enum.GetValues(typeof(eMenuFunctionType)))
            {
                if (_hideFunctionTypeStr==null||Ex.findIndex(_hideFunctionTypeStr, val => val == type.ToString()) == -1)
                {
                    Ui_Menu_FunctionItem item;
                    // count indexes the pool; an item is cloned only when the pool has fewer
                    // entries than the visible types so far.
                    if (_functionItemList.Count <= count)
                    {
                        item = Instantiate(_item, _item.transform.parent);
                        _functionItemList.Add(item);
                    }
                    item = _functionItemList[count++];
                    item.Init(type);
                  
                    // rIsUnlock is read after Init, so the item's unlock state reflects the type
                    // just assigned.
                    if (item.rIsUnlock)
                         openFunctionList.Add(item);
                    else
                        closeFunctionList.Add(item);
                    item.gameObject.SetActive(true);
                }
            }
            while (openFunctionList.Count>0 ||closeFunctionList.Count>0)
            {
                // i counts filled columns and only advances for active items; the loop consumes
                // unlocked items first, then carries on into locked ones in the same row.
                for (int i = 0; i < horizontalMax;)
                {
                    if (openFunctionList.Count > 0)
                    {
                        if (openFunctionList[0].gameObject.activeSelf)
                        {
                            ((RectTransform) openFunctionList[0].transform).anchoredPosition = pos + new Vector2(i * (itemSize.x + hOffset), -h * (itemSize.y + vOffset));
                            i++;
                        }
                        openFunctionList[0].transform.SetSiblingIndex(v++);
                        openFunctionList.Remove(openFunctionList[0]);
                        // Moves on without checking the locked list, so locked items start only
                        // after every unlocked one has been placed.
                        continue;
                    }
                    if (closeFunctionList.Count > 0)
                    {
                        if (closeFunctionList[0].gameObject.activeSelf) 
                        {
                            ((RectTransform) closeFunctionList[0].transform).anchoredPosition = pos + new Vector2(i * (itemSize.x + hOffset), -h * (itemSize.y + vOffset));
                            i++;
                        }
                        closeFunctionList[0].transform.SetSiblingIndex(v++);
                        closeFunctionList.Remove(closeFunctionList[0]);
                    }
                    else
                    {
                        // Both lists are empty, so the row ends early; the outer while then exits.
                        break;
                    }
                }
                h = h + 1;
            }
            // Sets every pooled item to sibling index 0 in list order, which leaves the pool in
            // reverse list order at the front of the parent and replaces the order given by v
            // above.
            foreach (var item in _functionItemList)
            {
                item.transform.SetSiblingIndex(0);
            }
            layout.enabled = true;
        }
        public void ShowMask(bool isShow)
        {
            _mask.SetActive(isShow);
        }

        /// <summary>
        /// Only the previously shown view is hidden; the new view is shown even if it is the same
        /// object.
        /// </summary>
        private void ShowView(GameObject view)
        {
            if (_curOpenView)
                _curOpenView.gameObject.SetActive(false);
            view.gameObject.SetActive(true);
            _curOpenView = view.gameObject;
        }

        public void ShowSeason()
        {
            ShowView(_seasonView.gameObject);
        }

        public void ShowHelp()
        {
            ShowView(_helpView.gameObject);
        }

        public void ShowAccount()
        {
            ShowView(_accountView.gameObject);
        }

        public void ShowSettingsView()
        {
            ShowView(_settingsView.gameObject);
        }

        public void ShowCodeGiftView()
        {
            ShowView(_codeGiftView.gameObject);
        }
        
        /// <summary>
        /// The announcement UI is created from a loaded reference, and the mask stays up until that
        /// UI reports its close.
        /// </summary>
        public void ShowAnnouncementView()
        {
            ShowMask(true);
            var ui = Glb.glbInst(Vals.Inst._ui_refs._uiAnnouncement.loaded).GetComponent<Ui_Announcement>();
            ui.onClose = () =>
            {
                ShowMask(false);
            };
            ShowView(ui.gameObject);
        }

        /// <summary>
        /// The game quits only from the confirm callback of the message box.
        /// </summary>
        public void QuitGame()
        {
            Game_ExFunc.popMsgBox("ui_quitgame","ui_quitgame_desc","ui_quitgame_btn_cfm",false,() => {
                FENNERACommon.QuitGame();
            });
        }

        public void OpenGuideLogin()
        {
            StartCoroutine(coOpenGuideLogin());
        }
        
        /// <summary>
        /// Guide pattern shared by the coroutines below: wait 0.2 s of real time, point the guide
        /// at a target (opArea holds the position, then the size of the clickable area), poll each
        /// frame until onOpSucc sets the flag, then play the click sound and perform the action.
        /// </summary>
        private IEnumerator coOpenGuideLogin() {
            yield return new WaitForSecondsRealtime(0.2f);
            Vector3 opPos = _btnAccount.transform.position;
            Vector3 opSize = new Vector3(60,60);
            var isOver = false;
            var guide = new GuideInfos("ui_guide_msg_open_uiAccount");
            guide.posType = GuidePos.RightUp;
            guide.opArea = new Vector3[] {opPos,opSize};
            guide.hintPos = new Vector3[] {opPos};
            guide.onOpSucc=eventData=>{
                isOver = true;
            };
            Ui_Guide.showGuide(guide, EInputAction.None);
            while(isOver == false) {
                yield return null;
            }
            Ex.fmod_play("",Vals_Audio.Inst["onUiBtnClick"]);
            ShowAccount();
            // The account view is shown first so its own guide continues from a visible panel.
            _accountView.OpenGuideLogin();
        }

        public void OpenGuideForum()
        {
            // No forum guide runs when no version type is set.
            if(Vals.Inst._versionType._curVersion==versionType.None) {
                return;
            }
            StartCoroutine(coOpenGuideForum());
        }

        public Ui_Menu_FunctionItem GetFunctionItemTransform(eMenuFunctionType type)
        {
            var item = _functionItemList.Find(val=>val.gameObject.activeSelf&&val.rFunctionType==type);
            if (item)
            {
                return item;
            }
            return null;
        }
        
        private IEnumerator coOpenGuideForum() {
            yield return new WaitForSecondsRealtime(0.2f);
            Ui_Menu_FunctionItem helpItem = _functionItemList.Find(val => val.gameObject.activeSelf && val.rFunctionType == eMenuFunctionType.help);
            // With no active help button the guide is marked complete so it is not attempted
            // again, and the coroutine stops.
            if (helpItem == null)
            {
                Debug.LogError("未找到帮助按钮");
                Game_SaveLoad.setGuideComplete("_guide_settingsForum");
                yield break;
            }
            Vector3 opPos = helpItem.transform.position;
            var isOver = false;
            var guide = new GuideInfos("ui_guide_msg_settingsForum_2");
            guide.posType = GuidePos.RightCenter_Up;
            guide.opArea = new Vector3[] {opPos,new Vector3(120,120)};
            guide.hintPos = new Vector3[] {opPos};
            guide.onOpSucc=eventData=>{
                isOver = true;
            };
            Ui_Guide.showGuide(guide, EInputAction.None);
            while(isOver == false) {
                yield return null;
            }
            Ex.fmod_play("",Vals_Audio.Inst["onUiBtnClick"]);
            helpItem.BtnShow();
            // Hands the next guide step to the help view after its button has been pressed.
            _helpView.OpenGuideForum();
        }
        
        public void OpenGuideS7()
        {
            StartCoroutine(coOpenGuideS7());
        }
        
        private IEnumerator coOpenGuideS7() {
            yield return new WaitForSecondsRealtime(0.2f);
            Ui_Menu_FunctionItem s7Item = _functionItemList.Find(val => val.gameObject.activeSelf && val.rFunctionType == eMenuFunctionType.s7);
            if (s7Item == null)
            {
                Debug.LogError("未找到帮助按钮");
                // Marks the S7 entry guide complete even when the button is missing, so it is not
                // retried.
                Season7.S7Data.Data.self.setGuideComplete("enter");
                yield break;
            }
            Vector3 opPos = s7Item.transform.position;
            var isOver = false;
            var guide = new GuideInfos("s7_guide_enter_2");
            guide.posType = GuidePos.RightCenter_Up;
            guide.opArea = new Vector3[] {opPos,new Vector3(120,120)};
            guide.hintPos = new Vector3[] {opPos};
            guide.onOpSucc=eventData=>{
                isOver = true;
            };
            Ui_Guide.showGuide(guide, EInputAction.None);
            while(isOver == false) {
                yield return null;
            }
            Ex.fmod_play("",Vals_Audio.Inst["onUiBtnClick"]);
            // Completion is recorded and saved before opening the S7 item, so the guide stays
            // finished even if what follows fails.
            Season7.S7Data.Data.self.setGuideComplete("enter");
            Season7.S7Dao.Save(false);
            s7Item.BtnShow();
        }

        public void OpenGuideSeason()
        {
            StartCoroutine(coOpenSeasonView());
        }

        private IEnumerator coOpenSeasonView()
        {
            yield return new WaitForSecondsRealtime(0.2f);
            Ui_Menu_FunctionItem item = _functionItemList.Find(val => val.gameObject.activeSelf && val.rFunctionType == eMenuFunctionType.season);
            if (item == null)
            {
                Debug.LogError("未找到帮助按钮");
                // Missing season button: record the guide as done and stop.
                Game_SaveLoad.setGuideComplete("_guide_seasonView");
                yield break;
            }
            Vector3 opPos = item.transform.position;
            var isOver = false;
            var guide = new GuideInfos("ui_guide_seasonView_2");
            guide.posType = GuidePos.RightCenter_Up;
            guide.opArea = new Vector3[] {opPos,new Vector3(120,120)};
            guide.hintPos = new Vector3[] {opPos};
            guide.onOpSucc=eventData=>{
                isOver = true;
            };
            Ui_Guide.showGuide(guide, EInputAction.None);
            while(isOver == false) {
                yield return null;
            }
            Ex.fmod_play("",Vals_Audio.Inst["onUiBtnClick"]);
            item.BtnShow();
        }

        public void OpenGuideAutoFindPath()
        {
            StartCoroutine(coOpenGuideAutoFindPath());
        }
        
        /// <summary>
        /// Three chained steps: the settings button, whose callback opens the settings view; the
        /// operation-mode button, whose callback opens the operation panel; then the auto-path
        /// control.
        /// </summary>
        private IEnumerator coOpenGuideAutoFindPath()
        {
            yield return new WaitForSecondsRealtime(0.2f);
            Vector3 opPos = _btnSettings.transform.position;
            var isOver = false;
            var guide = new GuideInfos("ui_guide_msg_autoFindPath3");
            guide.posType = GuidePos.RightCenter_Down;
            guide.opArea = new Vector3[] {opPos,new Vector3(50,50)};
            guide.hintPos = new Vector3[] {opPos};
            guide.onOpSucc=eventData=>{
                isOver = true;
                // Opening the view inside the callback makes the second target visible before its
                // guide is shown.
                ShowSettingsView();
            };
            Ui_Guide.showGuide(guide, EInputAction.None);
            while(isOver == false) {
                yield return null;
            }
            
            opPos = _btnOperationMod.transform.position;
            isOver = false;
            guide = new GuideInfos("ui_guide_msg_autoFindPath4");
            guide.posType = GuidePos.RightCenter_Down;
            guide.opArea = new Vector3[] {opPos,new Vector3(200,70)};
            guide.hintPos = new Vector3[] {opPos};
            guide.onOpSucc=eventData=>{
                isOver = true;
                // The operation panel must be open before the third step can point at the
                // auto-path control.
                _settingsView.ui_operationPanel();
            };
            Ui_Guide.showGuide(guide, EInputAction.None);
            while(isOver == false) {
                yield return null;
            }
            
            opPos = _autoFundPathTrans.transform.position;
            isOver = false;
            guide = new GuideInfos("ui_guide_msg_autoFindPath5");
            guide.posType = GuidePos.LeftCenter_Down;
            guide.opArea = new Vector3[] {opPos,new Vector3(180,50)};
            guide.hintPos = new Vector3[] {opPos};
            guide.onOpSucc=eventData=>{
                isOver = true;
            };
            // The third step is not waited on; the guide is recorded as complete right after it is
            // shown.
            Ui_Guide.showGuide(guide, EInputAction.None);
            Game_SaveLoad.setGuideComplete("_guide_autoFindPath");
        }

        public void OpenGuideBDRecommendation()
        {
            StartCoroutine(coOpenGuideBDRecommendation());
        }
        
        private IEnumerator coOpenGuideBDRecommendation() {
            yield return new WaitForSecondsRealtime(0.2f);
            Ui_Menu_FunctionItem item = _functionItemList.Find(val => val.gameObject.activeSelf && val.rFunctionType == eMenuFunctionType.bdRecommendation);
            if (item == null)
            {
                Debug.LogError("未找到BD推荐按钮");
                // Missing recommendation button: record the guide as done and stop.
                Game_SaveLoad.setGuideComplete("_key_BDRecommendation_guide");
                yield break;
            }
            Vector3 opPos = item.transform.position;
            var isOver = false;
            var guide = new GuideInfos("ui_guide_msg_bdRecommend3");
            guide.posType = GuidePos.RightCenter_Up;
            guide.opArea = new Vector3[] {opPos,new Vector3(120,120)};
            guide.hintPos = new Vector3[] {opPos};
            guide.onOpSucc=eventData=>{
                isOver = true;
            };
            Ui_Guide.showGuide(guide, EInputAction.None);
            while(isOver == false) {
                yield return null;
            }
            Ex.fmod_play("",Vals_Audio.Inst["onUiBtnClick"]);
            item.BtnShow();
            // Passes the guide on to the recommendation UI only if opening the item created an
            // instance of it.
            if (Glb<Ui_BDRecommendation>.hasInst)
            {
                Glb<Ui_BDRecommendation>.Inst.CheckGuide();
            }
        }
    }
}
