/*
 * While the map is generated, pairs up the village and empty points of one area by setting each
 * point's transLink to its partner's index.
 */
using UnityEngine;
using System.Collections.Generic;
using JalmeDex;
namespace Season4
{
    /// <summary>
    /// 穿山甲：生成地图时，将驿站与空地点两两互相连接
    /// </summary>
    public class S4ChuansmAffix : AS4NodeAffix
    {

        public override bool NeedCreateMapData()
        {
            return true;
        }

        public override void OnCreateMapData(MapData mapData, int areaIndex)
        {
            var area = mapData.areas[areaIndex];
            List<int> canUsePoints = new List<int>();
            for (int i = 0; i < area.points.Count; i++)
            {
                var p = area.points[i];
                if (p.type == MapPointType.Village || p.type == MapPointType.None)
                {
                    canUsePoints.Add(i);
                }
            }

            // With fewer than two candidates there is nothing to pair.
            if (canUsePoints.Count <= 1)
                return;

            // Pairs first with last and moves inward: candidates 1, 4, 6, 9, 12 give 1–12 and 4–9,
            // and the middle 6 of an odd count keeps its link.
            var csCount = canUsePoints.Count / 2;
            for (int i = 0; i < csCount; i++)
            {
                var fromPoint = canUsePoints[i];
                var toPoint = canUsePoints[canUsePoints.Count - i - 1];

                var fromPointData = area.points[fromPoint];
                var toPointData = area.points[toPoint];

                fromPointData.transLink = toPoint;
                toPointData.transLink = fromPoint;
            }
        }
    }
}
