/*
 * Drives the top navigation bar, which switches between the equipment, perks, forge, season ghost
 * and warehouse panels and shows the gem and gold totals. Each button has several variant objects
 * (selected, idle, locked, newly unlocked), and all of them are collected in _btnList. A tab
 * switch first passes every entry of _btnList to to(false) and passes the chosen tab's selected
 * object to to(true). The refresh methods then pick one variant for each other button, using the
 * unlock checks, the guide flags and the new-unlock flags in Game_SaveLoad. The open panel is kept
 * in _nowTab; it is hidden before the next one opens and again on disable. Enabling the bar runs
 * ui_init, the currency display and at most one first-time guide, and each guide's click callback
 * reuses the normal button handler.
 */
namespace JalmeDex;

using CommonCode;
using Sirenix.OdinInspector;
using System;
using UnityEngine.UI;
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;

public class Ui_TopNavBar : Ui_Generic {
    /// <summary> 导航条界面开关的额外方法 </summary>
    public Action onHideEvent;

    /// <summary>
    /// Each button comes as separate objects per state. The plain field is the selected look and
    /// UnSel the idle look. Locked is chosen while the Check unlock test fails. Unlock is chosen
    /// while the feature is unlocked, its hint guide is incomplete and its new-unlock flag is still
    /// true.
    /// </summary>
    [SerializeField] GameObject _btnEquip;
    [SerializeField] GameObject _btnEquipUnSel;
    [SerializeField] GameObject _btnForge;
    [SerializeField] GameObject _btnForgeUnSel;
    [SerializeField] GameObject _btnForgeLocked;
    [SerializeField] GameObject _btnForgeUnlock;
    [SerializeField] GameObject _btnPerk;
    [SerializeField] GameObject _btnPerkUnSel;
    /// <summary>
    /// Badge over the idle perk button: refreshPerkBtn sets it from whether rHintPerkPoint is above
    /// zero and writes that number into _hintPerkNum.
    /// </summary>
    [SerializeField] GameObject _hintPerk;
    [SerializeField] Text _hintPerkNum;
    [SerializeField] GameObject _btnPerkLocked;
    [SerializeField] GameObject _btnPerkUnlock;

    [SerializeField] GameObject _btnGhost;
    [SerializeField] GameObject _btnGhostUnSel;
    [SerializeField] GameObject _btnGhostLocked;
    [SerializeField] GameObject _btnGhostUnlock;
    
    [SerializeField] GameObject _goldGemRoot;

    [SerializeField] GameObject _btnWareHouse;
    [SerializeField] GameObject _btnWareHouseUnSel;
    [SerializeField] GameObject _btnWareHouseLocked;
    [SerializeField] GameObject _btnWareHouseUnlock;

    /// <summary>
    /// SetNowBarTable changes this to the "showTopBtn" state every time it is called, even when no
    /// panel opens.
    /// </summary>
    [SerializeField] CustomUiState _uiState;

    public Text _gemNum, _goldNum;

    //----------用来触发事件，抽象的东西，如果有需求可以添加，没需求不要加
    public static Ui_TopNavBar Inst => Glb<Ui_TopNavBar>.Inst;
    /// <summary>
    /// All four tab callbacks are set to null in OnDisable, so subscribers must register again each
    /// time the bar is shown.
    /// </summary>
    public System.Action _evtBtnEquip;
    public System.Action _evtBtnForge;
    public System.Action _evtBtnPerk;
    public System.Action _evtBtnGhost;
    //----------


    GameObject[] _btnList = new GameObject[18];

    /// <summary>
    /// The open panel: the tab handlers call HideTab on it before replacing it, and OnDisable hides
    /// it and sets it to null.
    /// </summary>
    IUi_topNavBarTab _nowTab;

    int _id;
    /// <summary>
    /// Read by ui_init on enable: 2 opens the perks tab and resets the value to 0, and any other
    /// value opens equipment.
    /// </summary>
    public int _startId {
        get => _id;
        set {_id = value;}
    }

