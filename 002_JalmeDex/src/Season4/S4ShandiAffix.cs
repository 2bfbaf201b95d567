/*
 * Adds a flat phyAdd, 1 by default, to movement cost, whatever the current cost is.
 */
using UnityEngine;
using JalmeDex;
namespace Season4
{
    /// <summary>
    /// 山地：穿过该点移动体力消耗+1
    /// </summary>
    public class S4ShandiAffix : AS4NodeAffix
    {
        public int phyAdd = 1;
        public override float CalPhyCostAdd(int areaIndex, int pIndex, float nowCost)
        {
            return phyAdd;
        }
    }
}
