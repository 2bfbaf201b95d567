/*
 * Holds a config asset's list of equipment drop entries, each pairing a name with a slot type, a
 * drop tag and a base weight. GetDropTag looks an entry up by that name.
 */
using System.Collections.Generic;
using UnityEngine;

namespace JalmeDex
{
    [ConfigPath("ItemConfig")]
    [CreateAssetMenu(fileName = "ItemConfig", menuName = "Config/ItemConfig")]
    public class ItemConfig : SingletonConfig<ItemConfig>
    {
        public List<EquipDropTagDomain> equipDropTags = new List<EquipDropTagDomain>();
        /// <summary>
        /// Linear scan that returns the first entry whose name matches exactly, or null if none
        /// does. If names are duplicated, later entries are never returned.
        /// </summary>
        public EquipDropTagDomain GetDropTag(string equipName)
        {
            foreach (var equip in equipDropTags)
            {
                if (equip.name == equipName)
                {
                    return equip;
                }
            }
            return null;
        }
    }
    
    
    [System.Serializable]
    public class EquipDropTagDomain
    {
        /// <summary>
        /// 装备的名称简写
        /// </summary>
        public string name;
        
        /// <summary>
        /// 装备部位类型
        /// </summary>
        public eItemEquipType type;

        /// <summary>
        /// 装备掉落标签
        /// </summary>
        public string dropTag;
        
        /// <summary>
        /// 装备掉落基础权重
        /// </summary>
        public float dropWeight;
    }
}
