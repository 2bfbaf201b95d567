/*
 * Node affix that curses one point per area. NeedCreateMapData returns true, and OnCreateMapData
 * stores the area's first Tower point as zuzhouP and sets it to Found. Until that point is
 * Occupied, CalPhyCostAdd adds 1 to the Phy cost of every point in the area; once it is Occupied,
 * or while zuzhouP is negative, it adds 0.
 */
using UnityEngine;

namespace Season4
{
    public class S4ZuzhouAffix : AS4NodeAffix
    {
        public override bool NeedCreateMapData()
        {
            return true;
        }

        public override void OnCreateMapData(MapData mapData, int areaIndex)
        {
            MapAreaData area = mapData.areas[areaIndex];
            for (int i = 0; i < area.points.Count; ++i)
            {
                MapPointData p = area.points[i];
                if (p.type == MapPointType.Tower)
                {
                    area.zuzhouP = i;
                    p.status = MapPointStatus.Found;
                    break;
                }
            }
        }

        public override float CalPhyCostAdd(int areaIndex, int pIndex, float nowCost)
        {
            MapAreaData area = Season4Data.Data.global.mapData.areas[areaIndex];
            if (area.zuzhouP >= 0 && area.points[area.zuzhouP].status != MapPointStatus.Occupied)
            {
                return 1f;
            }
            return 0f;
        }
    }
}
