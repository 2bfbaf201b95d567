/*
 * Chooses the node prefab for a map point in three steps: the area's prefab set, then the array
 * for the point type, then an entry picked by wrapping the point's index.
 */
using System;
using UnityEngine;

namespace Season4
{
    [Serializable]
    public class AreaNodePrefabsSetting
    {
        public MapNodePrefabsSetting[] areas;
        public AMapNode Get(MapPointType type, int gpIndex, int areaIndex, bool eventP)
        {
            return areas[areaIndex].Get(type, gpIndex, eventP);
        }
    }
    [Serializable]
    public class MapNodePrefabsSetting
    {
        public AMapNode[] villages;
        public AMapNode[] towers;
        public AMapNode[] forts;
        public AMapNode[] castles;
        public AMapNode[] events;

        /// <summary>
        /// Start always draws from villages, and eventP switches only Village points to events. The
        /// index wraps, so gpIndex 7 over three towers picks towers[1].
        /// </summary>
        public AMapNode Get(MapPointType type, int gpIndex, bool eventP)
        {
            AMapNode[] rs;
            switch (type)
            {
                case MapPointType.Start:
                    rs = villages;
                    break;
                case MapPointType.Village://村庄
                    rs = villages;
                    if (eventP)
                    {
                        rs = events;
                    }
                    break;
                case MapPointType.Tower://哨塔
                    rs = towers;
                    break;
                case MapPointType.Fort://要塞
                    rs = forts;
                    break;
                default:
                    rs = castles;
                    break;
            }
            int index = gpIndex % rs.Length;
            return rs[index];
        }
    }
}
