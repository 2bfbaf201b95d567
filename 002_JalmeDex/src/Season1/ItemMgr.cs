/*
 * Scene singleton that builds and keeps the backpack list of ItemProto entries, sorted by
 * SortOrder, from the season save data read through SeasonDataOp. Awake resolves the scroll view,
 * the shared DragItem and the hidden template entry; Start does the first rebuild, and later
 * re-enables rebuild again. AddItem and SubItem write the change to the save first and then update
 * or insert the matching entry. Every entry forwards its drag start and end to the one DragItem. A
 * separate fake entry, kept outside ItemList, is shown only through checkFakeItem or addFakeItem.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using JalmeDex;
using CommonCode;
using Season;

namespace Season1
{
    public class ItemMgr : SingletonUnity<ItemMgr>
    {
        public ScrollRect ItemListScrollRect => m_scrItemList;
        public CanvasGroup ItemListCavGroup => m_cvgItemList;
        public DragItem CurDragItem => m_dragItem;
        public KeyRefColor[] EmptyColor => m_arrEmptyColor;
        public KeyRefColor[] ItemColor => m_arrItemColor;

        public bool IsCanDrag
        {
            get { return m_CanDarg; }
            set { m_CanDarg = value; }
        }

        public float DragTime { get => m_fDragTime; }

        public KeyRefGameObj[] LiquidFXPrefabArray => m_arrLiquidFXPrefab;
        public KeyRefColor[] LiquidColorArray => m_arrLiquidColor;
        public KeyRefMat[] LiquidMatArray => m_arrLiquidMat;

        /// <summary>
        /// Created on first access, so the list can be used even before anything has been added.
        /// </summary>
        public List<ItemProto> ItemList => m_listItem ?? (m_listItem = new List<ItemProto>());
        public List<GameObject> LiquidPrefabList => m_listLiquidPrefab ?? (m_listLiquidPrefab = new List<GameObject>());
        public List<TestItemData> TestItemList => m_listTestItem ?? (m_listTestItem = new List<TestItemData>());

        public ItemProto rFakeItem => m_fakeItem;

        [SerializeField] private float m_fDragTime = 1;

        /// <summary>
        /// Unity calls OnEnable before Start, so the first enable is skipped and Start alone does
        /// the initial rebuild.
        /// </summary>
        private bool isFirst = true;

        private void Awake()
        {
            m_trfSelf = transform;
            m_trfItemParent = m_trfSelf.Find("Viewport/Content");
            m_scrItemList = m_trfSelf.GetComponent<ScrollRect>();
            m_cvgItemList = m_trfSelf.GetComponent<CanvasGroup>();
            // The DragItem must be a sibling object named "DragItem"; if it is missing, Find
            // returns null and GetComponent throws.
            m_dragItem = m_trfSelf.parent.Find("DragItem").GetComponent<DragItem>();
            m_itemProto = m_trfItemParent.Find("ItemProto").GetComponent<ItemProto>();
            //canvas排序
            m_trfSelf.GetComponent<Canvas>().sortingOrder = MagicBookUI.Instance.MaxSortingOrder + 1;
            // Lets the drag target consume items: the DragItem's count-decrease event goes
            // straight to SubItem.
            this.m_dragItem.OnSubItemCnt += this.SubItem;
        }

        private void OnEnable()
        {
            if (isFirst)
            {
                isFirst = false;
                return;
            }
            refresh();
        }

        private void Start()
        {
            refresh();
        }

        #region 更新Item

        /// <summary>
        /// 更新背包
        /// </summary>
        public void refresh()
        {
            //先检查测试项
            if (m_bTest)
            {
                // Test mode adds these counts to the save on every refresh, so each re-enable
                // raises them again.
                for (int i = 0; i < m_listTestItem.Count; i++)
                    SeasonDataOp.addItem(m_listTestItem[i].ID, m_listTestItem[i].Count, true, false, true);
            }

            //清空背包
            foreach (ItemProto item in ItemList)
            {
                // The list is rebuilt from scratch: old entries are destroyed before new clones
                // are made from the save.
                Ex_GameObject.safeDestory(item.gameObject);
            }

            ItemList.Clear();
            // A full rebuild always hides the fake entry; only checkFakeItem or addFakeItem show
            // it again.
            Ex_GameObject.to(m_fakeItem.gameObject, false);
            //基础项
            var items = SeasonDataOp.getItems(ItemListSort);
            // getItems is given ItemListSort, so the IDs arrive in ascending SortOrder and the
            // clones are created in display order.
            if (items.Length > 0)
            {
                for (int i = 0; i < items.Length; ++i)
                {
                    ItemProto ip = UnityEngine.Object.Instantiate<ItemProto>(m_itemProto, m_trfItemParent);
                    Ex_GameObject.to(ip.gameObject, true);
                    ip.SetItemData(Vals_Season.Inst.getS1ItemData(items[i]));
                    //获取存档Item数据
                    ip.UpdateCount(SeasonDataOp.getItemNum(items[i]));
                    // Each clone reports its drag start and end to the shared DragItem.
                    ip.OnBeginDragItem += m_dragItem.ActiveDragItem;
                    ip.OnEndDragItem += m_dragItem.InactiveDragItem;
                    ItemList.Add(ip);
                }
            }

            // The template stays in Content only as the clone source and is kept hidden.
            Ex_GameObject.to(m_itemProto.gameObject, false);
        }

        /// <summary>
        /// 新增Item
        /// </summary>
        /// <param name="strID"></param>
        /// <param name="nCount"></param>
        /// <param name="isNew">是否更新#new标记</param>
        public void AddItem(string strID, int nCount = 1, bool isNew = true, bool needSave = true)
        {
            // A count of zero or less becomes a subtraction: AddItem(id, -1) calls SubItem(id, 1),
            // which removes one from the save. ItemProto.UseItem uses this path to consume an
            // item.
            if (nCount <= 0)
            {
                SubItem(strID, -nCount, false);
                return;
            }

            // The save is written first, so getItemNum below already returns the new total.
            SeasonDataOp.addItem(strID, nCount, isNew, false, needSave);

            //1.先检查已进行到第几步，对应的fake item有没有删除
            Ex_GameObject.to(this.m_fakeItem.gameObject, false);

            //2.看看是不是已经在背包里的
            var findItem = ItemList.Find(x => x.CurItemData.ID.Equals(strID));
            // An existing entry is set to the saved total and not to nCount; for example, 3 held
            // plus 2 added shows 5.
            if (findItem != null)
            {
                findItem.UpdateCount(SeasonDataOp.getItemNum(strID));
                return;
            }

            findItem = UnityEngine.Object.Instantiate<ItemProto>(m_itemProto, m_trfItemParent);
            findItem.SetItemData(Vals_Season.Inst.getS1ItemData(strID));
            findItem.UpdateCount(nCount);
            findItem.OnBeginDragItem += m_dragItem.ActiveDragItem;
            findItem.OnEndDragItem += m_dragItem.InactiveDragItem;
            Ex_GameObject.to(findItem.gameObject, true);

            //按排序规则插入
            int i = 0;
            // The new entry goes before the first entry with a larger SortOrder, in both the
            // hierarchy and the list. For example, with orders [1,3,5] a new 4 gives i = 2; it
            // takes the sibling index of the 5, and the list becomes [1,3,4,5]. Equal orders go
            // after existing ones, and if nothing is larger, i equals Count and the entry is
            // appended.
            for (; i < ItemList.Count; ++i)
            {
                //与现有的对象顺序比较
                if (findItem.CurItemData.SortOrder < ItemList[i].CurItemData.SortOrder)
                {
                    findItem.transform.SetSiblingIndex(ItemList[i].transform.GetSiblingIndex());
                    break;
                }
            }

            ItemList.Insert(i, findItem);
        }

        public void refreshItem(string id)
        {
            //根据数量去更新item
            var itemNum = SeasonDataOp.getItemNum(id);
            var item = ItemList.Find(x => x.CurItemData.ID.Equals(id));
            // The entry is removed and destroyed only when the saved count has dropped below 1; an
            // ID with no entry is ignored.
            if (itemNum < 1 && item != null)
            {
                removeItem(item);
                Ex_GameObject.safeDestory(item.gameObject);
            }
        }

        /// <summary>
        /// 检查fake item
        /// </summary>
        /// <param name="checkId"></param>
        public void checkFakeItem(string checkId)
        {
            // The fake guide entry is shown only when no real entry with this ID exists yet.
            if (ItemList.Find(x => x.CurItemData.ID.Equals(checkId)) == null)
            {
                m_fakeItem.SetItemData(Vals_Season.Inst.getS1ItemData(checkId), true);
                addFakeItem();
            }
        }

        /// <summary>
        /// 新增假Item引导道具
        /// </summary>
        public void addFakeItem()
        {
            Ex_GameObject.to(m_fakeItem.gameObject, true);
            bool find = false;
            // If the fake has no data, the search is skipped and it goes to the end position
            // below.
            if (m_fakeItem.CurItemData != null)
            {
                //按排序规则插入
                for (int i = 0; i < ItemList.Count; ++i)
                {
                    //与现有的对象顺序比较
                    if (m_fakeItem.CurItemData.SortOrder < ItemList[i].CurItemData.SortOrder)
                    {
                        // The fake is placed at sibling index i + 1, where i is the first entry
                        // with a larger SortOrder. For example, with orders [1,3,5] a fake of 4
                        // gets i = 2 and sibling index 3.
                        m_fakeItem.transform.SetSiblingIndex((i + 1));
                        find = true;
                        break;
                    }
                }
            }

            if (!find)
            {
                m_fakeItem.transform.SetSiblingIndex(ItemList.Count + 1);
            }
        }

        /// <summary>
        /// 获取最后一项药水坐标
        /// </summary>
        /// <returns></returns>
        public Vector3 getLastPos()
        {
            // Returns a fixed world-space offset from the last real entry; with no entries it
            // returns the fake entry's position.
            if (ItemList.Count > 0)
            {
                return ItemList[ItemList.Count - 1].transform.position + new Vector3(0.45f, 0.2f, 0.25f);
            }
            else
            {
                return m_fakeItem.transform.position;
            }
        }

        /// <summary>
        /// 减少Item
        /// </summary>
        /// <param name="strID"></param>
        /// <param name="nCount"></param>
        public void SubItem(string strID, int nCount = 1, bool isNew = false, bool needSave = true)
        {
            ItemProto findItem = ItemList.Find(x => x.CurItemData.ID.Equals(strID));
            // An ID with no entry in the list leaves the save unchanged.
            if (findItem == null)
            {
                return;
            }

            SeasonDataOp.addItem(strID, -nCount, isNew, false, needSave);
            CommonCode.Ex.log(string.Format("{0}:{1}", strID, -nCount), Color.red);

            int nItemCount = SeasonDataOp.getItemNum(strID);
            // At zero, ItemProto.UpdateCount destroys non-Normal entries and hides Normal ones.
            findItem.UpdateCount(nItemCount);
        }

        /// <summary>
        /// 移除Item
        /// </summary>
        /// <param name="item"></param>
        public void removeItem(ItemProto item)
        {
            // Only removes the entry from the list; callers destroy the GameObject themselves.
            if (ItemList.Contains(item))
                ItemList.Remove(item);
        }

        /// <summary>
        /// 激活Item列表的
        /// </summary>
        /// <param name="bActive"></param>
        public void ActiveItems(bool bActive)
        {
            // Sets each entry's IsCanDrag flag, which gates all of that entry's pointer handlers.
            for (int i = 0; i < ItemList.Count; ++i)
                ItemList[i].IsCanDrag = bActive;
        }

        /// <summary>
        /// item列表排序
        /// </summary>
        /// <param name="strItemIDA"></param>
        /// <param name="strItemIDB"></param>
        /// <returns></returns>
        private int ItemListSort(string strItemIDA, string strItemIDB)
        {
            int nSortA = Vals_Season.Inst.getS1ItemData(strItemIDA).SortOrder;
            int nSortB = Vals_Season.Inst.getS1ItemData(strItemIDB).SortOrder;

            // Orders by ascending SortOrder and returns 0 for ties.
            if (nSortA > nSortB)
                return 1;
            else if (nSortA < nSortB)
                return -1;
            else
                return 0;
        }
        #endregion 更新Item

        #region 特效

        /// <summary>
        /// 播放使用Item特效
        /// </summary>
        public void PlayFXUseItem()
        {
            // Each call creates a new effect instance under the configured parent; this method
            // never destroys it.
            UnityEngine.Object.Instantiate(m_goFXUseItem, m_trfFXUseItemParent);
        }

        #endregion 特效

        /// <summary>
        /// A serialized ID and count pair; refresh adds it to the save when test mode is on.
        /// </summary>
        [Serializable]
        public class TestItemData
        {
            public string ID
            {
                get { return m_strID; }
                set { this.m_strID = value; }
            }

            [SerializeField] private string m_strID = string.Empty;
            [SerializeField] private int m_nCount;

            public int Count
            {
                get { return m_nCount; }
                set { this.m_nCount = value; }
            }
        }

        #region 字段

        [SerializeField] private UnityEngine.GameObject m_goFXUseItem = null;
        [SerializeField] private UnityEngine.Transform m_trfFXUseItemParent = null; //使用Item特效父物体

        [SerializeField] private bool m_bTest = false;

        [SerializeField] private KeyRefColor[] m_arrEmptyColor = new KeyRefColor[1];
        [SerializeField] private KeyRefColor[] m_arrItemColor = new KeyRefColor[1];

        /// <summary>
        /// ItemProto sets this to true when an item drag begins and to false when it ends.
        /// </summary>
        private bool m_CanDarg = false;
        private Transform m_trfSelf = null;
        private Transform m_trfItemParent = null;
        private ScrollRect m_scrItemList = null;
        private CanvasGroup m_cvgItemList = null;
        private DragItem m_dragItem = null;

        #endregion 字段

        #region 完成制药

        [SerializeField] private KeyRefGameObj[] m_arrLiquidFXPrefab = new KeyRefGameObj[0];
        [SerializeField] private KeyRefColor[] m_arrLiquidColor = new KeyRefColor[0];
        [SerializeField] private KeyRefMat[] m_arrLiquidMat = new KeyRefMat[0];

        #endregion 完成制药

        private ItemProto m_itemProto = null;
        private List<ItemProto> m_listItem = null;
        [SerializeField] private List<GameObject> m_listLiquidPrefab = null;
        [SerializeField] private List<TestItemData> m_listTestItem = null;
        /// <summary>
        /// The guide placeholder entry; it is never added to ItemList, and refresh hides it.
        /// </summary>
        [SerializeField] private ItemProto m_fakeItem;
    }
}
