/*
 * Owns the whole three-area map view. Init stores the map data and builds a coarse grid that
 * labels each cell with an area id. It then replaces the old area renderers with one
 * MapAreaRenderer per area from the config, each placed slightly higher than the one before. Area
 * renderers read mapGrid for their ground meshes and call the height methods to place nodes and
 * trees. GetNode splits a global point index into area and local index to reach the right
 * renderer. Gizmos can draw areas, neighbor links, typed points and the two bridges.
 */
using System.Collections.Generic;
using CommonCode;
using UnityEngine;
using Season3;
using Season2;
namespace Season4
{
    public class MapRenderer : MonoBehaviour
    {
        static MapRenderer _instance;

        public static MapRenderer instance
        {
            get
            {
                // Found by scene search on first access, then cached.
                if (_instance == null)
                {
                    _instance = FindObjectOfType<MapRenderer>();
                }

                return _instance;
            }
        }
        public bool draw;
        public Vector2 cellSize = new Vector2(3, 3);
        /// <summary>
        /// Passed to the height function together with the seed.
        /// </summary>
        public float hSacle = 0.5f;
        public List<MapAreaRenderer> renders = new List<MapAreaRenderer>();
        MapGrid _grid;
        [SerializeField]
        MapData _mapData;
        public Vector2 pointDis
        {
            get { return SingletonConfig<Season4Config>.instance.mapBuildSet.disRange; }
        }

        public MapData mapData => _mapData;

        public MapGrid mapGrid => _grid;

        Vector3 _lbPos;

        Rect _rect;
        /// <summary>
        /// Union of the area rects with its y shifted up by 15; set in CreateMapGrid.
        /// </summary>
        Rect _viewRect;
        public Rect rect => _rect;

        public Rect viewRect => _viewRect;
        public AMapNode GetNode(int gpIndex)
        {
            // Splits the global index into area index and local index; the area index selects the
            // renderer.
            MapData.ChangeGlobalToLocal(gpIndex,out var posIndex, out var areaIndex);
            return renders[areaIndex].GetNode(posIndex);
        }

        [ContextMenu("删除距离近的树")]
        public void RemoveAllNearTrees()
        {
            foreach (var render in renders)
            {
                render.tree.RemoveAllNearTrees();
            }
        }

        public float GetWorldHeightOffSet(float x, float z)
        {
            // Only the x and z translation is removed; the transform's rotation and scale are not
            // applied.
            var pos = transform.position;
            var localX = x - pos.x;
            var localZ = z - pos.z;
            return GetLocalHeightOffSet(localX, localZ);
        }

        public float GetLocalHeightOffSet(float x, float z)
        {
            float offSet = 0;
            if (_mapData != null)
            {
                // The map seed serves as the noise offset; with no map data the offset is 0.
                offSet = _mapData.seed;
            }

            float h = TerrainGen_PN.getVal(x, z, offSet, 0.05f, hSacle);
            return h;
        }


        public void Refresh()
        {
            foreach (var render in renders)
            {
                render.Refresh();
            }
        }

        public void Init(MapData mapData)
        {
            // The name manager is cleared even when the data is rejected below.
            PointWorldNameManager.instance.Clear();
            _mapData = mapData;

            // Exactly three areas are required, because CreateMapGrid and the gizmos index areas 0
            // to 2 directly. On rejection, _mapData still holds the new data while renders keep
            // the old areas.
            if (_mapData == null || _mapData.areas.Count != 3)
            {
                return;
            }

            CreateMapGrid();
            foreach (var render in renders)
            {
                // Destroy is deferred, but the list is cleared at once, so only new renderers are
                // used from here on.
                if (render != null)
                    Destroy(render.gameObject);
            }

            renders.Clear();
            float curYOff = 0;
            for (int i = 0; i < mapData.areas.Count; i++)
            {
                MapAreaData area = mapData.areas[i];
                // The prefab is picked per area index from the resource config.
                MapAreaRenderer areaRender = Instantiate(SingletonConfig<S4ResConfig>.instance.GetArea(i), transform);
                areaRender.transform.localPosition = Vector3.zero;
                renders.Add(areaRender);
                areaRender.Init(i, curYOff);
                // Each area sits 0.01 above the one before it: 0, 0.01 and 0.02.
                curYOff += 0.01f;
            }
        }

