/*
 * Shows one item group of a backpack as a scrolling grid of four-column slots and keeps it in step
 * with the saved inventory. showAll reads the group's item strings from Game_SaveLoad and orders
 * them by each item's configured sort order. On equip pages it also adds equipped items or
 * socketed runes, then applies the backpack's filter and sort callbacks. It sizes the content,
 * grows the slot pool and blanks every slot whose item changed, then starts coShow, which draws
 * the slots over several frames. _itemSoltSave (slot index to the item string last drawn there)
 * and _itemStrLoaded let redraws skip unchanged slots or choose the lighter setSlotIcon path.
 * Update hides slots that have scrolled outside the backpack's visible range, getBreakUPReward
 * builds a per-item flag mask for break-up mode, and checkSelItemShow scrolls a selected item into
 * view.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using CodeStage.AntiCheat.ObscuredTypes;
using CommonCode;

namespace JalmeDex {
    /// <summary>
    /// Depends on the owning Ui_Backpack for its modes, callbacks, sprites, colours and visible
    /// range, so it is only meaningful as a child page of that panel.
    /// </summary>
    public class UI_ItemGroup_Base : MonoBehaviour {
        #region Inspector
        /// <summary>
        /// Owning backpack panel. This class reads its pack and break-up modes, filter, sort and
        /// smelt callbacks, selected items, hint colours, frame sprites and the minY/maxY band used
        /// for slot visibility and scrolling.
        /// </summary>
        [SerializeField]
        private Ui_Backpack                _myBackpack;

        /// <summary>
        /// Selects which saved item list, slot count and lock state are queried; Equip, Rune and
        /// Smelt also change how showAll merges equipped entries.
        /// </summary>
        [SerializeField]
        private ItemGroup                   _group;
        public ItemGroup                    rGroup { get { return _group;} }
        /// <summary>
        /// Recomputed through Bp_dataHelper on every read rather than stored.
        /// </summary>
        public string                       rGroupKey { get { return Bp_dataHelper.getGroupKey(_group);} }

        /// <summary>
        /// Template cloned by appendSlots for every slot; Awake records its icon transforms as the
        /// baseline each reused slot is reset to.
        /// </summary>
        [SerializeField]
        private Ui_Backpack_Slot            _slotProto;

        /// <summary>
        /// slots area
        /// </summary>
        public ScrollRect                   _scrollRect;
        /// <summary>
        /// Its anchoredPosition.y is the scroll offset added to each slot's own y in Update and
        /// checkSelItemShow, and showAll sets its height to the grid height plus the capacity text
        /// height.
        /// </summary>
        public RectTransform                _content;
        /// <summary>
        /// Parent of every cloned slot; its GridLayoutGroup cell size and spacing drive the height
        /// showAll computes.
        /// </summary>
        public RectTransform                _items;  //the rects of storing slots.

        /// <summary>
        /// 类外可访问的slots.
        /// </summary>
        public Ui_Backpack_Slot[]           _slots;

        /// <summary>
        /// tool.
        /// </summary>
        [SerializeField]
        private RectTransform               _btnUnlockTrans;

        #endregion
        /// <summary>
        /// Row of a slot is slotIdx / 4 and column slotIdx % 4, so slot 13 sits in row 3, column 1;
        /// coShow's yield cadence uses a literal 4, not this field.
        /// </summary>
        private readonly int _slotInRow = 4;
        /// <summary>
        /// Slot index to the item string drawn there last; an equal string at the same index means
        /// showAll skips the reset and coShow only refreshes state through lackSetSlot. Cleared
        /// when the filter flag changes and in clear().
        /// </summary>
        private Dictionary<int, string> _itemSoltSave = new Dictionary<int, string> (30); //这个itemStr是item自己的itemStr

        /// <summary>
        /// Item strings already drawn once by coSetSlotIcon; coShow sends those strings to
        /// setSlotIcon and lets _forceShow skip their frame yields. Emptied only by clear().
        /// </summary>
        private HashSet<string>         _itemStrLoaded = new HashSet<string>();   //加载过icon的物品
        /// <summary>
        /// Last flag passed to showAll; a different flag resets scroll and the slot cache so every
        /// slot is redrawn.
        /// </summary>
        private int _lastFlag;

        //修正slot的scale和offset
        private Vector3 _slotScaleNormal; //slot初始的scale
        /// <summary>
        /// These three baselines are captured from the prototype in Awake and reapplied by
        /// setSlotIcon and coSetSlotIcon, so a reused slot's icon always starts from the
        /// prototype's scale and position.
        /// </summary>
        private Vector3 _slotOffsetNormal;  //slot初始的offset
        /// <summary>
        /// Scale of the prototype's icon shadow, reapplied together with the icon scale and
        /// position.
        /// </summary>
        private Vector3 _shadowScaleNormal; //slot初始的shadow的scale
        #region visual
        [SerializeField]
        private Text                _textItemNum;
        /// <summary>
        /// Entry 0 colours the capacity text while slots are free, entry 1 once the group is full.
        /// </summary>
        [SerializeField]
        private Color[]             _textItemNumColor;

        /// <summary>
        /// Scratch buffer shared by setSlotIcon and coSetSlotIcon holding an equip's suit name and
        /// extra suit name while their hint icons are placed.
        /// </summary>
        string[]                    suitNames = new string[2];//suit的名字

        /// <summary>
        /// Next free suit hint index while hints are placed; ends at 2 after the hide loop.
        /// </summary>
        int suitID = 0;

        List<string>                checkedItemIdList = new List<string> (4);
        /// <summary>
        /// Holds the parsed rune save while the rune branch reads its level and lock state.
        /// </summary>
        Game_ItemRune_Save          tempRuneSave;

        /// <summary>
        /// Capacity text takes the localised format with the group's saved item count and slot
        /// count, then picks colour and blink state from the slots left.
        /// </summary>
        public void RefreshCapacity() {
            this._textItemNum.textSet(string.Format(
                CommonCode.Ex.local("ui_backPack_capacity"),
                Game_SaveLoad.GetGroupItemCount(this._group),
                Bp_dataHelper.GetGroupSlotNum(this._group)));
            this._textItemNum.MyBestFit();
            // Any free slot gives the normal colour with the alpha tween off; zero or fewer gives
            // the full colour with the tween running. Alpha is forced to 1 in both branches, so a
            // tween stopped mid-fade leaves the text fully visible.
            if (Bp_dataHelper.GetBackPackSlotLeft(this._group) > 0) {
                //未满容量.
                this._textItemNum.color = this._textItemNumColor[0];
                this._textItemNum.GetComponent<TweenAlpha_uGui>().enabled = false;
                this._textItemNum.GetComponent<CanvasGroup> ().alpha = 1.0f;
            }
            else {
                //达到最大容量.
                this._textItemNum.color = this._textItemNumColor[1];
                this._textItemNum.GetComponent<TweenAlpha_uGui>().enabled = true;
                this._textItemNum.GetComponent<CanvasGroup>().alpha = 1.0f;
            }
        }
        #endregion
        #region Unity interface
        /// <summary>
        /// Scroll starts at the top, and the prototype's icon transforms are read here, before any
        /// clone exists, so every clone can be reset to them.
        /// </summary>
        void Awake() {
            this._scrollRect.content.anchoredPosition = Vector2.zero;

            _slotScaleNormal = _slotProto._icon.transform.localScale;
            _slotOffsetNormal = _slotProto._icon.transform.localPosition;
            _shadowScaleNormal = _slotProto._iconShadow.transform.localScale;
            
            _slotProto.gameObject.to(false);
            _btnUnlockTrans.gameObject.to(false);
        }

        /// <summary>
        /// 界面激活时.
        /// </summary>
        void OnEnable(){
            // Each activation returns to the top and refreshes the capacity, because counts may
            // have changed while the page was hidden.
            this._scrollRect.content.anchoredPosition = Vector2.zero;
            this.RefreshCapacity();
        }
        #endregion 
        /// <summary>
        /// Each frame, every active non-empty slot is shown only while its y in view coordinates
        /// (slot y plus content y) lies within [minY, maxY] inclusive. Example: slot at -300 with
        /// content scrolled to 200 gives -100, shown if minY &lt;= -100 &lt;= maxY.
        /// </summary>
        void Update() {
            foreach (Ui_Backpack_Slot _slot in this._slots) {
                if (_slot.isActiveAndEnabled == false 
                    || _slot._isEmpty == true)
                    continue;
                float y = _slot.rRectTrans.anchoredPosition.y + this._content.anchoredPosition.y;
                _slot.showSlot(y >= _myBackpack.minY && y <= _myBackpack.maxY);
            }
        }

        /// <summary>
        /// After this, the next showAll redraws every slot from scratch, because neither cached
        /// strings nor loaded-item records remain. clearSlots walks _slots, so the array must be
        /// assigned.
        /// </summary>
        public void clear() {
            clearSlots();
            _itemSoltSave.Clear();
            _runeOnEquip.Clear();
            _itemStrLoaded.Clear(); 
        }

        #region common
        /// <summary>
        /// 符文是不是已装在其他装备上
        /// </summary>
        public bool isRuneOnEquip(string runeStr) {
            // Filled only by showAll on equip pages of the Rune group, so elsewhere this returns
            // false for every rune.
            return _runeOnEquip.ContainsKey(runeStr);
        }

        /// <summary>
        /// Socketed rune string to the equip string holding it; rebuilt at the start of each
        /// showAll.
        /// </summary>
        Dictionary<string, string> _runeOnEquip = new Dictionary<string, string> (128);

        List<string> _itemKeys = new List<string>();
        List<int> _itemOrders = new List<int>();
        /// <summary>
        /// Builds the group's item strings ordered by config sort order with an insertion sort. A
        /// new item goes before the first entry with a strictly larger order, so equal orders keep
        /// save order. Example: orders 3, 1, 3 become [1, 3, 3] with the two 3s in their original
        /// order. Items without a config get Int32.MaxValue and end up last.
        /// </summary>
        private string[] MyGetItems() {
            _itemKeys.Clear();
            _itemOrders.Clear();
            foreach (string item in Game_SaveLoad.getGroupItems(_group)) {
                string[] itemDatas = item.toItemData();
                // Element 0 of the parsed item data is looked up as the item id, and element 1 is
                // passed to getSortOrder.
                Game_Item itemConfig = Game_Item.getPfb(itemDatas[0]);
                int itemOrder = Int32.MaxValue;
                if (itemConfig != null)
                    itemOrder = itemConfig.getSortOrder(itemDatas.getVal(1, ""));
                int insertIndex = _itemOrders.Count;
                for (int idx = 0; idx < _itemOrders.Count; idx ++) {
                    if (itemOrder < _itemOrders[idx]) {
                        insertIndex = idx;
                        break;
                    }
                }
                _itemOrders.Insert(insertIndex, itemOrder);
                _itemKeys.Insert(insertIndex, item);
            }
            return _itemKeys.ToArray();
        }

        /// <summary>
        /// Full refresh of the page. Collect and order items, lay out height and slots, reset
        /// changed slots synchronously, then hand drawing to the coShow coroutine. Safe to call
        /// repeatedly, because a running coShow is stopped first.
        /// </summary>
        public virtual void showAll(int flag = 0) {
            // A new flag means a different filtered list, so cached index-to-item entries would be
            // meaningless and are dropped along with the scroll offset.
            if (flag != _lastFlag) {
                _scrollRect.content.anchoredPosition = Vector2.zero;
                _lastFlag = flag;
                _itemSoltSave.Clear();
            }
            GridLayoutGroup grid = _items.GetComponent<GridLayoutGroup>();
            // Rebuilt on every call, so isRuneOnEquip only reflects the equips as of the latest
            // showAll.
            _runeOnEquip.Clear();
            string[] items = MyGetItems();
            // On equip pages, except the Smelt group, every equip in Game_SaveLoad.rAllGroupEquips
            // is checked once. The Equip group collects the equip strings themselves, and the Rune
            // group collects each socketed rune and records its owner.
            if (_myBackpack._pageWithEquips && _group != ItemGroup.Smelt) {//熔炼要去掉
                List<string> equipedItems = new List<string>(6);
                List<string> checkedEquips = new List<string>(6);
                foreach (string item in Game_SaveLoad.rAllGroupEquips) {
                    if (item.isNotNull() && !checkedEquips.Contains(item)) {
                        checkedEquips.Add(item);
                        if (_group == ItemGroup.Equip && !equipedItems.Contains(item)) {
                            equipedItems.Add(item);
                        } else if (_group == ItemGroup.Rune) {
                            // Element 1 of the equip's item data is parsed as an equip save to
                            // read its rune sockets; empty sockets and runes already collected are
                            // skipped.
                            foreach (string runeStr in Game_ItemEquip_Save.loadStr(item.toItemData()[1])._rune) {
                                if (!runeStr.isNull() && !equipedItems.Contains(runeStr)) {
                                    equipedItems.Add(runeStr);
                                    _runeOnEquip[runeStr] = item;
                                }
                            }
                        }
                    }
                }
                // The equipped list is only combined with the group items through merge when
                // something was collected.
                if (equipedItems.Count > 0)
                    items = equipedItems.ToArray().merge(items);
            }
            // The backpack's _listFilterFunc and flag go through Ex.filter after the merge, and
            // the optional _sortFilterFunc after that, so both also act on the equipped entries.
            items = Ex.filter(items, flag, _myBackpack._listFilterFunc);
            //显示用sort
            if(_myBackpack._sortFilterFunc != null)
            {
                items = _myBackpack._sortFilterFunc(items);
            }

            int itemNum = items.Length;
            // Outside pack mode the row count is a rounded-up division by four. With 8 items it is
            // 7/4+1 = 2 rows, and with 0 items it is (-1)/4+1 = 0+1 = 1, because C# integer
            // division truncates toward zero. Pack mode uses the group's configured row count
            // instead.
            int showRow = _myBackpack._packMode ? Bp_dataHelper.getGroupSlotRow(_group) : (itemNum - 1) / _slotInRow + 1;//比如5/4得2,要显示2行. 4/4得0,要显示1行(防止为0不显示)

            // The locked-slot layout applies only in pack mode with at least one locked slot in
            // the group.
            bool isLocked = Bp_dataHelper.HasGroupSlotLocked(_group) && _myBackpack._packMode;
            ///<currentHeight>当前展示物品方格所需要的高度.</currentHeight>
            float currentHeight = (grid.cellSize.y + grid.spacing.y) * showRow;
            if(isLocked)
                currentHeight += 124f; //一行锁定提示高度.+124f,防止隐藏出问题

            // A fixed 120 is always added. Example: cell 100, spacing 10 and 3 rows give 330, plus
            // 124 if locked is 454, plus 120 is 574.
            currentHeight += 120f;
            Vector2 sizeDelta = _items.sizeDelta;
            _items.sizeDelta = new Vector2(sizeDelta.x, currentHeight);//设置组内容遮罩高度.
            // The scrollable content also has to hold the capacity text, so its height exceeds the
            // slot area by that text's height.
            _content.sizeDelta = new Vector2(_content.sizeDelta.x, currentHeight + _textItemNum.GetComponent<RectTransform>().sizeDelta.y);//设置整个内容高度，因为包括了容量显示.
            // When the cache holds more entries than there are items, indices from itemNum up to
            // the old entry count are dropped. Example: 10 cached entries and 6 items remove keys
            // 6 to 9.
            if (_itemSoltSave.Count > itemNum) {
                for (int idx = itemNum, count = _itemSoltSave.Count; idx < count; idx ++) {
                    if (_itemSoltSave.ContainsKey(idx))
                        _itemSoltSave.Remove(idx);
                }
            }
            // appendSlots only grows the pool, so after a shrink extra slots remain and are
            // deactivated by the loop below.
            appendSlots(showRow);//完成slots的创建.
            int slotNum = _slots.Length;
            for (int slotIdx = 0; slotIdx < slotNum; slotIdx ++) {
                // A slot still showing the same string at the same index keeps its active state
                // and visuals here; coShow later refreshes only its state through lackSetSlot.
                if(slotIdx < itemNum && _itemSoltSave.ContainsKey(slotIdx) && _itemSoltSave[slotIdx] == items[slotIdx]) {
                    // 物品 已经存在且 未发生变化 
                    continue;
                }
                //物品 未加载或 物品发生了变化
                Ui_Backpack_Slot _slot = _slots[slotIdx];
                // Pack mode activates whole rows up to showRow, so empty cells stay visible as
                // free capacity; otherwise exactly one slot per item is active.
                if (_myBackpack._packMode)
                    _slot.gameObject.SetActive(slotIdx / _slotInRow < showRow);
                else
                    _slot.gameObject.SetActive(slotIdx < itemNum);
                // Inactive slots are left as they are; only slots that will be drawn are blanked
                // below.
                if (_myBackpack._packMode ? slotIdx / _slotInRow >= showRow : slotIdx >= itemNum)
                    continue;
                // Blanking every hint, icon and label here keeps a changed slot from showing the
                // previous item while coShow has not reached its frame yet.
                _slot.ShowFrame(false);
                _slot._isEmpty = true;
                _slot.HideIcon();
                _slot.ShowEnchant(false);
                _slot._enchant.SetActive(false);
                _slot._icon.sprite = null;
                // Effects are handed to the slot's AddCacheFx and the field nulled, so
                // SetSlotLegendaryFx later fetches a cached copy or creates one.
                if(_slot._fxLegendQualiay) { _slot.AddCacheFx(_slot._fxLegendQualiay); _slot._fxLegendQualiay = null; }//缓存(回收)特效
                if(_slot._fxLegendQualiayEx) { _slot.AddCacheFx(_slot._fxLegendQualiayEx); _slot._fxLegendQualiayEx = null; }
                if(_slot._fxLegendSmelt) { _slot.AddCacheFx(_slot._fxLegendSmelt); _slot._fxLegendSmelt = null;}

                _slot.HideIconCover();
                _slot._iconCover.sprite = null;
                _slot._iconShadow.sprite = null;
                _slot._hintMax.gameObject.SetActive(false);
                _slot._hintNew.gameObject.SetActive(false);
                _slot._hintEquiped.gameObject.SetActive(false);
                _slot._hintChoosed.gameObject.SetActive(false);
                _slot._lv.textSet("");
                _slot._num.gameObject.SetActive(false);
                foreach (Image _runeBg in _slot._runes) {
                    _runeBg.gameObject.SetActive(false);
                }
                _slot.hideSpHint();
                _slot._rebuildHint.SetActive(false);
                _slot._addPower.gameObject.SetActive(false);
                _slot.bdRecommend.gameObject.SetActive(false);
                _slot._seasonLimit.gameObject.SetActive(false);

                // Clearing _userData keeps checkSelItemShow from matching a blanked slot against
                // the selection.
                if(_slot._userData != null)
                    _slot._userData = null;

                _slot._lockIcon.SetActive(false);
                foreach (GameObject _go in _slot._breakUpHints) {
                    _go.SetActive(false);
                }
            }
            // Placed at half the grid width plus 40 across and at -(currentHeight - 200) down.
            // Example: height 574 puts it at y = -374.
            _btnUnlockTrans.anchoredPosition3D = new Vector3(((grid.transform as RectTransform).sizeDelta.x/2f + 40f), -(currentHeight-200));
            // Shown only for a locked pack-mode group and never during break-up.
            _btnUnlockTrans.gameObject.SetActive(isLocked && !_myBackpack.isInBreakUp);
            this.RefreshCapacity();
            // Stopping the previous run keeps two coroutines from writing the same slots; the new
            // enumerator is stored so the next call can stop it.
            if (_coShow != null)
                StopCoroutine(_coShow);
            StartCoroutine(_coShow = coShow(items));
        }

        private IEnumerator _coShow;
        /// <summary>
        /// Draws items into slots in index order. Hints that depend on equip and break-up state are
        /// set for every slot, unchanged slots get a lackSetSlot refresh, and the rest get a full
        /// draw plus legendary effects. The loop yields after every fourth index to spread the work
        /// over frames.
        /// </summary>
        private IEnumerator coShow(string[] itemStrs) {
            for (int idx = 0; idx < itemStrs.Length; idx ++) {
                // In pack mode the slot count is rows × 4, which can be smaller than the item
                // count; items past the last slot are not drawn.
                if (idx >= _slots.Length)
                    break;
                Ui_Backpack_Slot _slot = _slots[idx];
                // Any result other than -1 marks the item as equipped; otherwise the equipped hint
                // shows only for a rune socketed in an equip.
                if (Game_SaveLoad.isGroupEquiped(itemStrs[idx]) != -1) {
                    _slot._hintEquiped.gameObject.SetActive(true);
                }
                else {
                    _slot._hintEquiped.gameObject.SetActive(isRuneOnEquip(itemStrs[idx]));
                }

                // Break-up mode passes the flag mask from getBreakUPReward; every other mode
                // passes 0.
                _slot.refreshBreakUpHints(_myBackpack.isInBreakUp ? getBreakUPReward(itemStrs[idx]) : 0);
                
                // Same string at the same index as the last draw means icon, frame and level are
                // still right; only selection, availability, counts and hints are refreshed.
                if (_itemSoltSave.ContainsKey(idx) && _itemSoltSave[idx] == itemStrs[idx]) {
                    lackSetSlot(_slot, itemStrs[idx]);
                    //没有改变的外部物品仍然需要重新设置品质;
                }
                else {
                    // Strings drawn before take setSlotIcon, and first-time strings take
                    // coSetSlotIcon, which also records them in _itemStrLoaded.
                    if (_itemStrLoaded.Contains(itemStrs[idx])) {
                        setSlotIcon(_slot, itemStrs[idx]);
                        if (_itemSoltSave.ContainsKey(idx))//增加字段
                            _itemSoltSave[idx] = itemStrs[idx];
                        else
                            _itemSoltSave.Add(idx, itemStrs[idx]);//增加字段
                        // Yields after indices 3, 7, 11 and so on, one frame per four slots.
                        // _forceShow removes the yields only for strings drawn before, so 12
                        // first-time items still take three frames.
                        if (!_myBackpack._forceShow && idx % 4 == 3)//加载过的不能星移电转(logout后_itemStrLoaded被清理)
                            yield return null;
                    }
                    else {
                        // Despite its name this is an ordinary call, so the slot is fully drawn
                        // before the cache entry is written.
                        coSetSlotIcon(_slot, itemStrs[idx]);
                        if (_itemSoltSave.ContainsKey(idx))
                            _itemSoltSave[idx] = itemStrs[idx];
                        else
                            _itemSoltSave.Add(idx, itemStrs[idx]);//增加字段
                        if (idx % 4 == 3)
                            yield return null;
                    }
                    //风暴类型符文品质特效的加载.特定符文->background[quality]的加载.
                    SetSlotLegendaryFx(_slot, itemStrs[idx]);
                }
            }
        }

        /// <summary>
        /// slot的响应:当新加载的item和原来是同一件时,执行此函数.
        /// </summary>
        private void lackSetSlot(Ui_Backpack_Slot slot, string itemStr) {                
            // Only state that can change without the item string changing is refreshed here:
            // availability alpha, new and chosen hints, quality alpha, stack counts, lock,
            // recommendation and season limit. Icon, frame sprite and level are left as drawn.
            // Unavailable items drop to alpha 0.5.
            bool isAvailable = _myBackpack._filterFunc != null ? _myBackpack._filterFunc(itemStr) : true;
            slot._icon.color = new Color(
                                            slot._icon.color.r,
                                            slot._icon.color.g,
                                            slot._icon.color.b,
                                            isAvailable ? 1f : 0.5f);
            bool isInSmelt = _myBackpack._isInSmeltFunc != null ? _myBackpack._isInSmeltFunc (itemStr) : false;
            slot._hintNew.gameObject.SetActive(Game_SaveLoad.isItemHint(itemStr));
            // Selection uses the backpack's hint colour, but a smelt entry is recoloured black
            // afterwards, so when both apply black wins.
            if (_myBackpack._selItems.Contains(itemStr)) {
                slot._hintChoosed.gameObject.SetActive(true);
                slot._hintChoosed.color = _myBackpack._hintColor;
            }
            else {
                slot._hintChoosed.gameObject.SetActive(isInSmelt);
            }
            if(isInSmelt)
                slot._hintChoosed.color = Color.black;

            string[] itemDatas = itemStr.toItemData();
            Game_Item itemConfig = Game_Item.getPfb(itemDatas[0]);
            // Equips rebuild their quality colour from the stored _qualityId with the new alpha,
            // and runes only change alpha. Other types show the saved count minus what the forge
            // panel has placed as material, e.g. 10 owned and 3 placed shows 7.
            switch (itemConfig.rType) {                
                case eItemType.equip:
                    {
                        Color _tColor = Vals.Inst._itemQuaColorDark.getVal(slot._qualityId);
                        _tColor.a = isAvailable ? 1f : 0.5f;
                        slot._qualityColor = _tColor;
                        slot._frame.color = new Color(1f, 1f, 1f, isAvailable ? 1f : 0.5f);
                        break;
                    }
                case eItemType.rune:
                    {
                        slot._frame.color = new Color(1f, 1f, 1f, isAvailable ? 1f : 0.5f);
                        slot._qualityColor.a = isAvailable ? 1f : 0.5f;
                        break;
                    }
                default :
                    {
                        // Stays 0 when no Ui_Forge instance exists, so the full saved count is
                        // shown.
                        matCount = 0;
                        Ui_Forge _forge = Glb<Ui_Forge>.Inst;
                        if(_forge != null)
                        {
                            matCount = _forge.getMatPutCount(itemStr);
                        }
                        slot._num.textSet((""+ CommonCode.Ex.rich("x", 25)) + (Game_SaveLoad.getItemNum(itemStr, _group)-matCount).ToString());
                        if (slot._lockIcon != null)
                            slot._lockIcon.SetActive(Game_SaveLoad.IsItemLocked(itemDatas[0]));
                    }
                    break;
            }
            // No recommendation in break-up mode. For a rune while the equip description panel is
            // open, the rune must also be recommended for the equip shown there.
            bool hasRecommend = !_myBackpack.isInBreakUp && Vals_BDRecommendation.Inst.isRecommendEquip(itemStr);
            if(hasRecommend && itemConfig.rType == eItemType.rune && Glb<Ui_Desc_ItemEquip>.hasInst && Glb<Ui_Desc_ItemEquip>.Inst.gameObject.activeInHierarchy)
            {
                hasRecommend = hasRecommend && Vals_BDRecommendation.Inst.isRecommendRune(Glb<Ui_Desc_ItemEquip>.Inst.rItemStr, itemDatas[0]);
            }
            slot.refreshRecommend(hasRecommend);
            slot.refreshSeasonLimit(itemConfig.rSeasonLimit);
        }

        /// <summary>
        /// slot的响应:协程的iconImage loading.
        /// </summary>
        private void coSetSlotIcon(Ui_Backpack_Slot slot, string itemStr) {
            // Full draw of a slot for an item string seen for the first time. It resets transforms
            // and effects, sets icon, frame, level, suit, rune and count visuals by item type,
            // then records the string in _itemStrLoaded so later draws of it go through
            // setSlotIcon.
            bool isAvailable = _myBackpack._filterFunc != null ? _myBackpack._filterFunc(itemStr) : true;
            bool isInSmelt = _myBackpack._isInSmeltFunc != null ? _myBackpack._isInSmeltFunc(itemStr) : false;
            string[] itemDatas = itemStr.toItemData();
            Game_Item itemConfig = Game_Item.getPfb(itemDatas[0]);
            slot.ShowIcon(itemConfig.rIcon);
            //修复slot的scale和offset
            slot._icon.transform.localScale = _slotScaleNormal;
            slot._icon.transform.localPosition = _slotOffsetNormal;
            slot._iconShadow.transform.localScale = _shadowScaleNormal;

            slot._icon.color = new Color(slot._icon.color.r, slot._icon.color.g, slot._icon.color.b, isAvailable ? 1f : 0.5f);
            // Old effects are released before the new item is drawn; SetSlotLegendaryFx adds any
            // needed ones afterwards.
            if(slot._fxLegendQualiay) { slot.AddCacheFx(slot._fxLegendQualiay); slot._fxLegendQualiay = null;}
            if(slot._fxLegendQualiayEx) { slot.AddCacheFx(slot._fxLegendQualiayEx); slot._fxLegendQualiayEx = null;}
            if(slot._fxLegendSmelt) { slot.AddCacheFx(slot._fxLegendSmelt); slot._fxLegendSmelt = null;}

            slot._hintChoosed.gameObject.SetActive(isInSmelt);
            slot._hintChoosed.color = Color.black;
            // Quality starts at 0, so every type except equip uses frame sprite 0 and quality
            // colour 0; only the equip branch overwrites it.
            slot._qualityId = 0;
            slot._qualityColor = Vals.Inst._itemQuaColorDark.getVal(slot._qualityId);
            slot._isEmpty = false;
            switch (itemConfig.rType) {
                case eItemType.equip:
                    {
                        // Element 1 of the item data is the equip save string that all equip
                        // visuals below read from.
                        Game_ItemEquip_Save _equip = Game_ItemEquip_Save.loadStr(itemDatas[1]);

                        bool tMagic = _equip._enchant.isNotNull();
                        slot.ShowEnchant(tMagic);
                        slot._enchant.SetActive(false);

                        int _maxLv = Vals.getItemLvMax(_equip._quality);
                        slot.ShowFrame(true);
                        slot._qualityId = (int)_equip._quality;
                        slot._qualityColor = Vals.Inst._itemQuaColorDark.getVal(slot._qualityId);
                        slot._frame.sprite = _myBackpack._itemSprites[slot._qualityId];
                        slot._frame.color = Color.white;
                        slot._num.gameObject.SetActive(false);
                        if (slot._lockIcon != null)
                            slot._lockIcon.SetActive(_equip._isLocked);
                        // Below the quality's max level the level is shown, raised to at least 1,
                        // so level 0 displays as 1; at or above max the max hint replaces it.
                        if (_equip._lv < _maxLv) {
                            slot._lv.gameObject.SetActive(true);
                            slot._hintMax.gameObject.SetActive(false);
                            slot._lv.textSet(CommonCode.Ex.rich("Lv", _myBackpack._colorLv, 20) + (Mathf.Max(1, _equip._lv)));
                        } else {
                            slot._lv.gameObject.SetActive(false);
                            slot._hintMax.gameObject.SetActive(true);
                        }
                        slot._hintMax.color = Vals.Inst._itemQuaColorDark.getVal((int)_equip._quality);

                        // Suit hints fill from index 0 upward, skipping names with no icon.
                        // Example: no suit name and an extra suit with an icon gives
                        // showSpHint(0), then the while loop hides hint 1.
                        suitNames[0] = _equip._suitName;
                        suitNames[1] = _equip._exSuitName;
                        suitID = 0;
                        for (int suitI = 0; suitI < 2; suitI++){
                            if(suitNames[suitI].isNotNull()){
                                Sprite _icon = Vals.Inst._suitCfgs.getSuitIcon(suitNames[suitI]);
                                if(_icon != null)
                                {
                                    slot.showSpHint(suitID++, _icon);
                                }
                            }
                        }
                        while (suitID < 2)
                        {
                            slot.hideSpHint(suitID);
                            ++suitID;
                        }
                        slot._rebuildHint.SetActive(!_equip.rCanRebuild);
                        //speEffect
                        float _spItemPower = _equip._rEquipPower;
                        // Bonus power shows only above 0.005 and is formatted as a percentage, so
                        // 0.12 shows "+12%".
                        if(_spItemPower > 0.005f) {
                            slot._addPower.gameObject.SetActive(true);
                            slot._addPower.textSet(string.Format("+{0:0%}", _spItemPower));
                        } else
                            slot._addPower.gameObject.SetActive(false);
                        // One tiny icon per rune socket on the slot. The config id is the rune
                        // string up to its first '+', so a non-empty rune string without '+' makes
                        // Substring throw.
                        for (int _idx = 0; _idx < slot._runes.Length; _idx ++) {
                            string _runeId = _equip._rune.getVal(_idx);
                            if (_runeId.isNull()) {
                                slot._runes[_idx].gameObject.SetActive(false);
                            } else {
                                Game_Item _runeCfg = Game_Item.getPfb(_runeId.Substring(0, _runeId.IndexOf('+')));
                                if (_runeCfg == null) {
                                    slot._runes[_idx].gameObject.SetActive(false);
                                } else {
                                    Image _runeBg = slot._runes[_idx];
                                    _runeBg.gameObject.SetActive(true);
                                    _runeBg.sprite = _runeCfg.rIconTiny;
                                    Game_ItemRune _runeCfg2 = _runeCfg as Game_ItemRune;
                                    // Runeforced runes use tiny colour 1 and the dedicated outline
                                    // colour; others use tiny colour 0 with an outline in the
                                    // equip's quality colour.
                                    if (_runeCfg2 && _runeCfg2.rIsRuneforced) {
                                        _runeBg.color = Vals.Inst._runeTinyColor[1];
                                        _runeBg.GetComponent<Outline>().effectColor = Vals.Inst._runeTinyOutLineColor;
                                    } else {
                                        _runeBg.color = Vals.Inst._runeTinyColor[0];
                                        _runeBg.GetComponent<Outline>().effectColor = Vals.Inst._itemQuaColorDark.getVal((int)_equip._quality);
                                    }
                                }
                            }
                        }
                        break;
                    }
                case eItemType.rune:
                    {
                        slot.ShowFrame(true);
                        slot._frame.sprite = _myBackpack._itemSprites[slot._qualityId];
                        slot._frame.color = Color.white;
                        slot._num.gameObject.SetActive(false);
                        tempRuneSave = new Game_ItemRune_Save(itemStr);
                        ObscuredInt _tLv = tempRuneSave._lv;
                        // Rune levels below 5 are shown as text; level 5 and above show the max
                        // hint instead.
                        if (_tLv < 5) {
                            slot._lv.gameObject.SetActive(true);
                            slot._hintMax.gameObject.SetActive(false);
                            slot._lv.textSet(CommonCode.Ex.rich("Lv", _myBackpack._colorLv, 20) + _tLv);
                        } else {
                            slot._lv.gameObject.SetActive(false);
                            slot._hintMax.gameObject.SetActive(true);
                        }
                        slot._hintMax.color = Vals.Inst._runeFrameColor;
                        if (slot._lockIcon != null)
                            slot._lockIcon.SetActive(tempRuneSave._isLocked);
                        tempRuneSave = null;
                        break;
                    }
                // A book shows its saved count and overlays the icon of the item it generates. Its
                // frame sprite is finally set from that generated item's quality, replacing the
                // quality-0 sprite set first.
                case eItemType.book:
                    {
                        slot.ShowFrame(true);
                        slot._frame.sprite = _myBackpack._itemSprites[slot._qualityId];

                        slot._frame.color = Color.white;
                        slot._lv.gameObject.SetActive(false);
                        slot._hintMax.gameObject.SetActive(false);
                        slot._num.gameObject.SetActive(true);
                        slot._num.textSet(CommonCode.Ex.rich("x", 25) + Game_SaveLoad.getItemNum(itemStr, _group));
                        Game_ItemBook tItemBook = itemConfig as Game_ItemBook;
                        for(int i =0;i< tItemBook.rMatList.Length;i++)
                        {
                            checkedItemIdList.Clear();
                        }

                        var _tgtConfig = Game_Item.getPfb(tItemBook.rGenItem._itemId);
                        slot.ShowIconCover(_tgtConfig.rIcon);
                        //适配ui
                        RectTransform _rTrans = slot._iconCover.transform as RectTransform;
                        // Cover placement is chosen by the name of the icon sprite set by ShowIcon
                        // above, so that sprite must be present; any other name uses _posOther.
                        if(slot._icon.sprite.name == "ic_book_reform")
                        {
                            _rTrans.anchoredPosition = _myBackpack._posReform;
                        }
                        else if(slot._icon.sprite.name == "ic_book_upg")
                        {
                            _rTrans.anchoredPosition = _myBackpack._posUpg;
                        }
                        else
                        {
                            _rTrans.anchoredPosition = _myBackpack._posOther;
                        }

                        slot._frame.sprite = _myBackpack._itemSprites[(int)tItemBook.rGenItem._quality];

                        if (slot._lockIcon != null)
                            slot._lockIcon.SetActive(Game_SaveLoad.IsItemLocked(itemDatas[0]));
                        break;
                    }
                default :
                    {
                        slot.ShowFrame(true);
                        slot._frame.sprite = _myBackpack._itemSprites[slot._qualityId];

                        slot._frame.color = Color.white;
                        slot._lv.gameObject.SetActive(false);
                        slot._hintMax.gameObject.SetActive(false);
                        slot._num.gameObject.SetActive(true);
                        Ui_Forge _forge = Glb<Ui_Forge>.Inst;
                        matCount = 0;
                        if (_forge != null)
                        {
                            matCount = _forge.getMatPutCount(itemStr);
                        }
                        slot._num.textSet((""+ CommonCode.Ex.rich("x", 25)) + (Game_SaveLoad.getItemNum(itemStr, _group)-matCount).ToString());
                        if (slot._lockIcon != null)
                            slot._lockIcon.SetActive(Game_SaveLoad.IsItemLocked(itemDatas[0]));
                    }
                    break;
            }
            // These run for every type after the switch. _userData is what checkSelItemShow
            // matches against the selection, and a selected item overrides the black smelt
            // colouring set earlier.
            slot._hintNew.gameObject.SetActive(Game_SaveLoad.isItemHint(itemStr));
            slot._userData = itemStr;
            if (_myBackpack._selItems.Contains(itemStr)) {
                slot._hintChoosed.gameObject.SetActive(true);
                slot._hintChoosed.color = _myBackpack._hintColor;
            }
            _itemStrLoaded.Add(itemStr);    //加载过的物品

            bool hasRecommend = !_myBackpack.isInBreakUp && Vals_BDRecommendation.Inst.isRecommendEquip(itemStr);
            if(hasRecommend && itemConfig.rType == eItemType.rune && Glb<Ui_Desc_ItemEquip>.hasInst && Glb<Ui_Desc_ItemEquip>.Inst.gameObject.activeInHierarchy)
            {
                hasRecommend = hasRecommend && Vals_BDRecommendation.Inst.isRecommendRune(Glb<Ui_Desc_ItemEquip>.Inst.rItemStr, itemDatas[0]);
            }
            slot.refreshRecommend(hasRecommend);
            slot.refreshSeasonLimit(itemConfig.rSeasonLimit);
        }

        /// <summary>
        /// 古老类型图标特效加载.特定符文->qua0符文背景.
        /// </summary>
        private void SetSlotLegendaryFx(Ui_Backpack_Slot slot, string itemStr)
        {
            // Adds or reuses legendary background effects under the icon's parent. An equip with a
            // legendary random property gets the effect for its quality, and a second one when its
            // properties are at max; a smelt item of the legendProp kind gets the smelt effect and
            // optionally the highest-quality second effect. The level label's shadow and outline
            // are turned on only when the equip quality effect was placed.
            var itemDatas = itemStr.toItemData();
            var itemConfig = Game_Item.getPfb(itemDatas[0]);
            bool active = false; 
            if(itemConfig.rType == eItemType.equip)
            {
                var _equip = Game_ItemEquip_Save.loadStr(itemDatas[1]);
                if(_equip.rRandPropLegend.isNotNull())
                {
                    RefGameObject refGO = Vals_LegendProp.Inst._fxBackQualiay[(int)_equip._quality];
                    if(refGO == null || refGO.rwAssetPath.isNull())
                    {
                        Debug.LogError("未找到对应品质的精华属性特效");
                    }
                    else
                    {
                        // Reuse is decided by name: a held effect whose name differs from the
                        // resource goes back to the slot cache, and the lookup below uses the
                        // loaded asset's name. New copies are renamed to the asset name so both
                        // checks work.
                        if(slot._fxLegendQualiay != null && refGO.rResName != slot._fxLegendQualiay.name)
                        {
                            slot.AddCacheFx(slot._fxLegendQualiay); slot._fxLegendQualiay = null;
                        }
                        if(slot._fxLegendQualiay == null)
                        {
                            slot._fxLegendQualiay = slot.GetCacheFx(refGO.loaded.name);
                            if(slot._fxLegendQualiay == null)
                            {
                                slot._fxLegendQualiay = GameObject.Instantiate<GameObject>(refGO.loaded, slot._icon.transform.parent);
                                slot._fxLegendQualiay.name = refGO.loaded.name;
                            }
                            else
                            {
                                // A cached copy is moved under the icon's parent; its local
                                // position is zeroed below, so its previous place does not matter.
                                slot._fxLegendQualiay.transform.parent = slot._icon.transform.parent;
                            }
                        }
                        slot._fxLegendQualiay.SetActive(true);
                        // Copying the frame's rotation keeps the effect aligned with the randomly
                        // tilted frame set in appendSlots.
                        slot._fxLegendQualiay.transform.localEulerAngles = slot._frame.transform.localEulerAngles; 
                        slot._fxLegendQualiay.transform.localPosition = Vector3.zero;
                        slot._lv.GetComponent<CustomOutline>().effectColor = Vals.Inst._itemQuaColorDark[(int)_equip._quality];
                        active = true;
                    }

                    // The second effect is checked independently of the first, so it can be placed
                    // even when the first effect's resource was missing.
                    if (Vals_LegendProp.Inst.rIsPropMax(_equip))
                    {
                        refGO = Vals_LegendProp.Inst._fxBackQualiayEx[(int)_equip._quality];
                        if(refGO == null || refGO.rwAssetPath.isNull())
                        {
                            Debug.LogError("未找到对应品质的神铸属性特效");
                        } 
                        else
                        {
                            if(slot._fxLegendQualiayEx != null && refGO.rResName != slot._fxLegendQualiayEx.name)
                            {
                                slot.AddCacheFx(slot._fxLegendQualiayEx); slot._fxLegendQualiayEx = null;
                            }
                            if(slot._fxLegendQualiayEx == null)
                            {
                                slot._fxLegendQualiayEx = slot.GetCacheFx(refGO.loaded.name);
                                if(slot._fxLegendQualiayEx == null)
                                {
                                    slot._fxLegendQualiayEx = GameObject.Instantiate<GameObject>(refGO.loaded, slot._icon.transform.parent);
                                    slot._fxLegendQualiayEx.name = refGO.loaded.name;
                                }
                                else
                                {
                                    slot._fxLegendQualiayEx.transform.parent = slot._icon.transform.parent;
                                }

                            }
                            slot._fxLegendQualiayEx.SetActive(true);
                            slot._fxLegendQualiayEx.transform.localEulerAngles = slot._frame.transform.localEulerAngles; 
                            slot._fxLegendQualiayEx.transform.localPosition = Vector3.zero;
                        }
                    }
                }
            }
            else if(itemConfig.rType == eItemType.smelt)
            {
                var _cfg = itemConfig as Game_ItemSmelt;
                if(_cfg.rExType == eSmeltExType.legendProp)
                {
                    RefGameObject refGO = Vals_LegendProp.Inst._fxBackSemlt;
                    if(refGO == null || refGO.rwAssetPath.isNull())
                    {
                        Debug.LogError("未找到对应的特效");
                    }
                    else
                    {
                        if(slot._fxLegendSmelt != null && refGO.rResName != slot._fxLegendSmelt.name)
                        {
                            slot.AddCacheFx(slot._fxLegendSmelt); slot._fxLegendSmelt = null;
                        }
                        if(slot._fxLegendSmelt == null)
                        {
                            slot._fxLegendSmelt = slot.GetCacheFx(refGO.loaded.name);
                            if(slot._fxLegendSmelt == null)
                            {
                                slot._fxLegendSmelt = GameObject.Instantiate<GameObject>(refGO.loaded, slot._icon.transform.parent);
                                slot._fxLegendSmelt.name = refGO.loaded.name;
                            }
                            else
                            {
                                slot._fxLegendSmelt.transform.parent = slot._icon.transform.parent;
                            }
                        }
                        slot._fxLegendSmelt.SetActive(true);
                        slot._fxLegendSmelt.transform.localEulerAngles = slot._frame.transform.localEulerAngles; 
                        slot._fxLegendSmelt.transform.localPosition = Vector3.zero;
                    }

                    if (_cfg.rShowLegendExFx)
                    {
                        // Index is the number of eItemQuality values minus one; with six values it
                        // reads entry 5.
                        refGO = Vals_LegendProp.Inst._fxBackQualiayEx[System.Enum.GetValues(typeof(eItemQuality)).Length - 1];
                        if(refGO == null || refGO.rwAssetPath.isNull())
                        {
                            Debug.LogError("未找到对应品质的神铸属性特效");
                        } 
                        else
                        {
                            if(slot._fxLegendQualiayEx != null && refGO.rResName != slot._fxLegendQualiayEx.name)
                            {
                                slot.AddCacheFx(slot._fxLegendQualiayEx); slot._fxLegendQualiayEx = null;
                            }
                            if(slot._fxLegendQualiayEx == null)
                            {
                                slot._fxLegendQualiayEx = slot.GetCacheFx(refGO.loaded.name);
                                if(slot._fxLegendQualiayEx == null)
                                {
                                    slot._fxLegendQualiayEx = GameObject.Instantiate<GameObject>(refGO.loaded, slot._icon.transform.parent);
                                    slot._fxLegendQualiayEx.name = refGO.loaded.name;
                                }
                                else
                                {
                                    slot._fxLegendQualiayEx.transform.parent = slot._icon.transform.parent;
                                }

                            }
                            slot._fxLegendQualiayEx.SetActive(true);
                            slot._fxLegendQualiayEx.transform.localEulerAngles = slot._frame.transform.localEulerAngles; 
                            slot._fxLegendQualiayEx.transform.localPosition = Vector3.zero;
                        }
                    }
                }
            }
            // active is set only in the equip quality branch, so smelt items and everything else
            // turn the level label's shadow and outline off.
            var shadow = slot._lv.GetComponent<Shadow>();
            if(shadow != null)
                shadow.enabled = active;
            var outline = slot._lv.GetComponent<CustomOutline>();
            if(outline != null)
                outline.enabled = active;
        }

        /// <summary>
        /// 为容器添加多个slots，至指定行数。为避免Copy出来的slots的子节点保持上一个slot的附属属性，先在父节点处就把显式属性设置好.
        /// </summary>
        private void appendSlots(int row) {
            // Grows the pool to row × 4 slots and never removes any. Example: 5 rows need 20; with
            // 12 present, 8 are created, the first named slot_3_0 from index 12.
            int slotTotalNum = row * _slotInRow;   //求出需要显示的Slot个数.
            // An unassigned array counts as zero slots.
            int slotNum = (_slots == null) ? 0 : _slots.Length;
            if (slotNum >= slotTotalNum)
                return;
            int addSlotsNum = slotTotalNum - slotNum;   //求出需要添加的slot个数.
            Ui_Backpack_Slot[] _slotsTemp = new Ui_Backpack_Slot[addSlotsNum];

            for (int idx = 0; idx < addSlotsNum; idx ++) {
                Ui_Backpack_Slot _slot = Instantiate(_slotProto, _items);
                int slotIdx = slotNum + idx;
                _slot.name = string.Format("slot_{0}_{1}", slotIdx / _slotInRow, slotIdx % _slotInRow);
                _slot.gameObject.to(true);
                _slot.rRectTrans.localEulerAngles = Vector3.zero;
                _slot.rRectTrans.localScale = Vector3.one;
                _slot.rRectTrans.anchoredPosition3D = Vector3.zero;
                // The same z angle from Ex.rand(3f) goes to both frame and background, so the two
                // tilt together; effects copy this angle later.
                var _tEuler = new Vector3 (0f, 0f, CommonCode.Ex.rand(3f)); 
                _slot._frame.transform.localEulerAngles = _tEuler;
                _slot.bgRt.localEulerAngles = _tEuler;

                _slotsTemp[idx] = _slot;
            }
            // The new slots are combined with the existing array through merge and stored back
            // into _slots.
            _slots = _slots.merge(_slotsTemp);//最终slots个数(合并前后<_slot>的存取情况).
        }

        /// <summary>
        /// Releases icon sprites and effects only; active state, hints and _userData stay until the
        /// next showAll resets them.
        /// </summary>
        private void clearSlots() {
            for (int idx = 0; idx < _slots.Length; idx ++) {
                Ui_Backpack_Slot _slot = _slots[idx];
                _slot._icon.sprite = null;
                _slot._iconShadow.sprite = null;
                if(_slot._fxLegendQualiay) { _slot.AddCacheFx(_slot._fxLegendQualiay); _slot._fxLegendQualiay = null;}//缓存(回收)特效
                if(_slot._fxLegendQualiayEx) { _slot.AddCacheFx(_slot._fxLegendQualiayEx); _slot._fxLegendQualiayEx = null;}
                if(_slot._fxLegendSmelt) { _slot.AddCacheFx(_slot._fxLegendSmelt); _slot._fxLegendSmelt = null;}
            }
        }

        /// <summary>
        /// Draw path coShow uses for item strings already in _itemStrLoaded, with the same type
        /// branches as coSetSlotIcon. Here availability also dims the equip frame (_colorOne or
        /// _colorHalf) and the rune frame and quality alpha.
        /// </summary>
        private void setSlotIcon(Ui_Backpack_Slot slot, string itemStr) {
            bool isAvailable = _myBackpack._filterFunc != null ? _myBackpack._filterFunc(itemStr) : true;
            bool isInSmelt = _myBackpack._isInSmeltFunc != null ? _myBackpack._isInSmeltFunc(itemStr) : false;
            string[] itemDatas = itemStr.toItemData();
            Game_Item itemConfig = Game_Item.getPfb(itemDatas[0]);
            slot.ShowIcon(itemConfig.rIcon);

            slot._icon.transform.localScale = _slotScaleNormal;
            slot._icon.transform.localPosition = _slotOffsetNormal;
            slot._iconShadow.transform.localScale = _shadowScaleNormal;

            slot._icon.color = new Color(slot._icon.color.r, slot._icon.color.g, slot._icon.color.b, isAvailable ? 1f : 0.5f);

            slot._hintChoosed.gameObject.SetActive(isInSmelt);
            slot._hintChoosed.color = Color.black;
            slot._qualityId = 0;
            slot._qualityColor = Vals.Inst._itemQuaColorDark.getVal(slot._qualityId);
            slot._isEmpty = false;
            // Held effects are released before drawing, as in coSetSlotIcon, so effects left over
            // from the previous item do not remain.
            if(slot._fxLegendQualiay) { slot.AddCacheFx(slot._fxLegendQualiay); slot._fxLegendQualiay = null;}//缓存(回收)特效
            if(slot._fxLegendQualiayEx) { slot.AddCacheFx(slot._fxLegendQualiayEx); slot._fxLegendQualiayEx = null;}
            if(slot._fxLegendSmelt) { slot.AddCacheFx(slot._fxLegendSmelt); slot._fxLegendSmelt = null;}
            switch (itemConfig.rType) {
                case eItemType.equip:
                    {
                        Game_ItemEquip_Save _equip = Game_ItemEquip_Save.loadStr(itemDatas[1]);
                        bool tMagic = _equip._enchant.isNotNull();
                        slot.ShowEnchant(tMagic);
                        slot._enchant.SetActive(false);
                        int _maxLv = Vals.getItemLvMax(_equip._quality);
                        
                        slot.ShowFrame(true);
                        slot._qualityId = (int)_equip._quality;
                        Color _tColor = Vals.Inst._itemQuaColorDark.getVal(slot._qualityId);
                        _tColor.a = isAvailable ? 1f : 0.5f;
                        // The quality colour carries the availability alpha, and the max hint
                        // below reuses it as is.
                        slot._qualityColor = _tColor;
                        slot._frame.sprite = _myBackpack._itemSprites[slot._qualityId];
                        slot._frame.color = isAvailable ? _myBackpack._colorOne : _myBackpack._colorHalf;
                        slot._num.gameObject.SetActive(false);
                        if (slot._lockIcon != null)
                            slot._lockIcon.SetActive(_equip._isLocked);
                        if (_equip._lv < _maxLv) {
                            slot._lv.gameObject.SetActive(true);
                            slot._hintMax.gameObject.SetActive(false);
                            slot._lv.textSet(CommonCode.Ex.rich("Lv", _myBackpack._colorLv, 20) + (Mathf.Max(1, _equip._lv)));
                        } else {
                            slot._lv.gameObject.SetActive(false);
                            slot._hintMax.gameObject.SetActive(true);
                        }
                        slot._hintMax.color = slot._qualityColor;

                        suitNames[0] = _equip._suitName;
                        suitNames[1] = _equip._exSuitName;
                        suitID = 0;
                        for (int suitI = 0; suitI < 2; suitI++){
                            if(suitNames[suitI].isNotNull()){
                                Sprite _icon = Vals.Inst._suitCfgs.getSuitIcon(suitNames[suitI]);
                                if(_icon != null)
                                {
                                    slot.showSpHint(suitID++, _icon);
                                }
                            }
                        }
                        while (suitID < 2)
                        {
                            slot.hideSpHint(suitID);
                            ++suitID;
                        }
                        slot._rebuildHint.SetActive(!_equip.rCanRebuild);
                        //speEffect
                        float _spItemPower = _equip._rEquipPower;
                        if(_spItemPower > 0.005f) {
                            slot._addPower.gameObject.SetActive(true);
                            slot._addPower.textSet(string.Format("+{0:0%}", _spItemPower));
                        } else
                            slot._addPower.gameObject.SetActive(false);
                        for (int _idx = 0; _idx < slot._runes.Length; _idx ++) {
                            string _runeId = _equip._rune.getVal(_idx);
                            if (_runeId.isNull()) {
                                slot._runes[_idx].gameObject.SetActive(false);
                            } else {
                                Game_Item _runeCfg = Game_Item.getPfb(_runeId.Substring(0, _runeId.IndexOf('+')));
                                if (_runeCfg == null) {
                                    slot._runes[_idx].gameObject.SetActive(false);
                                } else {
                                    Image _runeBg = slot._runes[_idx];
                                    _runeBg.gameObject.SetActive(true);
                                    _runeBg.sprite = _runeCfg.rIconTiny;
                                    Game_ItemRune _runeCfg2 = _runeCfg as Game_ItemRune;
                                    if (_runeCfg2 && _runeCfg2.rIsRuneforced) {
                                        _runeBg.color = Vals.Inst._runeTinyColor[1];
                                        _runeBg.GetComponent<Outline>().effectColor = Vals.Inst._runeTinyOutLineColor;
                                    } else {
                                        _runeBg.color = Vals.Inst._runeTinyColor[0];
                                        _runeBg.GetComponent<Outline>().effectColor = Vals.Inst._itemQuaColorDark.getVal((int)_equip._quality);
                                    }
                                }
                            }
                        }
                        break;
                    }
                case eItemType.rune:
                    {
                        slot.ShowFrame(true);
                        slot._frame.sprite = _myBackpack._itemSprites[slot._qualityId];
                        slot._frame.color = new Color(1f, 1f, 1f, isAvailable ? 1f : 0.5f);
                        slot._qualityColor.a = isAvailable ? 1f : 0.5f;
                        slot._num.gameObject.SetActive(false);
                        // Parsed from the whole item string, not from element 1 as equips are.
                        tempRuneSave = new Game_ItemRune_Save(itemStr);
                        ObscuredInt _tLv = tempRuneSave._lv;
                        if (_tLv < 5) {
                            slot._lv.gameObject.SetActive(true);
                            slot._hintMax.gameObject.SetActive(false);
                            slot._lv.textSet(CommonCode.Ex.rich("Lv", _myBackpack._colorLv, 20) + _tLv);
                        } else {
                            slot._lv.gameObject.SetActive(false);
                            slot._hintMax.gameObject.SetActive(true);
                        }
                        slot._hintMax.color = Vals.Inst._runeFrameColor;
                        if (slot._lockIcon != null)
                            slot._lockIcon.SetActive(tempRuneSave._isLocked);
                        break;
                    }
                case eItemType.book:
                    {
                        slot.ShowFrame(true);
                        slot._lv.gameObject.SetActive(false);
                        slot._hintMax.gameObject.SetActive(false);
                        slot._num.gameObject.SetActive(true);
                        slot._num.textSet(CommonCode.Ex.rich("x", 25) + Game_SaveLoad.getItemNum(itemStr, _group));
                        Game_ItemBook tItemBook = itemConfig as Game_ItemBook;
                        for(int i =0;i< tItemBook.rMatList.Length;i++)
                        {
                            checkedItemIdList.Clear();
                        }
                        var _tgtConfig = Game_Item.getPfb(tItemBook.rGenItem._itemId);
                        slot.ShowIconCover(_tgtConfig.rIcon); 
                        //适配ui
                        RectTransform _rTrans = slot._iconCover.transform as RectTransform;
                        if(slot._icon.sprite.name == "ic_book_reform")
                        {
                            _rTrans.anchoredPosition = _myBackpack._posReform;
                        }
                        else if(slot._icon.sprite.name == "ic_book_upg")
                        {
                            _rTrans.anchoredPosition = _myBackpack._posUpg;
                        }
                        else
                        {
                            _rTrans.anchoredPosition = _myBackpack._posOther;
                        }


                        // The generated item's quality picks the frame sprite, so a book's frame
                        // shows the quality of its output item.
                        slot._frame.sprite = _myBackpack._itemSprites[(int)tItemBook.rGenItem._quality];
                        slot._frame.color = Color.white;
                        if (slot._lockIcon != null)
                            slot._lockIcon.SetActive(Game_SaveLoad.IsItemLocked(itemDatas[0]));
                        break;
                    }
                default :
                    {
                        slot.ShowFrame(true);
                        slot._frame.sprite = _myBackpack._itemSprites[slot._qualityId];
                        slot._frame.color = Color.white;
                        slot._lv.gameObject.SetActive(false);
                        slot._hintMax.gameObject.SetActive(false);
                        slot._num.gameObject.SetActive(true);
                        Ui_Forge _forge = Glb<Ui_Forge>.Inst;
                        matCount = 0;
                        if (_forge != null)
                        {
                            matCount = _forge.getMatPutCount(itemStr);
                        }
                        // Count shown is the saved amount minus forge material, e.g. 5 owned and 2
                        // placed shows 3.
                        slot._num.textSet((""+ CommonCode.Ex.rich("x", 25)) + (Game_SaveLoad.getItemNum(itemStr, _group)-matCount).ToString());
                        if (slot._lockIcon != null)
                            slot._lockIcon.SetActive(Game_SaveLoad.IsItemLocked(itemDatas[0]));
                    }
                    break;
            }
            slot._hintNew.gameObject.SetActive(Game_SaveLoad.isItemHint(itemStr));
            slot._userData = itemStr;
            if (_myBackpack._selItems.Contains(itemStr)) {
                slot._hintChoosed.gameObject.SetActive(true);
                slot._hintChoosed.color = _myBackpack._hintColor;
            }

            bool hasRecommend = !_myBackpack.isInBreakUp && Vals_BDRecommendation.Inst.isRecommendEquip(itemStr);
            if(hasRecommend && itemConfig.rType == eItemType.rune && Glb<Ui_Desc_ItemEquip>.hasInst && Glb<Ui_Desc_ItemEquip>.Inst.gameObject.activeInHierarchy)
            {
                hasRecommend = hasRecommend && Vals_BDRecommendation.Inst.isRecommendRune(Glb<Ui_Desc_ItemEquip>.Inst.rItemStr, itemDatas[0]);
            }
            slot.refreshRecommend(hasRecommend);
            slot.refreshSeasonLimit(itemConfig.rSeasonLimit);
        }


      /// <summary>
      /// 拆解验证
      /// </summary>
      /// <returns>The item break up reward.</returns>
      /// <param name="item">Item.</param>
        public int getBreakUPReward(string item){

            // Returns a flag mask for break-up hints. Bits: 1 for three or more random properties,
            // 2 for a colour-1 property, 4 for a colour-2 property, 8 for a suit, 16 for a
            // property at its maximum, 32 when the equip cannot be rebuilt. Example: suit, not
            // rebuildable and three properties with one colour-1 gives 8|32|1|2 = 43. Items with
            // no config, and every type other than equip, give 0.
            string[] itemDatas = item.toItemData ();
            Game_Item itemConfig = Game_Item.getPfb(itemDatas[0]);

            int status = 0;

            if (itemConfig == null) {

                return   status;

            }

            switch (itemConfig.rType) {

            
            case eItemType.equip:
                {
                    Game_ItemEquip_Save _equip = Game_ItemEquip_Save.loadStr(itemDatas[1]);
                    //拥有套装
                    if(_equip.rHasSuit){
                            
                        status =  status | 8;

                    }
                    //不可重骰
                    if(!_equip.rCanRebuild){

                        status = status |32;
                    }

                    if (_equip.getRandProps().Count >= 3) {

                        //有随机属性
                        status = status | 1;

                    }

                    foreach (object[] data in _equip.getRandProps()) {
                        // Each property's colour tier is read from the second-to-last element of
                        // its data array.
                        int _color = data.getVal (data.Length - 2, 0);
                        switch(_color){
                        
                            //BLue
                        case  1:{

                                status = status | 2;


                                break;

                            }
                            //purple
                        case  2:{

                                status = status | 4;

                                break;

                            }

                        }

                        // Properties whose element 1 names a role skill take the skill branch;
                        // others compute the value from element 5 and element 4.
                        var roleSkillConfig = Game_RoleSkill.getPfb(data.getVal(1, ""));
                        if (roleSkillConfig == null) {
                            string propName = data.getVal (0, "");
                            Data_ItemRandProp _randProp = Vals.Inst.getItemRandProp(propName);
                            if (_randProp == null)
                                continue;
                            float _beyondLimitRate = data.getVal(5, 0f);
                            // A rate above 1 is reported through sendGaCheat with the role id and
                            // the rate, and the check continues.
                            if(_beyondLimitRate > 1f)
                                Game_ExFunc.sendGaCheat(Game_SaveLoad.rwRoleId + "_" + _beyondLimitRate.ToString(), "randProps");
                            float val = _randProp.getRateVal(_beyondLimitRate, data.getVal(4, 0));
                            float maxVal = _randProp.getRateVal(1, data.getVal(4, 0));

                            float max = Vals.Inst.getItemRandProp(propName)._valRange[_color]._max;
                            string propStr = string.Format(CommonCode.Ex.local(Vals.Inst.getItemRandProp(propName)._desc).Replace("{", "<color=#b64610ff>{").Replace("}", "}</color>"), val);
                            string propStrMax = string.Format(CommonCode.Ex.local(Vals.Inst.getItemRandProp(propName)._desc).Replace("{", "<color=#b64610ff>{").Replace("}", "}</color>"), maxVal);
                            // Values count as maximal when their formatted text equals the text at
                            // rate 1, so a difference smaller than the displayed precision still
                            // sets bit 16. The first such property returns at once, so later
                            // properties add no colour bits.
                            if (propStr != propStrMax)
                            {
                                continue;   
                            }

                            status = status | 16;
                            return status;

                        }
                        else {

                            // Skill branch: rate from element 4; the localised description loses
                            // ')' and splits on '(' into a template and numeric parts.
                            float _beyondLimitRate = data.getVal(4, 0f);
                            string propName = data.getVal(0, "");
                            Data_ItemRandProp _randProp = Vals.Inst.getItemRandProp(propName);
                            if (_randProp == null)
                                continue;
                            int max =  _randProp.getRateValI(_beyondLimitRate, _color);
                            int maxVal =  _randProp.getRateValI(1, _color);
                            int tMax = (int)Vals.Inst.getItemRandProp(propName)._valRange[_color]._max;
                            string[] desc = Vals.Inst.getItemRandProp(propName)._desc.local().Replace(")", "").Split('(');
                            string A = desc[0];
                            float[] Aa = new float[desc.Length - 1];
                            float[] Aa1 = new float[desc.Length - 1];
                            // Each part gives x1 + x2 × value for its two space-separated numbers.
                            // Example: part "10 2" with value 5 gives 20. Current and rate-1
                            // values are computed side by side.
                            for (int s = 1; s < desc.Length; s++)
                            {
                                string[] x = desc[s].Split(' ');
                                float x1 = x.getVal(0, 0f);
                                float x2 = x.getVal(1, 0f);
                                float Aa_b = x1 + x2 * max;
                                Aa[s - 1] = Aa_b;
                                float Aa_b1 = x1 + x2 * maxVal;
                                Aa1[s - 1] = Aa_b1;
                            }
                            string propStr = CommonCode.Ex.local(A).Replace("{", "<color=#b64610ff>{").Replace("}", "}</color>").formatWithArray(Aa);
                            string propStrMax = CommonCode.Ex.local(A).Replace("{", "<color=#b64610ff>{").Replace("}", "}</color>").formatWithArray(Aa1);
                            // Equal texts set bit 16 without returning, so later properties are
                            // still checked.
                            if (propStr == propStrMax)
                            {
                                status = status | 16;
                            }
                        }
                    }

                }
                break;
            
            }
            return status;
        }

        /// <summary>
        /// 检测滚动视角bug.
        /// </summary>
        public void checkSelItemShow() {
            // Keeps a selected item in view. If any active non-empty selected slot lies strictly
            // inside the band from minY + 280 to maxY - 280, nothing moves. Otherwise the first
            // selected slot found is scrolled to 140 inside the band edge it crossed.
            float _showMinY = _myBackpack.minY;
            float _showMaxY = _myBackpack.maxY;

            float limitMinY = _showMinY + 280f;
            float limitMaxY = _showMaxY - 280; 

            // Only active, non-empty slots whose _userData is in the backpack's selection count.
            foreach (Ui_Backpack_Slot tSlot in _slots) {
                if (tSlot.isActiveAndEnabled == false 
                    || tSlot._isEmpty == true)
                    continue;
                float y = tSlot.rRectTrans.anchoredPosition.y + _content.anchoredPosition.y;
                if (y > limitMinY && y < limitMaxY && _myBackpack._selItems.Contains (tSlot._userData as string)) {
                    return;
                }
            }
            //找物品
            foreach (Ui_Backpack_Slot tSlot in _slots) {
                if (tSlot.isActiveAndEnabled == false 
                    || tSlot._isEmpty == true)
                    continue;
                if (_myBackpack._selItems.Contains (tSlot._userData as string)) {
                    Vector2 anchor = _content.anchoredPosition;
                    float y = tSlot.rRectTrans.anchoredPosition.y + anchor.y;
                    if (y > limitMaxY) {
                        // Above the band the content moves so the slot lands at limitMaxY - 140,
                        // clamped at 0. Example: limitMaxY -280 and slot y -100 give max(-280 -
                        // 140 + 100, 0) = 0.
                        anchor.y = CommonCode.Ex.max (limitMaxY - 140 - tSlot.rRectTrans.anchoredPosition.y, 0f);
                        _content.anchoredPosition = anchor;
                        return;
                    }
                    else if (y < limitMinY) {
                        // Below the band the slot lands at limitMinY + 140. Example: minY -1200
                        // gives limitMinY -920, and a slot at -1500 gives anchor 720, putting it
                        // at -780.
                        anchor.y = limitMinY + 140f - tSlot.rRectTrans.anchoredPosition.y;
                        _content.anchoredPosition = anchor;
                    }
                    // Only the first selected slot found is considered, whether or not it had to
                    // move.
                    return;
                }
            }
        }
        #endregion


        /// <summary>
        /// Scratch for forge material counts, shared by lackSetSlot, coSetSlotIcon and setSlotIcon
        /// and reset to 0 before each use.
        /// </summary>
        int matCount = 0;
    }
}
