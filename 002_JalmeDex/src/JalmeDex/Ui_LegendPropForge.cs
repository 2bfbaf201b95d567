/*
 * Runs a full-screen forge panel that hosts four interchangeable mode objects (forge, refine,
 * mintmark, intensify), all derived from LegendPropForgeUiBase. On init it freezes the scene's
 * time scale but keeps DOTween running, opens the backpack filtered to equip and smelt items,
 * wires the buttons and equip-slot drag callbacks, and shows the forge mode. The top buttons swap
 * the active mode after a 0.5 s timer while an animation plays, and the OK button and equip-slot
 * data are forwarded to whichever mode is active. Effects made through CreateFx and tweens
 * registered through AddTween are tracked so ui_destroy can destroy or kill them when the panel
 * closes.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using CommonCode;
using UnityEngine.EventSystems;
using DG.Tweening;
using System;

namespace JalmeDex{
    /// <summary>
    /// The most recently initialised panel is published through Glb&lt;Ui_LegendPropForge&gt;.Inst,
    /// which is set in onInit and reset to null in ui_destroy.
    /// </summary>
    public class Ui_LegendPropForge : Ui_Generic_ex
    {
        [SerializeField] private Button _btnForge;
        [SerializeField] private Button _btnRefine;
        [SerializeField] private Button _btnMintmark;
        [SerializeField] private Button _btnIntensify;
        [SerializeField] private Button _btnCancel;
        [SerializeField] private Button _btnOk;
        [SerializeField] private Button _btnDescViewShow;
        [SerializeField] private Button _btnDescViewHide;
        [SerializeField] private Button _btnLegendPropDescViewHide;

        [SerializeField] public Button _btnHandBook;

        [SerializeField] public CustomUiState _bgState;
        [SerializeField] public CustomUiState _equipSlotState;
        
        [SerializeField] public Ui_LegendPropForge_SmeltSlot _smeltSlot;
        [SerializeField] public Ui_LegendPropForge_PropSlot _propSlot;
        [SerializeField] public CustomUiState _btnOkState;
        [SerializeField] public Text _btnOkText;
        [SerializeField] public Text _btnOkCostText;
        [SerializeField] public RectTransform _equipHint;
        [SerializeField] public Text _equipHintText;

        [SerializeField] public Ui_LegendProp_EquipSlot _equipSlot;
        [SerializeField] public GameObject _equipItemPanel;

        [SerializeField] public Image _forgeItemIcon;

        [SerializeField] public Text _goldNumText;
        [SerializeField] public Text _gemNumText;
        [SerializeField] public Button _gemNumBtn;
        
        [SerializeField] public GameObject _descView;
        [SerializeField] public Text _descViewTitle;
        [SerializeField] public Text _descViewMsg;

        [SerializeField] public GameObject _legendPropDescView;
        [SerializeField] public Text _legendPropDescView_propDescText;
        [SerializeField] public Image _legendPropDescView_propDescBg;
        [SerializeField] public Image _legendPropDescView_propExDescBg;
        [SerializeField] public Text _legendPropDescView_propExDescText;
        [SerializeField] public RefGameObject[] _refLegendPropDescView_propExDescBgFx;
        /// <summary>
        /// Allocated on first use with one slot per eItemQuality value and indexed by a prop's
        /// allowed quality. Each slot holds that quality's background effect, which is created once
        /// and afterwards only toggled on or off.
        /// </summary>
        GameObject[] _legendPropDescView_propDescBgFx;
        


        [SerializeField] public GameObject _handBookRedDot;

        [SerializeField] public RectTransform _dragTrans;
        [SerializeField] public Image _dragImg;
        [SerializeField] public Image _dragImgShadow;
        /// <summary>
        /// Set when a drag begins on an equip slot that holds data; OnEndDrag restores the slot
        /// icon only when this flag is set.
        /// </summary>
        bool _isDragItem;

        [SerializeField] public Animator _ani;

        //ForgeUi, RefineUi, MintmarkUi, IntensifyUi共用此特效
        [SerializeField] public RefGameObject _refFxBgLoop;
        

        [SerializeField] public RefGameObject _refFxForgeRootBg;
        [SerializeField] public RefGameObject _refFxRefineRootBg;
        [SerializeField] public RefGameObject _refFxMintmarkRootBg;
        [SerializeField] public RefGameObject _refFxIntensifyRootBg;
        [SerializeField] public RefGameObject _refFxIntensifyExRootBg;
        [HideInInspector] public GameObject _fxForgeRootBg;
        [HideInInspector] public GameObject _fxRefineRootBg;
        [HideInInspector] public GameObject _fxMintmarkRootBg;
        [HideInInspector] public GameObject _fxIntensifyRootBg;
        [HideInInspector] public GameObject _fxIntensifyExRootBg;

        [SerializeField] public RefGameObject _refFxIntensifySetEquip;
        [HideInInspector] public GameObject _fxIntensifySetEquip;

        [SerializeField] public RefGameObject _refFxBomb;
        [SerializeField] public RefGameObject _refFxBomb2;
        [SerializeField] public RefGameObject _refFxBomb2Fly;//循环
        [SerializeField] public RefGameObject _refFxFlyEnd;
        [HideInInspector] public ParticleSystem _fxBomb;
        [HideInInspector] public ParticleSystem _fxBomb2;

        [SerializeField] public RefGameObject _refFxIntensifyBomb;
        [SerializeField] public RefGameObject _refFxIntensifyUpgradeBomb;
        
        [SerializeField] public RefGameObject _refFxIntensifyExBomb;
        [HideInInspector] public ParticleSystem _fxIntensifyBomb;
        [HideInInspector] public ParticleSystem _fxIntensifyUpgradeBomb;
        [HideInInspector] public ParticleSystem _fxIntensifyExBomb;

        //爆炸生成的间隔
        [SerializeField] public float _fxBombInterval = 850;
        [SerializeField] public float _fxBomb2Interval = 800;
        [SerializeField] public float _fxBomb2FlyInterval = 2000;
        [SerializeField] public float _fxIntensifyBombInterval = 850;
        [SerializeField] public float _fxIntensifyExBombInterval = 850;
        [SerializeField] public float _fxIntensifyUpgradeBombInterval = 850;

        /// <summary>
        /// Every effect created by CreateFx; ui_destroy destroys each entry.
        /// </summary>
        List<GameObject> _fxList = new List<GameObject>();
        /// <summary>
        /// Tweens registered through AddTween that are still running when the panel closes;
        /// ui_destroy kills each non-null entry.
        /// </summary>
        List<DG.Tweening.Tween> _tweenList = new List<DG.Tweening.Tween>();
        
        [SerializeField] public Transform _bg;
        [SerializeField] public Transform _rootFx;
        [SerializeField] public Transform _root;

        CustomUiState _btnForgeState;
        CustomUiState _btnRefineState;
        CustomUiState _btnMintmarkState;
        CustomUiState _btnIntensifyState;

        LegendPropForgeUiBase _forgeUi;
        LegendPropForgeUiBase _refineUi;
        LegendPropForgeUiBase _mintmarkUi;
        LegendPropForgeUiBase _intensifyUi;

        /// <summary>
        /// The mode that receives BtnOk and SetEquipSlotData and whose _systemType selects the help
        /// and prop-list text keys. BtnTopBtn replaces it immediately, although the new mode's Show
        /// is delayed.
        /// </summary>
        LegendPropForgeUiBase _curShowUi;

        CustomUiState _curTopBtnState;

        GameObject _fxBgLoop;

        /// <summary>
        /// A value of -1 means no mode switch is pending; otherwise it is the timer that will call
        /// Show on the newly chosen mode.
        /// </summary>
        long _topBanChangeTimerId = -1;

        public System.Action<string> onSelectProp;
        /// <summary>
        /// Lowers the scene time scale to 0.00001 and sets DOTween's scale to 1 so the panel's own
        /// tweens still run, then publishes the instance and runs Init. The time scale returns to 1
        /// in ui_destroy, but only when this panel is the last UI.
        /// </summary>
        protected override void onInit()
        {
            base.onInit();
            //有可能在战斗回復時進入。需要預設為暫停狀態。
            Game_ExFunc.timeScaleSet(0.00001f);//让场景的ui都冻住。Pause原先欲修改UI assetbundle，但可能会有loop循环

            DG.Tweening.DOTween.timeScale = 1;//让自己的动画不被冻住

            _equipItemPanel.gameObject.SetActive(false);

            
            Glb<Ui_LegendPropForge>.Inst = this;
            Init();

            // Clears the new-unlock flag for the legendPropForge menu entry now that the panel has
            // been opened.
            Game_SaveLoad.SetFunctionNewUnlockState(eMenuFunctionType.legendPropForge.ToString(), false);
        }

        /// <summary>
        /// Teardown reverses Init: it unhooks the buttons, hides the backpack that Init opened,
        /// clears the global instance and the forge status string, hides the active mode, then
        /// destroys the tracked effects and kills the tracked tweens.
        /// </summary>
        public override void ui_destroy()
        {
            base.ui_destroy();
            RemoveBtnClickListener();
            Game_ExFunc.closeAllDesc();
            Game_ExFunc.rwForgeStatue = "";
            Glb<Ui_Backpack>.Inst.gameObject.SetActive(false);
            Glb<Ui_LegendPropForge>.Inst = null;

            LegendPropForgeSave.Recycle();

            if (_curShowUi != null)
                _curShowUi.Hide();

            // The game time scale is restored and the battle UI re-shown only when Game_SaveLoad
            // reports this panel as the last UI; otherwise the scene stays at the paused scale set
            // in onInit.
            if(Game_SaveLoad.IsLastUI(this.gameObject))
            {
                Game_ExFunc.timeScaleSet(1);
                if (Glb<Ui_Battle>.hasInst)
                {
                    Glb<Ui_Battle>.Inst.gameObject.to(true);
                    Glb<Ui_Battle>.Inst.slowUpdate();
                }
            }

            foreach (var fx in _fxList)
                fx.safeDestory();
                
            foreach (var tween in _tweenList)
            {
                if(tween != null)
                    tween.Kill();
            }
            UIEventSystem.EnableInput = true;//打開地圖時 MinimapView 會改動此值
        }

        protected void Init()
        {
            Game_ExFunc.rwStayUi = "legendPropForge";
            Game_ExFunc.rwForgeStatue = "equip";
            Ui_Backpack ui = Glb<Ui_Backpack>.Inst;
            ui.gameObject.SetActive(true);
            // The backpack page shows equip and smelt items, and the isInSmelt and checkSmelt
            // callbacks let it query which item sits in the equip slot and which smelt items are
            // allowed.
            ui.showPage(eItemType.equip.toBit() |
            eItemType.smelt.toBit(),
            true, false, null, isInSmelt, checkSmelt, null, true, ItemGroup.Equip);
            InitBtnClickListener();
            InitEquipSlot();
            // The null checks create each mode object only once, so an existing mode object is
            // reused if Init runs again.
            if (_forgeUi == null)
                _forgeUi = new Ui_LegendPropForge_Forge();

            if (_refineUi == null)
                _refineUi = new Ui_LegendPropForge_Refine();

            if (_mintmarkUi == null)
                _mintmarkUi = new Ui_LegendPropForge_Mintmark();

            if (_intensifyUi == null)
                _intensifyUi = new Ui_LegendPropForge_Intensify();

            // Caches each top button's CustomUiState so the tab handlers can switch between the
            // "select" and "unselected" looks.
            _btnForgeState = _btnForge.GetComponent<CustomUiState>();
            _btnRefineState = _btnRefine.GetComponent<CustomUiState>();
            _btnMintmarkState = _btnMintmark.GetComponent<CustomUiState>();
            _btnIntensifyState = _btnIntensify.GetComponent<CustomUiState>();

            _descView.gameObject.SetActive(false);
            _legendPropDescView.gameObject.SetActive(false);
            _dragTrans.gameObject.SetActive(false);
            _propSlot.Hide();
            _smeltSlot.Hide();

            // A single looping background effect is shared by all four modes and is tracked in
            // _fxList like every CreateFx result.
            _fxBgLoop = CreateFx(_refFxBgLoop, _bg, true);

            RefreshHandBookRedDot();

            showGemGold();

            // The forge mode is the starting tab, and its Show is called directly here, without
            // the 0.5 s delay that BtnTopBtn uses.
            _curTopBtnState = _btnForgeState;
            _curShowUi = _forgeUi;
            _curShowUi.Show(this);
        }

        protected void InitEquipSlot()
        {
            _equipSlot.onPointerClick = OnPointerClick;
            _equipSlot.onDrop = OnDrop;
            _equipSlot.onDrag = OnDrag;
            _equipSlot.onBeginDrag = OnBeginDrag;
            _equipSlot.onEndDrag = OnEndDrag;
            _equipSlot.onShowPropList = OnShowEquipPropList;
        }
        /// <summary>
        /// Instantiates the loaded prefab under parent, resets its local rotation, sets it active
        /// or inactive, and records it in _fxList so ui_destroy can destroy it.
        /// </summary>
        public GameObject CreateFx(RefGameObject refFx, Transform parent, bool active = true)
        {
            GameObject fx = UnityEngine.Object.Instantiate(refFx.loaded, parent);
            fx.transform.localEulerAngles = Vector3.zero;
            fx.gameObject.SetActive(active);
            _fxList.Add(fx);
            return fx;
        }

        /// <summary>
        /// The Contains check keeps each tween in the list once, so repeated registration does not
        /// cause a double Kill.
        /// </summary>
        public void AddTween(DG.Tweening.Tween tween)
        {
            if(!_tweenList.Contains(tween))
                _tweenList.Add(tween);
        }

        public void RemoveTween(DG.Tweening.Tween tween)
        {
            if (_tweenList.Contains(tween))
                _tweenList.Remove(tween);
        }

        /// <summary>
        /// RemoveBtnClickListener must remove exactly these method groups; delegates made from the
        /// same instance method compare equal, so each removal matches the listener added here.
        /// </summary>
        protected void InitBtnClickListener()
        {
            _btnForge.onClick.AddListener(BtnForgeUi);
            _btnRefine.onClick.AddListener(BtnRefineUi);
            _btnMintmark.onClick.AddListener(BtnMintmarkUi);
            _btnIntensify.onClick.AddListener(BtnIntensifyUi);
            _btnCancel.onClick.AddListener(ui_destroy);
            _btnOk.onClick.AddListener(BtnOk);
            _btnDescViewShow.onClick.AddListener(BtnOpenDesc);
            _btnDescViewHide.onClick.AddListener(BtnHideDesc);
            _btnHandBook.onClick.AddListener(BtnHandBook);
            _gemNumBtn.onClick.AddListener(ui_btnShop);
            _btnLegendPropDescViewHide.onClick.AddListener(HideLegendPropDescView);
        }

        protected void RemoveBtnClickListener()
        {
            _btnForge.onClick.RemoveListener(BtnForgeUi);
            _btnRefine.onClick.RemoveListener(BtnRefineUi);
            _btnMintmark.onClick.RemoveListener(BtnMintmarkUi);
            _btnIntensify.onClick.RemoveListener(BtnIntensifyUi);
            _btnCancel.onClick.RemoveListener(ui_destroy);
            _btnOk.onClick.RemoveListener(BtnOk);
            _btnDescViewShow.onClick.RemoveListener(BtnOpenDesc);
            _btnDescViewHide.onClick.RemoveListener(BtnHideDesc);
            _btnHandBook.onClick.RemoveListener(BtnHandBook);
            _gemNumBtn.onClick.RemoveListener(ui_btnShop);
            _btnLegendPropDescViewHide.onClick.RemoveListener(HideLegendPropDescView);
        }

        /// <summary>
        /// Returns early if the chosen mode is already current. Otherwise it hides the old mode,
        /// sets _curShowUi at once and schedules Show after 0.5 s while the "Change" animation
        /// restarts from frame 0. For example, if refine is clicked and then intensify within 0.5
        /// s, the refine timer is removed before it fires, so only intensify's Show runs. The
        /// delegate reads _curShowUi when it fires, not when it is scheduled.
        /// </summary>
        protected void BtnTopBtn(LegendPropForgeUiBase ui)
        {
            if (_curShowUi == ui)
                return;

            if (_curShowUi != null)
                _curShowUi.Hide();

            Game_ExFunc.closeAllDesc();

            _curShowUi = ui;

            if (_topBanChangeTimerId != -1)
                RemoveTimer(_topBanChangeTimerId);

            // The timer id is stored so that a later tab click can cancel this pending Show.
            _topBanChangeTimerId = AddCreateTimer(delegate() {
                _curShowUi.Show(this);
            }, 0.5f);

            _ani.Play("Change", 0, 0);
        }
        /// <summary>
        /// The button states are updated before BtnTopBtn's early return, so clicking the current
        /// tab only re-applies "select" and does not switch modes.
        /// </summary>
        protected void BtnForgeUi()
        {
            if (_curTopBtnState != null)
                _curTopBtnState.Change("unselected");
            _curTopBtnState = _btnForgeState;
            _curTopBtnState.Change("select");
            BtnTopBtn(_forgeUi);
        }
        protected void BtnRefineUi()
        {
            if (_curTopBtnState != null)
                _curTopBtnState.Change("unselected");
            _curTopBtnState = _btnRefineState;
            _curTopBtnState.Change("select");
            BtnTopBtn(_refineUi);

        }
        protected void BtnMintmarkUi()
        {
            if (_curTopBtnState != null)
                _curTopBtnState.Change("unselected");
            _curTopBtnState = _btnMintmarkState;
            _curTopBtnState.Change("select");
            BtnTopBtn(_mintmarkUi);
        }
        protected void BtnIntensifyUi()
        {
            if (_curTopBtnState != null)
                _curTopBtnState.Change("unselected");
            _curTopBtnState = _btnIntensifyState;
            _curTopBtnState.Change("select");
            BtnTopBtn(_intensifyUi);
        }

        /// <summary>
        /// Closes any open item descriptions first, then delegates the action to the active mode.
        /// </summary>
        protected void BtnOk()
        {
            Game_ExFunc.closeAllDesc();
            _curShowUi.BtnOk();
        }

        /// <summary>
        /// Pushes the help view onto the Game_SaveLoad UI stack with BtnHideDesc as its close
        /// callback, so BtnHideDesc must pop it again.
        /// </summary>
        protected void BtnOpenDesc()
        {
            Game_SaveLoad.addUIItem(_descView, BtnHideDesc);
            Game_ExFunc.closeAllDesc();
            // Text keys are built from the mode's enum name; in intensify mode, for example, they
            // are "Ui_LegendPropForge_intensify" and "Ui_LegendPropForge_intensify_msg".
            Ex.textSetLocal(_descViewTitle, "Ui_LegendPropForge_" + _curShowUi._systemType, LangPack.rFontL);
            Ex.textSetLocal(_descViewMsg, "Ui_LegendPropForge_" + _curShowUi._systemType + "_msg", LangPack.rFontS);
            _descViewTitle.MyBestFit();
            _descView.gameObject.SetActive(true);
        }
        public void BtnHideDesc()
        {
            Game_SaveLoad.removeUIItem(_descView);
            _descView.gameObject.SetActive(false);
        }

        /// <summary>
        /// Passes the handbook a copy of the whole prop pool, plays this panel's "Hide" animation,
        /// and hands the handbook a close callback that restores this panel through HideHandeBook.
        /// </summary>
        protected void BtnHandBook()
        {
            List<Vals_LegendProp.legendProp> _locs = new List<Vals_LegendProp.legendProp>(Vals_LegendProp.Inst._propPool);

            Ui_LegendProp_EquipPropList ui = Glb.glbInst(Vals_LegendProp.Inst._uiLegendPropHandbook.loaded).GetComponent<Ui_LegendProp_EquipPropList>();
            _ani.Play("Hide", 0, 0);
            ui._ani.Play("Show", 0, 0);
            ui.Init(_locs, Ui_LegendProp_EquipPropList.eEquipPropListType.HandBook, Ex.local("ui_legendProp_handBook"), null, () =>
            {
                HideHandeBook();
                ui._ani.Play("Hide", 0, 0);

            });
        }

        /// <summary>
        /// Clears the per-prop states and saves them before refreshing the red dot, so the dot
        /// reflects the cleared state, then plays "Show" to bring the panel back.
        /// </summary>
        protected void HideHandeBook()
        {
            LegendPropForgeSave.instance.ClearPropState();
            LegendPropForgeSave.instance.Save();
            RefreshHandBookRedDot();
            _ani.Play("Show", 0, 0);
        }

        public void SetEquipSlotData(string itemStr)
        {
            _curShowUi.SetEquipSlotData(itemStr);
        }


        /// <summary>
        /// Filters the backpack's smelt items so only legendProp smelts are accepted. Any non-smelt
        /// item, and a smelt whose cast to Game_ItemSmelt yields null, also returns true.
        /// </summary>
        public bool checkSmelt(string itemStr)
        {
            // Only the first element parsed by toItemData is used to look up the item prefab.
            Game_Item item = Game_Item.getPfb(itemStr.toItemData()[0]);

            if (item.rType == eItemType.smelt)
            {
                Game_ItemSmelt smelt = item as Game_ItemSmelt;

                if (smelt != null && smelt.rExType != eSmeltExType.legendProp)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Returns true only when itemStr exactly equals the string stored in the equip slot.
        /// </summary>
        public bool isInSmelt(string itemStr)
        {
            if (itemStr == _equipSlot.rUserData)
                return true;

            return false;
        }

        /// <summary>
        /// Clicks on an empty equip slot are ignored; otherwise the click is re-raised through
        /// UiEvt on the slot's GameObject.
        /// </summary>
        public void OnPointerClick(PointerEventData eventData)
        {
            if (Ex.isNull(_equipSlot.rUserData))
                return;

            UiEvt.onClick(_equipSlot.gameObject);
        }

        /// <summary>
        /// Forwards the drop to UiEvt with the dragged object as the source and the equip slot as
        /// the target.
        /// </summary>
        public void OnDrop(PointerEventData eventData)
        {
            UiEvt.onDrop(eventData.pointerDrag, _equipSlot.gameObject);
        }

        public void OnDrag(PointerEventData eventData, Ui_LegendProp_EquipSlot sender)
        {
            if (sender._icon.sprite == null)
                return;
            Camera camera = Glb<Game_CamMgr>.Inst.rCam;
            // Converts the pointer's screen position through the game camera into this panel's
            // local space, so the drag image follows the pointer.
            _dragTrans.anchoredPosition = Ex.screenToUi(eventData.position, camera, transform as RectTransform);
        }

        /// <summary>
        /// Starts a drag only when the slot holds data and has an icon sprite. It shows the drag
        /// image and its shadow at native size, dims the slot icon, and hides the slot's shadow
        /// until OnEndDrag.
        /// </summary>
        public void OnBeginDrag(PointerEventData eventData, Ui_LegendProp_EquipSlot sender)
        {
            _isDragItem = Ex.isNotNull(sender.rUserData);
            if (_isDragItem)
            {
                if (sender._icon.sprite == null)
                    return;
                _dragTrans.gameObject.SetActive(true);


                _dragImg.sprite = sender._icon.sprite;
                _dragImg.SetNativeSize();
                _dragImgShadow.sprite = sender._icon.sprite;
                _dragImgShadow.SetNativeSize();

                // The slot icon is dimmed to 30% alpha to mark it as picked up; OnEndDrag restores
                // it to white.
                sender._icon.color = new Color(1, 1, 1, 0.3f);
                sender._iconShadow.gameObject.SetActive(false);

                // Item descriptions are closed only when the dragged item is an equip or smelt
                // item.
                Game_Item item = Game_Item.getPfb(sender.rUserData.toItemData()[0]);

                if (item.rType == eItemType.equip || item.rType == eItemType.smelt)
                    Game_ExFunc.closeAllDesc();
            }
        }

        /// <summary>
        /// Undoes OnBeginDrag's visuals; when no data drag started, nothing changes.
        /// </summary>
        public void OnEndDrag(PointerEventData eventData, Ui_LegendProp_EquipSlot sender)
        {
            if (_isDragItem)
            {
                if (sender._icon.sprite == null)
                    return;
                _dragTrans.gameObject.SetActive(false);
                sender._icon.color = Color.white;
                sender._iconShadow.gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// Does nothing while the equip slot is empty.
        /// </summary>
        public void OnShowEquipPropList()
        {
            if (Ex.isNull(_equipSlot.rUserData))
                return;

            // Outside intensify mode it opens a list of the valid props for the equipped item
            // under a mode-specific title. In intensify mode it opens an inline view of the
            // equipped item's random legend prop, showing its base and extended descriptions on a
            // background coloured by quality.
            if (_curShowUi._systemType != LegendPropForgeUiBase.eSystemType.intensify)
            {
                Ui_LegendProp_EquipPropList ui = Glb.glbInst(Vals_LegendProp.Inst._uiLegendPropList.loaded).GetComponent<Ui_LegendProp_EquipPropList>();

                List<Vals_LegendProp.legendProp> _locs = Vals_LegendProp.Inst.getValidLegendProp(_equipSlot.rUserData);

                string title = string.Format(Ex.local($"ui_legendProp_equipDescTitle_{_curShowUi._systemType}"), Ex.local(_equipSlot.rItem.rGameName));

                ui.Init(_locs, Ui_LegendProp_EquipPropList.eEquipPropListType.EquipDesc, title);
            }
            else
            {
                Game_SaveLoad.addUIItem(_legendPropDescView, HideLegendPropDescView);
                _legendPropDescView.gameObject.SetActive(true);

                string desc = Vals_LegendProp.Inst.GetRandPropDes(_equipSlot.rEquipSave.rRandPropLegend);
                string exdesc = Vals_LegendProp.Inst.GetRandPropDes(_equipSlot.rEquipSave.rRandPropLegend, -1, true);

                Ex.textSet(_legendPropDescView_propDescText, desc, LangPack.rFontS);
                Ex.textSet(_legendPropDescView_propExDescText, exdesc, LangPack.rFontS);
                _legendPropDescView_propDescText.MyBestFit();
                _legendPropDescView_propExDescText.MyBestFit();

                if (_legendPropDescView_propDescBgFx == null)
                {
                    // The array length equals the number of eItemQuality values, so each quality
                    // cast to int can serve as an index.
                    _legendPropDescView_propDescBgFx = new GameObject[System.Enum.GetValues(typeof(eItemQuality)).Length];
                }

                foreach (GameObject fx in _legendPropDescView_propDescBgFx)
                {
                    // Unity's bool conversion skips empty slots and destroyed objects. Hiding
                    // every effect first leaves only the current quality's effect visible.
                    if ((bool)fx)
                        fx.gameObject.SetActive(false);
                }

                // _qlt indexes the effect array, the prefab array and _descBgColor, so each of
                // them must be at least as long as the highest quality value.
                int _qlt = (int)Vals_LegendProp.Inst.GetLegendPropCfg(_equipSlot.rEquipSave.rRandPropLegend)._allowQuality;
                if (_legendPropDescView_propDescBgFx[_qlt] == null)
                {
                    // The effect for a quality is instantiated the first time that quality is
                    // shown, under the extended-description background, and later calls only
                    // reactivate it.
                    var fx = GameObject.Instantiate(_refLegendPropDescView_propExDescBgFx[_qlt].loaded, _legendPropDescView_propExDescBg.transform);
                    _legendPropDescView_propDescBgFx[_qlt] = fx;
                }

                _legendPropDescView_propExDescBg.color = Vals_LegendProp.Inst._descBgColor[_qlt];
                _legendPropDescView_propDescBg.color = Vals_LegendProp.Inst._descBgColor[_qlt];
                _legendPropDescView_propDescBgFx[_qlt].gameObject.SetActive(true);
            }
        }

        public void HideLegendPropDescView()
        {
            Game_SaveLoad.removeUIItem(_legendPropDescView);
            _legendPropDescView.gameObject.SetActive(false);
        }

        /// <summary>
        /// The red dot is visible exactly when LegendPropForgeSave.HasAllPropState returns true;
        /// HideHandeBook clears that state and then calls this method.
        /// </summary>
        public void RefreshHandBookRedDot()
        {
            _handBookRedDot.SetActive(LegendPropForgeSave.instance.HasAllPropState());
        }

        /// <summary>
        /// Shows the gem and gold counts in the short form produced by toKMBStr.
        /// </summary>
        public void showGemGold()
        {
            Ex.textSet(_gemNumText, Game_SaveLoad.rwGem.toKMBStr());
            Ex.textSet(_goldNumText, Game_SaveLoad.rwGold.toKMBStr());
        }
        /// 跳轉到商店。
        public void ui_btnShop()
        {
            // The panel is destroyed first, which restores time scale when it is the last UI, then
            // the interrupt callback runs if one is set, and finally the battle UI opens shop page
            // 1.
            ui_destroy();
            if (_opOnInterrupt != null)
                _opOnInterrupt();
            Glb<Ui_Battle>.Inst.ui_btnShop(1);
        }

        public void SetEquipHint(string msg)
        {
            Ex.textSetLocal(_equipHintText, msg, LangPack.rFontS);
            Vector2 sd = _equipHint.sizeDelta;
            // The hint box width is the text's preferred width plus 40 units of padding; for
            // example, text 200 units wide gives a box 240 wide.
            sd.x = _equipHintText.preferredWidth + 40;
            _equipHint.sizeDelta = sd;
        }
    }
}
