/*
 * Builds and lays out a vertical list of property bars from a count and per-item data supplied by
 * a subclass. Init fills the list once, or rebuilds it when forced, and wires each bar's callbacks
 * back to the panel. It stacks bars from the top with the first one given the taller select
 * height, then sizes the content to fit. Select picks a row by index, snaps the layout and scrolls
 * the content to it, while later clicks re-run the layout with a 0.3 second tween. The tall row
 * follows the bars' shared static highlight.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Season2
{
    public abstract class AComPropertyPanel<T> : MonoBehaviour where T : AComPropertyBar<T>, IPointerClickHandler
    {
        public Action<T> onSelectItemEvent;
        public Action onResetSelect;
        public Func<bool> onIsLock;
        
        public RectTransform content;
        public T itemPre;

        /// <summary>
        /// Layout sizes: the highlighted row is selectHeight tall and every other row normalHeight,
        /// with padding above the first row and below the last.
        /// </summary>
        public float topPadding;
        public float normalHeight;
        public float selectHeight;
        public float bottomPadding;

        private List<T> _pool = new List<T>();

        private List<string> _idList = new List<string>();
        
        private List<T> _nowItems;
        private int _nowIndex;
        public int nowSelectIndex { get { return _nowIndex; } }
        /// <summary>
        /// Needs at least one item, since _nowIndex starts at 0 and indexes the id list directly.
        /// </summary>
        public string nowSelectId { get { return _idList[_nowIndex]; } }

        public List<string> idList{ get { return _idList; }}

        protected abstract int GetTotalCount();

        protected abstract void GetItemInfoByIndex(int index, out string id, out string labelStr, out string desStr,
            out Color selectBgColor);

        protected T GetFromPool()
        {
            // Takes the first pooled bar if there is one, otherwise clones itemPre under content;
            // either way the bar is activated.
            T bar = default (T);
            if (_pool.Count > 0)
            {
                bar = _pool[0];
                _pool.RemoveAt(0);
            }
            else
            {
                bar = Instantiate(itemPre, content);
            }

            bar.gameObject.SetActive(true);
            
            return bar;
        }

        protected void Release(T bar)
        {
            if (!_pool.Contains(bar))
            {
                bar.gameObject.SetActive(false);
                _pool.Add(bar);
            }
        }

        protected virtual void Start()
        {
            itemPre.gameObject.SetActive(false);

            Init();
        }
        

        public void Select(int index, bool complete = true)
        {
            // Clearing the shared confirmed item first makes the row chosen below the only
            // confirmed one; Init does nothing if the list already exists.
            AComPropertyBar<T>.nowCompleteSelectItem = null;
            Init();
            
            if (index < _nowItems.Count)
            {
                if (complete)
                {
                    _nowItems[index].CompleteSelect();
                }
                else
                {
                    _nowItems[index].Select(true);
                }
                
                _nowIndex = index;
            }
            else
            {
                // An index past the end falls back to the first row; with no rows nothing is
                // selected and _nowIndex keeps its value.
                if (_nowItems.Count > 0)
                {
                    if (complete)
                    {
                        _nowItems[0].CompleteSelect();
                    }
                    else
                    {
                        _nowItems[0].Select(true);
                    }
                    _nowIndex = 0;
                }
            }
            
            // 找到当前index的位置
            SmoothItemsPos(true);
            
            Vector2 v1 = ((RectTransform)transform).sizeDelta;
            
            // The scroll offset is the index times normalHeight, clamped so the viewport (this
            // panel's own height) does not pass the content end, and never below 0. Example: 3
            // rows, normal 100, select 160 and paddings of 10 give max 380. With a 200 viewport,
            // index 2 gives 200, and 200 + 200 > 380 clamps it to 180.
            float pos = (_nowIndex) * normalHeight;
            float max = _nowItems.Count * normalHeight + topPadding + bottomPadding + selectHeight - normalHeight;
            
            if (pos + v1.y > max)
            {
                pos = max - v1.y;
                if (pos < 0)
                {
                    pos = 0;
                }
            }
            
            var v = content.anchoredPosition;
            v.y = pos;
            content.anchoredPosition = v;
        }

        protected virtual void OnBeforeInit()
        {
        }

        public void RefreshItemsLockState()
        {
            foreach (var bar in _nowItems)
            {
                bar.RefreshLockState();
            }
        }
        
        public void Init(bool force = false)
        {
            // Without force an existing list is kept as is; with force the current bars are
            // destroyed rather than pooled and the list is refilled.
            if (!force)
            {
                if (_nowItems != null)
                {
                    return;
                }

                _nowItems = new List<T>();
            }
            else
            {
                if (_nowItems != null)
                {
                    foreach (T obj in _nowItems)
                    {
                        if (obj != null)
                            Destroy(obj.gameObject);
                    }

                    _nowItems.Clear();
                }
                else
                {
                    _nowItems = new List<T>();
                }
            }
            
            int selectIndex = 0;
            float y = topPadding;

            // The id list is cleared before OnBeforeInit, so subclasses can prepare the data that
            // GetTotalCount and GetItemInfoByIndex then read.
            _idList.Clear();
            OnBeforeInit();
            
            int totalCount = GetTotalCount();
            for (int i = 0;i< totalCount; i++)
            {
                float h;
                if (i == selectIndex)
                {
                    h = selectHeight;
                }
                else
                {
                    h = normalHeight;
                }

                GetItemInfoByIndex(i, out var id, out var labelStr, out var desStr, out var selectBgColor);

                _idList.Add(id);
                // Each bar gets the panel's lock callback and reset action, while its select and
                // confirm events route back to this panel.
                var item = GetFromPool();
                item.onIsLock = onIsLock;
                item.onSelectEvent = OnSelectItem;
                item.onCompleteSelectEvent = OnCompleteSelectItem;
                item.onResetSelect = onResetSelect;
                item.id = id;
                item.Init(labelStr, desStr, selectBgColor);
                _nowItems.Add(item);

                RectTransform rt = item.transform as RectTransform;
                
                // Anchors sit at row centres, with half the height added before and half after
                // placing. With topPadding 10, select 160 and normal 100, rows land at -90, -220
                // and -320, and the content becomes 380 tall.
                y += h * 0.5f;
                Vector2 pos = new Vector2(0, -y);
                rt.anchoredPosition = pos;
                y += h * 0.5f;
            }

            y += bottomPadding;

            
            Vector2 v = content.sizeDelta;
            v.y = y;
            content.sizeDelta = v;

            if (_nowItems.Count > 0)
            {
                // The first row is highlighted but not confirmed.
                _nowItems[selectIndex].Select(true);
            }
        }

        private void OnSelectItem(T btt)
        {
            // A plain click only re-lays out the rows; onSelectItemEvent is raised only on
            // confirmation.
            SmoothItemsPos();
        }

        private void OnCompleteSelectItem(T btt)
        {
            SmoothItemsPos();

            if (onSelectItemEvent != null)
            {
                onSelectItemEvent.Invoke(btt);
            }
        }
        
        private void SmoothItemsPos(bool direct = false)
        {
            int selectIndex = 0;
            if (AComPropertyBar<T>.nowSelectItem != null)
            {
                // If the shared highlighted bar belongs to another panel of the same type, IndexOf
                // returns -1 and the first row takes the tall slot.
                selectIndex = (_nowItems.IndexOf(AComPropertyBar<T>.nowSelectItem));
                if (selectIndex < 0)
                {
                    selectIndex = 0;
                }
            }
            
            float y = topPadding;

            for (int i = 0;i< _nowItems.Count; i++)
            {
                float h;
                if (i == selectIndex)
                {
                    h = selectHeight;
                }
                else
                {
                    h = normalHeight;
                }

                RectTransform rt = _nowItems[i].transform as RectTransform;
                
                y += h * 0.5f;
                Vector2 pos = new Vector2(0, -y);
                y += h * 0.5f;

                // Any running tween on the row is killed first, so a new layout never fights an
                // older one.
                rt.DOKill();
                if (direct)
                {
                    rt.anchoredPosition = pos;
                }
                else
                {

                    rt.DOAnchorPos(pos, 0.3f).UseCustomTimeScale();
                }
            }

            y += bottomPadding;

            
            Vector2 v = content.sizeDelta;
            v.y = y;
            content.sizeDelta = v;
        }
    }
}