    /// <summary>
    /// Registers this instance as the global Ui_TopNavBar returned by Inst, then fills _btnList;
    /// the index order carries no meaning here because _btnList is only ever iterated whole.
    /// </summary>
    protected override void onInit() {
        Glb<Ui_TopNavBar>.Inst = this;
        _btnList[0] = _btnEquip;
        _btnList[1] = _btnEquipUnSel;
        _btnList[2] = _btnForge; 
        _btnList[3] = _btnForgeUnSel; 
        _btnList[4] = _btnPerk;
        _btnList[5] = _btnPerkUnSel;

        // 锁了
        _btnList[6] = _btnForgeLocked;
        _btnList[7] = _btnPerkLocked;

        _btnList[8] = _btnForgeUnlock;
        _btnList[9] = _btnPerkUnlock;

        _btnList[10] = _btnGhost;
        _btnList[11] = _btnGhostLocked;
        _btnList[12] = _btnGhostUnlock;
        _btnList[13] = _btnGhostUnSel;

        _btnList[14] = _btnWareHouse;
        _btnList[15] = _btnWareHouseLocked;
        _btnList[16] = _btnWareHouseUnlock;
        _btnList[17] = _btnWareHouseUnSel;
    }

    /// <summary>
    /// Order matters: ui_init selects the button variants before checkGuide runs, and the guide
    /// coroutines read which variants are active in the hierarchy to place the guide.
    /// </summary>
    private void OnEnable() {
        ui_init();
        showGemGold();
        checkGuide();
    }

    /// <summary> 关导航栏的时候执行的事，拿来执行其它类的关闭方法。 </summary>
    private void OnDisable() {
        // Culling is restored before the quitting check, since every tab except equipment passes
        // false to setCull.
        if (Glb<Game_CamMgr>.hasInst)
            Glb<Game_CamMgr>.Inst.setCull(true);

        // While quitting, the callbacks and the open tab are left untouched and onHideEvent is not
        // raised.
        if (Glb._isQuiting)
            return;

        _evtBtnEquip = null;
        _evtBtnForge = null;
        _evtBtnPerk = null;
        _evtBtnGhost = null;

        // The interrupt callback that ui_btnShop invokes is dropped here as well.
        _opOnInterrupt = null;

        if (_nowTab != null) {
            _nowTab.HideTab();
            _nowTab = null;
        }
        
        onHideEvent?.Invoke();
    }

    //初始化
    // 导航栏开启了，想知道是从哪里开的情况下
    public void ui_init() {
        //关闭  所有按钮
        foreach (GameObject mk in _btnList) {
            mk.to(false);
        }
        
        // The perks start, traced: the perk button is selected and equipment is idle, and the
        // exception marker is checked on _btnPerk. The other three buttons are refreshed, the
        // perks panel (type 1) opens and culling is turned off. refreshPerkBtn is skipped because
        // the perk button is the selected one. _startId goes back to 0 first, so the next enable
        // falls back to equipment.
        if (_startId == 2) {
            _startId = 0;
            
            _btnPerk.to(true);
            _btnEquipUnSel.to(true);
            CheckException(_btnPerk);
            
            refreshForgeBtn();
            refreshGhostBtn();
            refreshWareHouseBtn();
            SetNowBarTable(1);

            Glb<Game_CamMgr>.Inst.setCull(false);
            refreshGoldFrameObj();
            return;
        }

        // Default path: equipment is selected, every other button is refreshed, the equipment
        // panel (type 0) opens and culling is turned on.
        _btnEquip.to(true);

        refreshForgeBtn();
        refreshPerkBtn();

        refreshGhostBtn();
        refreshWareHouseBtn();

        SetNowBarTable(0);
        Glb<Game_CamMgr>.Inst.setCull(true);
        refreshGoldFrameObj();
    }

