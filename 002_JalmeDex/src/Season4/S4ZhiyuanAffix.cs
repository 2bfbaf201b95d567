/*
 * Node affix adding 2 Phy cost per neighbor of the point: three neighbors add 6.
 */
using UnityEngine;

namespace Season4
{
    public class S4ZhiyuanAffix : AS4NodeAffix
    {
        public override float CalPhyCostAdd(int areaIndex, int pIndex, float nowCost)
        {
            return Season4Data.Data.global.mapData.areas[areaIndex].points[pIndex].neighbors.Count * 2;
        }
    }
}
