/*
 * Warehouse layout settings kept as a singleton config asset, giving each item group's display
 * count, free and paid page counts and unlock gem cost. On init, the serialized data is replaced
 * by warehouse.txt read through SG_HotFix when that file exists and parses. The query methods look
 * up one group by ItemGroup and fall back to fixed values when the group is not configured.
 */
using System;
using CommonCode;
using UnityEngine;

namespace JalmeDex
{
    [ConfigPath("Config/WarehouseConfig")]
    public class WarehouseConfig : SingletonConfig<WarehouseConfig>
    {
        [SerializeField] private WarehouseData _data;
        public WarehouseData rData => _data;
        
        [SerializeField] private RefGameObject _refUi;
        public RefGameObject rRefUi => _refUi;
        
        protected override void OnInit()
        {
            HotReadData();
        }
        
        private void HotReadData()
        {
            var jsonFile = SingletonUnity<SG_HotFix>.Instance.SynRead("warehouse.txt");
            // A missing or empty hot-fix file, or one that fails to parse, keeps the data
            // serialized in the asset.
            if (CommonCode.Ex.isNotNull(jsonFile))
            {
                var warehouseData = JsonRW.loadStr<WarehouseData>(jsonFile, false); 
                if (warehouseData == null)
                {
                    return;
                }
                _data = warehouseData;
            }
        }

        /// <summary>
        /// 获取指定ItemGroup的数据配置信息
        /// </summary>
        /// <param name="itemGroup"></param>
        /// <returns></returns>
        public WarehouseGroupInfo GetGroupInfo(ItemGroup itemGroup)
        {
            // Compares against rGroupType, which parses each entry's group string on every access;
            // returns null when no entry matches.
            return _data._groupInfo.find(val=> val.rGroupType == itemGroup);
        }

        /// <summary>
        /// 获取页面总数量
        /// </summary>
        /// <param name="itemGroup"></param>
        /// <returns></returns>
        public int GetGroupPageMaxCount(ItemGroup itemGroup)
        {
            WarehouseGroupInfo info = SingletonConfig<WarehouseConfig>.instance.GetGroupInfo(itemGroup);
            if (info != null)
            {
                // Example: 2 free pages plus 3 paid pages give 5.
                return info._freePageCount + info._payPageCount;
            }

            // An unconfigured group is treated as having a single page.
            return 1;
        }

        /// <summary>
        /// 获取解锁价格信息
        /// </summary>
        /// <param name="itemGroup"></param>
        /// <returns></returns>
        public int GetGroupUnlockCost(ItemGroup itemGroup)
        {
            WarehouseGroupInfo info = SingletonConfig<WarehouseConfig>.instance.GetGroupInfo(itemGroup);
            if (info != null)
            {
                return info._buyGem;
            }

            // An unconfigured group costs nothing to unlock.
            return 0;
        }

        public static void Recycle()
        {
            SingletonConfig<WarehouseConfig>.Release();
        }
    }

    public class WareHouseController
    {
        
    }

    /// <summary>
    /// 动态读取数据实体
    /// </summary>
    [Serializable]
    public class WarehouseData
    {
        public WarehouseGroupInfo[] _groupInfo = null; 
        public int _sizeX = 6; //每排显示数量
    }
    
    /// <summary>
    /// 分组信息
    /// </summary>
    [Serializable]
    public class WarehouseGroupInfo
    {
        public string _groupTypeStr;
        /// <summary>
        /// Parsed from _groupTypeStr on each read.
        /// </summary>
        public ItemGroup rGroupType => _groupTypeStr.toEnum<ItemGroup>();
        public int _count; //显示数量
        public int _freePageCount; //免费页数
        public int _payPageCount; //付费页数
        public int _buyGem = 5000;
    }
}
