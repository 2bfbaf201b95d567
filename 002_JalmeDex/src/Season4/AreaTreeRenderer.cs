/*
 * Fills one map area with tree instances and then clears the trees that sit too close to its
 * visible path. InitTrees clones a template onto every grid cell that belongs to the area and
 * passes the placement test, and records each tree in `_treeMap` under its grid cell. Refresh,
 * RemoveAllNearTrees and the two RemoveTrees methods later delete entries within `treeCheckDis` of
 * points, edges and the links to the neighbouring areas. They rebuild each tree's position from
 * its cell key with the same formula InitTrees uses. All area, grid and layout data comes from the
 * parent MapAreaRenderer, which must be set up before Init runs.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Season4
{
    public class AreaTreeRenderer : MonoBehaviour
    {
        /// <summary>
        /// Parent of every spawned tree; tree positions are set as local positions under it.
        /// </summary>
        public Transform treeRoot;
        /// <summary>
        /// Read once per tree in InitTrees; changing it later does not update trees that already
        /// exist.
        /// </summary>
        public bool HideInHierarchy;
        
        /// <summary>
        /// Template cloned for each tree; if it lives under this object, Start deactivates it so it
        /// is not seen as an extra tree.
        /// </summary>
        public MapTree treePre;
        /// <summary>
        /// Keyed by grid cell (i, j) rather than by position, so the remove methods recompute each
        /// tree's spot as rect.min + cellSize * key.
        /// </summary>
        private Dictionary<Vector2Int, MapTree> _treeMap = new Dictionary<Vector2Int, MapTree>();

        private MapAreaRenderer _areaRender;
        /// <summary>
        /// Lazy lookup that also searches this object itself; Unity's null check makes it search
        /// again if the cached component was destroyed.
        /// </summary>
        public MapAreaRenderer areaRender
        {
            get
            {
                if (_areaRender == null)
                {
                    _areaRender = GetComponentInParent<MapAreaRenderer>();
                }
                return _areaRender;
            }
        }

        void Start()
        {
            if (treePre.transform.IsChildOf(transform))
            {
                treePre.gameObject.SetActive(false);
            }
            // Only the first MeshRenderer found on this object or its children is changed, and the
            // method returns early when there is none.
            var r = GetComponentInChildren<MeshRenderer>();
            if (r == null)
            {
                return;
            }
            r.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off; //shadowCastingMode(阴影模式) 关闭
            r.receiveShadows = false; //receiveShadows(接受阴影) 关闭
            r.motionVectorGenerationMode = MotionVectorGenerationMode.ForceNoMotion;
        }

        /// <summary>
        /// Its result is always compared with treeCheckDis squared, so no square root is needed for
        /// the distance tests.
        /// </summary>
        static float PointToSegSqrt(Vector2 p, Vector2 p1, Vector2 p2)
        {
            return S4Util.PointToSegSqrt(p, p1, p2);
        }
        
        static bool IsNearTo(Vector2 p1, Vector2 p2, Vector2 point)
        {
            return false;
        }

        public void Init()
        {
            InitTrees();
        }

        /// <summary>
        /// Removes trees near visible points, near edges whose two endpoints exist, and near the
        /// links to the neighbouring areas, so the path becomes clear as it is revealed.
        /// </summary>
        public void Refresh()
        {
            foreach (var point in areaRender.areaData.points)
            {
                // Points marked nearFound or not shown are skipped, so their trees stay.
                if(point.nearFound)
                    continue;
                if (!point.IsShow())
                {
                    continue;
                }
                
                RemoveTreesByPoint(point.index);
            }
            
            foreach (var edge in areaRender.areaData.edges)
            {
                var point1 = areaRender.areaData.points[edge.point1];
                var point2 = areaRender.areaData.points[edge.point2];
                if (point1.status == MapPointStatus.NotExist || point2.status == MapPointStatus.NotExist)
                {
                    continue;
                }

                RemoveTreesByEdge(point1.pos, point2.pos);
            }

            // Link from the previous area's end point to this area's start point, cleared only
            // when this area's start exists.
            if (areaRender.index > 0 && areaRender.areaData.points[areaRender.areaData.startP].status != MapPointStatus.NotExist)
            {
                var preArea = areaRender.mapRender.mapData.areas[areaRender.index - 1];
                var endPoint = preArea.points[preArea.endP];
                var startPoint = areaRender.areaData.points[areaRender.areaData.startP];
                RemoveTreesByEdge(startPoint.pos, endPoint.pos);
            }
            // Link to the next area's start is cleared only once this area is finished; index + 1
            // is read only when index is below 2.
            if (areaRender.index < 2 && areaRender.areaData.IsFinished())
            {
                var nextArea = areaRender.mapRender.mapData.areas[areaRender.index + 1];
                var endPoint = areaRender.areaData.points[areaRender.areaData.endP];
                var startPoint = nextArea.points[nextArea.startP];
                RemoveTreesByEdge(endPoint.pos, startPoint.pos);
            }
        }

        /// <summary>
        /// Destroys the GameObjects directly instead of calling MapTree.Delete, and empties the map
        /// so that a rebuild starts from nothing.
        /// </summary>
        private void Clear()
        {
            foreach (var t in _treeMap)
            {
                if (t.Value != null)
                {
                    Destroy(t.Value.gameObject);
                }
            }
            _treeMap.Clear();
        }

        void InitTrees()
        {
            Clear();
            var nowArea = areaRender.mapRender.mapData.areas[areaRender.index];
            var rect = areaRender.mapRender.rect;
            var cellSize = areaRender.mapRender.cellSize;
            // Grid cells store area index + 1, so area 0 is matched by cells holding 1.
            int areaValue = areaRender.index + 1;

            var mapGrid = areaRender.mapRender.mapGrid;
            var min = rect.min;
            // Column 0, column 1, the last column and row 0 never get trees; for a width of 10, i
            // runs from 2 to 8.
            for (int i = 2; i < mapGrid.width - 1; i++)
            {
                for (int j = 1; j < mapGrid.height; j++)
                {
                    if (mapGrid[i, j] == areaValue)
                    {
                        // Example: rect.min (-15, -9), cellSize (3, 3) and cell (2, 1) give (-9,
                        // -6), which becomes local (x, 0, y) under treeRoot.
                        Vector2 pos = min + new Vector2(cellSize.x * i, cellSize.y * j);
                        Vector2 cellPos = pos;

                        if (!CanCreateTreeAtPos(pos))
                            continue;
                        Vector2Int v = new Vector2Int(i, j);
                        var tree = CreatTreeAtPos(cellPos);
                        if (HideInHierarchy)
                        {
                            tree.gameObject.hideFlags = HideFlags.HideInHierarchy;
                        }
                        else
                        {
                            tree.gameObject.hideFlags = HideFlags.None;
                        }
                        _treeMap[v] = tree;
                    }
                }
            }
        }



        /// <summary>
        /// Returns false when pos lies within treeCheckDis of a shown, not-nearFound point, of an
        /// edge whose endpoints both exist, or of a link to a neighbouring area; otherwise true.
        /// </summary>
        bool CanCreateTreeAtPos(Vector2 pos)
        {
            float check = Season4Config.instance.mapBuildSet.treeCheckDis;
            // Example: treeCheckDis 4 gives 16, so a cell 3 units from a point (9 < 16) is
            // rejected.
            float checkSqrt = check * check;
            foreach (var point in areaRender.areaData.points)
            {
                if (!point.IsShow() || point.nearFound)
                    continue;
                Vector2 ppos = point.pos;
                if (Vector2.SqrMagnitude(pos - ppos) < checkSqrt)
                {
                    return false;
                }
            }

            var nowArea = areaRender.areaData;
            foreach (var edge in nowArea.edges)
            {
                var p1 = nowArea.points[edge.point1];
                var p2 = nowArea.points[edge.point2];
                if (p1.status == MapPointStatus.NotExist || p2.status == MapPointStatus.NotExist)
                {
                    continue;
                }

                if (PointToSegSqrt(pos, p1.pos, p2.pos) < checkSqrt)
                {
                    return false;
                }
            }

            // Only the link to the previous area is tested here, and only when this area's start
            // point exists.
            if (areaRender.index > 0 && nowArea.points[nowArea.startP].status != MapPointStatus.NotExist)
            {
                var preArea = areaRender.mapRender.mapData.areas[areaRender.index - 1];
                var endPoint = preArea.points[preArea.endP];
                var tp = nowArea.points[nowArea.startP];
                if (PointToSegSqrt(pos, endPoint.pos, tp.pos) < checkSqrt)
                {
                    return false;
                }

                // Nested inside the previous-area block; the next area's link is tested only when
                // that area's start point exists.
                if (areaRender.index < 2)
                {
                    var nextArea = areaRender.mapRender.mapData.areas[areaRender.index + 1];
                    

                    if (nextArea.points[nextArea.startP].status != MapPointStatus.NotExist)
                    {
                        var startPoint = nextArea.points[nextArea.startP];
                        var finishP = nowArea.points[nowArea.endP];
                        if (PointToSegSqrt(pos, startPoint.pos, finishP.pos) < checkSqrt)
                        {
                            return false;
                        }
                    }
               
                }
            }

            return true;
        }

        /// <summary>
        /// Same sweep as Refresh without its filters: every point is used whatever its state, and
        /// both area links are cleared with no status or finished check.
        /// </summary>
        public void RemoveAllNearTrees()
        {
            foreach (var point in areaRender.areaData.points)
            {
                RemoveTreesByPoint(point.index);
            }
            var nowArea = areaRender.areaData;
            foreach (var edge in nowArea.edges)
            {
                var p1 = nowArea.points[edge.point1];
                var p2 = nowArea.points[edge.point2];
                if (p1.status == MapPointStatus.NotExist || p2.status == MapPointStatus.NotExist)
                {
                    continue;
                }
                RemoveTreesByEdge(p1.pos, p2.pos);
            }
            if (areaRender.index > 0)
            {
                var preArea = areaRender.mapRender.mapData.areas[areaRender.index - 1];
                var endPoint = preArea.points[preArea.endP];
                var tp = nowArea.points[nowArea.startP];
                RemoveTreesByEdge(endPoint.pos, tp.pos);
            }
            if (areaRender.index < 2)
            {
                var nextArea = areaRender.mapRender.mapData.areas[areaRender.index + 1];
                var startPoint = nextArea.points[nextArea.startP];
                var finishP = nowArea.points[nowArea.endP];
                RemoveTreesByEdge(startPoint.pos, finishP.pos);
            }
        }

        /// <summary>
        /// Static, so it is shared by every instance; keys are collected first because removing
        /// from a Dictionary while enumerating it throws. Both remove methods clear it before and
        /// after use.
        /// </summary>
        private static List<Vector2Int> _tempPosList = new List<Vector2Int>();
        public void RemoveTreesByEdge(Vector2 p1, Vector2 p2)
        {
            Vector2 cellSize = areaRender.mapRender.cellSize;
            Rect rect = areaRender.mapRender.rect;
            Vector2 min = rect.min;
            _tempPosList.Clear();
            float check = Season4Config.instance.mapBuildSet.treeCheckDis;
            float checkSqrt = check * check;
            foreach (var t in _treeMap)
            {
                // The cell centre is recomputed from the key with the InitTrees formula, so the
                // test does not depend on the tree's current transform.
                if (PointToSegSqrt((min + new Vector2(cellSize.x * t.Key.x, cellSize.y * t.Key.y)), p1, p2) < checkSqrt)
                {
                    _tempPosList.Add(t.Key);
                }
            }

            foreach (var key in _tempPosList)
            {
                // Entries whose tree Unity already reports as destroyed are still removed from the
                // map, but Delete is not called on them.
                var t = _treeMap[key];
                if (t != null)
                {
                    t.Delete();
                }

                _treeMap.Remove(key);
            }
            _tempPosList.Clear();

        }

        /// <summary>
        /// point is an index into this area's points list, not a grid cell.
        /// </summary>
        public void RemoveTreesByPoint(int point)
        {
            Vector2 cellSize = areaRender.mapRender.cellSize;
            Vector2 ppos = areaRender.areaData.points[point].pos;

            Rect rect = areaRender.mapRender.rect;
            Vector2 min = rect.min;
            _tempPosList.Clear();
            float check = Season4Config.instance.mapBuildSet.treeCheckDis;
            float checkSqrt = check * check;
            foreach (var t in _treeMap)
            {
                var pos = t.Value.transform.localPosition;
                Vector2 pos2 = new Vector2(pos.x, pos.z);
                if (Vector2.SqrMagnitude((min + new Vector2(cellSize.x * t.Key.x, cellSize.y * t.Key.y)) - ppos) < checkSqrt)
                {
                    _tempPosList.Add(t.Key);
                }
            }

            foreach (var key in _tempPosList)
            {
                var t = _treeMap[key];
                if (t != null)
                {
                    t.Delete();
                }

                _treeMap.Remove(key);
            }
            _tempPosList.Clear();
        }



        /// <summary>
        /// The clone is activated because the template may have been deactivated in Start;
        /// areaRender is assigned before Init so the tree can use it.
        /// </summary>
        private MapTree CreatTreeAtPos(Vector2 pos)
        {
            float size = areaRender.mapRender.hSacle;
            var cellSize = areaRender.mapRender.cellSize;

            Vector3 inPos = new Vector3(pos.x, 0, pos.y);
            var tree = Instantiate(treePre, treeRoot);
            tree.transform.localPosition = inPos;
            tree.gameObject.SetActive(true);
            tree.areaRender = this.areaRender;
            tree.Init();
            return tree;
        }
    }
}
