/*
 * Always adds a flat 2 to movement cost through this point, ignoring the current cost.
 */
using UnityEngine;
using JalmeDex;
namespace Season4
{
    /// <summary>
    /// 围攻：穿过该点移动体力消耗 +2
    /// </summary>
    public class S4WeigongAffix : AS4NodeAffix
    {
        public override float CalPhyCostAdd(int areaIndex, int pIndex, float nowCost)
        {
            return 2;
        }
    }
}
