/*
 * Runs a two-list "pick your rewards" panel. Show stores two item-string arrays and the number of
 * picks each list requires, then coShow pools and fills one Ui_Shop_PanelOtionalItem2 per entry.
 * Each item's add and subtract buttons keep a per-item count and ask the panel, through ui_btnAdd
 * and ui_btnSub, to update the list-wide count and selected-id list; when the panel rejects a
 * change, it clears every item in that list. UpdateNum shows a locked OK button until both lists
 * are exactly full, and ui_btn_ok passes the combined ids and the IAP id to onOk.
 * Ui_Shop_PanelOtionalItem is a one-list variant driven by a Ui_Shop_PanelOtional root.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

using CommonCode;
using CodeStage.AntiCheat.ObscuredTypes;
using TMPro;
using UnityEngine.EventSystems;

namespace JalmeDex
{



    public class Ui_Shop_PanelOtional2 : MonoBehaviour
    {
        [SerializeField] private RectTransform _rectContent;
        [SerializeField] private RectTransform _rectContent2;
        [SerializeField] private RectTransform _item;
        [SerializeField] private RectTransform _item2;
        [SerializeField] private Text _numText;
        [SerializeField] private Text _numText2;
        [SerializeField] private Text _titleText;
        [SerializeField] private Text _descText;
        [SerializeField] private Text _okText;
        [SerializeField] private Text _lockOkText;
        [SerializeField] private Text _desc2Text;
        [SerializeField] private IapBtnPrice _btnGetIapText;
        [SerializeField] private IapBtnPrice _btnLockGetIapText;

        public Ui_Shop_PanelOtional _panelOtional;
        public Button _btnOK;
        public Button _btnLockOk;
        public Ui_Shop_PanelItem ui_itemView;

        public Action onViewClose;

        private Action<string[], string> _onOk;
        private Action _onCancel;

        /// <summary>
        /// The list 1 pick count is held twice, as an ObscuredFloat and a plain int, and both
        /// change together; if they differ, ui_btnAdd and ui_btnSub reset the list instead of
        /// applying the change.
        /// </summary>
        public ObscuredFloat _currentSelectCount = 0;
        private int _curSelCount = 0;


        /// <summary>
        /// The same pair of counters for list 2.
        /// </summary>
        public ObscuredFloat _currentSelectCount2 = 0;
        private int _curSelCount2 = 0;
        private string[] _itemStr;
        private string[] _itemStr2;
        /// <summary>
        /// Ids of the picked list 1 items, in pick order. An item picked twice appears twice, and
        /// subtracting removes only its first occurrence.
        /// </summary>
        private List<string> _selectID = new List<string>();
        private List<string> _selectID2 = new List<string>();

        private string _iapPropsID = null;

        /// <summary>
        /// Pools of item views that grow to the largest array shown and are reused on later Shows;
        /// ui_btnClose hides every pooled view.
        /// </summary>
        private List<Ui_Shop_PanelOtionalItem2> _items = new List<Ui_Shop_PanelOtionalItem2>();
        private List<Ui_Shop_PanelOtionalItem2> _items2 = new List<Ui_Shop_PanelOtionalItem2>();
        private Ui_Shop_PanelOtionalItem2 _curItem;

        /// <summary>
        /// Required number of list 1 picks, set by Show; _allCount2 holds the same for list 2.
        /// </summary>
        private ObscuredInt _allCount = 0;
        public ObscuredInt AllCount => _allCount;

        private ObscuredInt _allCount2 = 0;
        public ObscuredInt AllCount2 => _allCount2;



        public void Show(string[] items, int allCount,
           string[] items2, int allCount2,
           string langDesc, string iapPropsID, string titleText, string btnOKText, Action<string[], string> onOk, Action onCancel
            )
        {
            // Hides the single-list optional panel so that only this one is visible.
            _panelOtional.gameObject.SetActive(false);
            // Counters and id lists are reset on every Show, so a reopened panel starts with zero
            // picks.
            _currentSelectCount = 0;
            _curSelCount = 0;
            _currentSelectCount2 = 0;
            _curSelCount2 = 0;
            _selectID.Clear();
            _selectID2.Clear();
            _iapPropsID = iapPropsID;
            // The description shows the combined requirement: for allCount 2 and allCount2 1 the
            // format receives 3. Literal "\n" sequences in the localized text become real line
            // breaks.
            _descText.textSet(string.Format(Ex.local("ui_weekPackSmelt_OptionalDesc"), allCount + allCount2).Replace("\\n", "\n"), LangPack.rFontL);
            _desc2Text.textSetLocal(langDesc, LangPack.rFontL);
            _itemStr = items;
            _itemStr2 = items2;
            _allCount = allCount;
            _allCount2 = allCount2;
            _titleText.textSetLocal(titleText, LangPack.rFontL);
            _onOk = onOk;
            _onCancel = onCancel;

            // UpdateNum runs before the panel appears, so the OK and locked-OK buttons already
            // match the zero counts.
            this.UpdateNum();
            this.gameObject.SetActive(true);
            _btnGetIapText.id = iapPropsID;
            _btnLockGetIapText.id = iapPropsID;
            // The object is activated first because Unity cannot start a coroutine on an inactive
            // GameObject.
            StartCoroutine(coShow());
        }

        public IEnumerator coShow()
        {

            // With more than 5 entries, the content is anchored and pivoted to its left edge so
            // the row starts at the left; with 5 or fewer it is centred. Both branches reset the
            // position to zero.
            if (_itemStr.Length > 5)
            {
                _rectContent.anchorMin = new Vector2(0, 0.5f);
                _rectContent.anchorMax = new Vector2(0, 0.5f);
                _rectContent.pivot = new Vector2(0, 0.5f);
                _rectContent.anchoredPosition = Vector2.zero;

            }
            else
            {
                _rectContent.anchorMin = new Vector2(0.5f, 0.5f);
                _rectContent.anchorMax = new Vector2(0.5f, 0.5f);
                _rectContent.pivot = new Vector2(0.5f, 0.5f);
                _rectContent.anchoredPosition = Vector2.zero;
            }

            if (_itemStr2.Length > 5)
            {
                _rectContent2.anchorMin = new Vector2(0, 0.5f);
                _rectContent2.anchorMax = new Vector2(0, 0.5f);
                _rectContent2.pivot = new Vector2(0, 0.5f);
                _rectContent2.anchoredPosition = Vector2.zero;

            }
            else
            {
                _rectContent2.anchorMin = new Vector2(0.5f, 0.5f);
                _rectContent2.anchorMax = new Vector2(0.5f, 0.5f);
                _rectContent2.pivot = new Vector2(0.5f, 0.5f);
                _rectContent2.anchoredPosition = Vector2.zero;
            }

            var count = _itemStr.Length;

            // Clones the template _item under the same parent until the pool has one view per
            // entry. For example, a pool of 3 with 5 entries adds 2 views.
            if (_items.Count < count)
            {
                var surplusCcount = count - _items.Count;
                for (int i = 0; i < surplusCcount; i++)
                {
                    _items.Add(Instantiate(_item, _item.parent).GetComponent<Ui_Shop_PanelOtionalItem2>());
                }
            }

            // Yielding once per item spreads initialisation over frames. List 1 views get isList1
            // true, so their picks count against AllCount.
            for (int i = 0; i < _itemStr.Length; i++)
            {
                _items[i].Init(_itemStr[i], true);
                yield return null;
            }
            // List 2 is pooled and filled the same way from _item2, with isList1 false.
            if (_items2.Count < _itemStr2.Length)
            {
                var surplusCcount2 = _itemStr2.Length - _items2.Count;
                for (int i = 0; i < surplusCcount2; i++)
                {
                    _items2.Add(Instantiate(_item2, _item2.parent).GetComponent<Ui_Shop_PanelOtionalItem2>());

                }
            }

            for (int i = 0; i < _itemStr2.Length; i++)
            {
                _items2[i].Init(_itemStr2[i], false);
                yield return null;
            }

        }

        /// <summary>
        /// The currently highlighted item, which items use to unhighlight the previous one; null
        /// when none is selected.
        /// </summary>
        public Ui_Shop_PanelOtionalItem2 GetCurItem()
        {
            return _curItem;
        }


        public void SetCurItem(Ui_Shop_PanelOtionalItem2 item)
        {
            this._curItem = item;
        }

        public void ui_btn_ok()
        {
            // Shows a red tip and stops unless the picks in both lists together reach the combined
            // total. For example, totals 2 and 1 with picks 2 and 0 give 2 < 3.
            if ((float)_currentSelectCount + (float)_currentSelectCount2 < (int)_allCount + (int)_allCount2)
            {
                Ex.showTip(Ex.local("ui_Optional_tip"), Color.red);
                return;
            }

            // The result holds list 1 ids before list 2 ids, each in pick order.
            List<string> selectId = new List<string>();
            foreach (var itemId2 in _selectID)
            {
                selectId.Add(itemId2);
            }

            foreach (var itemId2 in _selectID2)
            {
                selectId.Add(itemId2);
            }

            _onOk?.Invoke(selectId.ToArray(), _iapPropsID);
        }

        public void UpdateNum()
        {
            // Shows "picked/required" for each list, for example "1/3".
            this._numText.textSet($"{(int)_currentSelectCount}/{AllCount}");
            this._numText2.textSet($"{(int)_currentSelectCount2}/{AllCount2}");
            // OK appears only when each list is exactly full; otherwise the locked OK button takes
            // its place.
            bool flag = (int)_currentSelectCount == (int)AllCount && (int)_currentSelectCount2 == (int)AllCount2;
            this._btnOK.gameObject.SetActive(flag);
            this._btnLockOk.gameObject.SetActive(!flag);
        }

        /// <summary>
        /// Returns true when the pick is rejected, after calling ClearData on every item of the
        /// chosen list, and false after recording it. Example with AllCount 3 and 2 picked: 2+1 is
        /// not over 3 but equals it, so addBtn is disabled and the count becomes 3.
        /// </summary>
        public bool ui_btnAdd(Button addBtn, Button subBtn, string itemId, bool isList1 = true)
        {
            if (isList1)
            {

                if (_curSelCount != _currentSelectCount || _currentSelectCount + 1 > AllCount)
                {
                    foreach (var item in _items)
                    {
                        item.ClearData();
                    }
                    return true;
                }

                if (_currentSelectCount + 1 == AllCount)
                {
                    addBtn.interactable = (false);
                }

                _currentSelectCount += 1;
                _curSelCount += 1;
                _selectID.Add(itemId);
                this.UpdateNum();
                return false;
            }

            if (_curSelCount2 != _currentSelectCount2 || _currentSelectCount2 + 1 > AllCount2)
            {
                foreach (var item in _items2)
                {
                    item.ClearData();
                }
                return true;
            }

            if (_currentSelectCount2 + 1 == AllCount2)
            {
                addBtn.interactable = (false);
            }

            _currentSelectCount2 += 1;
            _curSelCount2 += 1;
            _selectID2.Add(itemId);
            this.UpdateNum();
            return false;
        }

        /// <summary>
        /// Mirror of ui_btnAdd. It rejects when the counters differ or the count would fall below
        /// 0, disables subBtn when the count reaches 0, and removes one occurrence of itemId.
        /// </summary>
        public bool ui_btnSub(Button addBtn, Button subBtn, string itemId, bool isList1 = true)
        {
            if (isList1)
            {
                if (_curSelCount != _currentSelectCount || _currentSelectCount - 1 < 0)
                {

                    foreach (var item in _items)
                    {
                        item.ClearData();
                    }
                    return true;

                }

                if (_currentSelectCount - 1 == 0)
                {
                    subBtn.interactable = (false);
                }

                _currentSelectCount -= 1;
                _curSelCount -= 1;
                _selectID.Remove(itemId);
                this.UpdateNum();
                return false;
            }
            if (_curSelCount2 != _currentSelectCount2 || _currentSelectCount2 - 1 < 0)
            {

                foreach (var item in _items2)
                {
                    item.ClearData();
                }
                return true;

            }

            if (_currentSelectCount2 - 1 == 0)
            {
                subBtn.interactable = (false);
            }

            _currentSelectCount2 -= 1;
            _curSelCount2 -= 1;
            _selectID2.Remove(itemId);
            this.UpdateNum();
            return false;
        }

        /// <summary>
        /// Invokes the close action last returned by the item view's Show, then hides every pooled
        /// item and drops the recorded ids; the counters are reset by the next Show.
        /// </summary>
        public void ui_btnClose()
        {
            onViewClose?.Invoke();

            foreach (var item in _items)
            {
                item.gameObject.SetActive(false);
            }

            foreach (var item in _items2)
            {
                item.gameObject.SetActive(false);
            }
            _selectID.Clear();
            _selectID2.Clear();
            this.gameObject.SetActive(false);

        }


    }


    /// <summary>
    /// Single-list item view whose root is a Ui_Shop_PanelOtional. Unlike
    /// Ui_Shop_PanelOtionalItem2, it also shows a recommendation badge and does not toggle off when
    /// clicked a second time.
    /// </summary>
    public class Ui_Shop_PanelOtionalItem : MonoBehaviour
    {
        [SerializeField] private Ui_Shop_PanelOtional _root;
        [SerializeField] private RectTransform _frame;
        [SerializeField] private Image _icon;
        [SerializeField] private Image _shadow;
        [SerializeField] private Text _num;
        [SerializeField] private GameObject _gou;
        [SerializeField] private GameObject _bdRecommend;
        /// <summary>
        /// Per-item pick count, held twice like the panel's counters, so that ui_btn_Add and
        /// ui_btn_Sub can detect a mismatch.
        /// </summary>
        [HideInInspector]
        public ObscuredFloat _currentSelectCount;
        private ObscuredInt _curSelCount;

        #region 配置数据
        private string _itemStr;
        //序列化的物品Id
        private string[] _itemSave;
        private Game_Item _itemData;
        #endregion


        public void Init(string itemStr)
        {
            this._itemStr = itemStr;

            // Ex.toItemData splits the item string, and its first element names the prefab that
            // supplies the icon.
            this._itemSave = Ex.toItemData(_itemStr);
            this._itemData = Game_Item.getPfb(_itemSave[0]);

            _gou.gameObject.SetActive(false);
            _curSelCount = 0;
            _currentSelectCount = 0;
            SetCount();
            _icon.sprite = _itemData.rIcon;
            _shadow.sprite = _itemData.rIcon;
            this.gameObject.SetActive(true);
            // Shows the recommendation badge when Vals_BDRecommendation marks this item string as
            // recommended.
            _bdRecommend.SetActive(Vals_BDRecommendation.Inst.isRecommendEquip(itemStr));
        }

        /// <summary>
        /// Highlights this item with the glow material tinted by the first dark quality colour,
        /// lifts its frame by 20 and shows _gou, then removes the same effects from the previous
        /// current item.
        /// </summary>
        public void ui_btn_click()
        {
            var material = CommonCode.ResLoader.Load<Material>("uiItemGlow");
            _icon.material = material;
            this._icon.material.SetColor("_TintColor", Vals.Inst._itemQuaColorDark.getVal<Color>(0));
            _frame.anchoredPosition = new Vector2(0f, 20f);
            _gou.SetActive(true);
            var lastItem = _root.GetCurItem();
            if (lastItem)
            {
                lastItem._frame.anchoredPosition = Vector2.zero;
                lastItem._icon.material = null;
                lastItem._gou.SetActive(false);
            }
            _root.SetCurItem(this);


            // The item view receives this item's add, subtract and end callbacks, its own count,
            // the list total and the list's picked count. The close action it returns is stored on
            // the root.
            _root.onViewClose = _root.ui_itemView.Show(_itemStr, true, ui_btn_Add, ui_btn_Sub, ui_btn_ClickEnd, (int)_currentSelectCount, _root.AllCount, (int)_root._currentSelectCount);
        }

        public void ui_btn_ClickEnd()
        {
            _icon.material = null;
            _root.SetCurItem(null);
            _gou.SetActive(false);
            _frame.anchoredPosition = Vector2.zero;
        }

        public void ui_btn_Add(Button addBtn, Button subBtn)
        {
            // While Ex.isLocked("btn", 0.2f) is true, the press is ignored before any counter
            // changes.
            if (Ex.isLocked("btn", 0.2f))
                return;

            // Local checks run first, and short-circuiting means the root only updates its totals
            // once they pass. Any rejection resets this item to zero, with add enabled and
            // subtract disabled.
            if (_curSelCount != _currentSelectCount || _currentSelectCount + 1 > _root.AllCount || _root.ui_btnAdd(addBtn, subBtn, _itemStr))
            {
                addBtn.interactable = true;
                subBtn.interactable = false;
                ClearData();

                return;
            }

            // For example, with a total of 3 and this item at 2, the next pick reaches 3, so add
            // is disabled.
            if (_currentSelectCount + 1 == _root.AllCount)
            {
                addBtn.interactable = (false);
            }

            // After a successful add, subtract becomes usable again.
            if (!subBtn.interactable) subBtn.interactable = (true);


            _currentSelectCount += 1;
            _curSelCount += 1;
            SetCount();


        }

        public void ui_btn_Sub(Button addBtn, Button subBtn)
        {
            if (Ex.isLocked("btn", 0.2f))
                return;
            // Mirror of the add checks: rejected when the counters differ, the count would drop
            // below 0, or the root refuses.
            if (_curSelCount != _currentSelectCount || _currentSelectCount - 1 < 0 || _root.ui_btnSub(addBtn, subBtn, _itemStr))
            {
                addBtn.interactable = true;
                subBtn.interactable = false;
                ClearData();

                return;
            }

            if (_currentSelectCount - 1 == 0)
            {
                subBtn.interactable = (false);
            }

            if (!addBtn.interactable) addBtn.interactable = (true);


            _currentSelectCount -= 1;
            _curSelCount -= 1;
            SetCount();

        }

        public void ClearData()
        {
            _curSelCount = 0;
            _currentSelectCount = 0;
            SetCount();
        }
        private void SetCount()
        {
            if (_currentSelectCount > 0)
            {
                _num.textSet("x" + ((int)_currentSelectCount).ToString());
                _num.gameObject.SetActive(true);
            }
            else
            {
                _num.gameObject.SetActive(false);
            }

        }
    }



    /// <summary>
    /// Item view for Ui_Shop_PanelOtional2; _isList1 chooses which of the panel's two totals,
    /// counters and id lists it works against.
    /// </summary>
    public class Ui_Shop_PanelOtionalItem2 : MonoBehaviour
    {
        [SerializeField] private Ui_Shop_PanelOtional2 _root;
        [SerializeField] private RectTransform _frame;
        [SerializeField] private Image _icon;
        [SerializeField] private Image _shadow;
        [SerializeField] private Text _num;
        [SerializeField] private GameObject _gou;
        [HideInInspector]
        public ObscuredFloat _currentSelectCount;
        private ObscuredInt _curSelCount;

        #region 配置数据
        private string _itemStr;
        //序列化的物品Id
        private string[] _itemSave;
        private Game_Item _itemData;
        private bool _isList1;
        #endregion


        public void Init(string itemStr, bool isList1)
        {
            this._isList1 = isList1;
            this._itemStr = itemStr;

            this._itemSave = Ex.toItemData(_itemStr);
            this._itemData = Game_Item.getPfb(_itemSave[0]);

            _gou.gameObject.SetActive(false);
            _curSelCount = 0;
            _currentSelectCount = 0;
            SetCount();
            _icon.sprite = _itemData.rIcon;
            _shadow.sprite = _itemData.rIcon;
            this.gameObject.SetActive(true);
        }

        public void ui_btn_click()
        {
            var lastItem = _root.GetCurItem();
            // Clicking the item that is already current closes the item view and clears the
            // selection instead of reopening it.
            if (lastItem == this)
            {
                _root.ui_itemView.ui_btn_close();
                _root.SetCurItem(null);
                return;
            }

            var material = CommonCode.ResLoader.Load<Material>("uiItemGlow");
            _icon.material = material;
            this._icon.material.SetColor("_TintColor", Vals.Inst._itemQuaColorDark.getVal<Color>(0));
            _frame.anchoredPosition = new Vector2(0f, 20f);
            _gou.SetActive(true);

            if (lastItem)
            {
                lastItem._frame.anchoredPosition = Vector2.zero;
                lastItem._icon.material = null;
                lastItem._gou.SetActive(false);
            }
            // Passes the total and picked count of this item's own list, so a list 2 item sees
            // AllCount2 and _currentSelectCount2.
            _root.onViewClose = _root.ui_itemView.Show(_itemStr, true, ui_btn_Add, ui_btn_Sub,
                ui_btn_ClickEnd,
                (int)_currentSelectCount,
                _isList1 ? _root.AllCount : _root.AllCount2,
                 _isList1 ? (int)_root._currentSelectCount : (int)_root._currentSelectCount2
                );


            // The root records this item only after the view has been shown.
            _root.SetCurItem(this);
        }

        public void ui_btn_ClickEnd()
        {
            _icon.material = null;
            _root.SetCurItem(null);
            _gou.SetActive(false);
            _frame.anchoredPosition = Vector2.zero;
        }

        public void ui_btn_Add(Button addBtn, Button subBtn)
        {
            if (Ex.isLocked("btn", 0.2f))
                return;

            // Caps this item's count at its own list's total, for example AllCount2 for a list 2
            // item.
            var allCount = _isList1 ? _root.AllCount : _root.AllCount2;
            if (_curSelCount != _currentSelectCount || _currentSelectCount + 1 > allCount || _root.ui_btnAdd(addBtn, subBtn, _itemStr, _isList1))
            {
                addBtn.interactable = true;
                subBtn.interactable = false;
                ClearData();

                return;
            }

            if (_currentSelectCount + 1 == allCount)
            {
                addBtn.interactable = (false);
            }

            if (!subBtn.interactable) subBtn.interactable = (true);


            _currentSelectCount += 1;
            _curSelCount += 1;
            SetCount();


        }

        public void ui_btn_Sub(Button addBtn, Button subBtn)
        {
            if (Ex.isLocked("btn", 0.2f))
                return;

            // Rejected when the counters differ, the count would drop below 0, or the root refuses
            // for this item's list; when the count reaches 0, subtract is disabled.
            if (_curSelCount != _currentSelectCount || _currentSelectCount - 1 < 0 || _root.ui_btnSub(addBtn, subBtn, _itemStr, _isList1))
            {
                addBtn.interactable = true;
                subBtn.interactable = false;
                ClearData();

                return;
            }

            if (_currentSelectCount - 1 == 0)
            {
                subBtn.interactable = (false);
            }

            if (!addBtn.interactable) addBtn.interactable = (true);


            _currentSelectCount -= 1;
            _curSelCount -= 1;
            SetCount();

        }

        public void ClearData()
        {
            _curSelCount = 0;
            _currentSelectCount = 0;
            SetCount();
        }
        /// <summary>
        /// Shows "x" and the count when it is above zero, for example "x2", and hides the label at
        /// zero.
        /// </summary>
        private void SetCount()
        {
            if (_currentSelectCount > 0)
            {
                _num.textSet("x" + ((int)_currentSelectCount).ToString());
                _num.gameObject.SetActive(true);
            }
            else
            {
                _num.gameObject.SetActive(false);
            }

        }
    }
}
