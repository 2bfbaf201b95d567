/*
 * Cuts movement cost by phyMinusPercent; at the default 50, a cost of 6 returns -3.
 */
using UnityEngine;
using JalmeDex;
namespace Season4
{
    /// <summary>
    /// 平原：穿过该点移动体力消耗-#%
    /// </summary>
    public class S4PingyuanAffix : AS4NodeAffix
    {
        public float phyMinusPercent = 50f;
        public override float CalPhyCostAdd(int areaIndex, int pIndex, float nowCost)
        {
            return -nowCost * phyMinusPercent * 0.01f;
        }
    }
}
