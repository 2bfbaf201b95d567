/*
 * Runs a shop screen with five tabs: a daily random item shop, gem and in-app purchase packs, a
 * season card view, a skin shop and timed gift packs. onInit colours the tab buttons, moves the
 * camera to the "uiShop" state, tilts the sale slots and picks between the normal and double gem
 * views. ui_showTab activates one scroll view and stores its index in _showTabIndex, and refresh
 * and slowUpdate use that index to decide what to redraw. A coroutine started in Start calls
 * slowUpdate about once a second to update the reset countdown and to regenerate stock when the
 * server day changes. _selSaleIndex is shared by ui_btnSaleSlot, ui_btnPurchase and cancelSel.
 * ui_destroy and OnDestroy restore the camera, time scale, audio and battle UI when the screen
 * closes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;
using CommonCode;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using FENNERA;
using JalmeDex.Ads;
using Shimmer;
using MiroVex;

namespace JalmeDex {
    public class Ui_Shop : Ui_Generic_ex {
        /// <summary>
        /// Returns whatever Glb&lt;Ui_Shop&gt; holds; Start stores this instance there and
        /// ui_destroy sets it back to null.
        /// </summary>
        public static Ui_Shop Inst { get { return Glb<Ui_Shop>.Inst; } }
        public static bool hasInst { get { return Glb<Ui_Shop>.hasInst; } }
        /// <summary>
        /// Invoked as the last step of ui_destroy, after the battle UI has been re-enabled.
        /// </summary>
        public Action onCloseEvent;

        [SerializeField] ContentFix contentFix;
        /// <summary>
        /// Indexed by tab number as ui_showTab uses it: 0 random shop, 1 IAP, 2 season card, 3
        /// skin, 4 gifts. Each button needs child images named "btn" and "icon".
        /// </summary>
        [SerializeField] GameObject[] _tagBtns;
        [SerializeField] Color _notSelBgColor;
        [SerializeField] Color _notSelIconColor;
        [SerializeField] Color _selectBgColor;
        [SerializeField] Color _selectIconColor;
        /// <summary>
        /// The lock colours are applied only to tab 0, and only while Check.isShopUnlocked is
        /// false.
        /// </summary>
        [SerializeField] Color _lockBgColor;
        [SerializeField] Color _lockIconColor;
        [SerializeField] ScrollRect _viewShop;
        [SerializeField] ScrollRect _viewIap;
        [SerializeField] RectTransform _viewCard;
        [SerializeField] ScrollRect _viewSkin;
        [SerializeField] ScrollRect _viewGift;
        [SerializeField] private GameObject _cardTag;
        [SerializeField] Text _gem;
        [SerializeField] Text _gold;
        [SerializeField] Text _resetTimeLeft;
        /// <summary>
        /// Slot i shows entry i of the sorted _salesList; slots beyond the list length have their
        /// frame hidden.
        /// </summary>
        [SerializeField] Ui_Shop_SaleSlot[] _saleSlots;
        [SerializeField] Ui_Shop_SaleSlot[] _gradeSaleSlots;
        [SerializeField] GameObject _btnPurchase;
        /// <summary>
        /// Index 0 is the gold icon and index 1 the gem icon on the purchase button.
        /// </summary>
        [SerializeField] Sprite[] _iconPurchase;
        [SerializeField] Ui_Shop_MonGift[] _monGiftList;
        [SerializeField] Ui_Shop_GiftDesc[] _giftDescList;
        [SerializeField] UI_Common_FxFly _fxFly;
        /// <summary>
        /// Looked up by matching each sender's GameObject name against an IAP config's _tag; the
        /// fly effect starts from the sender found.
        /// </summary>
        [SerializeField] RectTransform[] _fxFlySenders;
        /// <summary>
        /// Same lookup as _fxFlySenders, but used while the double gem view is active.
        /// </summary>
        [SerializeField] RectTransform[] _fxFlySendersDowble;
        [SerializeField] private GameObject[] _shineEffects;
        [SerializeField] private Ui_Shop_PanelOtional _otionalDesc;

        [Header("钻石礼包")] [SerializeField] GameObject _gemView;
        [SerializeField] GameObject _doubleGemView;
        /// <summary>
        /// Button i belongs to IAP config "iap" + (i+1) and must have a child named "double" for
        /// the bonus badge.
        /// </summary>
        [SerializeField] GameObject[] _doubleGemBtns;
        [Header("赛季卡")] [SerializeField] Ui_ShopSeasonCard _seasonCard;
        [Header("皮肤商店")][SerializeField] Ui_Shop_Skin _uiSkin;
        [Header("矿卡")][SerializeField] Ui_Shop_MineBoosterDesc _uiMineBooster;
        [Header("矿月卡")][SerializeField] Ui_Shop_MonMineBoosterDesc _uiMonMineBooster;
        [SerializeField] Ui_Shop_GhostPackDesc _ghostPackDesc;
        
        [SerializeField] Ui_Shop_CapsuletoysPackageDesc _uiCapsuletoysPackageDesc;
        [SerializeField] private Ui_Shop_WheelDiscContestDesc _uiWheelDiscContestDesc;
        public Ui_ShopSeasonCard SeasonCard => _seasonCard;
        /// <summary>
        /// onInit loops over this array's length and uses the same index into _accumulatedPayCost2
        /// and the gems config list, so both need at least as many entries.
        /// </summary>
        [SerializeField] ui_accumulatedPayCost[] _accumulatedPayCost;
        [SerializeField] ui_accumulatedPayCost[] _accumulatedPayCost2;

        [SerializeField] private Ads.Ui_RewardedAdHandle _adsGem;
        [SerializeField] private Text _textAdsGemCount;
        [SerializeField] private CustomUiState _tabsState;

        /// <summary>
        /// -1 means no tab has been shown yet, so ui_showTab has no previous button colour to
        /// reset.
        /// </summary>
        int _showTabIndex = -1;
        /// <summary>
        /// Index into _saleSlots and _salesList of the highlighted sale slot, or -1 when none is
        /// selected.
        /// </summary>
        int _selSaleIndex = -1;
        int _selGradeSaleIndex = -1;
        [Header("----------------")] 
        Vector3 _oriIconPos;
        /// <summary>
        /// Also used as the resting scale of the item icon, not only of the shadow.
        /// </summary>
        Vector3 _oriShadowScale;
        /// <summary>
        /// Camera state that was active before the shop opened; OnDestroy switches back to it.
        /// </summary>
        string _preCamStateTag;

        /// <summary>
        /// Sets up everything that does not depend on a tab; no tab is selected yet, so
        /// _showTabIndex is still -1 while this runs.
        /// </summary>
        protected override void onInit() {
            // The rewarded-ad gem button is hidden when the version type is None.
            if (Vals_Version.Inst._versionType._curVersion == versionType.None) {
                _adsGem.gameObject.SetActive(false);
            }

            // Fills in the countdown text at once, because the coroutine's first tick comes only
            // after Start.
            slowUpdate();
            initEquipPacks();

            _ghostPackDesc.gameObject.SetActive(false);

            _btnPurchase.to(false);
            // Reads slot 0, so at least one sale slot must be assigned.
            _oriIconPos = _saleSlots[0]._itemIcon.rectTransform.anchoredPosition3D;
            _oriShadowScale = _saleSlots[0]._itemShadow.rectTransform.localScale;

            //change scene
            foreach (var slot in _saleSlots)
                slot.transform.localEulerAngles = new Vector3(0.0f, 0.0f, CommonCode.Ex.rand(3.0f));
            // Moves the camera to "uiShop" and disables the battle camera; OnDestroy reverses
            // both.
            var camStateMgr = Glb<Game_CamMgr>.Inst;
            _preCamStateTag = camStateMgr.rCurStateTag;
            camStateMgr.changeCamState("uiShop");
            camStateMgr.wDisableBtCam = true;
            camStateMgr.battleCamEnd();
            foreach (var p in _giftDescList)
                p.gameObject.to(false);

            // Only tab 0 can be locked: it gets the lock colours, and its optional "lockFrame"
            // child is shown while the shop is locked.
            bool b = Check.isShopUnlocked();
            _tagBtns[0].uiImage("btn").color = b ? _notSelBgColor : _lockBgColor;
            _tagBtns[0].uiImage("icon").color = b ? _notSelIconColor : _lockIconColor;
            var lockFrame = _tagBtns[0].transform.Find("lockFrame");
            if (lockFrame)
                lockFrame.gameObject.SetActive(!b);

            // Every other tab button starts in the unselected colours.
            for (int i=1; i<_tagBtns.Length; ++i) {
                _tagBtns[i].uiImage("btn").color = _notSelBgColor;
                _tagBtns[i].uiImage("icon").color = _notSelIconColor;
            }

            // With the default count of -1, the season card badge is computed from
            // SeasonCardToReceiveNum.
            ui_showTabTagNum();

            // Old double-gem records are removed before refreshIap reads the double flags.
            Game_SaveLoad.delOldIapGemDowble();
            refreshIap();

            if (_accumulatedPayCost != null && _accumulatedPayCost2 != null) {
                for (int i = 0; i < _accumulatedPayCost.Length; i++) {
                    _accumulatedPayCost[i]._iapId = Vals_IAPCfg.Inst._IAPCfgs._gemsCfg[i]._iapProps._id;
                    _accumulatedPayCost[i].Refresh();

                    _accumulatedPayCost2[i]._iapId = Vals_IAPCfg.Inst._IAPCfgs._gemsCfg[i]._iapProps._id;
                    _accumulatedPayCost2[i].Refresh();
                }
            }

            // _tabsState switches to "showSeasonCard" or "hideSeasonCard" depending on
            // CheckOldSeasonCard.
            _tabsState.Change(SeasonCardSave.instance.CheckOldSeasonCard() ? "showSeasonCard" : "hideSeasonCard");
        }
        /// <summary>
        /// Wrapper around ui_showTab; the low-balance message boxes call it with 1 to jump to the
        /// IAP tab.
        /// </summary>
        public void changeTab(int index)
        {
            ui_showTab(index);
        }

        /// <summary>
        /// Shows the double gem view if any product still has its double flag, and otherwise the
        /// normal view. In the double view, each button's "double" badge follows its own product's
        /// flag.
        /// </summary>
        public void refreshIap() 
        {    
            bool b = rIsDoubleIap();
            _gemView.SetActive(!b);
            _doubleGemView.SetActive(b);
            if(b)
            {
                for (int i=0; i < _doubleGemBtns.Length; i++)
                {     
                    // With i = 0 this checks "iap1", which matches the ids rIsDoubleIap checks.
                    if (Game_SaveLoad.rIapGemDouble(Vals_IAPCfg.Inst.getIapCfg("iap" + (i+1)).productID))
                    {
                        _doubleGemBtns[i].transform.Find("double").gameObject.SetActive(true);
                    }
                    else
                    {
                        _doubleGemBtns[i].transform.Find("double").gameObject.SetActive(false);
                    } 
                }
            }
        }
        
        /// <summary>
        /// Counts i from 1 up to and including the button count, so 4 buttons check "iap1" to
        /// "iap4". Returns true at the first product whose double flag is set.
        /// </summary>
        public bool rIsDoubleIap()
        {
            for (int i = 1; i < _doubleGemBtns.Length +1; i++)
            {     
                if (Game_SaveLoad.rIapGemDouble(Vals_IAPCfg.Inst.getIapCfg("iap" + i).productID))
                {
                    return true;
                }
            }
            return false;
        }


        /// <summary>
        /// Registers this instance as the global shop and starts the once-a-second timer.
        /// </summary>
        private void Start() {
            Glb<Ui_Shop>.Inst = this;
            StartCoroutine(coTimeUpdate());
        }
        /// <summary>
        /// Puts back the camera state saved in onInit; this is skipped when no camera manager
        /// instance exists.
        /// </summary>
        void OnDestroy() {
            if (Glb<Game_CamMgr>.hasInst) {
                var camStateMgr = Glb<Game_CamMgr>.Inst;
                camStateMgr.changeCamState(_preCamStateTag);
                camStateMgr.wDisableBtCam = false;
            }
        

        }
        /// <summary>
        /// Resets shared state the screen may have changed, then clears the global instance so
        /// hasInst becomes false.
        /// </summary>
        public override void ui_destroy() {
            base.ui_destroy();
            Glb<Ui_Shop>.Inst = null;

            Game_ItemEquip_Save.clearCache();
            Game_ExFunc.closeAllDesc();
            // Time scale is set back to 1 only when this screen is the last UI open.
            if(Game_SaveLoad.IsLastUI(gameObject))
                Game_ExFunc.timeScaleSet(1f);
            Ex.fmod_volume("bgm", 1f);
            DOTween.timeScale = 1f;
            Game_GlbRtData._gStopLootTimeCost = false;

            // Shows the battle UI again, if one exists, and refreshes it at once.
            if (Glb<Ui_Battle>.hasInst) {
                Glb<Ui_Battle>.Inst.gameObject.to(true);
                Glb<Ui_Battle>.Inst.slowUpdate();
            }

            onCloseEvent?.Invoke();
        }

        //======================
        IEnumerator coTimeUpdate() {
            float timeStamp = 0;
            while (true) {
                if (timeStamp > 0)
                    timeStamp -= Time.unscaledDeltaTime;
                else {
                    timeStamp = 1f;
                    slowUpdate();
                }
                yield return null;
            }
        }
        /// <summary>
        /// Seconds in one day: 86400.
        /// </summary>
        const double _secPerDay = 60d * 60d * 24d;
        /// <summary>
        /// Updates the daily-reset countdown, then does a check for the current tab: gifts on tab
        /// 4, a day-change restock on tabs 0 and 3.
        /// </summary>
        void slowUpdate() {
            TimeSpan timeNow = Game_SaveLoad.rDateOnServer;
            // The server time modulo one day gives the seconds since midnight. Example: 90061 s
            // gives 3661 s, so 82739 s are left, shown as 22:58:59.
            var segmentSeconds = (timeNow.TotalSeconds % _secPerDay);
            var timeDiff = TimeSpan.FromSeconds(_secPerDay - segmentSeconds);

            // The hours come from (int)TotalHours, and "#00" pads each field to two digits.
            _resetTimeLeft.textSet(string.Format("{0:#00}:{1:#00}:{2:#00}", (int)timeDiff.TotalHours, timeDiff.Minutes, timeDiff.Seconds), LangPack.rFontL);

            if (_showTabIndex == 4) {
                foreach (var gift in _monGiftList)
                    gift.checkAndShow();
            }
            else if (_showTabIndex == 0) {
                // The last refresh is stored as ticks, and whole day counts are compared. So a
                // refresh at 23:59 on day 10 restocks at 00:00 on day 11, and a stored value of 0
                // restocks on the first check. The check runs only while this tab is shown.
                var lastTime = TimeSpan.FromTicks(Game_SaveLoad.rwLastShopRefresh);
                if (timeNow.Days - lastTime.Days > 0) {
                    Game_SaveLoad.rwLastShopRefresh = Game_SaveLoad.rTimeOnServer;
                    // The banned-item string is cleared before resetShop generates new stock.
                    Game_SaveLoad.rwShopBanItme = string.Empty;
                    resetShop();
                }
            }
            else if (_showTabIndex == 3) {
                // The skin shop keeps its own refresh time and follows the same day rule as tab 0.
                var lastTime = TimeSpan.FromTicks(Game_SaveLoad.rwLastShopSkinRefresh);
                if (timeNow.Days - lastTime.Days > 0) {
                    Game_SaveLoad.rwLastShopSkinRefresh = Game_SaveLoad.rTimeOnServer;
                    resetSkinShop();
                }

                _uiSkin.slowUpdate();
            }
        }

        /// <summary>
        /// Returns early when _gold is unassigned; _gem has no null check.
        /// </summary>
        public void refreshGoldAndGem() {
            if(_gold == null)
                return;
            _gold.textSet(CommonCode.Ex.toKMBStr(Game_SaveLoad.rwGold));
            _gem.textSet(CommonCode.Ex.toKMBStr(Game_SaveLoad.rwGem));
        }
        /// <summary>
        /// Always redraws gold and gem; the random shop and skin shop are redrawn only while their
        /// tab is shown.
        /// </summary>
        public void refresh()
        {
            refreshGoldAndGem();
            if (_showTabIndex == 0)
                refreshShop();

            if (_showTabIndex == 3)
            {
                _uiSkin.refresh();
            }
        }

        /// <summary>
        /// Sorted copy of the stored sale entries. Its order defines which slot index maps to which
        /// item, both here and in ui_btnSaleSlot and ui_btnPurchase.
        /// </summary>
        private List<System.Collections.DictionaryEntry> _salesList;
        /// <summary>
        /// Copies Game_SaveLoad.rShopSales into _salesList, sorts it by price and fills the slots
        /// in that order.
        /// </summary>
        void refreshShop() {
            var sales = Game_SaveLoad.rShopSales;
            if(_salesList == null)
                _salesList = new List<System.Collections.DictionaryEntry>(sales.Count);
            _salesList.Clear();
            foreach (System.Collections.DictionaryEntry pair in sales)
                _salesList.Add(pair);
            // Element 0 of each value array is the encoded price and element 1 is true for gem
            // cost. Gem prices get 1000000 added so they sort after all gold prices: gold 500
            // stays 500, gem 20 becomes 1000020.
            _salesList.Sort((l, r) => {
                var lArr = l.Value as object[];
                int lPrice = Sec_Bit.decode(lArr.getVal<int>(0), 1933332497);
                if(lArr.getVal<bool>(1))
                    lPrice += 1000000;
                var rArr = r.Value as object[];
                int rPrice = Sec_Bit.decode(rArr.getVal<int>(0), 1933332497);
                if(rArr.getVal<bool>(1))
                    rPrice += 1000000;
                return lPrice - rPrice;
            });
            // Slots without a matching list entry are hidden rather than cleared.
            for (int i=0, isz=_saleSlots.Length; i<isz; ++i) {
                var slot = _saleSlots[i];
                if (i >= _salesList.Count)
                    slot._imgFrame.to(false);
                else {
                    slot._imgFrame.to(true);
                    setSaleSlot(slot, _salesList[i]);
                }
            }
        }
        /// <summary>
        /// The key is parsed with Ex.toItemData: tag 0 is the item id and tag 1 is the equipment
        /// save string. The value array holds the encoded cost, the gem flag, an optional count
        /// (default 1) and an optional sold-out flag (default false).
        /// </summary>
        void setSaleSlot(Ui_Shop_SaleSlot slot, System.Collections.DictionaryEntry pair) {
            slot._itemIconCover.to(false);
            var kTags = Ex.toItemData(pair.Key as string);
            object[] price = pair.Value as object[];
            slot._bdRecommend.SetActive(false);

            // Items with a prefab are styled by item type; otherwise the whole key is looked up
            // among the season buff items.
            var itemPfb = Game_Item.getPfb(kTags[0]);
            if (itemPfb != null) {
                slot._bdRecommend.SetActive(Vals_BDRecommendation.Inst.isRecommendEquip(kTags[0]));
                // Equipment shows its suit name, if any, before the item name, and takes its name
                // and frame colours from the saved quality.
                if (itemPfb.rType == eItemType.equip) {
                    var wItemSave = Game_ItemEquip_Save.loadStr(kTags[1]);
                    var suitName = wItemSave._suitName;
                    if (suitName.isNotNull()) {
                        slot._itemName.textSet($"{suitName.local()}{itemPfb.rGameName.local()}", LangPack.rFontL);
                    }
                    else {
                        slot._itemName.textSetLocal(itemPfb.rGameName, LangPack.rFontL);
                    }
                    slot._itemName.color = Vals.Inst._skillQuaColorBright.getVal((int)wItemSave._quality);
                    slot._frame.color = Vals.Inst._itemQuaColorDark.getVal((int)wItemSave._quality);
                }
                else if (itemPfb.rType == eItemType.rune) {
                    slot._itemName.textSetLocal(itemPfb.rGameName, LangPack.rFontL);
                    slot._itemName.color =  Vals.Inst._skillQuaColorBright[0];
                    slot._frame.color = Vals.Inst._itemQuaColorDark[0];
                }
                else if (itemPfb.rType == eItemType.book) {
                    slot._itemName.textSetLocal(itemPfb.rGameName, LangPack.rFontL);
                    slot._itemName.color = Vals.Inst._skillQuaColorBright[0];

                    var gameItemBook = itemPfb as Game_ItemBook;
                    var genItemPfb = Game_Item.getPfb(gameItemBook.rGenItem._itemId);
                    slot._itemIconCover.to(true);
                    slot._itemIconCover.sprite = genItemPfb.rIcon;
                    slot._itemIconCover.SetNativeSize();
                    if (slot._itemIcon.sprite.name == "ic_book_reform") {
                        slot._itemIconCover.rectTransform.anchoredPosition = new Vector2(2f, 6);
                    }
                    else if (slot._itemIcon.sprite.name == "ic_book_upg") {
                        slot._itemIconCover.rectTransform.anchoredPosition = new Vector2(0f, 12f);
                    }
                    else {
                        slot._itemIconCover.rectTransform.anchoredPosition = new Vector2(2f, 10f);
                    }

                    slot._frame.color = Vals.Inst._itemQuaColorDark.getVal((int)gameItemBook.rGenItem._quality);
                }
                else {
                    slot._itemName.textSetLocal(itemPfb.rGameName, LangPack.rFontL);
                    slot._itemName.color = Vals.Inst._skillQuaColorBright[0];
                    slot._frame.color = Vals.Inst._itemQuaColorDark[0];
                }
                slot._itemIcon.sprite = itemPfb.rIcon;
                slot._itemShadow.sprite = itemPfb.rIcon;
                slot._itemIcon.SetNativeSize();
                slot._itemShadow.SetNativeSize();

                // A count label appears only for stacks above 1, for example "x3".
                var saleItemCount = price.getVal(2, 1);
                slot._count.textSet(saleItemCount > 1 ? $"x{saleItemCount}" : "");
            }
            else {
                // Season buff items use their own name and icon; both icons are halved after
                // SetNativeSize.
                var s1Data = Vals_Season.Inst.getAllS1BuffItems().Find(val => val.ID == pair.Key as string);
                if (s1Data != null) {
                    slot._itemName.textSetLocal(s1Data.Name, LangPack.rFontL);
                    slot._itemName.color = Vals.Inst._skillQuaColorBright[0];
                    slot._frame.color = Vals.Inst._itemQuaColorDark[0];
                    slot._itemIcon.sprite = s1Data.Icon;
                    slot._itemShadow.sprite = s1Data.Icon;

                    var saleItemCount = price.getVal(2, 1);
                    slot._count.textSet(saleItemCount > 1 ? $"x{saleItemCount}" : "");
                    slot._itemIcon.SetNativeSize();
                    slot._itemShadow.SetNativeSize();
                    slot._itemIcon.rectTransform.sizeDelta *= 0.5f;
                    slot._itemShadow.rectTransform.sizeDelta *= 0.5f;
                }
            }

            // Sold-out slots show only the sold-out marker and hide every price element.
            bool isSoldOut = price.getVal(3, false);
            if (isSoldOut) {
                slot._soldOut.gameObject.to(true);
                slot._cost.transform.parent.gameObject.to(false);
                slot._costFree.gameObject.to(false);
                slot._frameFree.gameObject.to(false);
            }
            else {
                slot._soldOut.gameObject.to(false);
                int cost = Sec_Bit.decode(price.getVal<int>(0), 1933332497);
                bool costByGem = price.getVal<bool>(1);
                // A cost of 0 shows the free frame and shrinks the frame height from 320 to 275.
                slot._frameFree.gameObject.to(cost == 0);
                slot._frame.rectTransform.sizeDelta = new Vector2(266, cost == 0 ? 275 : 320);
                slot._iconGem.gameObject.to(costByGem);
                slot._iconGold.gameObject.to(!costByGem);
                if (cost == 0) {
                    slot._cost.transform.parent.gameObject.to(false);
                    slot._costFree.gameObject.to(true);
                }
                else {
                    slot._cost.transform.parent.gameObject.to(true);
                    slot._costFree.gameObject.to(false);
                    slot._cost.textSet(cost.toKMBStr());
                    // The price turns red when it is above the player's gold or gem balance, and
                    // dark otherwise.
                    if (!costByGem)
                        slot._cost.color = cost > Game_SaveLoad.rwGold ? "#c8253cff".strColor() : "#0a1122ff".strColor();
                    else
                        slot._cost.color = cost > Game_SaveLoad.rwGem ? "#c8253cff".strColor() : "#0a1122ff".strColor();
                }
            }
        }

        /// <summary>
        /// Tells the player which stage unlocks the shop, from _unlockShopOnClear.
        /// </summary>
        public void ui_btnShopLocked() {
            Ex.showTip(string.Format("tip_unlockShopLevel".local(), Vals.Inst._exVals._unlockShopOnClear), Color.yellow);
        }
        /// <summary>
        /// A negative count computes the badge from season card rewards, 0 hides it, and a positive
        /// value shows that number.
        /// </summary>
        public void ui_showTabTagNum(int count = -1)
        {
            if (count < 0)
            {
                var num = SeasonCardToReceiveNum();
                if (num > 0)
                {
                    _cardTag.SetActive(true);
                    CommonCode.Ex.textSet(CommonCode.Ex.uiText(_cardTag, "Text"), num.ToString());
                }
                else
                {
                    _cardTag.SetActive(false);
                }
            }
            else if (count == 0)
            {
                _cardTag.SetActive(false);
            }
            else
            {
                _cardTag.SetActive(true);
                CommonCode.Ex.textSet(CommonCode.Ex.uiText(_cardTag, "Text"), count.ToString());
            }
        }
        /// <summary>
        /// Does nothing when the tab is already shown. Otherwise it resets the old button's
        /// colours, activates the new view, and then runs refresh and slowUpdate for the new index.
        /// </summary>
        public void ui_showTab(int index) {
            if (index == _showTabIndex)
                return;

            if(_showTabIndex != -1) {
                _tagBtns[_showTabIndex].uiImage("btn").color = _notSelBgColor;
                _tagBtns[_showTabIndex].uiImage("icon").color = _notSelIconColor;
            }

            // 商店
            if (index == 0) {
                // A locked shop shows the unlock tip and returns before any view changes.
                if (!Check.isShopUnlocked()) {
                    Ex.showTip(string.Format("tip_unlockShopLevel".local(), Vals.Inst._exVals._unlockShopOnClear), Color.yellow);
                    return;
                }
                
                _viewShop.gameObject.to(true);
                _viewIap.gameObject.to(false);
                _viewCard.gameObject.to(false);
                _viewSkin.gameObject.to(false);
                _viewGift.gameObject.to(false);
                // The content is moved back to the top each time the tab opens.
                _viewShop.content.localPosition = Vector3.zero;
                
                // Entering the shop clears the refresh hint and its battle UI gift marker, and
                // reports a task event.
                Game_SaveLoad.rwShopRefreshHint = false;
                BattleUiEventManager.Inst.RemoveGift("shopRefresh");
                
                Vals_Task.Inst.TaskEvent(Vals_Task.eTaskType.enterRandShop, count:1);
            }
            // IAP
            else if (index == 1) {
                _viewShop.gameObject.to(false);
                _viewIap.gameObject.to(true);
                _viewCard.gameObject.to(false);
                _viewGift.gameObject.to(false);
                _viewSkin.gameObject.to(false);
                _viewIap.content.localPosition = Vector3.zero;
                // Entering the IAP tab re-checks the pack offers and the ad reward, and drops any
                // sale selection.
                initEquipPacks();
                initAdsGem();
                Game_ExFunc.closeAllDesc();
                cancelSel();
            }
            // 赛季卡
            else if (index == 2) {
                _viewShop.gameObject.to(false);
                _viewIap.gameObject.to(false);
                _viewCard.gameObject.to(true);
                _viewSkin.gameObject.to(false);
                _viewGift.gameObject.to(false);
            }

            else if (index == 3)
            {
                _viewShop.gameObject.to(false);
                _viewIap.gameObject.to(false);
                _viewCard.gameObject.to(false);
                _viewSkin.gameObject.to(true);
                _viewGift.gameObject.to(false);
                _viewSkin.content.localPosition = Vector3.zero;
            }
            else if (index == 4) {
                _viewShop.gameObject.to(false);
                _viewIap.gameObject.to(false);
                _viewCard.gameObject.to(false);
                _viewSkin.gameObject.to(false);
                _viewGift.gameObject.to(true);
                _viewGift.content.localPosition = Vector3.zero;
                // Limited gifts are instantiated only once per shop instance, because
                // pushLimitGift adds new children each time it runs.
                if (!isPushLimitGift) {
                    isPushLimitGift = true;
                    pushLimitGift();
                }
                // Opening the gift tab turns off every pack hint and removes the "shopGift"
                // marker.
                Game_SaveLoad.setAllPackHintEnable(false);
                
                BattleUiEventManager.Inst.RemoveGift("shopGift");
            }

            _btnPurchase.to(false);

            _tagBtns[index].uiImage("btn").color = _selectBgColor;
            _tagBtns[index].uiImage("icon").color = _selectIconColor;
            // _showTabIndex is set after the view switch and before refresh and slowUpdate,
            // because both use it to pick what to update.
            hideAllDesc();
            _showTabIndex = index;
            refresh();
            slowUpdate();
        }
        /// <summary>
        /// Ignores slots that are hidden, sold out or already selected.
        /// </summary>
        public void ui_btnSaleSlot(int index) {
            var slot = _saleSlots[index];
            if (!slot._imgFrame.activeSelf)
                return;
            if (slot._soldOut.activeSelf)
                return;
            if (_selSaleIndex == index)
                return;

            // The slot index is also the _salesList index, so refreshShop must have filled the
            // list in the current order.
            var itemPair = _salesList[index];
            string itemKey = itemPair.Key as string;
            var kTags = Ex.toItemData(itemKey);
            Game_ExFunc.closeAllDesc();
            // cancelSel is passed as the close callback, so closing the description removes the
            // highlight.
            if (Game_Item.getPfb(kTags[0]) != null) {
                Game_ExFunc.popItemDesc(itemKey, "shop", cancelSel, true);
            }
            else {
                var s1Data = Vals_Season.Inst.getAllS1BuffItems().Find(val => val.ID == itemPair.Key as string);
                if (s1Data != null) {
                    Glb.glbInst(Vals.Inst._ui_refs._uiDesc_ItemRune_Shop.loaded).GetComponent<Ui_Desc_ItemRune>()
                        .Show(s1Data.Icon, s1Data.Name, s1Data.Desc, cancelSel);
                }
            }

            // The previously selected slot gets its default material, position and scale back.
            if (_selSaleIndex != -1) {
                var slot2 = _saleSlots[_selSaleIndex];
                slot2._itemIcon.material = null;
                slot2._itemIcon.rectTransform.anchoredPosition3D = _oriIconPos;
                slot2._itemIcon.rectTransform.localScale = _oriShadowScale;
                slot2._itemShadow.rectTransform.localScale = _oriShadowScale;
            }
            _selSaleIndex = index;
            _selGradeSaleIndex = -1;

            // The glow is applied only while the icon uses its default material. It is tinted with
            // the frame colour, and the icon is raised 24 units and scaled by 1.15.
            var itemGlow = ResLoader.Load<Material>("uiItemGlow");
            if (slot._itemIcon.material == slot._itemIcon.defaultMaterial) {
                slot._itemIcon.material = itemGlow;
                slot._itemIcon.material.SetColor("_TintColor", slot._frame.color);
                slot._itemIcon.rectTransform.anchoredPosition3D = _oriIconPos + new Vector3(0, 24);
                slot._itemIcon.rectTransform.localScale = _oriShadowScale * 1.15f;
                slot._itemShadow.rectTransform.localScale = _oriShadowScale * 1.15f;
            }

            object[] price = itemPair.Value as object[];
            int cost = Sec_Bit.decode(price.getVal<int>(0), 1933332497);
            bool costByGem = price.getVal<bool>(1);
            // "N0" adds thousands separators, so 12000 shows as "12,000"; a cost of 0 shows the
            // localized free text.
            _btnPurchase.uiText("cost").textSet(cost > 0 ? cost.ToString("N0") : "ui_shop_free".local());
            if (cost > 0) {
                if (!costByGem)
                    _btnPurchase.uiText("cost").color = cost > Game_SaveLoad.rwGold ? "#c8253cff".strColor() : "#0a1122ff".strColor();
                else
                    _btnPurchase.uiText("cost").color = cost > Game_SaveLoad.rwGem ? "#c8253cff".strColor() : "#0a1122ff".strColor();
                var icon = _btnPurchase.uiImage("icon");
                icon.gameObject.to(true);
                icon.sprite = costByGem ? _iconPurchase[1] : _iconPurchase[0];
                icon.SetNativeSize();
            }
            else {
                _btnPurchase.uiText("cost").color = "#0a1122ff".strColor();
                _btnPurchase.uiImage("icon").gameObject.to(false);
            }
            _btnPurchase.to(true);
        }
        void cancelSel() {
            if (_selSaleIndex != -1) {
                var slot2 = _saleSlots[_selSaleIndex];
                slot2._itemIcon.material = null;
                slot2._itemIcon.rectTransform.anchoredPosition3D = _oriIconPos;
                slot2._itemIcon.rectTransform.localScale = _oriShadowScale;
                slot2._itemShadow.rectTransform.localScale = _oriShadowScale;
            }
            _selGradeSaleIndex = -1;
            _selSaleIndex = -1;
            _btnPurchase.to(false);
        }
        public void ui_btnGradeSaleSlot(int index) {
            _selGradeSaleIndex = index;
            _selSaleIndex = -1;
        }
        /// <summary>
        /// Only a random shop selection can be bought; a grade slot selection just has its index
        /// cleared.
        /// </summary>
        public void ui_btnPurchase() {
            if (_selSaleIndex != -1) {
                var itemPair = _salesList[_selSaleIndex];
                object[] price = itemPair.Value as object[];
                DInt cost = Sec_Bit.decode(price.getVal<int>(0), 1933332497);
                bool costByGem = price.getVal<bool>(1);
                
                // Runs after payment: adds the item or season buff and replaces the stored entry
                // with price.add(true). It then saves, closes descriptions, clears the selection
                // and redraws.
                Action onPurchaseSucc = () => {
                    Vals_Task.Inst.TaskEvent(Vals_Task.eTaskType.buyRandShop, count:1);
                    int saleItemCount = price.getVal(2, 1);
                    if (Game_Item.getPfb(Ex.toItemData(itemPair.Key as string)[0]) != null) {
                        Game_SaveLoad.addItem(itemPair.Key as string, saleItemCount, true);
                    }
                    else {
                        var s1Data = Vals_Season.Inst.getAllS1BuffItems().Find(val => val.ID == itemPair.Key as string);
                        if (s1Data != null) {
                            Season.SeasonDataOp.addItem(s1Data.ID, saleItemCount);
                        }
                    }
                    Game_SaveLoad.rShopSales[itemPair.Key] = price.add(true);
                    Game_SaveLoad.save(true);
                    Game_ExFunc.closeAllDesc();
                    cancelSel();
                    refresh();
                    Ex.fmod_play("", Vals_Audio.Inst["onShopPurchase"]);
                };
                // When gems are short, a message box is shown and its OK button opens the IAP tab;
                // nothing is spent.
                if (costByGem) {
                    if (cost > Game_SaveLoad.rwGem) {
                        Game_ExFunc.popMsgBox("ui_msgBox_title_gemPurchase", "ui_msgBox_msg_lackGem", "ok", false,
                            () => {
                                changeTab(1);
                            });
                        return;
                    }
                    // Gems are taken before the item is given, and the gem sink is then reported
                    // for analytics.
                    Game_SaveLoad.rwGem -= cost;
                    onPurchaseSucc();
                    // The analytics tag is the item id cut to its last 32 characters; a
                    // 40-character id loses its first 8.
                    var itemTags = Ex.toItemData(itemPair.Key as string);
                    var itemTag = "unknown";
                    if (itemTags != null && itemTags.Length != 0) {
                        itemTag = itemTags[0];
                        if (itemTag.Length > 32)
                            itemTag = itemTag.Remove(0, itemTag.Length - 32);
                    }
                    Game_ExFunc.sendGaSourceEvt(GA_source.gems, GAResourceFlowType.Sink, cost, GA_itemType.randShop, itemTag);
                }
                else {
                    // isGoldEnough returns 0 when gold covers the cost, and otherwise returns a
                    // gem amount for the shortfall.
                    DInt needGem = Game_ExFunc.isGoldEnough(cost);
                    if (needGem == 0) {
                        Game_SaveLoad.rwGold -= cost;
                        onPurchaseSucc();
                    }
                    else {
                        // After confirmation, a shortfall is paid by setting gold to 0 and taking
                        // needGem gems, as long as the player has that many gems.
                        string msg = string.Format("ui_msgBox_msg_lackGold".local(), needGem);
                        Game_ExFunc.popMsgBox("ui_msgBox_title_goldPurchase", msg, "ok", false, () => {
                            if (needGem > Game_SaveLoad.rwGem) {
                                Game_ExFunc.popMsgBox("ui_msgBox_title_goldPurchase", "ui_msgBox_msg_lackGem", "ok", false,
                                    () => {
                                        changeTab(1);
                                    });
                                return;
                            }
                            Game_SaveLoad.rwGold = 0;
                            Game_SaveLoad.rwGem -= needGem;
                            onPurchaseSucc();
                            var itemTags = Ex.toItemData(itemPair.Key as string);
                            var itemTag = "unknown";
                            if (itemTags != null && itemTags.Length != 0) {
                                itemTag = itemTags[0];
                                if (itemTag.Length > 32)
                                    itemTag = itemTag.Remove(0, itemTag.Length - 32);
                            }
                            Game_ExFunc.sendGaSourceEvt(GA_source.gems, GAResourceFlowType.Sink, needGem, GA_itemType.randShop, itemTag);
                        });
                    }
                }
            }
            else if (_selGradeSaleIndex != -1) {
                _selGradeSaleIndex = -1;
            }
        }
        /// <summary>
        /// Works only while some gem product still has its double flag. Otherwise it switches to
        /// the normal gem view and returns without buying.
        /// </summary>
        public void ui_btnIapGemPurchase(string contentId) //钻石礼包购买--直接添加
        {
            if (!rIsDoubleIap())
            {
                _gemView.SetActive(true);
                _doubleGemView.SetActive(false);
                return;
            }

            var cfg = Vals_IAPCfg.Inst.getIapCfg(contentId);
            if (cfg == null)
            {
                string.Format("iap error:({0})", contentId);
                return;
            }

            // The callback grants the gems; its sender is chosen from the array matching the view
            // that is visible.
            Purchaser.Instance.BuyProduct(cfg.productID, () =>
            {
                RectTransform rectTr = null;
                if (!_doubleGemView.activeSelf)
                {
                    for (int i = 0, isz = _fxFlySenders.Length; i < isz; ++i)
                    {
                        if (_fxFlySenders[i].gameObject.name == cfg._tag)
                        {
                            rectTr = _fxFlySenders[i]; break;
                        }
                    }
                }
                else
                {
                    for (int i = 0, isz = _fxFlySendersDowble.Length; i < isz; ++i)
                    {
                        if (_fxFlySendersDowble[i].gameObject.name == cfg._tag)
                        {
                            rectTr = _fxFlySendersDowble[i]; break;
                        }
                    }
                }
                var isDowble = Game_SaveLoad.rIapGemDouble(cfg.productID);
                // Granting, clearing the flag, saving and refreshing the view all happen only when
                // a sender named like cfg._tag was found.
                if (rectTr != null)
                {
                    Game_SaveLoad.rwGold += cfg._addGold * (isDowble ? 2 : 1);
                    Game_SaveLoad.rwGem += cfg._addGem * (isDowble ? 2 : 1);
                    _fxFly.FxFlyEffect(rectTr, 5, () =>
                    {
                        refresh();
                        Ex.fmod_play("", Vals_Audio.Inst["onCollectGems"]);
                    });
                    
                    Game_SaveLoad.wIapGemDouble(cfg.productID, false);
                    Game_SaveLoad.save(true);
                    refreshIap();

                    Game_ExFunc.sendGaSourceEvt(GA_source.gems, GAResourceFlowType.Source, cfg._addGem * (isDowble ? 2 : 1),
                        GA_itemType.IAP, cfg.productID.Replace("com.shimmer.", ""));
                }
            });
        }
        /// <summary>
        /// Grants gold, gems and listed items from the config after the purchase succeeds, starting
        /// the fly effect from the sender named like cfg._tag.
        /// </summary>
        public void ui_btnIapPurchase(string contentId) //IAP购买--直接添加
        {
            var cfg = Vals_IAPCfg.Inst.getIapCfg(contentId);
            if (cfg == null) {
                string.Format("iap error:({0})", contentId);
                return;
            }
            Purchaser.Instance.BuyProduct(cfg.productID, () => {
                RectTransform rectTr = null;
                for (int i=0, isz=_fxFlySenders.Length; i<isz; ++i) {
                    if(_fxFlySenders[i].gameObject.name == cfg._tag) {
                        rectTr = _fxFlySenders[i]; break;
                    }
                }
                if (rectTr != null) {
                    Game_SaveLoad.rwGold += cfg._addGold;
                    Game_SaveLoad.rwGem += cfg._addGem;
                    // Equipment and runes are created from the config's level and quality; any
                    // other item is added by name with at least 1 unit.
                    foreach (var itemAdd in cfg._addItemList) {
                        var itemPfb = itemAdd._item.loaded.GetComponent<Game_Item>();
                        switch (itemPfb.rType) {
                            case eItemType.equip: {
                                var equipPfb = (itemPfb as Game_ItemEquip);
                                Game_SaveLoad.addItem(
                                    Game_ItemEquip.genNewEquip(itemPfb.name, itemAdd._lv, itemAdd._qua, equipPfb.rSubType, itemAdd._equipPowerCfg), 
                                    1, true);
                                break;
                            }
                            case eItemType.rune:
                                Game_SaveLoad.addItem(Game_ItemRune.genNewRune(itemPfb.name, itemAdd._lv), 1, true);
                                break;
                            default:
                                Game_SaveLoad.addItem(itemPfb.name, itemAdd._addNum.max(1), true);
                                break;
                        }
                    }
                     // 实时添加每日礼包
                    if (cfg._monthlyGift.isNotNull()) {
                        Game_SaveLoad.activeMonthlyGift(cfg._monthlyGift);
                        showDesc(cfg._monthlyGift, true);
                        Game_ExFunc.sendGaSourceEvt(GA_source.gems, GAResourceFlowType.Source, Vals.Inst._exVals._monthlyAwardGem, GA_itemType.IAP, "monthlyAward");
                        _fxFly.FxFlyEffect(rectTr, 5, () => {
                            refresh();
                            Ex.fmod_play("", Vals_Audio.Inst["onCollectGems"]);
                        });
                    }
                     Game_SaveLoad.setVal(name, true);
                    Game_SaveLoad.save(true);
                    
                    // The gem fly effect and analytics event run only when the pack contains gems.
                    if (cfg._addGem > 0)
                    {
                        _fxFly.FxFlyEffect(rectTr, 5, () =>
                        {
                            refresh();
                            Ex.fmod_play("", Vals_Audio.Inst["onCollectGems"]);
                        });
                        Game_ExFunc.sendGaSourceEvt(GA_source.gems, GAResourceFlowType.Source, cfg._addGem,
                            GA_itemType.IAP, cfg.productID.Replace("com.shimmer.", ""));
                    }
                   
                }
            });
        }
        /// <summary>
        /// Ignored while the "btn" lock is held. The price index is the number of paid refreshes so
        /// far, capped at the last table entry: with 3 prices and 5 refreshes it uses index 2.
        /// </summary>
        public void ui_btnRefreshShop() {
            if (CommonCode.Ex.isLocked("btn"))
                return;

            // Daily reset runs first, so the refresh count used for the price can reset with the
            // day.
            Game_SaveLoad.checkDailyReset();
            int rLootTimeCount = Game_SaveLoad.rwLootTimeRefreshShop;
            rLootTimeCount = Mathf.Min(rLootTimeCount, Vals.Inst._exVals._lootRefreshShopCost_Sct.Length - 1);
            ObscuredInt cost = Vals.Inst._exVals._lootRefreshShopCost_Sct[rLootTimeCount];
            // Payment goes through gemPurchase; the callback raises the refresh count, hides the
            // purchase button and generates new stock without free items.
            Game_ExFunc.gemPurchase(cost, string.Format("ui_msg_refreshShop".local(), cost), () => {
                _btnPurchase.to(false);
                Game_SaveLoad.rwLootTimeRefreshShop += 1;
                resetShop(true);
            }, GA_itemType.randShop, "refreshShop", "ui_msgBox_title_shopRefresh");
        }
        /// <summary>
        /// Generates new stock for the highest level reached; banFree is true only for paid
        /// refreshes, not for the daily restock.
        /// </summary>
        void resetShop(bool banFree = false) {
            Vals.Inst.randShopSales(Game_SaveLoad.rwReachLevel, banFree);
            Game_ExFunc.closeAllDesc();
            refresh();
        }
        
        /// <summary>
        /// Same pricing as ui_btnRefreshShop, but with the skin cost table; the count is also
        /// clamped to at least 0.
        /// </summary>
        public void ui_btnRefreshSkinShop()
        {
            if (CommonCode.Ex.isLocked("btn"))
                return;
            
            
            int rLootTimeCount = Game_SaveLoad.rwLootSkinTimeRefreshShop;
            rLootTimeCount = Mathf.Max(0, rLootTimeCount);
            rLootTimeCount = Mathf.Min(rLootTimeCount, Vals_Skins.Inst._lootRefreshSkinShopCost.Length - 1);
            ObscuredInt cost = Vals_Skins.Inst._lootRefreshSkinShopCost[rLootTimeCount];
            Game_ExFunc.gemPurchase(cost, string.Format("ui_msg_refreshShop".local(), cost), () => {
                Game_SaveLoad.rwLootSkinTimeRefreshShop += 1;
                resetSkinShop(true);
            }, GA_itemType.randShop, "refreshShop", "ui_msgBox_title_shopRefresh");
            
            
        }
        
        /// <summary>
        /// Rerolls the skins, passing banFree on, and redraws.
        /// </summary>
        void resetSkinShop(bool banFree = false)
        {
            _uiSkin.resetSkin_Random(banFree);
            refresh();
        }


        /// <summary>
        /// Each of these Show methods closes every other description first, so only one panel is
        /// open at a time.
        /// </summary>
        public void ShowMonMineBooster()
        {
            hideAllDesc();
            _uiMonMineBooster.Show();
        }
        public void ShowCapsuletoysPackage(CompositeItemData[] items,string title, string iapId, Action onBuy)
        {
            hideAllDesc();
            _uiCapsuletoysPackageDesc.Show(items, title, iapId, onBuy);
        }

        public void ShowWheelDiscContestPackage(CompositeItemData[] items,int index, string iapId, Action onBuy)
        {
            hideAllDesc();
            _uiWheelDiscContestDesc.Show(items,index, iapId, onBuy);
        }
        public void ShowMineBooster() {
            hideAllDesc();
            _uiMineBooster.Show();
        }
        /// <summary>
        /// Shows the gift description that matches productId and hides the rest. When isFromBuy is
        /// true, the matching panel is shown only if it is already active in the hierarchy.
        /// </summary>
        public void showDesc(string productId, bool isFromBuy = false) { 
            hideAllDesc();
            
            foreach (var p in _giftDescList) {
                if (p.isIdMarch(productId)) {
                    if (!isFromBuy || p.gameObject.activeInHierarchy) {
                        p.gameObject.to(true);
                        p.checkAndShow();
                    }
                }
                else
                    p.gameObject.to(false);
            }
        }
        /// <summary>
        /// Closes every description panel the screen owns, including the limited-gift description
        /// panels.
        /// </summary>
        public void hideAllDesc() {
            Game_ExFunc.closeAllDesc();
            foreach (var p in _giftDescList)
                p.gameObject.to(false);
            _uiSkin.HideDesc();
            _otionalDesc.ui_btnClose();
            _keyPackDesc.close();
            _newcommerPackDesc.close();
            _runePackDesc.close();
            _enchantPackDesc.close();
            _uiMineBooster.Hide();
            _uiMonMineBooster.Hide();
            _uiCapsuletoysPackageDesc.Hide();
            _uiWheelDiscContestDesc.Hide();
        }

        /// <summary>
        /// Sets the ad reward callback and shows the configured gem amount as a whole number.
        /// </summary>
        public void initAdsGem() {
            _adsGem._onFinish = AdsGemAward;
            var adsGemInfo = SingletonConfig<SG_AdsConfig>.instance.GetRewardedAdConfig(eAdsRewardedIdType.gem);
            _textAdsGemCount.textSet(((int)adsGemInfo._value).ToString());
        }

        /// <summary>
        /// Adds the configured gems, saves, and redraws the balance when the fly effect ends.
        /// </summary>
        void AdsGemAward() {
            var adsGemInfo = SingletonConfig<SG_AdsConfig>.instance.GetRewardedAdConfig(eAdsRewardedIdType.gem);
            Game_SaveLoad.rwGem += (int)adsGemInfo._value;
            Game_SaveLoad.save();
            _fxFly.FxFlyEffect(_adsGem.transform as RectTransform, 5, () => {
                refresh();
                Ex.fmod_play("", Vals_Audio.Inst["onCollectGems"]);
            });
        }

        /// <summary>
        /// Scrolls the IAP list so the ad button is at the top: a button at y = -800 moves the
        /// content to y = 800.
        /// </summary>
        public void MoveAdsGem() {
            var pos = _viewIap.content.anchoredPosition;
            pos.y = -(_adsGem.transform as RectTransform).anchoredPosition.y;
            _viewIap.content.anchoredPosition = pos;
        }

        #region 装备礼包
        [SerializeField] Ui_Shop_EquipPack[] _equipPacks;
        [SerializeField] Ui_Shop_EquipPackDesc _equipPackDesc;

        /// <summary>
        /// Each pack decides itself whether it is shown; the equipment pack description starts
        /// hidden.
        /// </summary>
        public void initEquipPacks()
        {
            foreach (var pack in _equipPacks)
                pack.checkAndShow();
            _ghostPack.checkAndShow();
            _equipPackDesc.gameObject.SetActive(false);
        }

        /// <summary>
        /// The shine effects stay off while the description is open and come back in the callback
        /// from InitPackEquips, together with a refresh.
        /// </summary>
        public void showPackDesc(int id, string voucherId, eItemQuality itemQuality, int cost)
        {
           
            _equipPackDesc.gameObject.SetActive(true);
            foreach (var go in _shineEffects)
                go.to(false);
            _equipPackDesc.InitPackEquips(id, voucherId, itemQuality, cost, () =>
            {
                refresh();
                foreach (var go in _shineEffects)
                    go.to(true);
            });
        }

        /// <summary>
        /// Goes through common card levels in order and stops at the first one above the endless
        /// record. It counts the levels missing from the comma-separated "high" list, and only when
        /// that list is not empty. Example: levels 1, 2, 3, record 2, list "1" gives 1.
        /// </summary>
        private int SeasonCardToReceiveNum() { 
            int num = 0;
            var data = Vals.Inst.SeasonCard;
            int level = 0;
            string highGot = Game_SaveLoad.getSeasonCardVal<string>("high", 13, string.Empty);
            string commGot = Game_SaveLoad.getSeasonCardVal<string>("comm", 13, string.Empty);
            for (int i = 0; i < data.commonCard.Length; i++) {
                level = (int)data.commonCard[i]._level;
                if (level > Game_SaveLoad.rwEndlessRecordLevel) break;
                if (highGot.isNotNull()) {
                    if(highGot.Split(',').find(v=>v== level.ToString()).isNull())
                        num++;
                }
            }
            return num;
        }
        #endregion

        #region 新手限时礼包
        [SerializeField] Ui_Shop_GhostPack _ghostPack;
        [SerializeField] private GameObject _newCommerPackPfb;
        [SerializeField] private GameObject _keyPackPfb;
        [SerializeField] private GameObject _runePackPfb;
        [SerializeField] private GameObject _enchantPackPfb;
        [SerializeField] private RectTransform _viewContent;

        [SerializeField] UI_Shop_Packdesc_Key _keyPackDesc;
        [SerializeField] UI_Shop_Packdesc_Newcommer _newcommerPackDesc;
        [SerializeField] UI_Shop_Packdesc_Rune _runePackDesc;
        [SerializeField] UI_Shop_Packdesc_Enchant _enchantPackDesc;
        /// <summary>
        /// Collects valid limited packs, sorts them by their stored value from low to high, and
        /// creates one entry per matching config. Each entry is moved to sibling index 0, so the
        /// last one created, with the highest value, ends up on top.
        /// </summary>
        public void pushLimitGift()
        {
            var data = Vals.Inst._IAPCfgs;
            var limitedPackDatas = new List<KeyVal<long>>();
            // Returns when no limited pack data exists.
            if (Game_SaveLoad.getLimitedPackDatas() == null) return;
            foreach (DictionaryEntry entry in Game_SaveLoad.getLimitedPackDatas())
            {
                if (Game_SaveLoad.isLimitedPackValid(entry.Key.ToString()))
                {
                    limitedPackDatas.Add(new KeyVal<long>() { _key = entry.Key.ToString(), _val = (long)entry.Value });
                }
            }
            limitedPackDatas.Sort((a , b) => a._val.CompareTo(b._val));
            foreach (var entry in limitedPackDatas) 
            {   
                foreach (var pack in data._newPackCfg)
                {

                    if (entry._key == pack._mark)
                    {
                        // A newcomer pack with a role level item is shown only while the player's
                        // role level is below that level; a pack without one is always shown.
                        var tmpData = pack._items.find(val => val.rwType == Game_CompositeItem.eCompositeItem.roleLv);
                        if (tmpData == null || Game_SaveLoad.rwRoleLv < tmpData.num)
                        {
                            var item = Instantiate(_newCommerPackPfb, _viewContent).GetComponent<UI_Shop_LimitedGift>();
                            item.transform.SetSiblingIndex(0);
                            item.setNewCommerPack(pack);
                            item.setMark(pack._mark);
                            item._btnClickFunc = () => {
                                hideAllDesc();
                                _newcommerPackDesc.show(pack);
                            };
                            // Each break stops at the first config whose mark matches, so one
                            // entry is added per list at most.
                            break;
                        }
                    }
                }

                foreach (var pack in data._keyPackCfg)
                {

                    if (entry._key == pack._mark)
                    {
                        var item = Instantiate(_keyPackPfb, _viewContent).GetComponent<UI_Shop_LimitedGift>();
                        item.transform.SetSiblingIndex(0);
                        item.setKeyPack(pack);
                        item.setMark(pack._mark);
                        item._btnClickFunc = () => {
                            hideAllDesc();
                            _keyPackDesc.show(pack);
                        };
                        break;
                    }
                }

                foreach (var pack in data._runePackCfg)
                {

                    if (entry._key == pack._mark)
                    {
                        var item = Instantiate(_runePackPfb, _viewContent).GetComponent<UI_Shop_LimitedGift>();
                        item.transform.SetSiblingIndex(0);
                        item.setRunePack(pack);
                        item.setMark(pack._mark);
                        item._btnClickFunc = () => {
                            hideAllDesc();
                            _runePackDesc.show(pack);
                        };
                        break;
                    }
                }

                foreach (var pack in data._enchantPackCfg)
                {

                    if (entry._key == pack._mark)
                    {
                        var item = Instantiate(_enchantPackPfb, _viewContent).GetComponent<UI_Shop_LimitedGift>();
                        item.transform.SetSiblingIndex(0);
                        item.setEnchantPack(pack);
                        item.setMark(pack._mark);
                        item._btnClickFunc = () =>
                        {
                            hideAllDesc();
                            _enchantPackDesc.show(pack);
                        };
                        break;
                    }
                }

            }
        }

        /// <summary>
        /// Set the first time the gift tab opens, so pushLimitGift does not add the same entries
        /// again.
        /// </summary>
        private bool isPushLimitGift;
        #endregion

        #region 指引

        /// <summary>
        /// Waits 0.1 s before checkGuide, letting the tab state be set first.
        /// </summary>
        void OnEnable() {
            CommonCode.Ex.delayCallAbsLite(0.1f, checkGuide);
        }
        /// <summary>
        /// The shop guide runs only on tab 0 and only until "_guide_shop" is complete.
        /// </summary>
        void checkGuide() {
            if(_showTabIndex == 0) {
                if (Game_SaveLoad.isGuideComplete("_guide_shop"))
                    return;
                StartCoroutine(coGuideShop());
            }
        }
        
        /// <summary>
        /// The first step waits until the player taps the highlighted area, then marks the guide
        /// complete before showing the second step about the reset timer. The second step does not
        /// wait.
        /// </summary>
        IEnumerator coGuideShop() {
            if (_showTabIndex != 0)
                yield break;
            if(!_viewShop.gameObject.activeInHierarchy)
                yield break;
            // The highlighted area is centred slightly below the shop view and is 400 by 360
            // units.
            var pos = _viewShop.transform.position + Vector3.down * 0.02f;
            Vector3 size = new Vector3(400, 360);
            bool isOk = false;
            var g = new GuideInfos("ui_guide_msg_shop_desc");
            g.posType = GuidePos.RightCenter_Up;
            g.opArea = new[] { pos, size };
            g.onOpSucc = (eventData) => isOk = true;
            Ui_Guide.showGuide(g);
            while (!isOk)
                yield return null;
            Game_SaveLoad.setGuideComplete("_guide_shop");
            pos = _resetTimeLeft.transform.position;
            size = new Vector3(200, 60);
            g = new GuideInfos("ui_guide_msg_shop_resetTime");
            g.posType = GuidePos.RightDown;
            g.opArea = new[] { pos, size };
            Ui_Guide.showGuide(g);
        }
        #endregion
        
        /// <summary>
        /// Opens the gift tab, then adds up the heights of the active children that come before the
        /// first one whose name contains giftName. Heights 300 and 250 before the match give a
        /// content y of 550. If no name matches, the heights of all active children are added.
        /// </summary>
        public void JumGift(string giftName)
        {
            ui_showTab(4);
            
            
            var totalH = 0f;
            for (int i = 0; i < _viewGift.content.transform.childCount; i++)
            {
                var child = _viewGift.content.transform.GetChild(i);
                if (child.gameObject.activeInHierarchy)
                {
                    if (child.name.Contains(giftName))
                    {
                        break;
                    }
                    else
                    {
                        var tmpTrans = child.transform as RectTransform;
                        totalH += tmpTrans.sizeDelta.y;
                    }
                }
            }

            var tmpContent = _viewGift.content.transform as RectTransform;
            var pos = tmpContent.anchoredPosition;
            pos.y = totalH;
            tmpContent.anchoredPosition = pos;
            
        }
    }
}
