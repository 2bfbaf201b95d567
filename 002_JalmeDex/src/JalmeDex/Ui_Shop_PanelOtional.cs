/*
 * Runs a "choose N items" daily pack panel. Show resets the selection, fills the texts and starts
 * coShow, which creates or reuses one item view per offered item, one per frame. Item views call
 * ui_btnAdd and ui_btnSub, which move the selected count and the list of picked ids together.
 * UpdateNum switches between the active and locked OK buttons. ui_btn_ok only hands the picks, the
 * purchase id and the share purchase id to the owner once the full count is reached. The selection
 * count is kept twice, as an obscured float and a plain int, and the add and subtract paths expect
 * the two to match.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using CodeStage.AntiCheat.ObscuredTypes;
using CommonCode;
using UnityEngine.UI;
using System;

namespace JalmeDex
{
    public class Ui_Shop_OtionalItem
    {
        string _itemStr;
        ObscuredInt _num;
    }

    public class Ui_Shop_PanelOtional : MonoBehaviour
    {
        [SerializeField] private RectTransform _rectContent;
        [SerializeField] private RectTransform _item;
        [SerializeField] private Text _numText;
        [SerializeField] private Text _titleText;
        [SerializeField] private Text _descText;
        [SerializeField] private Text _okText;
        [SerializeField] private Text _lockOkText;
        [SerializeField] private Text _desc2Text;

        [SerializeField] private IapBtnPrice _btnGetIapText;
        [SerializeField] private IapBtnPrice _btnLockGetIapText;
        public Button _btnOK;
        public Button _btnLockOk;
        public Ui_Shop_PanelItem ui_itemView;
        public Ui_Shop_PanelOtional2 _panelOtional2;
        public System.Action onViewClose;
        /// <summary>
        /// Holds one entry per pick, so an item picked twice appears twice.
        /// </summary>
        List<string> _selectID = new List<string>();
        List<Ui_Shop_PanelOtionalItem> _items = new List<Ui_Shop_PanelOtionalItem>();
        System.Action<string[], string, int> _onOk;
        System.Action _onCancel;
        /// <summary>
        /// Tracks the same count as _curSelCount; both are reset in Show and changed together.
        /// </summary>
        public ObscuredFloat _currentSelectCount = 0f;
        int _curSelCount = 0;
        string[] _itemStr;
        string _iapPropsID;
        Ui_Shop_PanelOtionalItem _curItem;
        ObscuredInt _allCount;
        public IAP_DailyPackData _data;
        public ObscuredInt AllCount => _allCount;

        public void Show(string[] items, IAP_DailyPackData data, string langDesc, string titleText, string btnOKText, System.Action<string[], string, int> onOk, System.Action onCancel)
        {
            _panelOtional2.gameObject.SetActive(false);
            var selectCount = data._num;
            string id = data._iapProps._id;
            _data = data;
            _currentSelectCount = 0f;
            _selectID.Clear();
            _curSelCount = 0;
            _iapPropsID = id;
            // A literal "\n" in the localized text is turned into a real line break.
            _descText.textSet(string.Format(CommonCode.Ex.local("ui_dailyPack_OptionalDesc"), selectCount).Replace("\\n", "\n"), LangPack.rFontL);
            _desc2Text.textSetLocal(langDesc, LangPack.rFontL);
            _itemStr = items;
            _allCount = selectCount;
            _titleText.textSetLocal(titleText, LangPack.rFontL);
            _onOk = onOk;
            _onCancel = onCancel;
            UpdateNum();
            // The object is activated before StartCoroutine because Unity cannot start a coroutine
            // on an inactive object.
            gameObject.SetActive(true);
            _btnGetIapText.id = id;
            _btnLockGetIapText.id = id;
            StartCoroutine(coShow());
        }

        public IEnumerator coShow()
        {
            // More than five items anchor the content at its left edge so the row extends to the
            // right. Five or fewer are centered.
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

            // Item views are only added when there are fewer than needed, and existing ones are
            // reused on later shows.
            if (_items.Count < _itemStr.Length)
            {
                int count = _itemStr.Length - _items.Count;
                for (int i = 0; i < count; i++)
                {
                    _items.Add(UnityEngine.Object.Instantiate(_item, _item.parent).GetComponent<Ui_Shop_PanelOtionalItem>());
                }
            }

            for (int i = 0; i < _itemStr.Length; i++)
            {
                _items[i].Init(_itemStr[i]);
                // Yielding spreads the item setup over frames, one item per frame.
                yield return null;
            }
        }

        public Ui_Shop_PanelOtionalItem GetCurItem() => _curItem;
        public void SetCurItem(Ui_Shop_PanelOtionalItem item) => _curItem = item;
        public void ui_btn_ok()
        {
            // OK is refused with a red tip until every pick is made.
            if (_currentSelectCount < _allCount)
            {
                Ex.showTip(CommonCode.Ex.local("ui_Optional_tip"), Color.red, false);
                return;
            }
            _onOk?.Invoke(_selectID.ToArray(), _iapPropsID, _data._sharePurchaseId);
        }

        public void UpdateNum()
        {
            _numText.textSet($"{(int)_currentSelectCount}/{AllCount}");
            var is_on = (int)_currentSelectCount == AllCount;
            _btnOK.gameObject.SetActive(is_on);
            _btnLockOk.gameObject.SetActive(!is_on);
        }

        public bool ui_btnAdd(Button addBtn, Button subBtn, string itemId)
        {
            // If the two counters disagree or one more pick would exceed the total, every item's
            // data is cleared and true is returned. Otherwise the pick is recorded and false is
            // returned.
            if ((_curSelCount != _currentSelectCount) || (_currentSelectCount + 1 > AllCount))
            {
                foreach (var item in _items)
                {
                    item.ClearData();
                }
                return true;
            }

            // Taking the last pick disables add; with AllCount 3 and 2 picked, this add makes 3
            // and locks the button.
            if (_currentSelectCount + 1 == AllCount)
            {
                addBtn.interactable = false;
            }

            _currentSelectCount += 1;
            _curSelCount++;
            _selectID.Add(itemId);
            UpdateNum();
            return false;
        }

        public bool ui_btnSub(Button addBtn, Button subBtn, string itemId)
        {
            if ((_curSelCount != _currentSelectCount) || (_currentSelectCount - 1 < 0))
            {
                foreach (var item in _items)
                {
                    item.ClearData();
                }
                return true;
            }

            // Removing the last pick disables subtract, since the count cannot go below zero.
            if (_currentSelectCount - 1 == 0)
            {
                subBtn.interactable = false;
            }

            _currentSelectCount -= 1;
            _curSelCount--;
            // List.Remove drops only the first matching entry, so one pick of a repeated item is
            // removed.
            _selectID.Remove(itemId);
            UpdateNum();
            return false;
        }

        public void ui_btnClose()
        {
            // Closing does not reset the counters; the next Show does that.
            onViewClose?.Invoke();
            foreach (var item in _items)
            {
                item.gameObject.SetActive(false);
            }
            _selectID.Clear();
            gameObject.SetActive(false);
        }
    }
}
