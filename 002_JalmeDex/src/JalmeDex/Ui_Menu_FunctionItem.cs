/*
 * Drives one menu button for a single eMenuFunctionType. Init stores the type and paints the icon,
 * lock state, corner marker and name onto the shared CustomUiState and texts. Update then repeats
 * the lock and marker refresh once per real-time second. Unlock checks come from Check and the
 * save data, and the corner marker comes from BattleUiEventManager's pending events for the type.
 * BtnShow is the click entry: a locked item shows a tip with its unlock level, otherwise it
 * dispatches to one Show method that opens the matching panel and usually hides or deactivates the
 * parent Ui_Menu.
 */
using CommonCode;
using DG.Tweening;
using Rewired;
using Season7;
using Shimmer;
using UnityEngine;
using UnityEngine.UI;

namespace JalmeDex
{
    public class Ui_Menu_FunctionItem : MonoBehaviour
    {
        /// <summary>
        /// Parent menu. Show methods either call HideMenu on it or deactivate its GameObject, and
        /// ShowHelp is forwarded to it.
        /// </summary>
        [SerializeField] Ui_Menu _root;
        [SerializeField] LangPack_Comp _textName;
        /// <summary>
        /// Receives every visual state id through separate Change calls: the enum name as icon, a
        /// lock/unlock/newUnlock id, and a corner marker id.
        /// </summary>
        [SerializeField] CustomUiState _uiState;
        /// <summary>
        /// Key binding label. RefreshName toggles this label's parent object, not the text itself,
        /// so the whole key badge shows or hides together.
        /// </summary>
        [SerializeField] Text _txt_keyCode;
        [SerializeField] Image _icon;
        /// <summary>
        /// Only touched under versionType.Steam, where Init sets it to an absolute 0.8 scale.
        /// </summary>
        [SerializeField] Transform _effRoot;
        eMenuFunctionType _functionType;
        public bool rIsUnlock => _isUnlock;
        bool _isUnlock;
        /// <summary>
        /// 0 means no marker, 1 a red dot and 2 an exclamation point, as set by
        /// RefreshLeftTopState. The value is left unchanged while the item is locked.
        /// </summary>
        int _leftTopState;
        /// <summary>
        /// Only recomputed while the item is unlocked, so a locked item keeps whatever value it
        /// last had.
        /// </summary>
        bool _isNewUnlock;
        public eMenuFunctionType rFunctionType => _functionType;
        /// <summary>
        /// Must run first, since every refresh reads _functionType. Under versionType.Steam the
        /// icon and name scales are multiplied by 0.8, not assigned, so a second Init on the same
        /// object would give 0.8 × 0.8 = 0.64. The icon and name also get fixed anchored positions
        /// there.
        /// </summary>
        public void Init(eMenuFunctionType type)
        {
            _functionType = type;
            RefreshIcon();
            RefreshState();
            RefreshLeftTopState();
            RefreshName();
            if (Vals.Inst._versionType._curVersion == versionType.Steam)
            {
                _icon.transform.localScale *= 0.8f;
                _icon.transform.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, 15);
                _textName.transform.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, -28);
                _textName.transform.localScale *= 0.8f;
                this._effRoot.localScale = Vector3.one * 0.8f;
            }
        }


        /// <summary>
        /// Picks one lock-state id per call, preferring a type-specific id when _uiState defines
        /// one and falling back to the generic id otherwise. For example, an unlocked, already seen
        /// forge uses "unlock_forge" if present, else "unlock"; a locked one uses "lock_forge" or
        /// "lock".
        /// </summary>
        public void RefreshState()
        {
            _isUnlock = CheckUnlockState();
            if (_isUnlock)
            {
                _isNewUnlock = CheckNewUnlock();

                var newUnlockKey = "newUnlock_" + rFunctionType.ToString();
                var unlockKey = "unlock_" + rFunctionType.ToString();
                if (_isNewUnlock)
                {
                    if (_uiState.hasId(newUnlockKey))
                    {
                        _uiState.Change(newUnlockKey);
                    }
                    else
                    {
                        _uiState.Change("newUnlock");
                    }
                }
                else
                {
                    if (_uiState.hasId(unlockKey))
                    {
                        _uiState.Change(unlockKey);
                    }
                    else
                    {
                        _uiState.Change("unlock");
                    }
                }
            }
            else
            {
                var lockKey = "lock_" + rFunctionType.ToString();
                if (_uiState.hasId(lockKey))
                {
                    _uiState.Change(lockKey);
                }
                else
                {
                    _uiState.Change("lock");
                }
            }
        }

        /// <summary>
        /// True only when the save holds the per-type new-unlock flag and, for types tied to a
        /// guide, that guide is not yet complete. seasonCard and legendPropForge rely on the flag
        /// alone, and any unlisted type returns false whatever the flag says. Example: magicBook
        /// with the flag set turns false once ShowMagicBook marks "_hint_unlockAgentia" complete.
        /// </summary>
        public bool CheckNewUnlock()
        {
            bool ret = Game_SaveLoad.GetFunctionNewUnlockState(_functionType.ToString());
            switch (_functionType)
            {
                case eMenuFunctionType.perks:
                    ret &= !Game_SaveLoad.isGuideComplete("_hint_unlockPerk", false);
                    break;
                case eMenuFunctionType.forge:
                    ret &= !Game_SaveLoad.isGuideComplete("_hint_unlockSmelt", false);
                    break;
                case eMenuFunctionType.magicBook:
                    ret &= !Game_SaveLoad.isGuideComplete("_hint_unlockAgentia", false);
                    break;
                case eMenuFunctionType.ghost:
                    ret &= !Game_SaveLoad.isGuideComplete("_hint_unlockGhost", false);
                    break;
                case eMenuFunctionType.s7:
                    // s7 reads its guide state from S7Data instead of Game_SaveLoad.
                    ret &= !S7Data.Data.self.isGuideComplete("enter");
                    break;
                case eMenuFunctionType.wareHouse:
                    ret &= !Game_SaveLoad.isGuideComplete("_hint_unlockWareHouse", false);
                    break;
                case eMenuFunctionType.seasonCard:
                    break;
                case eMenuFunctionType.legendPropForge:
                    break;
                default:
                    return false;

            }

            return ret;
        }

        public void RefreshIcon()
        {
            // The icon state id is the enum name itself, e.g. "shop" for eMenuFunctionType.shop.
            _uiState.Change(_functionType.ToString());
        }

        /// <summary>
        /// Maps pending menu events to a corner marker, and an exclamationPoint anywhere in the
        /// list wins over the red dot. No events gives 0 and "noneState". A list without
        /// exclamationPoint gives 1 and "redDot". Any list containing one gives 2 and
        /// "exclamationPoint". While locked the marker is cleared, but _leftTopState keeps its
        /// previous number.
        /// </summary>
        public void RefreshLeftTopState()
        {
            if (_isUnlock)
            {
                var states = BattleUiEventManager.Inst.FindMenuState(_functionType);
                if (states.Length == 0)
                {
                    _leftTopState = 0;
                    _uiState.Change("noneState");
                    return;
                }
                else
                {
                    // Stays true unless an exclamationPoint is found, and the loop stops at the
                    // first one.
                    bool isHasMarking_1 = true;

                    foreach (var one in states)
                    {
                        if (one == BattleUiEventManager.eMenuEventState.exclamationPoint)
                        {
                            isHasMarking_1 = false;
                            break;
                        }
                    }

                    _leftTopState = isHasMarking_1 ? 1 : 2;

                    if (isHasMarking_1)
                    {
                        _leftTopState = 1;
                        _uiState.Change("redDot");
                    }
                    else
                    {
                        _leftTopState = 2;
                        _uiState.Change("exclamationPoint");
                    }
                }
            }
            else
            {
                _uiState.Change("noneState");
            }
        }

        /// <summary>
        /// Unlock gate per type: many types are always open, the rest defer to Check, and types not
        /// listed are locked. GetUnlockLevel and CheckNewUnlock switch over the same enum and are
        /// read alongside this one.
        /// </summary>
        public bool CheckUnlockState()
        {
            switch (_functionType)
            {
                case eMenuFunctionType.bdRecommendation:
                    return Check.isBDRecommendationUnlocked();
                case eMenuFunctionType.packBack:
                    return true;
                case eMenuFunctionType.skin:
                    return true;
                case eMenuFunctionType.perks:
                    return Check.isPerkUnlocked();
                case eMenuFunctionType.forge:
                    return Check.isSmeltUnlocked();
                case eMenuFunctionType.magicBook:
                    return Check.isAgentiaUnlocked();
                case eMenuFunctionType.ghost:
                    return Check.isGhostUnlocked();
                case eMenuFunctionType.gameMode:
                    return true;
                case eMenuFunctionType.s7:
                    return Check.isS7Unlocked();
                case eMenuFunctionType.handBook:
                    return true;
                case eMenuFunctionType.task:
                    return true;
                case eMenuFunctionType.season:
                    return true;
                case eMenuFunctionType.shop:
                    return true;
                case eMenuFunctionType.gameActivity:
                    return true;
                case eMenuFunctionType.help:
                    return true;
                case eMenuFunctionType.seasonCard:
                    return Check.isNewSeasonCardUnlocked();
                case eMenuFunctionType.wareHouse:
                    return Check.isWareHouseUnlocked();
                case eMenuFunctionType.legendPropForge:
                    return Check.isLegendPropForgeUnlock();
                default:
                    return false;
            }
        }

        /// <summary>
        /// Clear count shown in the lock tip, read from Vals.Inst._exVals and truncated to int.
        /// Types without an entry give 0, including always-open ones and legendPropForge. BtnShow
        /// gives legendPropForge its own message with no level.
        /// </summary>
        public int GetUnlockLevel()
        {
            switch (_functionType)
            {
                case eMenuFunctionType.perks:
                    return (int)Vals.Inst._exVals._unlockPerkOnClear;
                case eMenuFunctionType.forge:
                    return (int)Vals.Inst._exVals._unlockSmeltOnClear;
                case eMenuFunctionType.magicBook:
                    return (int)Vals.Inst._exVals._unlockAgentiaOnClear;
                case eMenuFunctionType.ghost:
                    return (int)Vals.Inst._exVals._unlockGhostOnClear;
                case eMenuFunctionType.s7:
                    return (int)Vals.Inst._exVals._unlockS7OnClear;
                case eMenuFunctionType.wareHouse:
                    return (int)Vals.Inst._exVals._unlockWarehouseClear;
                case eMenuFunctionType.seasonCard:
                    return (int)Vals.Inst._exVals._unlockSeasonCardClear;
                case eMenuFunctionType.bdRecommendation:
                    return (int)Vals.Inst._exVals._unlockBDRecommendationOnClear;
                default:
                    return 0;
            }
        }

        /// <summary>
        /// The name uses localization key ui_functionName_{type}. The key badge shows only when
        /// Vals_Version reports versionType.Steam and Rewired has an element map for the type's
        /// input action in the "Menu" category. In that case the badge displays that element's
        /// identifier name; otherwise the badge's parent object is hidden. Init reads the version
        /// from Vals instead.
        /// </summary>
        public void RefreshName()
        {
            _textName.reSetText($"ui_functionName_{_functionType}");
            Transform trans = _txt_keyCode.transform.parent;
            if (Vals_Version.Inst._versionType._curVersion == versionType.Steam)
            {
                EInputAction action = UIOpenHelper.FuncTypeToInputAction(_functionType);
                ActionElementMap map = Shimmer.Singleton<PlayerInput>.I.Q(action).GetActionElementMap("Menu");
                if (map == null)
                {
                    trans.gameObject.SetActive(false);
                }
                else
                {
                    trans.gameObject.SetActive(true);
                    _txt_keyCode.text = map.elementIdentifierName;
                }
            }
            else
            {
                trans.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Click handler, in this order: lock check, then the s7/gameMode gate, then dispatch, so a
        /// locked item never reaches the gate. The generic lock tip passes the localized function
        /// name and GetUnlockLevel as format arguments 0 and 1. A type missing from the switch does
        /// nothing when unlocked.
        /// </summary>
        public void BtnShow()
        {
            if (_isUnlock == false)
            {
                if (_functionType == eMenuFunctionType.legendPropForge)
                {
                    Ex.showTip(CommonCode.Ex.local("hint_menu_functionLock_legendPropForge"), Color.red, true, false, default);
                }
                else
                {
                    Ex.showTip(string.Format(CommonCode.Ex.local("hint_menu_functionLock"),
                        CommonCode.Ex.local(string.Format("ui_functionName_{0}", _functionType)), GetUnlockLevel()),
                        Color.red, true, false, default);
                }
                return;
            }

            // Only these two types are refused while Check.isCanEnterOtherGameplay is false.
            if (_functionType == eMenuFunctionType.s7 || _functionType == eMenuFunctionType.gameMode)
            {
                if (Check.isCanEnterOtherGameplay() == false)
                {
                    Ex.showTip(CommonCode.Ex.local("hint_InSpecialNotEnter"), Color.red, true, false, default);
                    return;
                }
            }
            switch (_functionType)
            {
                case eMenuFunctionType.bdRecommendation:
                    ShowBDRecommendation();
                    break;
                case eMenuFunctionType.packBack:
                    ShowPackBack();
                    break;
                case eMenuFunctionType.skin:
                    ShowSkin();
                    break;
                case eMenuFunctionType.perks:
                    ShowPerks();
                    break;
                case eMenuFunctionType.forge:
                    ShowForge();
                    break;
                case eMenuFunctionType.magicBook:
                    ShowMagicBook();
                    break;
                case eMenuFunctionType.ghost:
                    ShowGhost();
                    break;
                case eMenuFunctionType.gameMode:
                    ShowGameMode();
                    break;
                case eMenuFunctionType.s7:
                    ShowS7();
                    break;
                case eMenuFunctionType.handBook:
                    ShowHandBook();
                    break;
                case eMenuFunctionType.task:
                    ShowTask();
                    break;
                case eMenuFunctionType.season:
                    ShowSeason();
                    break;
                case eMenuFunctionType.shop:
                    ShowShop();
                    break;
                case eMenuFunctionType.gameActivity:
                    ShowGameActivity();
                    break;
                case eMenuFunctionType.help:
                    ShowHelp();
                    break;
                case eMenuFunctionType.wareHouse:
                    ShowWarehouse();
                    break;
                case eMenuFunctionType.seasonCard:
                    ShowSeasonCard();
                    break;
                case eMenuFunctionType.legendPropForge:
                    ShowLegendPropForge();
                    break;
            }
        }

        private void ShowBDRecommendation()
        {
            // The panel is created and ShowList is called with an empty string; the menu stays
            // open.
            GameObject ui = CommonCode.Glb.glbInst(Vals.Inst._ui_refs._uiBDRecommendation.loaded);
            Ui_BDRecommendation component = ui.GetComponent<Ui_BDRecommendation>();
            component.ShowList("");
        }

        private void ShowPackBack()
        {
            // Packback, warehouse, perks, forge, magicBook and ghost share this guard: while
            // Check.isCantOpenBackpack is true, a tip is shown and nothing opens.
            if (Check.isCantOpenBackpack())
            {
                Ex.showTip(CommonCode.Ex.local("hint_saCantBackpack"), Color.red, true, false, default);
                return;
            }
            // The equipment upgrade check runs before the menu hides and the equip panel is
            // created.
            Game_ExFunc.checkEquipUpgrade();
            this._root.HideMenu();
            CommonCode.Glb.glbInst(Vals.Inst._ui_refs._uiEquipChange.loaded);
        }

        private void ShowSkin()
        {
            // No backpack guard here. The skin panel is created before the upgrade check and the
            // menu hide.
            CommonCode.Glb.glbInst(Vals_Skins.Inst._uiSkinChange.loaded);
            Game_ExFunc.checkEquipUpgrade();
            this._root.HideMenu();
        }

        //临时仓库
        private void ShowWarehouse()
        {
            if (Check.isCantOpenBackpack())
            {
                Ex.showTip(CommonCode.Ex.local("hint_saCantBackpack"), Color.red, true, false, default);
                return;
            }

            Game_ExFunc.checkEquipUpgrade();

            // The top bar object is activated before its warehouse handler is invoked, the same
            // order perks, forge and ghost use.
            Ui_TopNavBar.Inst.gameObject.SetActive(true);
            Ui_TopNavBar.Inst.ui_btnWarehouse();
            this._root.HideMenu();
        }
        private void ShowSeasonCard()
        {
            // Opens without hiding the menu, as does the legendary prop forge below.
            CommonCode.Glb.glbInst(SingletonConfig<SeasonCardConfig>.instance._ui.loaded);
        }

        private void ShowLegendPropForge()
        {
            CommonCode.Glb.glbInst(Vals_LegendProp.Inst._uiLegendPropForge.loaded);
        }

        private void ShowPerks()
        {
            if (Check.isCantOpenBackpack())
            {
                Ex.showTip(CommonCode.Ex.local("hint_saCantBackpack"), Color.red, true, false, default);
                return;
            }

            Game_ExFunc.checkEquipUpgrade();


            Ui_TopNavBar.Inst.gameObject.SetActive(true);
            Ui_TopNavBar.Inst.ui_btnPerk();
            this._root.HideMenu();

        }

        private void ShowForge()
        {
            if (Check.isCantOpenBackpack())
            {
                Ex.showTip(CommonCode.Ex.local("hint_saCantBackpack"), Color.red, true, false, default);
                return;
            }
            // Unlike perks, warehouse and packBack, forge runs no equipment upgrade check before
            // opening.
            Ui_TopNavBar.Inst.gameObject.SetActive(true);
            Ui_TopNavBar.Inst.ui_btnForge();
            this._root.HideMenu();
        }

        private void ShowMagicBook()
        {
            if (Check.isCantOpenBackpack())
            {
                Ex.showTip(CommonCode.Ex.local("hint_saCantBackpack"), Color.red, true, false, default);
                return;
            }

            // Completing this guide makes CheckNewUnlock false for magicBook, so the new-unlock
            // state clears at the next RefreshState, which Update triggers within about a second.
            if (Game_SaveLoad.isGuideComplete("_hint_unlockAgentia", false) == false)
            {
                Game_SaveLoad.setGuideComplete("_hint_unlockAgentia");
            }

            // When getGlbInst returns null, the book is created inside the screen-lock callback,
            // and the lock is released there. Otherwise it is shown at once.
            if (CommonCode.Glb.getGlbInst(Vals.Inst._ui_refs._uiMagicBook.loaded) == null)
            {
                Game_GlbFunc.screenLock("ui_loading", true, eScreenLock.msgBlink, "uiFx_arenaLoading", () =>
                {
                    CommonCode.Glb.glbInst(Vals.Inst._ui_refs._uiMagicBook.loaded).to(true);
                    Game_GlbFunc.screenLock("ui_loading", false, eScreenLock.msgBlink, "", null);
                });
            }
            else
            {
                CommonCode.Glb.glbInst(Vals.Inst._ui_refs._uiMagicBook.loaded).to(true);
            }
            // The menu object is deactivated instead of HideMenu, and this happens immediately,
            // before the loading callback may have run.
            this._root.gameObject.SetActive(false);

        }

        private void ShowGhost()
        {
            if (Check.isCantOpenBackpack())
            {
                Ex.showTip(CommonCode.Ex.local("hint_saCantBackpack"), Color.red, true, false, default);
                return;
            }

            Ui_TopNavBar.Inst.gameObject.SetActive(true);
            Ui_TopNavBar.Inst.ui_btnGhost();
            this._root.HideMenu();
        }

        private void ShowGameMode()
        {
            // Deactivates the menu object directly rather than calling HideMenu, as ShowMagicBook
            // and ShowS7 also do.
            CommonCode.Glb.glbInst(Vals.Inst._ui_refs._uiGameMode.loaded).gameObject.SetActive(true);
            this._root.gameObject.SetActive(false);
        }

        void ShowS7()
        {
            Season7.S7Canvas.instance.Show();
            this._root.gameObject.SetActive(false);
        }

        private void ShowHandBook()
        {
            CommonCode.Glb.glbInst(Vals.Inst._ui_refs._uiHandbook.loaded);
            // The handbook is created first, then opened on its Main page; the menu stays open.
            Glb<Ui_HandBook>.Inst.showHandnook(HandbookType.Main);
        }

        private void ShowTask()
        {
            CommonCode.Glb.glbInst(Vals.Inst._ui_refs._uiTask.loaded);
        }

        private void ShowSeason()
        {
            CommonCode.Glb.glbInst(Vals_Season.Inst._uiSeasonView.loaded);
        }

        private void ShowShop()
        {
            var ui = CommonCode.Glb.glbInst(Vals.Inst._ui_refs._uiShop.loaded);
            // DontRequireReceiver means no error is raised if nothing on the shop object handles
            // changeTab. Both statistics events are sent on every open.
            ui.SendMessage("changeTab", 1, SendMessageOptions.DontRequireReceiver);
            Game_ExFunc.sendYbEventStatistics("custom", "shop");
            Game_ExFunc.sendYbEventStatistics("custom", "event_1");
            this._root.HideMenu();
        }

        private void ShowGameActivity()
        {
            CommonCode.Glb.glbInst(Vals.Inst._ui_refs._uiGameActivity.loaded);
            this._root.HideMenu();
        }

        private void ShowHelp()
        {
            this._root.ShowHelp();
        }

        float timeStamp = 0.0f; // 动态菜单事件时间间隔计时戳
        /// <summary>
        /// Refreshes the lock state and corner marker once per real second. It uses
        /// unscaledDeltaTime, so it keeps ticking while Time.timeScale is 0. Because timeStamp
        /// starts at 0, the first frame refreshes at once. After that it is reset to 1.0, so at 60
        /// fps the next refresh comes about 60 frames later.
        /// </summary>
        private void Update()
        {
            this.timeStamp -= Time.unscaledDeltaTime;
            if (this.timeStamp < 0.0f)
            {
                RefreshState();
                RefreshLeftTopState();

                this.timeStamp = 1.0f;
            }
        }
    }
}