    // 设置当前的子界面战斗导航条 
    protected void SetNowBarTable(int _type) {
        // Type mapping: 0 is equipment, 1 perks, 2 forge and 3 warehouse. Any other value leaves
        // go null, so the UI state still changes but no panel opens and _nowTab keeps its old
        // value. Hiding the previous tab is left to the caller.
        GameObject go = null;
        _uiState.Change("showTopBtn");
        switch (_type) {
            case 0:
                go = Vals.Inst._ui_refs._uiEquipChange.loaded.glbInst();
                break;
            case 1:
                go = Vals.Inst._ui_refs._uiPerks.loaded.glbInst();
                break;
            case 2:
                go = Vals.Inst._ui_refs._uiForge.loaded.glbInst();
                break;
            case 3:
                go = SingletonConfig<WarehouseConfig>.instance.rRefUi.loaded.glbInst();
                break;
        }

        if (go != null) {
            go.to(true);
            _nowTab = go.GetComponent<IUi_topNavBarTab>();
            _nowTab.ShowTab();
        }
    }

    private void refreshGoldFrameObj() {
        // 现在没地方消耗钻石，按需求暂时去掉UI
    }

    private void refreshForgeBtn() {
        // Until smelting unlocks, the Locked variant is used. After that, the Unlock variant
        // appears only while "_hint_unlockSmelt" is incomplete and the forge new-unlock flag is
        // still true. ui_btnForge marks that guide complete, so after the first forge visit the
        // UnSel variant is used.
        if (Check.isSmeltUnlocked()) {
            if (Game_SaveLoad.isGuideComplete("_hint_unlockSmelt") ||
                Game_SaveLoad.GetFunctionNewUnlockState(eMenuFunctionType.forge.ToString()) == false
               ) {
                _btnForgeUnSel.to(true);
            }
            else {
                _btnForgeUnlock.to(true);
            }
        }
        else {
            _btnForgeLocked.to(true);
        }
    }

    private void refreshGhostBtn() {
        // Same three-way choice as the forge button, keyed on "_hint_unlockGhost" and the ghost
        // new-unlock flag.
        if (Check.isGhostUnlocked()) {
            if (Game_SaveLoad.isGuideComplete("_hint_unlockGhost") ||
                Game_SaveLoad.GetFunctionNewUnlockState(eMenuFunctionType.ghost.ToString()) == false
               ) {
                _btnGhostUnSel.to(true);
            }
            else {
                _btnGhostUnlock.to(true);
            }
        }
        else {
            _btnGhostLocked.to(true);
        }
    }

    private void refreshWareHouseBtn() {
        // Same three-way choice again, keyed on "_hint_unlockWareHouse" and the warehouse
        // new-unlock flag.
        if (Check.isWareHouseUnlocked()) {
            if (Game_SaveLoad.isGuideComplete("_hint_unlockWareHouse") ||
                Game_SaveLoad.GetFunctionNewUnlockState(eMenuFunctionType.wareHouse.ToString()) == false) {
                _btnWareHouseUnSel.to(true);
            }
            else {
                _btnWareHouseUnlock.to(true);
            }
        }
        else {
            _btnWareHouseLocked.to(true);
        }
    }

    /// <summary>
    /// Uses a child named "exception" under parent as a marker. When getPerksState is true, the
    /// marker is enabled and the optional hint badge is turned off; otherwise the marker is
    /// disabled and the hint is left alone. A parent without that child is tolerated on both paths.
    /// </summary>
    private void CheckException(GameObject parent, GameObject hint = null)
    {
        if (Game_SaveLoad.getPerksState())
        {
            var failobj = parent.transform.Find("exception");
            if(failobj)
            {
                failobj.gameObject.SetActive(true);
            }
            if(hint) hint.SetActive(false);
        }
        else
        {
            var succobj = parent.transform.Find("exception");
            if(succobj)
            {
                succobj.gameObject.SetActive(false);
            }
        }
    }
    
    /// <summary>
    /// Public way to re-run the marker check on the selected perk button only; _btnPerkUnSel is not
    /// touched.
    /// </summary>
    public void CheckPerkException()
    {
        CheckException(_btnPerk);
    }

