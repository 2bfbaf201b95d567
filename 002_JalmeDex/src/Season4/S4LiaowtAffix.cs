/*
 * While the map is generated, marks two or three randomly chosen village points in the area as
 * Found. An area with fewer villages reveals fewer.
 */
using UnityEngine;
using System.Collections.Generic;
using JalmeDex;
namespace Season4
{
    /// <summary>
    /// 了望塔 开局随机显示2~3个驿站坐标
    /// </summary>
    public class S4LiaowtAffix : AS4NodeAffix
    {
        public override bool NeedCreateMapData()
        {
            return true;
        }
        public override void OnCreateMapData(MapData mapData, int areaIndex)
        {
            var area = mapData.areas[areaIndex];

            // The integer Random.Range excludes its upper bound, so this gives 2 or 3.
            var showCount = Random.Range(2, 4);
            List<int> showPoints = new List<int>();
            for (int i = 0; i < showCount; i++)
            {
                // Scans from a random start and wraps with modulo, taking the first village not
                // yet shown. Once every village is shown a pass finds nothing, so an area with one
                // village reveals only that one.
                var randStart = Random.Range(0, area.points.Count);
                for (int j = 0; j < area.points.Count; j++)
                {
                    var cIndex = (randStart + j) % area.points.Count;
                    if (!showPoints.Contains(cIndex))
                    {
                        var pointData = area.points[cIndex];
                        if (pointData.type == MapPointType.Village)
                        {
                            pointData.status = MapPointStatus.Found;
                            showPoints.Add(cIndex);
                            break;
                        }
                    }
                }
            }
        }
    }
}
