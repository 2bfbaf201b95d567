/*
 * Builds a map from inspector options and displays it with debug link objects. CreateAreas calls
 * MapBuilder.BuildMap and passes the result to the MapRenderer. It then spawns one MapPointLink
 * per point and wires neighbors as object references. Links within an area come from each point's
 * neighbor list. One extra link per adjacent pair of areas joins the earlier area's end point to
 * the later area's start point. nowPointLinks holds every link in area order, and the cross-area
 * wiring depends on that order.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Season4
{
    public class MapPointCreater : MonoBehaviour
    {
        public MapPointLink pre;
        public int pointCount = 10;
        public int maxTower = 5;
        public int initPathCount = 7;
        public int seed = 0;
        public bool autoSeed = true;
        public Vector2 disRange = new Vector2(1, 2);
        /// <summary>
        /// When set, links from the previous build are destroyed first.
        /// </summary>
        public bool clear;

        public List<MapPointLink> nowPointLinks = new List<MapPointLink>();

        private void ClearAll()
        {
            foreach (var pLink in nowPointLinks)
            {
                if (pLink != null)
                {
                    // DestroyImmediate also works in edit mode.
                    DestroyImmediate(pLink.gameObject);
                }
            }

            nowPointLinks.Clear();
        }


        void CreateAreas()
        {
            if (clear)
            {
                ClearAll();
            }

            if (autoSeed)
            {
                // The integer Random.Range excludes its max, so int.MaxValue itself is never
                // picked.
                seed = Random.Range(int.MinValue, int.MaxValue);
            }

            MapBuildOption option = new MapBuildOption();
            option.pointCount = pointCount;
            option.maxTower = maxTower;
            option.initPathCount = initPathCount;
            option.seed = seed;
            option.disRange = disRange;
            mapData = MapBuilder.BuildMap(option);
            mapRender.Init(mapData);
            for (int i = 0; i < mapData.areas.Count; i++)
            {
                MapAreaData area = mapData.areas[i];
                RenderPoints(area);
            }

            // curIndex is the offset in nowPointLinks where area i starts, which assumes the list
            // was empty before this build. With areas of 5, 6 and 7 points the offsets are 0, 5
            // and 11. For i = 2, cur1 is 11 - 6 + area 1's endP and cur2 is 11 + area 2's startP.
            int curIndex = mapData.areas[0].points.Count;
            for (int i = 1; i < mapData.areas.Count; i++)
            {
                MapAreaData area = mapData.areas[i];
                MapAreaData preArea = mapData.areas[i - 1];
                MapPointLink cur1 = nowPointLinks[curIndex - preArea.points.Count + preArea.endP];
                MapPointLink cur2 = nowPointLinks[curIndex + area.startP];
                // Only cur1 gets the neighbor, so the cross-area link points one way.
                cur1.neighbors.Add(cur2);
                curIndex += area.points.Count;
            }
        }

        public bool drawArea = false;
        public MapData mapData;

        public MapRenderer mapRender;

        void RenderPoints(MapAreaData area)
        {
            List<MapPointLink> res = new List<MapPointLink>();
            for (int i = 0; i < area.points.Count; i++)
            {
                var link = Instantiate(pre, transform);
                link.type = MapPointType.Village;
                link.type = area.points[i].type;
                // The 2D pos becomes (x, y, 0), so links lie in the XY plane; xzPlane affects only
                // the area gizmos.
                link.transform.localPosition = area.points[i].pos;
                link.name = area.points[i].pos.ToString();
                link.neighbors.Clear();
                res.Add(link);
                nowPointLinks.Add(link);
            }

            for (int i = 0; i < area.points.Count; i++)
            {
                var link = res[i];
                var point = area.points[i];
                for (int j = 0; j < point.neighbors.Count; j++)
                {
                    var se = (point.neighbors[j]);
                    // Neighbor indices are local to the area, so they index res rather than
                    // nowPointLinks.
                    var neiLink = res[se];
                    link.neighbors.Add(neiLink);
                }
            }
        }

        public bool xzPlane;
        private void OnDrawGizmos()
        {
            if (!drawArea || mapData == null)
            {
                return;
            }

            Gizmos.color = Color.green;

            Vector3 pos = transform.position;
            // With xzPlane set, the rect's y maps to z so the outline lies flat; otherwise it is
            // drawn in the XY plane.
            if (xzPlane)
            {
                foreach (var area in mapData.areas)
                {
                    var rect = area.rect;
                    Vector3 center = rect.center;
                    center.z = center.y;
                    center.y = 0;
                    
                    Vector3 size = rect.size;
                    size.z = size.y;
                    size.y = 0;
                    Gizmos.DrawWireCube(center + pos, size);
                }
            }
            else
            {
                foreach (var area in mapData.areas)
                {
                    var rect = area.rect;
                    Gizmos.DrawWireCube((Vector3)rect.center + pos, rect.size);
                }
            }
        }
    }

}
