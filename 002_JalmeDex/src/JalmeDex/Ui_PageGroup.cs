/*
 * Drives a group tab bar that switches between a collapsed state, which shows only the current
 * group's item, and an expanded, scrollable state, which shows one item per group plus an add
 * button. Init stores the callbacks and counts, then RefreshItem, RefreshToolBtn and
 * RefreshBgWidth lay out the items, the tool buttons and the root width for the current state.
 * ui_btnChange flips the state and tweens the root width. Item clicks come back through
 * ui_btnSelect, which moves the highlight and reports the new index through the select callback.
 * _isShow, _curGroupID and _itemList are shared by all of these methods.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using CommonCode;
using UnityEngine;
using UnityEngine.UI;

namespace JalmeDex
{
    public class Ui_PageGroup : MonoBehaviour
    {
        [SerializeField]
        private CanvasGroup _group = null;
        [SerializeField]
        private Ui_PageGroupItem _item = null;
        [SerializeField]
        private RectTransform _addBtn = null;
        [SerializeField]
        private RectTransform _btnChange = null;
        [SerializeField]
        private RectTransform _content = null;
        [SerializeField]
        private ScrollRect _scrollRect = null;
        [SerializeField]
        private float _rootBgOffWidth;
        [SerializeField]
        private float _changeTweenDuration = 0.3f;
        /// <summary>
        /// Number of items the expanded bar shows before it needs to scroll; it caps the width and
        /// bounds the scroll offset.
        /// </summary>
        [SerializeField]
        private int _itemUINum = 6;

        /// <summary>
        /// True when expanded with one item per group, false when collapsed to the current group
        /// only.
        /// </summary>
        private bool _isShow = false;
        private Action<int> _onSelect = null;
        private Action _onAdd = null;
        private DInt _curGroupID;
        private DInt _groupCount;
        private DInt _groupMaxCount;
        /// <summary>
        /// Set while the width tween runs, so further toggles are ignored until OnComplete clears
        /// it.
        /// </summary>
        private bool _isChenging = false;
        /// <summary>
        /// Pool of template copies that grows on demand; surplus entries are hidden rather than
        /// destroyed, so in expanded mode slot i shows group i.
        /// </summary>
        private List<Ui_PageGroupItem> _itemList = new List<Ui_PageGroupItem>();
        /// <summary>
        /// Kept so that OnDestroy can kill a width tween that is still running.
        /// </summary>
        private DG.Tweening.Tween _changeTween = null;

        public void Init(Action<int> onSelect, Action onAdd, int curGroupID, int groupCount, int groupMaxCount)
        {
            gameObject.SetActive(true);
            _onSelect = onSelect;
            _onAdd = onAdd;
            _curGroupID = curGroupID;
            _groupCount = groupCount;
            _groupMaxCount = groupMaxCount;
            // With no groups there is nothing to collapse to, so the bar is marked expanded.
            if (_groupCount <= 0)
            {
                _isShow = true;
            }
            if (!_isShow)
            {
                _scrollRect.enabled = false;
            }
            RefreshItem();
            RefreshToolBtn();
            RefreshBgWidth();
            // Otherwise the collapsed layout is built first and ui_btnChange then animates it
            // open; this is skipped when the bar is already expanded or a toggle is still running.
            if (!_isShow)
            {
                ui_btnChange();
            }
        }
        public void RefreshToolBtn()
        {
            _btnChange.gameObject.SetActive(_groupCount > 1);
            // The arrow sits at 0 degrees when expanded and 180 when collapsed, the same end
            // angles the tween in ui_btnChange uses.
            _btnChange.localEulerAngles = new Vector3(0, 0, _isShow ? 0 : 180);
            _addBtn.gameObject.SetActive(_groupCount < _groupMaxCount);
            if (_addBtn.gameObject.activeSelf)
            {
                // Making the add button the last sibling keeps it after any newly instantiated
                // items.
                _addBtn.SetAsLastSibling();
            }
        }

        public void RefreshItem()
        {

            _item.gameObject.SetActive(false);
            if (_isShow)
            {
                for (int i = 0; i < _groupCount; i++)
                {
                    if (_itemList.Count <= i)
                    {
                        // Copies of the hidden template are made under the same parent only when
                        // the pool is shorter than the group count.
                        var go = GameObject.Instantiate(_item, _item.transform.parent);
                        var item = go.GetComponent<Ui_PageGroupItem>();

                        go.gameObject.SetActive(true);
                        _itemList.Add(item);
                    }
                    // Each item is labelled with its index and highlighted when that index equals
                    // _curGroupID.
                    _itemList[i].Init(i, _curGroupID == i);
                    _itemList[i].gameObject.SetActive(true);
                }
                for (int i = _groupCount; i < _itemList.Count; i++)
                {
                    _itemList[i].gameObject.SetActive(false);
                }
            }
            else
            {
                // Collapsed mode reuses slot 0 to show the current group, so one pool item is
                // created if none exists and every other item is hidden.
                if (_itemList.Count <= 0)
                {
                    var go = GameObject.Instantiate(_item, _item.transform.parent);
                    var item = go.GetComponent<Ui_PageGroupItem>();


                    go.gameObject.SetActive(true);
                    _itemList.Add(item);
                }
                else
                {
                    for (int i = 1; i < _itemList.Count; i++)
                    {
                        _itemList[i].gameObject.SetActive(false);
                    }
                }

                _itemList[0].gameObject.SetActive(true);
                _itemList[0].Init(_curGroupID, true);
            }


        }

        public void RefreshBgWidth()
        {
            float width = 0f;
            if (!_isShow)
            {
                // The collapsed width is one item plus the fixed offset, plus the add button when
                // it is visible.
                width = (_item.transform as RectTransform).sizeDelta.x + _rootBgOffWidth;
                if (_addBtn.gameObject.activeSelf)
                {
                    width += _addBtn.sizeDelta.x;
                }
            }
            else
            {
                int num = _groupCount;
                num = Ex.min(num, _itemUINum);
                // Example: item width 100, offset 20, 8 groups, 6 visible items and a maximum of
                // 10 give 100*6+20, plus the add button width.
                width = (_item.transform as RectTransform).sizeDelta.x * num + _rootBgOffWidth;
                if (_groupCount < _groupMaxCount)
                {
                    width += _addBtn.sizeDelta.x;
                }
            }

            RectTransform rectTransform = transform as RectTransform;
            rectTransform.sizeDelta = new Vector2(width, rectTransform.sizeDelta.y);

            if (_isShow)
            {
                Vector2 pos = Vector2.zero;
                int index;
                // Picks the first visible item: 0 when all groups fit, the current group when
                // enough groups follow it, otherwise the last full page. With 10 groups and 6
                // visible, current group 2 gives index 2 and current group 7 gives index 4.
                if (_groupCount < _itemUINum)
                {
                    index = 0;
                }
                else if (_groupCount - _curGroupID >= _itemUINum)
                {
                    index = _curGroupID;
                }
                else
                {
                    index = _groupCount - _itemUINum;
                }
                pos.x -= (_item.transform as RectTransform).sizeDelta.x * index;

                Ex.delayCallAbs(0.2f, () =>
                {
                    // Any running tween on the content is killed before the 0.2 second move, so
                    // repeated refreshes do not fight; SetUpdate(true) lets it run regardless of
                    // Time.timeScale.
                    _scrollRect.content.DOKill();
                    _scrollRect.content.DOAnchorPosX(pos.x, 0.2f).SetUpdate(true);
                });
            }
        }

        public void ui_btnSelect(Ui_PageGroupItem item)
        {
            // The item's position in the pool is taken as the group index, which matches in
            // expanded mode where slot i shows group i.
            int idx = _itemList.IndexOf(item);
            if (idx == _curGroupID)
            {
                return;
            }
            // The old highlight is cleared through the item at the previous index before the new
            // one is set.
            _itemList[_curGroupID].refresh(false);
            _curGroupID = idx;
            _itemList[idx].refresh(true);

            _onSelect?.Invoke(_curGroupID);
        }
        public void ui_btnAdd()
        {
            _onAdd?.Invoke();
        }
        public void ui_btnChange()
        {
            if (_isChenging)
            {
                return;
            }
            _isChenging = true;

            RectTransform rectTrans = transform as RectTransform;
            float width = 0f;
            // The state flips first, so the branches below work out the layout for the target
            // state.
            _isShow = !_isShow;
            if (!_isShow)
            {
                width = (_item.transform as RectTransform).sizeDelta.x + _rootBgOffWidth;
                if (_addBtn.gameObject.activeSelf)
                {
                    width += _addBtn.sizeDelta.x;
                }
                _scrollRect.enabled = false;
            }
            else
            {
                _scrollRect.enabled = true;
                int num = _groupCount;
                num = Ex.min(num, 6);
                width = (_item.transform as RectTransform).sizeDelta.x * num + _rootBgOffWidth;
                if (_groupCount < _groupMaxCount)
                {
                    width += _addBtn.sizeDelta.x;
                }
            }
            if (_isShow)
            {
                // When expanding, the items, the add button and the scroll offset are set up
                // before the width grows, so they are revealed as the bar widens.
                RefreshItem();
                _addBtn.gameObject.SetActive(_groupCount < _groupMaxCount);
                if (_addBtn.gameObject.activeSelf)
                {
                    _addBtn.SetAsLastSibling();
                }

                Vector2 pos = Vector2.zero;
                int index;
                if (_groupCount < _itemUINum)
                {
                    index = 0;
                }
                else if (_groupCount - _curGroupID >= _itemUINum)
                {
                    index = _curGroupID;
                }
                else
                {
                    index = _groupCount - _itemUINum;
                }
                pos.x -= (_item.transform as RectTransform).sizeDelta.x * index;
                _scrollRect.content.anchoredPosition = pos;
            }

            var beginSizeDelta = rectTrans.sizeDelta;
            Vector2 targetWidthSize = rectTrans.sizeDelta;
            targetWidthSize.x = width;
            // This sets DOTween's global time scale, which affects every DOTween tween, not only
            // these.
            DOTween.timeScale = 1;
            _btnChange.DOKill();
            _btnChange.DOLocalRotate(new Vector3(0, 0, _isShow ? 0 : 180), _changeTweenDuration).SetUpdate(true).SetEase(Ease.Linear);
            // The width tweens from its current value to the target; the height is read again on
            // each step, so it is left as it is.
            _changeTween = DOTween.To(() => { return beginSizeDelta.x; }, (val) => {
                rectTrans.sizeDelta = new Vector2(val, rectTrans.sizeDelta.y);
            }, targetWidthSize.x, _changeTweenDuration).SetUpdate(true).SetEase(Ease.Linear).OnComplete(() =>
            {
                _isChenging = false;

                // When collapsing, the content reset and the hiding of surplus items wait until
                // the shrink ends, so the items stay visible while the bar closes.
                if (!_isShow)
                {
                    _scrollRect.content.anchoredPosition = Vector2.zero;
                    RefreshItem();
                    _addBtn.gameObject.SetActive(_groupCount < _groupMaxCount);
                    if (_addBtn.gameObject.activeSelf)
                    {
                        _addBtn.SetAsLastSibling();
                    }
                }

            });
        }

        void OnDestroy()
        {
            // Stops both tweens so their callbacks do not touch this object after it is destroyed.
            _changeTween.Kill();
            _btnChange.DOKill();
        }
    }

}
