/*
 * Adds a flat 2 to movement stamina cost when any other point in the same area is in battle,
 * however many there are.
 */
using UnityEngine;
using JalmeDex;
namespace Season4
{
    /// <summary>
    /// 打草惊蛇：区域内有其他地点处于交战时，移动体力消耗 +2
    /// </summary>
    public class S4DacaojsAffix : AS4NodeAffix
    {
        public override float CalPhyCostAdd(int areaIndex, int pIndex, float nowCost)
        {
            var area = Season4Data.Data.global.mapData.areas[areaIndex];
            int value = 0;
            foreach (var p in area.points)
            {
                // The point being crossed is skipped, so its own battle never counts.
                if (p.index == pIndex)
                    continue;
                var gpIndex = MapData.GetGlobalPosIndex(p.index, areaIndex);
                if (Season4Data.Data.PointIsInBattle(gpIndex))
                {
                    value++;
                    // value is 1 on the first match, so the first battling point returns 2.
                    if (value >= 1)
                        return 2;
                }
            }
            return 0;
        }
    }
}
