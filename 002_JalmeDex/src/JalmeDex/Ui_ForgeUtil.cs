/*
 * Picks a random replacement equipment of the same slot type by weighted roulette over the
 * equipDropTags config. It builds the list of acceptable types, filters the config, sums the
 * weights, then walks the cumulative weights to pick an entry. The chosen name is resolved to a
 * prefab through Game_Item.getPfb.
 */
using System.Collections.Generic;
using System;
using System.Linq;
using CommonCode;

namespace JalmeDex
{
    /// <summary>
    /// 装备工坊工具类
    /// </summary>
    public class Ui_ForgeUtil
    {

        /// <summary>  
        /// 随机一个同部位的可选装备，权重由掉落配置决定
        /// </summary>
        public static Game_ItemEquip SelectSwpaEquip(Game_ItemEquip oldEquip)
        {
            // A one-handed item also accepts two-handed candidates, and a two-handed item also
            // accepts one-handed ones; other types only match themselves.
            List<eItemEquipType> listEquipType = new List<eItemEquipType>();
            listEquipType.Add(oldEquip.rEquipType);
            //双手武器可以单手获得
            if (oldEquip.rEquipType == eItemEquipType.hand_one)
            {
                listEquipType.Add(eItemEquipType.hand_two);
            }
            else if (oldEquip.rEquipType == eItemEquipType.hand_two)
            {
                listEquipType.Add(eItemEquipType.hand_one);
            }

            //配置表找符合条件的（非当前选中装备，权重大于0，部位相同可以掉落的，掉落tag为全部的）
            List<EquipDropTagDomain> listEquip = new List<EquipDropTagDomain>();
            float totalWeight = 0;
            foreach (var item in SingletonConfig<ItemConfig>.instance.equipDropTags)
            {
                // Keeps entries other than the current item, with positive weight, an accepted
                // type and a dropTag of "all".
                if (item.name != oldEquip.name && item.dropWeight > 0 && listEquipType.Contains(item.type) && item.dropTag == "all")
                {
                    listEquip.Add(item);
                    totalWeight += item.dropWeight;
                }
            }

            // No eligible entry means no swap; callers must handle null.
            if (listEquip.Count == 0)
                return null;


            //随机抽取一个
            var randomWeightIndex = UnityEngine.Random.Range(0f, totalWeight);
            var weightIndex = 0f;
            for (int i = 0; i < listEquip.Count; i++)
            {
                weightIndex += listEquip[i].dropWeight;
                if (randomWeightIndex < weightIndex)
                {
                    // The `as` cast yields null if the prefab is not a Game_ItemEquip.
                    return Game_Item.getPfb(listEquip[i].name) as Game_ItemEquip;
                }
            }

            // Reached when the roll is not below any running sum, e.g. when the float Random.Range
            // returns totalWeight itself.
            return null;
        }

    }
}
