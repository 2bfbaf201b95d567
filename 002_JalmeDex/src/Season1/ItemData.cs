using UnityEngine;

namespace Season1
{
    /// <summary>
    /// 道具资料
    /// </summary>
    [System.Serializable]
    public class ItemData
    {
        /// <summary>
        /// ID looked up by getS1ItemData when TempItem shows an item by ID; it is compared with
        /// ItemProto IDs through Equals, so case and spacing must match exactly.
        /// </summary>
        [SerializeField] private string m_strID = string.Empty;
        [SerializeField] private string m_strName = string.Empty;
        /// <summary> 道具详细说明 </summary>
        [SerializeField] private string m_strDesc = string.Empty;
        /// <summary>
        /// Decides where a newly obtained item lands: TempItem flies toward the first inventory
        /// item whose SortOrder is strictly greater, so equal values do not count as "after".
        /// </summary>
        [SerializeField] private int m_nSortOrder;
        /// <summary> 道具主显示图标名称 </summary>
        [SerializeField] private Sprite m_sprIcon;
        /// <summary> 道具类型 </summary>
        [SerializeField] private eItemType_S1 m_eType;
        /// <summary> 点击道具后要执行的函数 </summary>
        [SerializeField] private string m_strFunc = string.Empty;

        /// <summary> 道具 ID </summary>
        public string ID => m_strID;
        /// <summary> 道具名称 </summary>
        public string Name => m_strName;
        /// <summary> 道具详细说明 </summary>
        public string Desc => m_strDesc;
        /// <summary> 排序序号 </summary>
        public int SortOrder => m_nSortOrder;
        /// <summary> 道具主显示图标名称 </summary>
        public Sprite Icon => m_sprIcon;
        /// <summary> 道具类型 </summary>
        public eItemType_S1 Type => m_eType;
        /// <summary> 点击道具后要执行的函数 </summary>
        public string Func => m_strFunc;
    }
}