        void CreateMapGrid()
        {
            float minX = float.MaxValue, minY = float.MaxValue;
            float maxX = float.MinValue, maxY = float.MinValue;
            // Finds the bounding box of all area rects.
            foreach (var area in mapData.areas)
            {
                Rect areaRect = area.rect;
                if (minX > areaRect.xMin)
                    minX = areaRect.xMin;
                if (minY > areaRect.yMin)
                    minY = areaRect.yMin;
                if (maxX < areaRect.xMax)
                    maxX = areaRect.xMax;
                if (maxY < areaRect.yMax)
                    maxY = areaRect.yMax;
            }
            // Bounds of x 0..100 and y 0..60 give a view rect at (0, 15) sized 100 by 60.
            _viewRect = new Rect(minX, minY + 15, maxX - minX, maxY - minY);
            // The margins are 20 on left, right and max y, and 15 on min y. Continuing the
            // example, x runs -20..120 and y runs -15..80.
            minX -= 20;
            maxX += 20;
            minY -= 15;
            maxY += 20;
            float bgWidth = maxX - minX;
            float bgHeight = maxY - minY;

            // With cellSize 3, ceil(140/3) = 47 columns and ceil(95/3) = 32 rows, so _rect is 141
            // by 96, rounded up to whole cells.
            int gridWidth = Mathf.CeilToInt(bgWidth / cellSize.x);
            int gridHeight = Mathf.CeilToInt(bgHeight / cellSize.y);

            _rect = new Rect(minX, minY, gridWidth * cellSize.x, gridHeight * cellSize.y);

            Vector2 startPoint = new Vector2(minX, minY);

            _grid = new MapGrid(gridWidth, gridHeight);

            for (int i = 0; i < _grid.width; i++)
            {
                for (int j = 0; j < _grid.height; j++)
                {
                    // Each cell is sampled at its lower-left corner.
                    Vector2 checkPos = new Vector2(i * cellSize.x, j * cellSize.y) + startPoint;
                    // Rects are checked in area order, so a sample inside overlapping rects gets
                    // the lowest area. Ids are area index + 1.
                    if (mapData.areas[0].rect.Contains(checkPos))
                    {
                        _grid[i, j] = 1;
                    }
                    else if (mapData.areas[1].rect.Contains(checkPos))
                    {
                        _grid[i, j] = 2;
                    }
                    else if (mapData.areas[2].rect.Contains(checkPos))
                    {
                        _grid[i, j] = 3;
                    }
                    else
                    {
                        // Cells outside every rect take the area of the nearest point.
                        _grid[i, j] = GetCloseArea(checkPos);
                    }
                }
            }
        }

        /// <summary>
        /// Searches every point of every area by squared distance; on a tie the earlier point is
        /// kept, and 0 is returned when there are no points.
        /// </summary>
        int GetCloseArea(Vector2 pos)
        {
            float minSqrDis = float.MaxValue;
            int areaId = 0;
            for (int i = 0; i < mapData.areas.Count; i++)
            {
                foreach (var point in mapData.areas[i].points)
                {
                    float sqrDis = Vector2.SqrMagnitude(pos - point.pos);
                    if (sqrDis < minSqrDis)
                    {
                        minSqrDis = sqrDis;
                        areaId = i + 1;
                    }
                }
            }

            return areaId;
        }
        /// <summary>
        /// Scales every gizmo sphere radius.
        /// </summary>
        public float noeScale = 1;
        private void OnDrawGizmos()
        {
            if (!draw || mapData == null)
            {
                return;
            }

            Gizmos.color = Color.green;

            Vector3 pos = transform.position;
            foreach (var area in mapData.areas)
            {
                var rect = area.rect;
                Vector3 center = rect.center;
                center.z = center.y;
                center.y = 0;

                Vector3 size = rect.size;
                size.z = size.y;
                size.y = 0;
                Gizmos.color = Color.green;
                Gizmos.DrawWireCube(center + pos, size);
                foreach (var point in area.points)
                {
                    Vector3 lPos = pos + new Vector3(point.pos.x, 0, point.pos.y);
                    //邻居
                    Gizmos.color = Color.white;
                    foreach (var neighborIndex in point.neighbors)
                    {
                        MapPointData neighbor = area.points[neighborIndex];
                        Vector3 nPos = pos + new Vector3(neighbor.pos.x, 0, neighbor.pos.y);
                        Gizmos.DrawLine(lPos, nPos);
                    }
                    switch (point.type)
                    {
                        case MapPointType.Start:
                            Gizmos.color = Color.cyan;
                            Gizmos.DrawSphere(lPos, 0.1f * noeScale);
                            break;
                        case MapPointType.Village:
                            // Villages with an event (eventIndex >= 0) get a larger red sphere.
                            if (point.eventIndex >= 0)
                            {
                                Gizmos.color = Color.red;
                                Gizmos.DrawSphere(lPos, 0.5f * noeScale);
                            }
                            else
                            {
                                Gizmos.color = Color.green;
                                Gizmos.DrawSphere(lPos, 0.1f * noeScale);
                            }
                            break;
                        case MapPointType.Tower:
                            Gizmos.color = Color.blue;
                            Gizmos.DrawSphere(lPos, 0.2f * noeScale);
                            break;
                        case MapPointType.Fort:
                            Gizmos.color = Color.yellow;
                            Gizmos.DrawSphere(lPos, 0.3f * noeScale);
                            break;
                        case MapPointType.Castle:
                            Gizmos.color = Color.red;
                            Gizmos.DrawSphere(lPos, 0.4f * noeScale);
                            break;
                    }
                }
            }

            //桥梁
            MapPointData fromPointData = mapData.areas[0].points[mapData.areas[0].endP];
            MapPointData targetPointData = mapData.areas[1].points[mapData.areas[1].startP];
            // Bridges: area 0's end point to area 1's start point, then area 1's end point to area
            // 2's start point.
            Gizmos.color = Color.white;
            Vector3 fromPoint = pos + new Vector3(fromPointData.pos.x, 0, fromPointData.pos.y);
            Vector3 targetPoint = pos + new Vector3(targetPointData.pos.x, 0, targetPointData.pos.y);
            Gizmos.DrawLine(fromPoint, targetPoint);

            MapPointData fromPointData2 = mapData.areas[1].points[mapData.areas[1].endP];
            MapPointData targetPointData2 = mapData.areas[2].points[mapData.areas[2].startP];
            Gizmos.color = Color.white;
            Vector3 fromPoint2 = pos + new Vector3(fromPointData2.pos.x, 0, fromPointData2.pos.y);
            targetPoint = pos + new Vector3(targetPointData2.pos.x, 0, targetPointData2.pos.y);
            Gizmos.DrawLine(fromPoint2, targetPoint);
        }
    }
}