    private void refreshPerkBtn() {
        if (Check.isPerkUnlocked()) {
            // For the idle variant, the badge is set from the point count before CheckException
            // runs, so the exception state wins. With 3 points and getPerksState true, the badge
            // text becomes "3" but the badge ends up off.
            if (Game_SaveLoad.isGuideComplete("_hint_unlockPerk") ||
                Game_SaveLoad.GetFunctionNewUnlockState(eMenuFunctionType.perks.ToString()) == false) {
                _btnPerkUnSel.to(true);
                int hintPoint = Game_SaveLoad.rHintPerkPoint;
                _hintPerk.to(hintPoint > 0);
                _hintPerkNum.textSet(hintPoint.ToString());
                
                CheckException(_btnPerkUnSel, _hintPerk);
            }
            else {
                _btnPerkUnlock.to(true);
            }
        }
        else {
            _btnPerkLocked.to(true);
        }
    }


    #region 点击类 

    public void ui_btnForge() {
        // While Check.isCantOpenBackpack is true, the click is refused with a localized red tip;
        // every tab handler starts with this same guard.
        if (Check.isCantOpenBackpack()) {
            Ex.showTip(Ex.local("hint_saCantBackpack"), Color.red);
            return;
        }

        //关闭  所有按钮
        foreach (GameObject mk in _btnList) {
            mk.to(false);
        }
        _btnForge.to(true);
        // Visiting the forge marks the smelt hint guide complete, which makes refreshForgeBtn pick
        // the UnSel variant from then on.
        if (!Game_SaveLoad.isGuideComplete("_hint_unlockSmelt"))
            Game_SaveLoad.setGuideComplete("_hint_unlockSmelt");
        _btnEquipUnSel.to(true);
        refreshPerkBtn();
        refreshGhostBtn();
        refreshWareHouseBtn();
        // Culling is switched off for every tab except equipment.
        Glb<Game_CamMgr>.Inst.setCull(false);
        if (_nowTab != null)
            _nowTab.HideTab();

        SetNowBarTable(2);
    } //ui_btnForge

    public void ui_btnPerk() {
        if (Check.isCantOpenBackpack()) {
            Ex.showTip(Ex.local("hint_saCantBackpack"), Color.red);
            return;
        }
        
        BtnPeekClickEvent();
    } //function


    /// <summary>
    /// Shared perks path, also reached from the perk guide through ui_btnPerk. It marks the perk
    /// hint guide complete and also clears the perks new-unlock flag, so either condition in
    /// refreshPerkBtn picks the idle variant afterwards.
    /// </summary>
    private void BtnPeekClickEvent() {
        //关闭  所有按钮
        foreach (GameObject mk in _btnList) {
            mk.to(false);
        }

        _btnPerk.to(true);
        _btnEquipUnSel.to(true);
        CheckException(_btnPerk);
            
        refreshForgeBtn();
        refreshGhostBtn();
        refreshWareHouseBtn();

        if (!Game_SaveLoad.isGuideComplete("_hint_unlockPerk")) {
            Game_SaveLoad.setGuideComplete("_hint_unlockPerk");
        }

        Game_SaveLoad.SetFunctionNewUnlockState(eMenuFunctionType.perks.ToString(), false);

        Glb<Game_CamMgr>.Inst.setCull(false);
        
        if (_nowTab != null)
            _nowTab.HideTab();
        
        SetNowBarTable(1);
    }
    
    public void ui_btnGhost() {
        if (Check.isCantOpenBackpack()) {
            Ex.showTip(Ex.local("hint_saCantBackpack"), Color.red);
            return;
        }

        //关闭  所有按钮
        foreach (GameObject mk in _btnList) {
            mk.to(false);
        }
        _btnGhost.to(true);
        _btnEquipUnSel.to(true);
        refreshPerkBtn();
        refreshForgeBtn();
        refreshWareHouseBtn();
        Glb<Game_CamMgr>.Inst.setCull(false);
        if (_nowTab != null)
            _nowTab.HideTab();

        // The ghost tab does not go through SetNowBarTable: it takes the Season2Canvas singleton,
        // calls Show, stores it as _nowTab and then calls ShowTab.
        var s2 = Season2.Season2Canvas.instance;
        s2.Show();
        _nowTab = s2;
        _nowTab.ShowTab();
    }

