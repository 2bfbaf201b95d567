// Stand-in for the SuperScrollView plug-in: a list whose items the caller's callback makes, one per index, under the list's content.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace SuperScrollView
{
    [Serializable]
    public class ItemPrefabConfData
    {
        public GameObject mItemPrefab;
    }

    public class LoopListViewItem2 : MonoBehaviour
    {
        public int ItemIndex { get; internal set; } = -1;
        public string ItemPrefabName { get; internal set; }
        public LoopListView2 ParentListView { get; internal set; }
    }

    public class LoopListView2 : MonoBehaviour
    {
        [SerializeField] List<ItemPrefabConfData> mItemPrefabDataList = new List<ItemPrefabConfData>();
        [SerializeField] ScrollRect mScrollRect;

        readonly List<LoopListViewItem2> m_shown = new List<LoopListViewItem2>();
        readonly Dictionary<string, Stack<LoopListViewItem2>> m_pool = new Dictionary<string, Stack<LoopListViewItem2>>();
        Func<LoopListView2, int, LoopListViewItem2> m_onGetItemByIndex;
        int m_itemIndexBeingMade = -1;

        public int ItemTotalCount { get; private set; }
        public RectTransform ContainerTrans => (mScrollRect != null && mScrollRect.content != null ? mScrollRect.content : transform) as RectTransform;

        public void InitListView(int itemTotalCount, Func<LoopListView2, int, LoopListViewItem2> onGetItemByIndex)
        {
            m_onGetItemByIndex = onGetItemByIndex;
            SetListItemCount(itemTotalCount);
        }

        // Every index is shown: the list asks the callback for each item in order.
        public void SetListItemCount(int itemCount, bool resetPos = true)
        {
            // resetPos is ignored and the scroll position never moves, unlike the plug-in, which
            // scrolls back to the first item when resetPos is true.
            ItemTotalCount = itemCount;
            RefreshAllShownItem();
        }

        public void RefreshAllShownItem()
        {
            foreach (var item in m_shown) Recycle(item);
            m_shown.Clear();
            if (m_onGetItemByIndex == null) return;
            for (int i = 0; i < ItemTotalCount; i++)
            {
                m_itemIndexBeingMade = i;
                var item = m_onGetItemByIndex(this, i);
                if (item == null) break;
                item.ItemIndex = i;
                item.transform.SetAsLastSibling();
                m_shown.Add(item);
            }
            m_itemIndexBeingMade = -1;
        }

        public LoopListViewItem2 NewListViewItem(string itemPrefabName)
        {
            if (m_pool.TryGetValue(itemPrefabName, out var pool) && pool.Count > 0)
            {
                var reused = pool.Pop();
                reused.gameObject.SetActive(true);
                return reused;
            }
            var conf = mItemPrefabDataList.Find(d => d.mItemPrefab != null && d.mItemPrefab.name == itemPrefabName);
            if (conf == null)
            {
                Debug.LogError("LoopListView2.NewListViewItem: no item prefab named " + itemPrefabName);
                return null;
            }
            var go = Instantiate(conf.mItemPrefab, ContainerTrans, false);
            go.name = itemPrefabName;
            go.SetActive(true);
            var item = go.GetComponent<LoopListViewItem2>() ?? go.AddComponent<LoopListViewItem2>();
            item.ItemPrefabName = itemPrefabName;
            item.ParentListView = this;
            item.ItemIndex = m_itemIndexBeingMade;
            return item;
        }

        public LoopListViewItem2 GetShownItemByIndex(int index) => index >= 0 && index < m_shown.Count ? m_shown[index] : null;

        void Recycle(LoopListViewItem2 item)
        {
            if (item == null) return;
            item.gameObject.SetActive(false);
            if (!m_pool.TryGetValue(item.ItemPrefabName, out var pool)) m_pool[item.ItemPrefabName] = pool = new Stack<LoopListViewItem2>();
            pool.Push(item);
        }
    }

    /// <summary>
    /// This grid view has no members here, unlike the plug-in's grid view.
    /// </summary>
    public class LoopGridView : MonoBehaviour { }
}
