/*
 * Stacks its battle buff once for each unoccupied tower in the area, but only for battles at fort,
 * village or empty points.
 */
using UnityEngine;
using JalmeDex;
namespace Season4
{
    /// <summary>
    /// 协同：大据点、驿站及空地点的战斗，区域内每有一个未被占领的塔楼，战斗Buff叠加一层
    /// </summary>
    public class S4XietongAffix : AS4BattleBuffNodeAffix
    {
        protected override int GetBattleBuffMul(int areaIndex, int pIndex)
        {
            var area = Season4Data.Data.global.mapData.areas[areaIndex];
            var point = area.points[pIndex];
            if (point.type == MapPointType.Fort || point.type == MapPointType.Village || point.type == MapPointType.None)
            {
                //计算未被占领的塔楼
                int count = 0;
                foreach (var p in area.points)
                {
                    // Counts every tower that is not Occupied. Four towers with one occupied give
                    // 3 stacks, and zero stacks means no buff.
                    if (p.type == MapPointType.Tower && p.status != MapPointStatus.Occupied )
                    {
                        count++;
                    }
                }
                return count;
            }
            return 0;
        }
    }
}