    public void ui_btnWarehouse() {
        if (Check.isCantOpenBackpack()) {
            Ex.showTip(Ex.local("hint_saCantBackpack"), Color.red);
            return;
        }

        //关闭  所有按钮
        foreach (GameObject mk in _btnList) {
            mk.to(false);
        }
        _btnWareHouse.SetActive(true);
        _btnEquipUnSel.to(true);
        refreshPerkBtn();
        refreshForgeBtn();
        refreshGhostBtn();
        Glb<Game_CamMgr>.Inst.setCull(false);
        if (_nowTab != null)
            _nowTab.HideTab();

        SetNowBarTable(3);
    }
    
    public void ui_btnEquip() {
        if (Check.isCantOpenBackpack()) {
            Ex.showTip(Ex.local("hint_saCantBackpack"), Color.red);
            return;
        }

        //关闭  所有按钮
        foreach (GameObject mk in _btnList) {
            mk.to(false);
        }
        _btnEquip.to(true);
        refreshPerkBtn();
        refreshForgeBtn();
        refreshGhostBtn();
        refreshWareHouseBtn();
        // Only this handler and the default path of ui_init turn culling back on.
        Glb<Game_CamMgr>.Inst.setCull(true);
        if (_nowTab != null)
            _nowTab.HideTab();

        SetNowBarTable(0);
    }
    #endregion

    #region 金币钻石显示

    /// <summary>
    /// A value of -1 for either argument means use the saved total (rwGem or rwGold); any other
    /// value is shown as given. For example, showGemGold(gold: 1500) shows the saved gem count and
    /// 1500, both formatted by toKMBStr.
    /// </summary>
    public void showGemGold(int gem = -1, int gold = -1) {
        if (gem == -1)
            _gemNum.textSet(Ex.toKMBStr(Game_SaveLoad.rwGem));
        else
            _gemNum.textSet(Ex.toKMBStr(gem));

        if (gold == -1)
            _goldNum.textSet(Ex.toKMBStr(Game_SaveLoad.rwGold));
        else
            _goldNum.textSet(Ex.toKMBStr(gold));
    }

    /// <summary>
    /// Each locked-button tip fills its localized message's placeholder with the matching clear
    /// threshold from Vals._exVals and is shown in yellow.
    /// </summary>
    public void ui_btnForgeLocked() {
        Ex.showTip(
            string.Format(Ex.local("tip_unlockSmeltLevel"), Vals.Inst._exVals._unlockSmeltOnClear), Color.yellow);
    }
    public void ui_btnPerkLocked() {
        Ex.showTip(
            string.Format(Ex.local("tip_unlockPerkLevel"), Vals.Inst._exVals._unlockPerkOnClear), Color.yellow);
    }
    public void ui_btnGhostLocked() {
        Ex.showTip(
            string.Format(Ex.local("tip_unlockGhostLevel"), Vals.Inst._exVals._unlockSeasonOnClear), Color.yellow);
    }
    public void ui_btnWarehouseLocked() {
        Ex.showTip(
            string.Format(Ex.local("tip_unlockWarehouseLevel"), Vals.Inst._exVals._unlockWarehouseClear), Color.yellow);
    }

    public void ui_btnShop() {
        // The interrupt callback runs first, if one is set, and then Ui_Battle opens the shop with
        // argument 1.
        _opOnInterrupt?.Invoke();
        Glb<Ui_Battle>.Inst.ui_btnShop(1);
    }

    #endregion

    public override void ui_destroy() {
    } //ui_destroy


    #region 怎么展示导航栏 <- 主界面 

    /// <summary> 主界面盖住 导航栏锻造 + 单个背包 </summary>
    public void setallForgeHide() {
        // Passes all four forge variants to to(false) and leaves the other buttons as they are;
        // the next ui_init or tab switch picks a forge variant again through refreshForgeBtn.
        _btnForge.to(false);
        _btnForgeUnSel.to(false);
        _btnForgeUnlock.to(false);
        _btnForgeLocked.to(false);
    }
    #endregion

