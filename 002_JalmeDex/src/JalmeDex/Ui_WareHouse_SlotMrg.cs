/*
 * Runs the warehouse grid for one item group and page. A coroutine sizes a pool of cloned slot
 * views to the group's slot count, fills them from sorted save data and spreads that work over
 * several frames. Update then shows only the rows near the scroll position. Slots move between
 * three collections: _slotCache holds clones not in use, _slots holds the grid in display order
 * with items first, and _emptySlots stacks the empty ones that RefreshAddSlot fills. A name search
 * records hidden slots in _filterHideSlots, and the content height is recomputed from what stays
 * visible. Pointer callbacks wired onto each clone handle selection and item dragging, and they
 * pass scroll drags on to the ScrollRect.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Rewired;
using System.Linq;
using UnityEngine.EventSystems;
using CommonCode;

namespace JalmeDex
{
    public class Ui_WareHouse_SlotMrg : MonoBehaviour
    {
        public class ItemSlotData
        {
            public string _itemStr;
            public bool _enable;
        }
        /// <summary>
        /// Template slot: it is cloned for every pooled slot and stays inactive, and its icon and
        /// shadow transforms are the rest values that cancelSelect restores.
        /// </summary>
        [SerializeField] Ui_WareHouse_Slot _slot;
        [SerializeField] RectTransform _scrollViewRect;
        [SerializeField] UnityEngine.UI.GridLayoutGroup _gridLayoutGroup;
        [SerializeField] RectTransform _content;
        [SerializeField] RectTransform _textCapacityRect;
        /// <summary>
        /// Icon scale, icon offset and shadow scale applied to the clicked slot; cancelSelect puts
        /// back the template's values.
        /// </summary>
        [SerializeField] Vector3 _slotScaleOnSel;
        [SerializeField] Vector3 _slotOffsetOnSel;
        [SerializeField] Vector3 _shadowScaleOnSel;

        /// <summary>
        /// Floating copy of the dragged item's icon, shadow and cover; it is shown only during an
        /// item drag and moved to the pointer by OnDrag.
        /// </summary>
        [SerializeField] protected RectTransform _dragTrans;
        [SerializeField] UnityEngine.UI.Image _dragImg;
        [SerializeField] UnityEngine.UI.Image _dragImgShadow;
        [SerializeField] UnityEngine.UI.Image _dragImgCover;


        protected ItemGroup _itemGroup;
        protected int _curPage;
        protected UnityEngine.UI.ScrollRect _scrollRect;
        protected string _curSearchMsg;
        WarehouseUtil.ItemsSortData _itemsSortData;

        /// <summary>
        /// Running fill coroutine; RefreshAll stops it before starting another so two fills never
        /// write the same slots, and it is set to null when a fill completes.
        /// </summary>
        protected Coroutine _coRefreshSlotItem;

        /// <summary>
        /// Content Y at the last visibility pass; Update recomputes only when the real position
        /// differs, so setting this to 0 forces a pass whenever the content is not exactly at 0.
        /// </summary>
        float _contentPosY;
        Ui_WareHouse_Slot _lastSelection;

        /// <summary>
        /// Number of slot clones created so far, counting both those in the grid and those pooled.
        /// </summary>
        protected int rSlotItemAllCount
        {
            get
            {
                return _slots == null ? 0 : _slots.Count + _slotCache.Count;
            }
        }

        /// <summary>
        /// Slots in display order, sorted items first and then empties; a slot's index here is its
        /// grid position, which drives row visibility.
        /// </summary>
        protected List<Ui_WareHouse_Slot> _slots = new List<Ui_WareHouse_Slot>();
        /// <summary>
        /// Empty slots of _slots, pushed in ascending index, so Pop returns the empty slot nearest
        /// the end.
        /// </summary>
        protected Stack<Ui_WareHouse_Slot> _emptySlots = new Stack<Ui_WareHouse_Slot>();
        /// <summary>
        /// Inactive clones not in the current grid, reused before any new clone is made.
        /// </summary>
        Stack<Ui_WareHouse_Slot> _slotCache = new Stack<Ui_WareHouse_Slot>();
        /// <summary>
        /// Slots hidden by a filter, mapped to the reasons hiding them; a slot is shown again only
        /// when it leaves this map.
        /// </summary>
        Dictionary<Ui_WareHouse_Slot, List<eSlotFilterType>> _filterHideSlots = new Dictionary<Ui_WareHouse_Slot, List<eSlotFilterType>>();
        /// <summary>
        /// Lookup cache handed to WarehouseUtil.FilterItemsMsg and kept across searches.
        /// </summary>
        Dictionary<int, string> _filterItemNameCache = new Dictionary<int, string>();

        
        /// <summary>
        /// Inclusive range of grid rows currently shown; these defaults apply until Update first
        /// sees the content move.
        /// </summary>
        protected int _minPosY = 0;
        protected int _maxPosY = 130;

        /// <summary>
        /// Hides the template so only clones appear in the grid.
        /// </summary>
        public void Start()
        {
            _slot.gameObject.SetActive(false);
            _scrollRect = _scrollViewRect.GetComponent<UnityEngine.UI.ScrollRect>();
        }
        void OnEnable()
        {
            _dragTrans.gameObject.SetActive(false);
        }

        /// <summary>
        /// Clearing the filter first reactivates every slot the search had hidden, so the fill
        /// starts with all slots active and no search text.
        /// </summary>
        public void RefreshAll(ItemGroup itemGroup, int pageNum)
        {
            if (_coRefreshSlotItem != null)
                StopCoroutine(_coRefreshSlotItem);

            _itemGroup = itemGroup;
            _curPage = pageNum;

            _dragTrans.gameObject.SetActive(false);
            ClearFilterItems();

            _coRefreshSlotItem = StartCoroutine(coRefreshSlotItemAll(itemGroup, pageNum));
        }

        /// <summary>
        /// 刷新格子内的物品
        /// </summary>
        /// <param name="itemGroup"></param>
        /// <param name="pageNum"></param>
        /// <returns></returns>
        protected IEnumerator coRefreshSlotItemAll(ItemGroup itemGroup, int pageNum)
        {
            // Everything is hidden first, so stale items are not seen during the frames the fill
            // spans.
            if (_slots != null)
            {
                foreach (var itr in _slots)
                {
                    itr.showSlot(false);
                }
            }

            WarehouseGroupInfo groupInfo = SingletonConfig<WarehouseConfig>.instance.GetGroupInfo(itemGroup);
            // Makes enough clones for groupInfo._count and waits a frame when appendSlots returns
            // true. That also happens when it added none because the total already equals the
            // count.
            if (appendSlots(groupInfo._count)) yield return null;

            WarehouseSaveItemInfo[] itemsInfo = WarehouseSave.instance.GetItemsInfo(itemGroup, pageNum);
            // Sorted item list; its order decides which slot shows which item, and later adds and
            // removes keep it in step.
            _itemsSortData = WarehouseUtil.WareHouseItemsSort(itemsInfo);



            if (_slots == null)
            {
                for (int i = 0; i < groupInfo._count; i++)
                {
                    var slot = _slotCache.Pop();
                    slot.showSlot(false);
                    _slots.Add(slot);
                }
            }
            else if (_slots.Count < groupInfo._count)
            {
                // Takes the missing slots from the pool, which appendSlots has just filled so that
                // used plus pooled is at least the needed total.
                int newAdd = groupInfo._count - _slots.Count;

                for (int i = 0; i < newAdd; i++)
                {
                    var slot = _slotCache.Pop();
                    slot.showSlot(false);
                    _slots.Add(slot);
                }
            }
            else if (_slots.Count > groupInfo._count)
            {
                // Surplus slots come off the end and go back to the pool, inactive, until the list
                // matches the group size.
                while (_slots.Count != groupInfo._count)
                {
                    int lastEle = _slots.Count - 1;
                    var removeCutscene = _slots[lastEle];
                    _slotCache.Push(removeCutscene);
                    _slots.RemoveAt(lastEle);
                    removeCutscene.gameObject.SetActive(false);

                }
            }

            // Visible height below the top padding. Dividing it by the cell height and adding one
            // gives the rows that fit: a 600 view with padding 20 and spacing 10 leaves 570, and
            // with 100-high cells that is 5 + 1 = 6 rows.
            var topRow = _scrollViewRect.rect.size.y - _gridLayoutGroup.padding.top - _gridLayoutGroup.spacing.y;
            int eachRow = (int)(topRow / _gridLayoutGroup.cellSize.y) + 1;

            //先刷新前行数
            int fireRefreshCount = eachRow * SingletonConfig<WarehouseConfig>.instance.rData._sizeX;
            // Slots before fireRefreshCount (rows times _sizeX, so 30 for 6 rows of 5) are filled
            // in the first frame. After that the loop yields once, then at the end of every row,
            // so the rest of a large grid fills over several frames.
            bool fireRefreshWait = false;
            // Rebuilt below in ascending index, so the top of the stack is the last empty slot.
            _emptySlots.Clear();

            for (int i = 0; i < groupInfo._count; i++)
            {
                // Items fill slots 0..n-1 in sorted order, and every slot after them is empty.
                if (_itemsSortData._itemData.Count > i)
                {
                    _slots[i].Init(_itemsSortData._itemData[i], i);
                }
                else
                {
                    _slots[i].Init(null, i);
                    _emptySlots.Push(_slots[i]);
                }

                //刷新格子是否显示
                SetSlotActive(_slots[i], i);

                // With _sizeX 5 and 30 first-frame slots, the waits fall after slots 30, 34, 39,
                // 44 and so on.
                if (i >= fireRefreshCount)
                {
                    if (fireRefreshWait == false)
                    {
                        fireRefreshWait = true;
                        yield return null;
                    }
                    else if(i % SingletonConfig<WarehouseConfig>.instance.rData._sizeX == SingletonConfig<WarehouseConfig>.instance.rData._sizeX - 1)
                        yield return null;
                }
            }
            // Height uses the full group count, since the filter was cleared before the fill.
            RefreshContentSize();

            _coRefreshSlotItem = null;
        }

        /// <summary>
        /// Puts a new item into the grid without a full refresh. The empty slot on top of the stack
        /// leaves its place and is reinserted at the sorted index, so _slots keeps its length. Does
        /// nothing when no slot is empty.
        /// </summary>
        public void RefreshAddSlot(WarehouseSaveItemInfo itemInfo)
        {
            if (_emptySlots.Count <= 0)
                return;

            // Adds the item to the sort data and returns the index where it lands.
            int insertIndex = WarehouseUtil.WareHouseAddItemsSort(_itemsSortData, itemInfo);

            var emptySlot = _emptySlots.Pop();
            _slots.Remove(emptySlot);
            emptySlot.Init(itemInfo, insertIndex);

            SetSlotActive(emptySlot, insertIndex);

            _slots.Insert(insertIndex, emptySlot);

            FilterItem(emptySlot);
            // Positions after the insert have moved, so Update is made to recompute the visible
            // rows.
            _contentPosY = 0;

            //刷新参数， 每个格子的按键关联
            CommonCode.Glb<Ui_WareHouse>.Inst.RefrreshZeroSlotShow();
        }
        /// <summary>
        /// Takes an item's slot, matched by its item string, out of its sorted place and appends it
        /// at the end as an empty slot, which keeps the items-then-empties order. Returns if no
        /// slot holds the item.
        /// </summary>
        public void RefreshRemoveSlot(WarehouseSaveItemInfo itemInfo)
        {
            var slot = _slots.Find(val => val.rUserData == itemInfo._item);
            if (slot == null)
                return;

            _slots.Remove(slot);
            WarehouseUtil.WareHouseRemoveItemsSort(_itemsSortData, itemInfo);


            // Index the slot will have once it is appended to the end.
            int removeSlotIndex = _slots.Count;

            // An item drag in progress is ended first, so the drag icon is hidden and the slot
            // visuals are restored; eventData is null there, and OnEndDrag's item branch does not
            // read it.
            if (_isDrag && _isDragItem)
            {
                OnEndDrag(null, slot);
            }

            slot.Init(null, removeSlotIndex);

            SetSlotActive(slot, removeSlotIndex);

            _slots.Add(slot);
            _emptySlots.Push(slot);


            // Re-applies the active search, under which an empty slot is hidden.
            FilterItem(slot);
            _contentPosY = 0;

            //刷新参数， 每个格子的按键关联
            CommonCode.Glb<Ui_WareHouse>.Inst.RefrreshZeroSlotShow();
        }
        public void RefreshSlotNum(WarehouseSaveItemInfo itemInfo)
        {
            int index = _slots.FindIndex(val => val.rUserData == itemInfo._item);
            if (index < 0)
                return;

            _slots[index].RefreshItemNum();
        }



        /// <summary>
        /// 刷新Content高度
        /// </summary>
        public void RefreshContentSize(bool checkFilterHide = false)
        {
            float height = GetContentSizeY(checkFilterHide);
            _content.sizeDelta = new Vector2(_content.sizeDelta.x, height);
        }
        /// <summary>
        /// Rows are the count divided by _sizeX, rounded up; with checkFilterHide, only slots not
        /// in _filterHideSlots count. E.g. 23 slots with _sizeX 5 give 5 rows; with a 40-high
        /// capacity text, padding 20+20, 100 cells and 10 spacing, the height is 80 + 5 * 110 =
        /// 630.
        /// </summary>
        protected float GetContentSizeY(bool checkFilterHide = false)
        {
            var groupInfo = SingletonConfig<WarehouseConfig>.instance.GetGroupInfo(_itemGroup);
            int count = groupInfo._count;
            int rowOverall = count / SingletonConfig<WarehouseConfig>.instance.rData._sizeX;

            if (checkFilterHide == true)
            {
                count = groupInfo._count - _filterHideSlots.Count;
                rowOverall = count / SingletonConfig<WarehouseConfig>.instance.rData._sizeX;
            }

            if (count % SingletonConfig<WarehouseConfig>.instance.rData._sizeX != 0)
                rowOverall += 1;

            float formatOffset = _textCapacityRect.sizeDelta.y + _gridLayoutGroup.padding.top + _gridLayoutGroup.padding.bottom;
            float slotSize = _gridLayoutGroup.cellSize.y + _gridLayoutGroup.spacing.y;

            return formatOffset + slotSize * rowOverall;
        }

        /// <summary>
        /// Applies the current search to one changed slot; when isNull reports no search text,
        /// nothing is hidden.
        /// </summary>
        public void FilterItem(Ui_WareHouse_Slot slot)
        {
            //在搜索条件下
            if (_curSearchMsg.isNull())
            {
                return;
            }

            FilterItemName(_curSearchMsg, slot);
        }

        /// <summary>
        /// Shows every filter-hidden slot and forgets the search, whatever the hide reasons were.
        /// </summary>
        public void ClearFilterItems()
        {
            foreach (var itr in _filterHideSlots)
            {
                itr.Key.gameObject.SetActive(true);
            }
            _filterHideSlots.Clear();
            _curSearchMsg = "";
        }
        /// <summary>
        /// Drops only the searchMsg reason. A hidden slot that is empty, or whose localised name
        /// does not contain name ignoring case, loses that reason. Slots still holding other
        /// reasons stay hidden in the rebuilt map, and the rest are shown. A slot whose prefab
        /// lookup returns null is skipped, so it is absent from the new map.
        /// </summary>
        public void ClearFilterItemsName(string name)
        {
            Dictionary<Ui_WareHouse_Slot, List<eSlotFilterType>> newFilterHideSlots = new Dictionary<Ui_WareHouse_Slot, List<eSlotFilterType>>();
            foreach (var itr in _filterHideSlots)
            {
                Ui_WareHouse_Slot slot = itr.Key;
                string itemStr = slot.rUserData;
                bool isMatch = false;
                if (itemStr.isNull())
                {
                    isMatch = true;
                }
                else
                {
                    Game_Item pfb = Game_Item.getPfb(Ex.toItemData(itemStr)[0]);
                    if (pfb == null)
                        continue;

                    var local = pfb.rGameName.local();
                    if (local.ToUpper().IndexOf(name.ToUpper()) < 0)
                        isMatch = true;
                }

                List<eSlotFilterType> filterTypes = itr.Value;

                if (isMatch == true)
                {
                    if (filterTypes.Contains(eSlotFilterType.searchMsg))
                    {
                        filterTypes.Remove(eSlotFilterType.searchMsg);
                    }
                }

                if (filterTypes.Count > 0)
                {
                    newFilterHideSlots.Add(itr.Key, itr.Value);
                    continue;
                }

                slot.gameObject.SetActive(true);

            }

            _filterHideSlots = newFilterHideSlots;

            // Height counts only the slots that are still hidden.
            RefreshContentSize(true);
            _curSearchMsg = "";
        }

        /// <summary>
        /// Sets the search, applies it to each slot in _slots, then sizes the content to the slots
        /// left visible.
        /// </summary>
        public void FilterItemsName(string name)
        {
            _curSearchMsg = name;

            for (int i = 0; i < _slots.Count; ++i)
            {
                FilterItemName(name, _slots[i]);
            }

            RefreshContentSize(true);
        }

        /// <summary>
        /// Here isMatch true means the slot gets hidden: always for an empty slot, and for an item
        /// that WarehouseUtil.FilterItemsMsg flags for name. Reasons accumulate without duplicates.
        /// A slot that passes is removed from the map together with all its reasons and shown.
        /// </summary>
        protected void FilterItemName(string name, Ui_WareHouse_Slot slot)
        {
            //找出名称符合的
            bool isMatch = false;
            if (slot.rUserData.isNull())
            {
                isMatch = true;
            }
            else
            {
                isMatch = WarehouseUtil.FilterItemsMsg(name, slot.rItem, _filterItemNameCache);
            }

            if (isMatch == true)
            {
                //不符合搜索的物品， 隐藏
                if (!_filterHideSlots.ContainsKey(slot))
                {
                    _filterHideSlots.Add(slot, new List<eSlotFilterType>());
                }

                if (!_filterHideSlots[slot].Contains(eSlotFilterType.searchMsg))
                    _filterHideSlots[slot].Add(eSlotFilterType.searchMsg);

                //拖拽物品时 不进行下面的操作
                if (_isDrag == false)
                    slot.gameObject.SetActive(false);
            }
            else
            {
                //符合搜索的物品， 解除之前的隐藏
                if (_filterHideSlots.ContainsKey(slot))
                {
                    _filterHideSlots.Remove(slot);
                    //一定要放在后面，上面_filterHideSlots操作之前
                    slot.gameObject.SetActive(true);
                }
            }
        }

        /// <summary>
        /// True when the number of filter-hidden slots equals the number of grid slots, meaning the
        /// search hides everything.
        /// </summary>
        public bool ZeroSlotShow()
        {
            bool result = _filterHideSlots.Count == _slots.Count;

            return result;
        }

        /// <summary>
        /// Clones the template until used plus pooled slots reach row, which is a slot count.
        /// Returns false only when more clones exist than asked for; equal counts return true with
        /// nothing made.
        /// </summary>
        bool appendSlots(int row)
        {
            //当前可操作的
            var oldCount = rSlotItemAllCount;
            if (oldCount > row)
            {
                return false;
            }


            int appendRow = row - oldCount;
            //扩建
            for (int i = 0; i < appendRow; i++)
            {
                // Each clone sits under the template's parent with a reset transform and a random
                // tilt on its background. It starts inactive and pooled, with its pointer events
                // routed to this manager.
                var node = Instantiate(_slot, _slot.transform.parent);

                node.rRectTrans.localEulerAngles = Vector3.zero;
                node.rRectTrans.localScale = Vector3.one;
                node.rRectTrans.anchoredPosition3D = Vector3.zero;

                var angle = new Vector3(0, 0, CommonCode.Ex.rand(3f));
                node._bgQua.transform.localEulerAngles = angle;

                node.gameObject.SetActive(false);

                node.onPointerClick = OnPointerClick;
                node.onDrag = OnDrag;
                node.onDrop = OnDrop;
                node.onBeginDrag = OnBeginDrag;
                node.onEndDrag = OnEndDrag;
                _slotCache.Push(node);
            }
            return true;
        }

        /// <summary>
        /// Shows a slot only when its row, index / _sizeX, lies in _minPosY.._maxPosY; e.g. index
        /// 17 with _sizeX 5 is row 3.
        /// </summary>
        protected void SetSlotActive(Ui_WareHouse_Slot slot, int index)
        {
            int posY = index / SingletonConfig<WarehouseConfig>.instance.rData._sizeX;

            bool show = posY >= _minPosY && posY <= _maxPosY;

            slot.showSlot(show);
        }

        /// <summary>
        /// 主动剔除不可见物品
        /// </summary>
        void Update()
        {
            //滚动位置变化 更新 可见视窗
            if (_content.anchoredPosition.y != _contentPosY)
            {
                // Row pitch in content units.
                float offset = _gridLayoutGroup.cellSize.y + _gridLayoutGroup.spacing.y;

                // The first visible row comes from the scroll offset past the top padding. The
                // last row is one beyond what the view height holds, and one row above is then
                // added. E.g. y 450, padding 20, pitch 110 and view 600: 430/110 gives 3, 600/110
                // + 1 + 3 gives 9, and the range becomes 2..9.
                _minPosY = (int)(CommonCode.Ex.max(_content.anchoredPosition.y - _gridLayoutGroup.padding.top, 0f) / offset);
                _maxPosY = (int)(_scrollViewRect.rect.size.y / offset) + 1 + _minPosY;

                _minPosY--;

                // Inactive slots, which the search hid, are skipped and the rest are numbered
                // consecutively, matching the layout group, which places only active children.
                var count = 0;
                for (int i = 0; i < _slots.Count; ++i)
                {
                    if (_slots[i].gameObject.activeSelf == false)
                        continue;

                    SetSlotActive(_slots[i], count++);
                }

                _contentPosY = _content.anchoredPosition.y;
            }

        }

        /// <summary>
        /// Ignored during the guide and for slots without an icon sprite or item. In quick access
        /// mode the click sends the item to the backpack. Otherwise the slot becomes the selection:
        /// its new-item hint is cleared, its icon is enlarged and offset, the backpack's selection
        /// is dropped and the glow is applied.
        /// </summary>
        public void OnPointerClick(PointerEventData eventData, Ui_WareHouse_Slot sender)
        {
            if (Ui_Guide.isInGuide())
            {
                return;
            }

            if (sender == null)
                return;
            if (sender._icon.sprite == null)
                return;


            if (sender.rUserData.isNull())
                return;


            if (CommonCode.Glb<Ui_WareHouse>.hasInst && CommonCode.Glb<Ui_WareHouse>.Inst.rQuickAccess)
            {
                //将物品放入backpack空格子
                CommonCode.Glb<Ui_WareHouse>.Inst.WareHouseToBackpackSlot(sender.rUserData);
                this.cancelSelect();
            }
            else
            {
                this.cancelSelect();
                this._lastSelection = sender;

                if (sender.rUserData.isNotNull())
                {
                    WarehouseSave.instance._hintNewItems.Remove(sender.rUserData);
                    sender._hintNew.SetActive(false);
                }

                UiEvt.onClick(sender.gameObject);

                sender._icon.transform.localScale = _slotScaleOnSel;
                sender._icon.transform.localPosition = _slotOffsetOnSel;

                sender._iconShadow.transform.localScale = _shadowScaleOnSel;

                if (CommonCode.Glb<Ui_Backpack>.hasInst)
                    CommonCode.Glb<Ui_Backpack>.Inst.cancelSelect();

                if (_lastSelection != null)
                {
                    Material mat = CommonCode.ResLoader.Load<Material>("uiItemGlow");
                    // Only an icon still on its default material gets the glow material, tinted
                    // with the item's quality colour.
                    if (_lastSelection._icon.material == _lastSelection._icon.defaultMaterial)
                    {
                        _lastSelection._icon.material = mat;
                        _lastSelection._icon.material.SetColor("_TintColor", _lastSelection.rQualityColor);
                    }
                }
            }
        }

        /// <summary>
        /// Both overloads hand the dragged object and the drop target to UiEvt.onDrop.
        /// </summary>
        public void OnDrop(PointerEventData eventData, Ui_WareHouse_Slot sender)
        {
            UiEvt.onDrop(eventData.pointerDrag, sender.gameObject);
        }
        public void OnDrop(PointerEventData eventData, Ui_WareHouse sender)
        {
            UiEvt.onDrop(eventData.pointerDrag, sender.gameObject);
        }

        /// <summary>
        /// During an item drag the floating icon follows the pointer, converted from screen to the
        /// warehouse panel's UI space with the game camera; otherwise the drag scrolls the list.
        /// </summary>
        public void OnDrag(PointerEventData eventData, Ui_WareHouse_Slot sender)
        {
            if (_isDragItem)
            {
                if (sender._icon.sprite == null)
                    return;

                var cam = CommonCode.Glb<Game_CamMgr>.Inst.rCam;
                _dragTrans.anchoredPosition = Ex.screenToUi(eventData.position, cam, CommonCode.Glb<Ui_WareHouse>.Inst.transform as RectTransform);
            }
            else
                _scrollRect.OnDrag(eventData);
        }

        /// <summary>
        /// Set in OnBeginDrag and kept until the next one, since OnEndDrag leaves it unchanged.
        /// </summary>
        bool _isDragItem = false;
        public bool rIsDragItem { get { return _isDragItem; } }
        /// <summary>
        /// True between OnBeginDrag and OnEndDrag; while it is set, FilterItemName records hidden
        /// slots but does not deactivate them.
        /// </summary>
        bool _isDrag = false;
        public bool rIsDrag { get { return _isDrag; } }
        /// <summary>
        /// The first drag delta picks the mode: a mainly horizontal move on a slot with an item
        /// drags the item, e.g. (5, 2), while (2, 5) or an empty slot scrolls. The floating icon
        /// copies the slot's sprites, and the slot is dimmed to 30% alpha with its shadow hidden.
        /// </summary>
        public void OnBeginDrag(PointerEventData eventData, Ui_WareHouse_Slot sender)
        {
            var v = eventData.delta;
            _isDragItem = Mathf.Abs(v.x) * 1.0f > Mathf.Abs(v.y);
            _isDragItem = _isDragItem && sender.rUserData.isNotNull();
            _isDrag = true;

            //滑动效果
            if (_isDragItem)
            {
                // With no icon sprite the drag flags stay set, but no drag visuals appear.
                if (sender._icon.sprite == null)
                    return;
                _dragTrans.gameObject.SetActive(true);

                _dragImg.sprite = sender._icon.sprite;
                _dragImg.SetNativeSize();

                _dragImgShadow.sprite = sender._icon.sprite;
                _dragImgShadow.SetNativeSize();

                _dragImgCover.sprite = sender._iconCover.sprite;
                if (_dragImgCover.sprite != null)
                {
                    _dragImgCover.gameObject.SetActive(true);
                    _dragImgCover.SetNativeSize();
                }
                else
                {
                    _dragImgCover.gameObject.SetActive(false);
                }

                sender._icon.color = new Color(1, 1, 1, 0.3f);
                sender._iconCover.color = new Color(1, 1, 1, 0.3f);
                sender._iconShadow.gameObject.SetActive(false);

                var item = Game_Item.getPfb(Ex.toItemData(sender.rUserData)[0]);
                if (item.rType == eItemType.equip || item.rType == eItemType.smelt)
                {
                    Game_ExFunc.closeAllDesc();
                }
            }
            else
                _scrollRect.OnBeginDrag(eventData);
        }
        /// <summary>
        /// After an item drag this restores the dimmed slot; otherwise it finishes the ScrollRect
        /// drag and hides the floating icon.
        /// </summary>
        public void OnEndDrag(PointerEventData eventData, Ui_WareHouse_Slot sender)
        {
            _isDrag = false;
            if (_isDragItem)
            {
                if (sender._icon.sprite == null)
                    return;
                _dragTrans.gameObject.SetActive(false);

                sender._icon.color = Color.white;
                sender._iconCover.color = Color.white;
                sender._iconShadow.gameObject.SetActive(true);
            }
            else
            {
                _scrollRect.OnEndDrag(eventData);
                //处理 尾部刷新的问题
                _dragTrans.gameObject.SetActive(false);
            }
        }
        /// <summary>
        /// Restores the last selection's icon and shadow to the template's transform values and
        /// clears its material; _lastSelection itself is kept.
        /// </summary>
        public void cancelSelect()
        {
            if (_lastSelection != null)
            {
                _lastSelection._icon.transform.localScale = _slot._icon.transform.localScale;
                _lastSelection._icon.transform.localPosition = _slot._icon.transform.localPosition;

                _lastSelection._iconShadow.transform.localScale = _slot._iconShadow.transform.localScale;

                _lastSelection._icon.material = null;
            }
        }
    }
}
