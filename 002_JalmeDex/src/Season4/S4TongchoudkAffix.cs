/*
 * Adds 2 to movement cost for each other point in the area that is in battle. It keeps the single
 * battle-buff stack of its base class.
 */
using UnityEngine;
using JalmeDex;
namespace Season4
{
    /// <summary>
    /// 统筹兜底：区域内每有一个其他地点处于交战，移动体力消耗 +2
    /// </summary>
    public class S4TongchoudkAffix : AS4BattleBuffNodeAffix
    {
        public override float CalPhyCostAdd(int areaIndex, int pIndex, float nowCost)
        {
            var area = Season4Data.Data.global.mapData.areas[areaIndex];
            int value = 0;
            foreach (var p in area.points)
            {
                // The crossed point is skipped, so three other points in battle give 6.
                if (p.index == pIndex)
                    continue;
                var gpIndex = MapData.GetGlobalPosIndex(p.index, areaIndex);
                if (Season4Data.Data.PointIsInBattle(gpIndex))
                {
                    value += 2;
                }
            }
            return value;
        }
    }
}
