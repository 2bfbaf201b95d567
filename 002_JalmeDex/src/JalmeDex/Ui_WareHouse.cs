/*
 * Warehouse screen that moves item stacks between the backpack and paged warehouse storage for one
 * item group at a time. OnEnable registers the screen as the global instance, refreshes it, and
 * subscribes to WarehouseSave add, remove and count events, so the slot manager and capacity text
 * follow save changes. OnDisable removes those handlers and clears the search. Init ties the
 * screen to the backpack's group changes. Group and page changes reset state, then call
 * RefreshPage before RefreshGroup. Transfers update Game_SaveLoad and WarehouseSave, save at once,
 * and refresh the backpack, while new pages cost gems after a confirmation box.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using CodeStage.AntiCheat.ObscuredTypes;
using CommonCode;
using DG.Tweening;
using FENNERA;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace JalmeDex
{
    public class Ui_WareHouse : Ui_Generic_ex, IUi_topNavBarTab, IDropHandler
    {
        /// <summary>
        /// Page selector, rebuilt by RefreshPage with PageSelectEvent and PageAddEvent as its
        /// callbacks.
        /// </summary>
        [SerializeField]
        private Ui_PageGroup _pageGroup;
        
        [SerializeField]
        private Ui_WareHouse_SlotMrg _slotMrg;
        
        [SerializeField]
        private InputField _searchInput;
        
        [SerializeField]
        private Text _textCapacity;
        
        /// <summary>
        /// Index 0 colours the capacity text while space remains and index 1 when the page is full,
        /// so at least two entries are needed.
        /// </summary>
        [SerializeField]
        private Color[] _textItemNumColor;
        
        /// <summary>
        /// Switched to "showItems" or "hideItems" depending on whether any slot is left visible
        /// after filtering.
        /// </summary>
        [SerializeField]
        private CustomUiState _uiState;
        
        /// <summary>
        /// Shows "open" or "notOpened" to mirror _isQuickAccess.
        /// </summary>
        [SerializeField]
        private CustomUiState _quickAccessBtnState;

        /// <summary>
        /// Group whose warehouse pages are shown. It defaults to Equip in Init unless a backpack
        /// instance supplies its current group.
        /// </summary>
        protected ItemGroup _itemGroup;
        
        /// <summary>
        /// Page index inside the current group. RefreshPage clamps it to no more than the unlocked
        /// page count, and group changes reset it to 0.
        /// </summary>
        protected int _curPage;
        
        protected bool _isQuickAccess;

        /// <summary>
        /// Set once Init has run, so the backpack subscription and setup are not repeated by later
        /// Refresh calls.
        /// </summary>
        protected bool _isInit;

        /// <summary>
        /// Filter text last applied to the slot manager, kept so it can be cleared before a
        /// different filter is applied.
        /// </summary>
        protected string _lastInputMsg = "";

        public bool rQuickAccess
        {
            get
            {
                return this._isQuickAccess;
            }
        }

        public Ui_WareHouse_SlotMrg rSlotMrg
        {
            get
            {
                return this._slotMrg;
            }
        }

        /// <summary>
        /// Interrupt handler is set to ui_destroy, so an outside interruption tears this screen
        /// down. Refresh runs before the save events are subscribed.
        /// </summary>
        private void OnEnable()
        {
            Ui_Generic._opOnInterrupt = this.ui_destroy;
            Glb<Ui_WareHouse>.Inst = this;
            this.Refresh();
            WarehouseSave.instance.onAddItemEvent += this.OnAddWareHouseSlot;
            WarehouseSave.instance.onRemoveItemEvent += this.OnRemoveWareHouseSlot;
            WarehouseSave.instance.onRefreshItemNumEvent += this.OnRefreshNumWareHouseSlot;
        }

        private void OnDisable()
        {
            Glb<Ui_WareHouse>.Inst = null;
            // Blanking the text and then calling ui_searchInputEnd removes the last applied name
            // filter from the slot manager.
            this._searchInput.text = "";
            this.ui_searchInputEnd();
            WarehouseSave.instance.onAddItemEvent -= this.OnAddWareHouseSlot;
            WarehouseSave.instance.onRemoveItemEvent -= this.OnRemoveWareHouseSlot;
            WarehouseSave.instance.onRefreshItemNumEvent -= this.OnRefreshNumWareHouseSlot;
        }

        protected override void onInit()
        {
            base.onInit();
            this.Init();
            this.checkGuide();
        }

        /// <summary>
        /// Full teardown: it unhooks the backpack, calls Recycle on the slot, config and save
        /// singletons, and hides the backpack. It then restores time scale, bgm volume and DOTween
        /// speed, clears the loot time flag, shows and updates the battle UI, and hides the top
        /// bar.
        /// </summary>
        public override void ui_destroy()
        {
            if (Glb<Ui_Backpack>.hasInst)
            {
                Glb<Ui_Backpack>.Inst.onGroupChange -= this.GroupChange;
            }
            Ui_WareHouse_Slot.Recycle();
            WarehouseConfig.Recycle();
            WarehouseSave.Recycle();
            if (Glb<Ui_Backpack>.hasInst)
            {
                Glb<Ui_Backpack>.Inst.gameObject.to(false);
            }
            base.ui_destroy();
            GC.Collect();
            Game_ExFunc.timeScaleSet(1f);
            Ex.fmod_volume("bgm", 1f);
            DOTween.timeScale = 1f;
            Game_GlbRtData._gStopLootTimeCost = false;
            if (Glb<Ui_Battle>.hasInst)
            {
                Glb<Ui_Battle>.Inst.gameObject.to(true);
                Glb<Ui_Battle>.Inst.slowUpdate();
            }
            Game_ExFunc.closeAllDesc();
            Ui_TopNavBar.Inst.gameObject.to(false);
        }

        /// <summary>
        /// Order matters: RefreshPage clamps _curPage before RefreshGroup uses it to fill slots and
        /// compute capacity.
        /// </summary>
        public void Refresh()
        {
            if (!this._isInit)
            {
                this.Init();
            }
            this.RefreshPage();
            this.RefreshGroup();
            this.RefreshQuickAccessState();
        }

        public void Init()
        {
            if (this._isInit)
            {
                return;
            }
            this._itemGroup = ItemGroup.Equip;
            if (Glb<Ui_Backpack>.hasInst)
            {
                this._itemGroup = Glb<Ui_Backpack>.Inst.rCurGroup;
                // Removing the handler before adding it keeps a single subscription even if the
                // backpack already had one.
                Glb<Ui_Backpack>.Inst.onGroupChange -= this.GroupChange;
                Glb<Ui_Backpack>.Inst.onGroupChange += this.GroupChange;
                Game_ExFunc.rwStayUi = "warehouse";
                Glb<Ui_Backpack>.Inst.gameObject.SetActive(true);
                Glb<Ui_Backpack>.Inst.showPage(2147483647, false, true, null, null, null, null, true, ItemGroup.Equip);
            }
            this._isInit = true;
        }

        /// <summary>
        /// The same group is ignored. The stored group only changes while a backpack exists, and
        /// the page resets to 0 so the new group starts at its first page.
        /// </summary>
        protected void GroupChange(ItemGroup itemGroup)
        {
            if (itemGroup == this._itemGroup)
            {
                return;
            }
            if (Glb<Ui_Backpack>.hasInst)
            {
                this._itemGroup = itemGroup;
            }
            Game_ExFunc.closeAllDesc();
            this._curPage = 0;
            this.RefreshPage();
            this.RefreshGroup();
        }

        /// <summary>
        /// Slots are rebuilt first, and clearing the search afterwards may still switch the state
        /// to "hideItems" if no slot shows.
        /// </summary>
        protected void RefreshGroup()
        {
            this._uiState.Change("showItems");
            this._slotMrg.RefreshAll(this._itemGroup, this._curPage);
            this._searchInput.text = "";
            this.ui_searchInputEnd();
            this.RefreshCapacityText();
        }

        /// <summary>
        /// Example: with a group count of 60 and 45 items, colour 0 is used with the blink tween
        /// off. With 60 items, colour 1 is used and TweenAlpha_uGui is enabled. Alpha is reset to 1
        /// in both cases.
        /// </summary>
        protected void RefreshCapacityText()
        {
            WarehouseGroupInfo groupInfo = SingletonConfig<WarehouseConfig>.instance.GetGroupInfo(this._itemGroup);
            string[] items = WarehouseSave.instance.GetItems(this._itemGroup, this._curPage);
            this._textCapacity.textSet(string.Format(CommonCode.Ex.local("ui_backPack_capacity"), items.Length, groupInfo._count), null);
            this._textCapacity.MyBestFit();
            if (groupInfo._count > items.Length)
            {
                this._textCapacity.color = this._textItemNumColor[0];
                this._textCapacity.GetComponent<TweenAlpha_uGui>().enabled = false;
                this._textCapacity.GetComponent<CanvasGroup>().alpha = 1f;
                return;
            }
            this._textCapacity.color = this._textItemNumColor[1];
            this._textCapacity.GetComponent<TweenAlpha_uGui>().enabled = true;
            this._textCapacity.GetComponent<CanvasGroup>().alpha = 1f;
        }

        /// <summary>
        /// The three save-event handlers update only the affected slot and then recompute the
        /// capacity text.
        /// </summary>
        protected void OnAddWareHouseSlot(WarehouseSaveItemInfo itemInfo)
        {
            this._slotMrg.RefreshAddSlot(itemInfo);
            this.RefreshCapacityText();
        }

        protected void OnRemoveWareHouseSlot(WarehouseSaveItemInfo itemInfo)
        {
            this._slotMrg.RefreshRemoveSlot(itemInfo);
            this.RefreshCapacityText();
        }

        protected void OnRefreshNumWareHouseSlot(WarehouseSaveItemInfo itemInfo)
        {
            this._slotMrg.RefreshSlotNum(itemInfo);
            this.RefreshCapacityText();
        }

        /// <summary>
        /// Moves the whole backpack stack of an item into the current warehouse page. It ignores
        /// items of another group, shows a tip when the page is full, and does nothing if the
        /// backpack count is zero.
        /// </summary>
        public void BackpackToWareHouseSlot(string itemStr)
        {
            if (this.GetItemGroup(itemStr) != this._itemGroup)
            {
                return;
            }
            if (WarehouseSave.instance.IsWareHouseFull(this._itemGroup, this._curPage))
            {
                Ex.showTip(CommonCode.Ex.local("tip_wareHouseIsFull"), Color.red, true, false, default(Color));
                return;
            }
            int itemNum = Game_SaveLoad.getItemNum(itemStr, this._itemGroup);
            if (itemNum <= 0)
            {
                return;
            }
            // A negative count removes the stack from the backpack before the same count is added
            // to the warehouse, and the save is written straight away.
            Game_SaveLoad.addItem(itemStr, -itemNum, true, false, this._itemGroup);
            WarehouseSave.instance.AddItem(this._itemGroup, this._curPage, itemStr, itemNum);
            WarehouseSave.instance.Save();
            if (Glb<Ui_Backpack>.hasInst)
            {
                Glb<Ui_Backpack>.Inst.refresh(true);
            }
            // An analytics bucket label is built from the page's item count. 45 items gives bucket
            // 0 and "Equip_0-60". 130 items gives 130/60 = 2, which drops to 1 because of the
            // remainder 10, so the label is "_61-120".
            WarehouseSaveItemInfo[] itemsInfo = WarehouseSave.instance.GetItemsInfo(this._itemGroup, this._curPage);
            int bucket = itemsInfo.Length / 60;
            if (bucket > 0 && itemsInfo.Length % 60 > 0)
            {
                bucket--;
            }
            int bucketStart = bucket * 60;
            if (bucketStart != 0)
            {
                bucketStart++;
            }
            int bucketEnd = (bucket + 1) * 60;
            Game_ExFunc.sendGa("Warehouse", new string[]
            {
                "putNum",
                string.Format("{0}_{1}-{2}", this._itemGroup.ToString(), bucketStart, bucketEnd)
            });
        }

        /// <summary>
        /// Reverse transfer. The backpack-full check uses the item's own group, while the warehouse
        /// lookup uses the current group and page. The full stored count moves back, and a missing
        /// entry or a count of zero stops the transfer.
        /// </summary>
        public void WareHouseToBackpackSlot(string itemStr)
        {
            if (Bp_dataHelper.IsBackPackFull(this.GetItemGroup(itemStr), false))
            {
                Ex.showTip(CommonCode.Ex.local("tip_backpackIsFull_unableOperate"), Color.red, true, false, default(Color));
                return;
            }
            WarehouseSaveItemInfo itemInfo = WarehouseSave.instance.GetItemInfo(this._itemGroup, this._curPage, itemStr);
            if (itemInfo == null || itemInfo._num <= 0)
            {
                return;
            }
            Game_SaveLoad.addItem(itemStr, itemInfo._num, true, false, ItemGroup.None);
            WarehouseSave.instance.AddItem(this._itemGroup, this._curPage, itemStr, -itemInfo._num);
            WarehouseSave.instance.Save();
            if (Glb<Ui_Backpack>.hasInst)
            {
                Glb<Ui_Backpack>.Inst.refresh(true);
            }
        }

        /// <summary>
        /// The first element of the parsed item data picks the prefab. Equip, rune, smelt and
        /// enchant types map to their groups. Any other type, or a missing prefab, gives Other.
        /// </summary>
        public ItemGroup GetItemGroup(string itemStr)
        {
            Game_Item pfb = Game_Item.getPfb(itemStr.toItemData()[0]);
            ItemGroup result = ItemGroup.Other;
            if (pfb != null)
            {
                switch (pfb.rType)
                {
                    case eItemType.equip:
                        result = ItemGroup.Equip;
                        break;
                    case eItemType.rune:
                        result = ItemGroup.Rune;
                        break;
                    case eItemType.smelt:
                        result = ItemGroup.Smelt;
                        break;
                    case eItemType.enchant:
                        result = ItemGroup.Enchant;
                        break;
                }
            }
            return result;
        }

        protected void RefreshQuickAccessState()
        {
            this._quickAccessBtnState.Change(this._isQuickAccess ? "open" : "notOpened");
        }

        /// <summary>
        /// Only flips the flag and the button look, and the flag is exposed through rQuickAccess.
        /// </summary>
        public void BtnQuickAccess()
        {
            this._isQuickAccess = !this._isQuickAccess;
            this.RefreshQuickAccessState();
        }

        /// <summary>
        /// Unlocked pages are capped by the config maximum. Example: with a maximum of 5, 3 saved
        /// pages and _curPage 4, dataPageNumber is 3 and _curPage becomes 3.
        /// </summary>
        public void RefreshPage()
        {
            int groupPageMaxCount = SingletonConfig<WarehouseConfig>.instance.GetGroupPageMaxCount(this._itemGroup);
            int dataPageNumber = Math.Min(WarehouseSave.instance.GetPageNum(this._itemGroup), groupPageMaxCount);
            this._curPage = Math.Min(dataPageNumber, this._curPage);
            this._pageGroup.Init(new Action<int>(this.PageSelectEvent), new Action(this.PageAddEvent), this._curPage, dataPageNumber, groupPageMaxCount);
        }

        /// <summary>
        /// Closes open descriptions and then re-clamps the page before rebuilding slots.
        /// </summary>
        protected void PageSelectEvent(int page)
        {
            this._curPage = page;
            Game_ExFunc.closeAllDesc();
            this.RefreshPage();
            this.RefreshGroup();
        }

        /// <summary>
        /// Unlocks one more page for the current group after a gem confirmation. It returns
        /// silently once the configured maximum is reached.
        /// </summary>
        protected void PageAddEvent()
        {
            // The group is captured now, so the confirmation callback charges and unlocks the
            // group that was shown when the request was made.
            ItemGroup curGroup = this._itemGroup;
            int groupPageMaxCount = SingletonConfig<WarehouseConfig>.instance.GetGroupPageMaxCount(curGroup);
            if (WarehouseSave.instance.GetPageNum(curGroup) >= groupPageMaxCount)
            {
                return;
            }
            ObscuredInt cost = SingletonConfig<WarehouseConfig>.instance.GetGroupUnlockCost(curGroup);
            string format = string.Format(CommonCode.Ex.local("ui_msgBox_msg_wareHousePackConfirmGem"), cost);
            Game_ExFunc.popMsgBox("ui_msgBox_title_wareHousePackEx", format, "ok", false, delegate
            {
                // When gems are too few, a second box runs the interrupt handler (ui_destroy, set
                // in OnEnable) and opens the battle shop tab 1.
                if ((int)cost > Game_SaveLoad.rwGem)
                {
                    Game_ExFunc.popMsgBox("ui_msgBox_title_wareHousePackEx", "ui_msgBox_msg_lackGem", "ok", false, delegate()
                    {
                        if (Ui_Generic._opOnInterrupt != null)
                        {
                            Ui_Generic._opOnInterrupt();
                        }
                        Glb<Ui_Battle>.Inst.ui_btnShop(1);
                    }, null, 0, default(TextAnchor), 1, null, true);
                    return;
                }
                // Gems are deducted and shown, the page count is raised and saved, and the view
                // advances one page before analytics and a full Refresh.
                Game_SaveLoad.rwGem -= (int)cost;
                Ui_TopNavBar.Inst.showGemGold(-1, -1);
                WarehouseSave.instance.AddPageNum(curGroup, 1);
                WarehouseSave.instance.Save();
                this._curPage++;
                Game_ExFunc.sendGaSourceEvt(GA_source.gems, GAResourceFlowType.Sink, (int)cost, GA_itemType.unknown, "wareHouse_unlockPage_" + curGroup.ToString());
                this.Refresh();
            }, null, 0, default(TextAnchor), 1, null, true);
        }

        public void cancelSelect()
        {
            this._slotMrg.cancelSelect();
        }

        /// <summary>
        /// With empty text, the previous filter is cleared and "showItems" is set only if some slot
        /// is visible; otherwise the state is left as it was. With text, a different previous
        /// filter is cleared first, the new one is applied, and items are hidden when nothing
        /// matches.
        /// </summary>
        public void ui_searchInputEnd()
        {
            if (CommonCode.Ex.isNull(this._searchInput.text))
            {
                if (CommonCode.Ex.isNotNull(this._lastInputMsg))
                {
                    this._slotMrg.ClearFilterItemsName(this._lastInputMsg);
                }
                if (!this._slotMrg.ZeroSlotShow())
                {
                    this._uiState.Change("showItems");
                    return;
                }
            }
            else
            {
                if (this._searchInput.text != this._lastInputMsg)
                {
                    this._slotMrg.ClearFilterItemsName(this._lastInputMsg);
                }
                this._slotMrg.FilterItemsName(this._searchInput.text);
                if (this._slotMrg.ZeroSlotShow())
                {
                    this._uiState.Change("hideItems");
                }
                else
                {
                    this._uiState.Change("showItems");
                }
                this._lastInputMsg = this._searchInput.text;
            }
        }

        /// <summary>
        /// Re-evaluates the visible state against the current filter without changing it.
        /// </summary>
        public void RefrreshZeroSlotShow()
        {
            if (this._slotMrg.ZeroSlotShow())
            {
                this._uiState.Change("hideItems");
                return;
            }
            this._uiState.Change("showItems");
        }

        /// <summary>
        /// The guide is marked complete right after the coroutine starts, so it is shown at most
        /// once even if the screen closes mid-guide.
        /// </summary>
        private void checkGuide()
        {
            if (Check.isWareHouseUnlocked() && !Game_SaveLoad.isGuideComplete("_hint_unlockWareHouse", false))
            {
                base.StartCoroutine(this.coGuideWarehouse());
                Game_SaveLoad.setGuideComplete("_hint_unlockWareHouse");
            }
        }

        /// <summary>
        /// The first step waits for a tap on the message. The second highlights a 160 by 110 area
        /// at the quick access button, and the coroutine ends without waiting for that second step
        /// to succeed.
        /// </summary>
        private IEnumerator coGuideWarehouse()
        {
            bool isOk = false;
            Ui_Guide.showGuide(new GuideInfos("ui_guide_msg_wareHouse_1")
            {
                posType = GuidePos.LeftCenter_Down,
                opType = GuideOpType.NoOp,
                animDataId = 0,
                onOpSucc = delegate (PointerEventData eventData)
                {
                    isOk = true;
                }
            }, EInputAction.None);
            while (!isOk)
            {
                yield return null;
            }
            isOk = false;
            Vector3 position = this._quickAccessBtnState.transform.position;
            Vector3 vector = new Vector3(160f, 110f);
            Ui_Guide.showGuide(new GuideInfos("ui_guide_msg_wareHouse_2")
            {
                posType = GuidePos.RightUp,
                opArea = new Vector3[]
                {
                    position,
                    vector
                },
                hintPos = new Vector3[]
                {
                    position
                },
                opType = GuideOpType.OpArea,
                animDataId = 0,
                onOpSucc = delegate (PointerEventData eventData)
                {
                    isOk = true;
                }
            }, EInputAction.None);
        }

        public void ShowTab()
        {
            this.Refresh();
        }

        /// <summary>
        /// Same teardown as the first half of ui_destroy. It does not restore time scale, audio or
        /// the battle UI, and it leaves the top bar visible.
        /// </summary>
        public void HideTab()
        {
            if (Glb<Ui_Backpack>.hasInst)
            {
                Glb<Ui_Backpack>.Inst.onGroupChange -= this.GroupChange;
            }
            Ui_WareHouse_Slot.Recycle();
            WarehouseConfig.Recycle();
            WarehouseSave.Recycle();
            if (Glb<Ui_Backpack>.hasInst)
            {
                Glb<Ui_Backpack>.Inst.gameObject.to(false);
            }
            base.ui_destroy();
            GC.Collect();
            Game_ExFunc.closeAllDesc();
        }

        /// <summary>
        /// Passes this screen to the slot manager so the drop can be resolved against the current
        /// group and page.
        /// </summary>
        public void OnDrop(PointerEventData eventData)
        {
            this._slotMrg.OnDrop(eventData, this);
        }
    }
}
