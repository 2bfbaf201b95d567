/*
 * Shows a scrollable list of legend properties grouped by tag and filtered by quality and search
 * text, in one of three display modes. Init builds _dicTagProp once from the sorted input. Each
 * filter change rebuilds _dicSearchTagProp from it, refreshes the tag buttons' counts and
 * reselects the current tag, so the LoopListView2 shows the filtered list for that tag. UpdateItem
 * fills each row from _curPropList and the forge save data. In Mintmark mode a row click stores
 * _curPropData, which BtnOk passes to the onOk callback before closing. Init must run before any
 * button is used, because it adds the listeners that destroy removes.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using CommonCode;
using DG.Tweening;
using SuperScrollView;

namespace JalmeDex
{
    // 传奇属性装备列表页
    public class Ui_LegendProp_EquipPropList : Ui_Generic_ex
    {
        /// <summary>
        /// Chooses the UI state, how rows are filled, how the list is sorted and how the window
        /// closes. HandBook changes no UI state in InitUi, sorts with both flags set and closes
        /// after a delay.
        /// </summary>
        public enum eEquipPropListType
        {
            Mintmark, // 天罡刻印装备
            EquipDesc, // 装备概述
            HandBook, // 手册
        }
        /// <summary>
        /// Prefab name passed to NewListViewItem for every row.
        /// </summary>
        [SerializeField] string _propItemName = "";

        [SerializeField] Text _textTitle;
        
        [SerializeField] Ui_LegendProp_EquipPropList_TagItem _tagBtnItem;

        [SerializeField] LoopListView2 _loopListView;

        [SerializeField] CustomUiState _uiState;
        
        [SerializeField] Button _btnShowSearchQua;
        
        [SerializeField] Button _btnHideSearchQua;
        
        [SerializeField] RectTransform _searchQuaArrows;
        
        [SerializeField] Text _textSearchQua;
        
        [SerializeField] Image _searchQuaBg;
        
        [SerializeField] CanvasGroup _seachQuaList;
        
        [SerializeField] Ui_LegendProp_EquipPropList_SearchQuaItem _searchQuaItem;
        
        [SerializeField] InputField _searchInput;

        [SerializeField] Button _btnHide;

        [SerializeField] Button _btnOk;

        [SerializeField] Button _btnSearchMsgEnd;
        /// <summary>
        /// Indexed by the integer value of each LegenPropTag, so it needs an entry for every tag
        /// value that can appear in _dicTagProp.
        /// </summary>
        [SerializeField] Sprite[] _tagIcons;
        [SerializeField] private GameObject _ruleView;

        /// <summary>
        /// The list currently shown; it is the same list object stored in _dicSearchTagProp for the
        /// selected tag, not a copy.
        /// </summary>
        protected List<Vals_LegendProp.legendProp> _curPropList = new List<Vals_LegendProp.legendProp>();

        protected List<Ui_LegendProp_EquipPropList_TagItem> _tagBtnItemList = new List<Ui_LegendProp_EquipPropList_TagItem>();

        protected eEquipPropListType _uiType;

        protected Action<Vals_LegendProp.legendProp> _onOk;

        protected Action _onHide;

        protected int _searchQua = -1; // -1表示品质为空

        protected string _searchMsg = "";

        protected Dictionary<LegenPropTag, List<Vals_LegendProp.legendProp>> _dicTagProp = new Dictionary<LegenPropTag, List<Vals_LegendProp.legendProp>>(); // 所有的tag，以及对应的属性

        /// <summary>
        /// Subset of _dicTagProp left after the quality and search-text filters; rebuilt by
        /// RefreshSearchTagPropData, and its counts drive the tag buttons.
        /// </summary>
        protected Dictionary<LegenPropTag, List<Vals_LegendProp.legendProp>> _dicSearchTagProp = new Dictionary<LegenPropTag, List<Vals_LegendProp.legendProp>>(); // 所有的tag，以及对应的属性

        protected Ui_LegendProp_EquipPropList_TagItem _curTagItem;

        /// <summary>
        /// Selected property in Mintmark mode; reset to null when a filter change removes it from
        /// the shown list.
        /// </summary>
        protected Vals_LegendProp.legendProp _curPropData;

        protected DG.Tweening.Tween _searchQuaListTween;

        [SerializeField] RefGameObject _refFxBgLoop;

        [SerializeField] Transform _bg;

        /// <summary>
        /// Caches each property's description text by the property's hash code, so text searches
        /// call GetRandPropDes at most once per hash code.
        /// </summary>
        protected Dictionary<int, string> _filterItemMsgCache = new Dictionary<int, string>();
        
        protected List<Ui_LegendProp_EquipPropList_SearchQuaItem> _searchQuaItemList = new List<Ui_LegendProp_EquipPropList_SearchQuaItem>();

        protected Ui_LegendProp_EquipPropList_SearchQuaItem _curSelectSearchQuaItem;
        
        public Animator _ani;
        
        protected GameObject _fxBg;

        /// <summary>
        /// Hides the rule view and, if the looping background effect is loaded, places a copy under
        /// _bg with its rotation reset.
        /// </summary>
        void Start()
        {
       
            if (_ruleView)
            {
                _ruleView.gameObject.SetActive(false);
            }
            // 初始化背景动效
            if (_refFxBgLoop.loaded != null)
            {
        
                _fxBg = Instantiate(_refFxBgLoop.loaded, _bg);
                _fxBg.transform.localEulerAngles = Vector3.zero;
            }
            
           

        }

        /// <summary>
        /// Guards ui_destroy so the hide callback and listener removal run only once, although
        /// Hide, BtnOk and outside callers can all reach it.
        /// </summary>
        bool _isDestroy = false;
        public override void ui_destroy()
        {
            if (_isDestroy) return;
            _isDestroy = true;
            _onHide?.Invoke();
            RemoveBtnClickListener();
            // HandBook mode defers the base destroy by 0.5 seconds; other modes destroy at once.
            if (_uiType == eEquipPropListType.HandBook)
            {
                Ex.delayCallAbs(0.5f, E_Destroy);
            }
            else
            {
                base.ui_destroy();
            }
        }

        void E_Destroy()
        {
            // The object may already be gone when the delayed call fires.
            if (this == null) return;
            base.ui_destroy();
        }

        public void Hide()
        {
            ui_destroy();
        }

        /// <summary>
        /// Order matters: the full dictionary must exist before the search dictionary, both must
        /// exist before the tag buttons count them, and the list view must be initialised before
        /// BtnSelectTagBtn sets its item count. The first tag button belongs to the first
        /// LegenPropTag value in enum order that has properties; one always exists because the all
        /// entry is always added. Quality item 0 holds -1, which matches the initial _searchQua, so
        /// selecting it only updates the quality label and colour.
        /// </summary>
        public void Init(List<Vals_LegendProp.legendProp> propList, eEquipPropListType type, string titleMsg, Action<Vals_LegendProp.legendProp> onOk = null, Action onHide = null)
        {
            _uiType = type;
            _onOk = onOk;
            _onHide = onHide;
            // UI初始化
            InitUi(titleMsg);
            // 初始化tag和物品字典
            InitDicTagProp(propList);
            // 根据品质更新搜索字典
            RefreshSearchTagPropData();

            // 刷新——tag按钮
            RefreshTagBtnItems();

            // 刷新——品质搜索按钮
            RefreshSearchQuaList();

            // 初始化滚动列表
            _loopListView.InitListView(0, UpdateItem);

            // 默认选中第一个tag标签按钮
            BtnSelectTagBtn(_tagBtnItemList[0]);
            // 刷新品质
            SearchQuaItemSelect(_searchQuaItemList[0]);
        }

        /// <summary>
        /// Only Mintmark and EquipDesc switch the UI state here. The template items, which are
        /// cloned later, are hidden, and the quality list starts hidden and fully transparent.
        /// </summary>
        protected void InitUi(string titleMsg)
        {
            if (_uiType == eEquipPropListType.Mintmark)
            {
                _uiState.Change("Mintmark");
            }
            else if (_uiType == eEquipPropListType.EquipDesc)
            {
                _uiState.Change("EquipDesc");
            }
            
            _textTitle.textSet(titleMsg);
            _textTitle.MyBestFit();
            _tagBtnItem.gameObject.SetActive(false);
            
            _searchQuaItem.gameObject.SetActive(false);
            _seachQuaList.alpha = 0;
            _seachQuaList.gameObject.SetActive(false);
            _btnHideSearchQua.gameObject.SetActive(false);
            
            _searchInput.text = "";

            InitBtnClickListener();
        }

        protected void InitBtnClickListener()
        {
            _btnShowSearchQua.onClick.AddListener(ShowSearchQua);
            _btnHideSearchQua.onClick.AddListener(HideSearchQuaList);
            _btnHide.onClick.AddListener(Hide);
            _btnOk.onClick.AddListener(BtnOk);
            _btnSearchMsgEnd.onClick.AddListener(SearchInputEnd);
        }

        protected void RemoveBtnClickListener()
        {
            _btnShowSearchQua.onClick.RemoveListener(ShowSearchQua);
            _btnHideSearchQua.onClick.RemoveListener(HideSearchQuaList);
            _btnHide.onClick.RemoveListener(Hide);
            _btnOk.onClick.RemoveListener(BtnOk);
            _btnSearchMsgEnd.onClick.RemoveListener(SearchInputEnd);
        }

        /// <summary>
        /// 按tag存储属性数据，在tag中的属性为之前筛选和排序过的，后续没有再改变的必要，减少开销
        /// </summary>
        protected void InitDicTagProp(List<Vals_LegendProp.legendProp> propList)
        {
            _dicTagProp.Clear();
            // Both flags of SortPropList are true only in HandBook mode. The sorted list becomes
            // the all entry, and every per-tag list keeps that order because items are appended
            // while iterating it.
            var datalist = Vals_LegendProp.Inst.SortPropList(propList, _uiType == eEquipPropListType.HandBook, _uiType == eEquipPropListType.HandBook);

            _dicTagProp.Add(LegenPropTag.all, datalist);

            foreach (var item in datalist)
            {
                foreach (var itemTag in item._propTag)
                {
                    // A property with several tags goes into each tag's list; the Contains check
                    // keeps a tag repeated on one property from adding it twice.
                    if (!_dicTagProp.ContainsKey(itemTag))
                    {
                        _dicTagProp.Add(itemTag, new List<Vals_LegendProp.legendProp>());
                    }

                    if (!_dicTagProp[itemTag].Contains(item))
                    {
                        _dicTagProp[itemTag].Add(item);
                    }
                }
            }
        }

        /// <summary>
        /// 刷新品质筛选，筛选时不需要重新排序
        /// </summary>
        protected void RefreshSearchTagPropData()
        {
            // Always starts from the sorted all list, so the filtered lists keep the sort order
            // without sorting again.
            var from = _dicTagProp[LegenPropTag.all];
            _dicSearchTagProp.Clear();

            _dicSearchTagProp.Add(LegenPropTag.all, new List<Vals_LegendProp.legendProp>());

            foreach (var item in from)
            {

                // A property passes when no quality is chosen or its _allowQuality equals the
                // chosen value. If search text is set, its description must also contain the text
                // as an ordinal, case-sensitive substring. For example, with _searchQua 2 and text
                // "fire", a quality 2 item whose description lacks "fire" is skipped.
                if (_searchQua == -1 || (int) item._allowQuality == _searchQua)
                {
                    if (CommonCode.Ex.isNotNull(_searchMsg))
                    {
                        // 以item的Hash值作为缓存中的Key
                        int itemHashCode = item.GetHashCode();
                        string itemMsg = "";
                        if (!_filterItemMsgCache.ContainsKey(itemHashCode))
                        {
                            itemMsg = Vals_LegendProp.Inst.GetRandPropDes(item._id);
                            _filterItemMsgCache.Add(itemHashCode, itemMsg);
                        }
                        else
                        {
                            itemMsg = _filterItemMsgCache[itemHashCode];
                        }
                        
                        if (itemMsg.IndexOf(_searchMsg, StringComparison.Ordinal) < 0)
                        {
                            continue;
                        }
                    }


                    // A passing item is added to the all list first, then to each of its tags,
                    // mirroring InitDicTagProp.
                    _dicSearchTagProp[LegenPropTag.all].Add(item);

                    foreach (var itemTag in item._propTag)
                    {
                        if (!_dicSearchTagProp.ContainsKey(itemTag))
                        {
                            _dicSearchTagProp.Add(itemTag, new List<Vals_LegendProp.legendProp>());
                        }

                        if (!_dicSearchTagProp[itemTag].Contains(item))
                        {
                            _dicSearchTagProp[itemTag].Add(item);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 刷新标签列表中的按钮
        /// </summary>
        protected void RefreshTagBtnItems()
        {
            // Buttons are assigned in enum order, one per tag present in the unfiltered
            // _dicTagProp. A tag whose properties are all filtered out therefore still shows, with
            // a count of zero.
            LegenPropTag[] tags = (LegenPropTag[])Enum.GetValues(typeof(LegenPropTag));
            int tagsCount = 0;
            for (int i = 0; i < tags.Length; i++)
            {
                var tag = tags[i];
                if (_dicTagProp.ContainsKey(tag))
                {
                    Ui_LegendProp_EquipPropList_TagItem tagItem;
                    // A button is cloned from the template only when the pool holds fewer than the
                    // tags needed so far; otherwise an existing one is reused.
                    if (_tagBtnItemList.Count <= tagsCount)
                    {
                        tagItem = Instantiate(_tagBtnItem, _tagBtnItem.transform.parent);
                        _tagBtnItemList.Add(tagItem);
                    }

                    tagItem = _tagBtnItemList[tagsCount];
                    int num = 0;

                    if (_dicSearchTagProp.ContainsKey(tag))
                    {
                        num = _dicSearchTagProp[tag].Count;
                    }
                    
                    RefreshTagBtnItem(tagItem, tag, num);
                    tagsCount++;
                }
            }
        }

        /// <summary>
        /// 刷新一个标签按钮
        /// </summary>
        protected void RefreshTagBtnItem(Ui_LegendProp_EquipPropList_TagItem item, LegenPropTag tag, int num)
        {
            item._tag = tag;
            item._textName.textSetLocal("ui_legendProp_tag_" + tag.ToString());

            item._icon.sprite = _tagIcons[(int) tag];
            // In HandBook mode the label shows forged over filtered: 3 of 10 filtered properties
            // with forge save data gives "(3/10)".
            if (_uiType == eEquipPropListType.HandBook)
            {
                // 手册样式显示已锻造数量
                var forgeNum = 0;
                if (_dicSearchTagProp.ContainsKey(tag))
                {
                    foreach (var prop in _dicSearchTagProp[tag])
                    {
                        if (LegendPropForgeSave.instance.GetPropData(prop._id) != null)
                        {
                            forgeNum++;
                        }
                    }
                }
                item._textNum.textSet($"({forgeNum}/{num})", LangPack.rFontS);
            }
            else
            {
                item._textNum.textSet($"({num})", LangPack.rFontS);
            }

            item._textNum.MyBestFit();
            // Listeners are cleared first because buttons are reused across refreshes, so repeated
            // calls would otherwise stack handlers.
            item._btnSelect.onClick.RemoveAllListeners();
            item._btnSelect.onClick.AddListener(() => { BtnSelectTagBtn(item); });
            // Every button is reset to unselected here; BtnSelectTagBtn then marks the current one
            // again.
            item._uiState.Change("unselected");
            item.gameObject.SetActive(true);
        }

        /// <summary>
        /// 选中了某个标签按钮
        /// </summary>
        protected void BtnSelectTagBtn(Ui_LegendProp_EquipPropList_TagItem item)
        {
            // 刷新按钮状态
            if (_curTagItem != null)
            {
                _curTagItem._uiState.Change("unselected");
            }

            _curTagItem = item;
            _curTagItem._uiState.Change("select");

            // 刷新列表数据
            var propList = new List<Vals_LegendProp.legendProp>();
            // A tag missing from the filtered dictionary shows an empty list.
            if (_dicSearchTagProp.ContainsKey(_curTagItem._tag))
            {
                propList = _dicSearchTagProp[_curTagItem._tag];
            }

            _curPropList = propList;

            // 如果排序过后，列表中已选择的属性不在item中
            if (!_curPropList.Contains(_curPropData))
            {
                // Clears the selection when the current filter hides it, so BtnOk cannot confirm a
                // property that is not visible.
                _curPropData = null;
            }

            // The count must change before the refresh so the shown rows are rebuilt for the new
            // list length.
            _loopListView.SetListItemCount(_curPropList.Count);
            _loopListView.RefreshAllShownItem(); // 刷新列表
        }

        #region 列表项方法

        /// <summary>
        /// Called by LoopListView2 for each visible index; obtains a row of the named prefab and
        /// fills it according to the mode. Forge count and max value stay 0 when the property has
        /// no forge save data.
        /// </summary>
        LoopListViewItem2 UpdateItem(LoopListView2 listView2, int idx)
        {

            var item = listView2.NewListViewItem(_propItemName);
       
            var ui = item.GetComponent<Ui_LegendProp_EquipPropItem>();
            Vals_LegendProp.legendProp curProp = _curPropList[idx];
            var forgeData = LegendPropForgeSave.instance.GetPropData(curProp._id);
            int curNum = 0;
            float curMaxVal = 0;
            if (forgeData != null)
            { 
                curNum = forgeData._num;
                curMaxVal = forgeData._maxVal;
            }

            if (_uiType == eEquipPropListType.Mintmark)
            {
                var curSelect = "";
                if (_curPropData != null)
                {
                    curSelect = _curPropData._id;
                }

                // Passes the selected id so the row can show its selection, with BtnSelectPropItem
                // as the click callback.
                ui.InitMintmark(curProp._id, curNum, curMaxVal, curSelect, BtnSelectPropItem);
            }
            else if (_uiType == eEquipPropListType.EquipDesc)
            {
                ui.InitEquipDesc(curProp._id);
            }
            else if (_uiType == eEquipPropListType.HandBook)
            {
                // The last argument is true when the property has no forge save data.
                ui.InitHandBook(curProp._id, curNum, curMaxVal, forgeData == null);
            }
            
            return item;
        }

        /// <summary>
        /// 选择一个属性
        /// </summary>
        protected void BtnSelectPropItem(Vals_LegendProp.legendProp propData)
        {
            // Refreshes every shown row so the highlight moves from the old selection to the new
            // one.
            _curPropData = propData;
            _loopListView.RefreshAllShownItem(); // 刷新列表
        }

        #endregion

        #region 品质筛选

        protected void RefreshSearchQuaList()
        {
            // Builds the quality options. -1 comes first, then each eItemQuality value below 5 is
            // inserted at index 1, which reverses enum order: values 0, 1, 2 would give -1, 2, 1,
            // 0.
            var searchQuaList = new List<int>() {-1};
            foreach (eItemQuality quaItem in Enum.GetValues(typeof(eItemQuality)))
            {
                if ((int) quaItem < 5)
                {
                    searchQuaList.Insert(1, (int) quaItem);
                }
            }

            for (int i = 0; i < searchQuaList.Count; i++)
            {
                

                // Items are cloned from the template only when the pool is short. Each item's
                // selected state then matches the current _searchQua.
                if (_searchQuaItemList.Count <= i)
                {
                    var item = Instantiate(_searchQuaItem, _searchQuaItem.transform.parent);

                    _searchQuaItemList.Add(item);
                }

                _searchQuaItemList[i].Init(searchQuaList[i], SearchQuaItemSelect);
                _searchQuaItemList[i].ChangeSelectState(searchQuaList[i] == _searchQua);
                _searchQuaItemList[i].gameObject.SetActive(true);
            }
        }


        /// <summary>
        /// 显示搜索品质按钮列表
        /// </summary>
        protected void ShowSearchQua()
        {
            // Does nothing when the list is already showing.
            if (!_seachQuaList.gameObject.activeSelf)
            {
                _seachQuaList.gameObject.SetActive(true);
                _btnHideSearchQua.gameObject.SetActive(true);
                if (_searchQuaListTween != null)
                {
                    _searchQuaListTween.Kill();
                }

                // Any running fade is killed, then alpha fades from 0 to 1 over 0.5 seconds;
                // SetUpdate(true) makes the tween ignore Time.timeScale.
                _searchQuaListTween = DOTween.To(() =>
                {
                    return 0f;
                }, val =>
                {
                    _seachQuaList.alpha = val;
                }, 1f, 0.5f)
                .SetUpdate(true);
                _searchQuaArrows.DOKill();
                // The arrow rotates to 0 when the list opens and to 180 when it closes.
                _searchQuaArrows.DOLocalRotate(new Vector3(0, 0, 0), 0.5f).SetUpdate(true);
            }
        }

        /// <summary>
        /// 选择了某品质
        /// </summary>
        protected void SearchQuaItemSelect(Ui_LegendProp_EquipPropList_SearchQuaItem item)
        {
            // Moves the highlight to the chosen item. Filters and list refresh only when the
            // quality actually changes, reselecting the current tag so the view stays on it. The
            // label text and background colour are always copied from the chosen item.
            if (_curSelectSearchQuaItem != null)
            {
                _curSelectSearchQuaItem.ChangeSelectState(false);
            }

            _curSelectSearchQuaItem = item;
            _curSelectSearchQuaItem.ChangeSelectState(true);

            if (_searchQua != item.rQua)
            {
                _searchQua = item.rQua;

                RefreshSearchTagPropData();
                RefreshTagBtnItems();
                BtnSelectTagBtn(_curTagItem);
            }

            _textSearchQua.textSet(_curSelectSearchQuaItem._textQua.text);
            _textSearchQua.MyBestFit();
            _searchQuaBg.color = _curSelectSearchQuaItem._bg.color;
        }

        /// <summary>
        /// 隐藏品质搜索列表
        /// </summary>
        protected void HideSearchQuaList()
        {
            // Fades alpha from 1 to 0 and deactivates the list only when the fade completes.
            // ShowSearchQua kills this tween on reopening, and a killed tween does not run
            // OnComplete, so a reopened list is not hidden.
            if (_searchQuaListTween != null)
            {
                _searchQuaListTween.Kill();
            }

            _btnHideSearchQua.gameObject.SetActive(false);
            _searchQuaListTween = DOTween.To(() =>
            {
                return 1f;
            }, val =>
            {
                _seachQuaList.alpha = val;
            }, 0f, 0.5f)
            .OnComplete(() =>
            {
                _seachQuaList.gameObject.SetActive(false);
            })
            .SetUpdate(true);
            _searchQuaArrows.DOKill();
            _searchQuaArrows.DOLocalRotate(new Vector3(0, 0, 180), 0.5f).SetUpdate(true);
        }

        #endregion

        /// <summary>
        /// 处理搜索到的内容
        /// </summary>
        protected void SearchInputEnd()
        {
            // Runs only when the text differs from the last applied search, so pressing the button
            // twice does not rebuild.
            if (_searchMsg != _searchInput.text)
            {
                _searchMsg = _searchInput.text;
                // 根据搜索内容刷新item数量，并刷新当前列表
                RefreshSearchTagPropData();
                RefreshTagBtnItems();
                BtnSelectTagBtn(_curTagItem);
            }
        }

        /// <summary>
        /// 完成
        /// </summary>
        protected void BtnOk()
        {
            // With no selection, shows a yellow localised tip and keeps the window open.
            if (_curPropData == null)
            {
                Ex.showTip(CommonCode.Ex.local("hint_legendProp_equipPropList_notSelectProp"), Color.yellow);
                return;
            }

            // The callback runs before ui_destroy, which then also invokes _onHide.
            _onOk?.Invoke(_curPropData);
            ui_destroy();
        }

        public void ShowRuleView(bool isShow)
        {
            if (isShow)
            {
                // Showing registers the view with Game_SaveLoad along with a callback that hides
                // it again; hiding unregisters it.
                Game_SaveLoad.addUIItem(_ruleView, () => { ShowRuleView(!isShow); });
            }
            else
            {
                Game_SaveLoad.removeUIItem(_ruleView);
            }

            _ruleView.gameObject.SetActive(isShow);
        }

    }
}
