/*
 * Halves battle progress at a point when any of its neighbors is still hidden, by returning minus
 * half the current value.
 */
using UnityEngine;
using JalmeDex;
namespace Season4
{
    /// <summary>
    /// 迷霧路線：相邻有点为未知时，路线战功减半
    /// </summary>
    public class S4MilinAffix : AS4NodeAffix
    {
        public override float CalBattleProgressAdd(int areaIndex, int pIndex, float nowBPValue)
        {
            var area = Season4Data.Data.global.mapData.areas[areaIndex];
            foreach (var p in area.points[pIndex].neighbors)
            {
                var point = area.points[p];
                if (!IsShow(point))
                {
                    // A progress of 40 with one hidden neighbor returns -20, for a total of 20.
                    return -nowBPValue * 0.5f;
                }
            }
            return 0;
        }

        /// <summary>
        /// A point with an event is hidden only while unfound and unmarked. Otherwise occupied
        /// points, forts and Buff towers always count as shown, and the rest are hidden while
        /// unfound and unmarked.
        /// </summary>
        private bool IsShow(MapPointData point)
        {
            if (point.eventIndex >= 0)
            {
                if (point.status == MapPointStatus.None && !point.marked)
                {
                    return false;
                }
                return true;
            }
            if (point.status == MapPointStatus.Occupied)
                return true;
            if (point.type == MapPointType.Fort || (point.type == MapPointType.Tower && point.towerType == TowerType.Buff))
                return true;
            if (point.status == MapPointStatus.None && !point.marked)
                return false;
            return true;
        }
    }
}
