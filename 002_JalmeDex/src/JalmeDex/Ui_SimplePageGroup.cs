/*
 * Row of numbered page buttons with an optional add button. Init stores the select and add
 * callbacks, caps the current page and the page count at the maximum, and draws the row.
 * RefreshItem keeps a pool of clones of a template button, creating clones only when more pages
 * are needed and hiding the rest. Pressing a page moves the selection and reports the new index.
 * The add button is shown only while the count is under the maximum, and pressing it only invokes
 * the callback.
 */
using System;
using System.Collections.Generic;
using CommonCode;
using JalmeDex;
using UnityEngine;
using UnityEngine.UI;

namespace JalmeDex
{
    public class Ui_SimplePageGroup : MonoBehaviour
    {
        private List<Ui_SimplePageGroup_Item> _itemList = new List<Ui_SimplePageGroup_Item>();
        [SerializeField] private Ui_SimplePageGroup_Item _item;
        [SerializeField] private GameObject _addBtn;
        /// <summary>
        /// Offset added to each page's sibling index, so page buttons sit after that many leading
        /// siblings.
        /// </summary>
        [SerializeField] private int _addItemSiblingIndex = 1;
        private Action<int> _onSelect;
        private Action _onAdd;
        private DInt _curGroupID;
        private DInt _groupCount;
        private DInt _groupMaxCount;

        void Start()
        {
            // The template only serves as a source for clones and is kept hidden.
            _item.gameObject.SetActive(false);
        }

        public void Init(Action<int> onSelect, Action onAdd, int curGroupID, int groupCount, int groupMaxCount)
        {
            _onSelect = onSelect;
            _onAdd = onAdd;
            _groupMaxCount = (DInt)groupMaxCount;
            // Both values are capped at the maximum. For example, a maximum of 5 with a count of 7
            // draws 5 pages and hides the add button.
            _curGroupID = (DInt)curGroupID.min((int)_groupMaxCount);
            _groupCount = (DInt)groupCount.min((int)_groupMaxCount);
            RefreshItem();
            RefreshAddBtn();
        }

        public void RefreshItem()
        {
            foreach (var item in _itemList)
            {
                item.gameObject.SetActive(false);
            }
            for (var i = 0; i < (int)_groupCount; ++i)
            {
                // The pool only grows. Clones are placed under the template's parent and are
                // reused on later refreshes.
                if (_itemList.Count <= i)
                {
                    Ui_SimplePageGroup_Item newItem = Instantiate(_item, _item.transform.parent);
                    _itemList.Add(newItem);
                }

                SetItem(_itemList[i], i, (int)_curGroupID == i);
                _itemList[i].gameObject.SetActive(true);
            }
        }

        public void RefreshAddBtn()
        {
            _addBtn.gameObject.SetActive((int)_groupCount < (int)_groupMaxCount);
        }

        public void SetItem(Ui_SimplePageGroup_Item item, int pageNum, bool isSelect)
        {
            RefreshItemState(item, isSelect);
            // With the default offset of 1, page 0 goes to sibling 1 and page 2 to sibling 3. The
            // label shows the page number counted from 1.
            item.transform.SetSiblingIndex(pageNum + _addItemSiblingIndex);
            Ex.textSet(item._textPage, (pageNum + 1).ToString(), null);
        }

        public void RefreshItemState(Ui_SimplePageGroup_Item item, bool isSelect)
        {
            item._uiState.Change(isSelect ? "select" : "notSelect");
        }

        public void BtnSelect(Ui_SimplePageGroup_Item item)
        {
            int index = _itemList.IndexOf(item);
            // Pressing the already selected page does nothing and does not invoke the callback.
            if (index == (int)_curGroupID)
            {
                return;
            }

            // The old selection is cleared only when it is a valid pool index.
            if ((int)_curGroupID >= 0 && (int)_curGroupID < _itemList.Count)
            {
                RefreshItemState(_itemList[(int)_curGroupID], false);
            }
            _curGroupID = (DInt)index;
            RefreshItemState(_itemList[(int)_curGroupID], true);
            _onSelect?.Invoke((int)_curGroupID);
        }

        public void BtnAdd()
        {
            _onAdd?.Invoke();
        }
    }
}