    #region 新手引导接口
    /// <summary>
    /// At most one guide starts per enable, by priority: forge, then perk, then ghost. The ghost
    /// guide also needs the current Season2 page to have no groups and no free members.
    /// </summary>
    void checkGuide() {
        if (Check.isSmeltUnlocked()&&
            !Game_SaveLoad.isGuideComplete("_guide_smelt")) {
            StartCoroutine(coGuideSmelt());
        } else if (Check.isPerkUnlocked()&&
                   !Game_SaveLoad.isGuideComplete("_guide_perk")) {
            StartCoroutine(coGuidePerk());
        }        
        else if (Check.isGhostUnlocked()&&!Game_SaveLoad.isGuideComplete("_hint_unlockGhost"))
        {
            var g= Season2.Season2Data.Data;
            if(g.nowPage.groups.Count<=0 && g.freeMembers.Count <= 0)
                StartCoroutine(coGuideGhost());
        }
    }

    private IEnumerator coGuideSmelt() {
        // Waits one frame before reading the button positions. If neither the Unlock nor the UnSel
        // forge variant is active, no guide is shown.
        yield return null;

        Vector3 pos = Vector3.up * .005f;
        if (_btnForgeUnlock.activeInHierarchy)
            pos += _btnForgeUnlock.transform.position;
        else if (_btnForgeUnSel.activeInHierarchy)
            pos += _btnForgeUnSel.transform.position;
        else yield break;
        // opArea packs the target position and the 160 by 60 size into one array; pos is the
        // button's world position raised by 0.005 on y.
        Vector3 scale = new(160, 60);
        GuideInfos gi = new("ui_guide_msg_forge_4") {
            posType = GuidePos.RightDown,
            opArea = new[] {pos, scale},
            hintPos = new[] {pos},
            onOpSucc = (PointerEventData eventData) => {
                Ex.fmod_play("", Vals_Audio.Inst["onUiBtnClick"]);
                // A click inside the guide area plays the click sound and runs the normal forge
                // handler, so the backpack guard and the guide-completion write still apply.
                ui_btnForge();
            }
        };
        Ui_Guide.showGuide(gi);
    }

    private IEnumerator coGuidePerk() {
        yield return null;

        Vector3 pos = Vector3.up * .005f;
        if (_btnPerkUnlock.activeInHierarchy)
            pos += _btnPerkUnlock.transform.position;
        else if (_btnPerkUnSel.activeInHierarchy)
            pos += _btnPerkUnSel.transform.position;
        else yield break;
        Vector3 scale = new(160, 60);
        GuideInfos gi = new("ui_guide_msg_clickPerk") {
            posType = GuidePos.RightDown,
            opArea = new[] {pos, scale},
            hintPos = new[] {pos},
            onOpSucc = (PointerEventData eventData) => {
                Ex.fmod_play("", Vals_Audio.Inst["onUiBtnClick"]);
                // The guide UI is destroyed before ui_btnPerk switches to perks.
                Ui_Guide.forceDestroy();
                ui_btnPerk();
            }
        };
        Ui_Guide.showGuide(gi);
    }

    private IEnumerator coGuideGhost() {
        yield return null;

        Vector3 pos = Vector3.up * .005f;
        if (_btnGhostUnlock.activeInHierarchy)
            pos += _btnGhostUnlock.transform.position;
        else if (_btnGhostUnSel.activeInHierarchy)
            pos += _btnGhostUnSel.transform.position;
        else yield break;
        // The ghost target area is 80 by 60, half the width used for forge and perk.
        Vector3 scale = new(80, 60);
        GuideInfos gi = new("ui_guide_msg_clickGhost") {
            posType = GuidePos.RightDown,
            opArea = new[] {pos, scale},
            hintPos = new[] {pos},
            onOpSucc = (PointerEventData eventData) => {
                Ex.fmod_play("", Vals_Audio.Inst["onUiBtnClick"]);
                Ui_Guide.forceDestroy();
                ui_btnGhost();
            }
        };
        Ui_Guide.showGuide(gi);
    }
    #endregion
} //class
