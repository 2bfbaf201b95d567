/*
 * Holds the configured loot groups and finds one by id with a linear scan. It returns the first
 * group whose _id equals lootId, or null when none matches.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using System;
namespace JalmeDex
{
    /// <summary>
    /// 扭蛋配置配置
    /// </summary>
	[Serializable]
    public class Vals_LootEx
    {
        public Data_Loot_ExGroup[] _lootGroups;

        public Data_Loot_ExGroup getLootGroup(string lootId)
        {
            foreach (var item in _lootGroups)
            {
                if (item._id == lootId)
                {
                    return item;
                }
            }

            return null;
        }
    }
}
