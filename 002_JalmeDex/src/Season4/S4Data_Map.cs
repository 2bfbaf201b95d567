/*
 * Holds map-generation numbers and builds the localization keys for map point names and
 * descriptions. GetName and GetDes both call the private Get, which picks a key prefix and the
 * number of variants. Both then spread points over those variants with a running index: the map's
 * namePosOff plus the point's position counted across all areas in order.
 */
using System;
using UnityEngine;
using CommonCode;
namespace Season4
{
    [Serializable]
    public class MapBuildSetting
    {
        public Vector2Int pointCount = new Vector2Int(30, 34);
        public int maxTower = 30;
        /// <summary>
        /// S4ShopBuffBar halves this with integer division to get the number of occupied points
        /// that counts as a finished area.
        /// </summary>
        public int initPathCount = 7;
        public Vector2Int eventPCont = new Vector2Int(2, 3);
        public Vector2Int buffCount = new Vector2Int(1, 2);
        public Vector2Int debuffCount = new Vector2Int(1, 2);
        public Vector2 disRange = new Vector2(6, 8);
        [Header("debuff据点半径")]
        public float bdRadius = 8;
        public float treeCheckDis = 4;
    }
    [Serializable]
    public class NodeStringSetting
    {
        /// <summary>
        /// Variant counts per key prefix. With the default of 1, every point of that kind maps to
        /// variant 1.
        /// </summary>
        public int village = 1;
        public int tower = 1;
        public int fort = 1;
        public int castle = 1;
        public int eventP = 1;
        /// <summary>
        /// Example: namePosOff 3, a point at local position 4 in area 1, 20 points in area 0 and
        /// tower = 5 give (3 + 20 + 4) % 5 = 2 and the key "s4_mid_name3". The +1 makes variant
        /// numbers start at 1.
        /// </summary>
        public string GetName( int gpIndex, MapPointType type)
        {
            int count;
            string pre;
            Get(gpIndex, type, out count, out pre);
            MapData.ChangeGlobalToLocal(gpIndex, out int localPos, out int areaIndex);
            int globalIndex = Season4Data.Data.global.mapData.namePosOff;
            // Adds the point counts of all earlier areas, so positions keep counting across area
            // boundaries instead of restarting in each area.
            if (areaIndex > 0)
                globalIndex += Season4Data.Data.global.mapData.areas[0].points.Count;
            if (areaIndex > 1)
                globalIndex += Season4Data.Data.global.mapData.areas[1].points.Count;
            int index =(globalIndex+localPos)%count;
            return pre + "name" + (index + 1);
        }
        public string GetDes(int gpIndex, MapPointType type)
        {
            int count;
            string pre;
            Get(gpIndex, type, out count, out pre);

            MapData.ChangeGlobalToLocal(gpIndex, out int localPos, out int areaIndex);
            int globalIndex = Season4Data.Data.global.mapData.namePosOff;
            if (areaIndex > 0)
                globalIndex += Season4Data.Data.global.mapData.areas[0].points.Count;
            if (areaIndex > 1)
                globalIndex += Season4Data.Data.global.mapData.areas[1].points.Count;
            int index = (globalIndex + localPos) % count;

            return pre + "des" + (index + 1);
        }
        /// <summary>
        /// A point with an eventIndex of 0 or more uses the event prefix and count whatever its
        /// type. Otherwise Start shares the village values, and any type other than Village, Tower
        /// or Fort falls to the castle values.
        /// </summary>
        void Get( int gpIndex, MapPointType type, out int count, out string pre)
        {
            var eventIndex = Season4Data.Data.global.mapData.GetPos(gpIndex).eventIndex;
            if (eventIndex >= 0)
            {
                count = eventP;
                pre = "s4_event_";
                return;
            }
            switch (type)
            {
                case MapPointType.Start:
                    count = village;
                    pre = "s4_low_";
                    break;
                case MapPointType.Village://村庄
                    count = village;
                    pre = "s4_low_";
                    break;
                case MapPointType.Tower://哨塔
                    count = tower;
                    pre = "s4_mid_";
                    break;
                case MapPointType.Fort://要塞
                    count = fort;
                    pre = "s4_high_";
                    break;
                default:
                    count = castle;
                    pre = "s4_final_";
                    break;
            }
        }
    }
}
