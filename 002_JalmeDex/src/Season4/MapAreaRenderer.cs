/*
 * Renders one area of a three-area map. It spawns a node object for each shown point, an edge
 * object for each link between shown neighbors, and a bridge edge to the next area once this area
 * is finished. MapRenderer.Init calls Init with the area index, which seeds the area's generator,
 * builds the ground mesh and trees, and then builds the nodes and edges. Later Refresh calls add
 * whatever has become visible and refresh what already exists. Nodes are keyed by local point
 * index and edges by MapAreaData.GetEdgeId, while each edge receives global point indices. For
 * areas after the first, nothing is spawned while the area's start point is Closed.
 */
using System.Collections.Generic;
using UnityEngine;
using CommonCode;
using Season2;

namespace Season4
{
    public class MapAreaRenderer : MonoBehaviour
    {
        public GroundMeshGenerator ground;
        public AreaTreeRenderer tree;
        /// <summary>
        /// Edges inside this area, keyed by edge id; the bridge to the next area is kept separately
        /// in _toNextAreaEdge.
        /// </summary>
        Dictionary<int, MapEdge> _edges = new Dictionary<int, MapEdge>();
        /// <summary>
        /// Spawned nodes keyed by local point index; points that are not shown have no entry.
        /// </summary>
        Dictionary<int, AMapNode> _nodes = new Dictionary<int, AMapNode>();
        public Dictionary<int, MapEdge> edges = new Dictionary<int, MapEdge>();
        public Season3.EnvironmentSetting evSet
        {
            // Environment settings come from the config list at this area's index.
            get { return SingletonConfig<Season4Config>.instance.evSets[_index]; }
        }
        /// <summary>
        /// Edge from this area's end point to the next area's start point; null until CheckEdges
        /// creates it.
        /// </summary>
        MapEdge _toNextAreaEdge;
        public MapAreaData areaData
        {
            get { return mapRender.mapData.areas[_index]; }
        }

        public MapEdge toNextAreaEdge => _toNextAreaEdge;

        int _index = 0;
        MapRenderer _mapRender;
        public MapRenderer mapRender
        {
            get
            {
                // Found once up the parent chain and cached, so the area must sit under a
                // MapRenderer.
                if (_mapRender == null)
                {
                    _mapRender = GetComponentInParent<MapRenderer>();
                }

                return _mapRender;
            }
        }

        /// <summary>
        /// Created from the area's seed in Init; null before Init.
        /// </summary>
        MyRandom _rd;

        public MyRandom rd => _rd;

        public int index => _index;

        public int GetGlobalPosIndex(int localPosIndex)
        {
            return MapData.GetGlobalPosIndex(localPosIndex, _index);
        }

        public int GetLastAreaEndPGlobalIndex()
        {
            // Requires _index > 0; converts the previous area's end point to a global index.
            return MapData.GetGlobalPosIndex(mapRender.mapData.areas[_index - 1].endP, _index - 1);
        }

        public int GetNextAreaStartPGlobalIndex()
        {
            // Requires a following area; converts that area's start point to a global index.
            return MapData.GetGlobalPosIndex(mapRender.mapData.areas[_index + 1].startP, _index + 1);
        }

        bool IsFinishPreArea()
        {
            // The first area always passes; later areas pass once their start point's status is no
            // longer Closed.
            if(_index > 0 && areaData.points[areaData.startP].status == MapPointStatus.Closed)
                return false;
            return true;
        }

        public AMapNode GetNode(int posIndex)
        {
            AMapNode node = null;
            // Returns null for points with no spawned node, such as hidden ones.
            if (_nodes.TryGetValue(posIndex, out node))
            {
                return node;
            }
            return null;
        }

        public float GetHeightAdd(Vector3 pos)
        {
            // Takes a world position; only x and z are used.
            return mapRender.GetWorldHeightOffSet(pos.x, pos.z);
        }

        public void Refresh()
        {
            if (!IsFinishPreArea())
            {
                return;
            }
            // Adds nodes for points that became visible since the last pass; existing nodes are
            // kept and refreshed below.
            foreach (var point in areaData.points)
            {
                if (!_nodes.ContainsKey(point.index) && point.IsShow())
                {
                    CreateNode(point.index);
                }
            }

            foreach (var nodePair in _nodes)
            {
                nodePair.Value.Refresh();
            }

            // With refresh true, edges that already exist are refreshed instead of being skipped.
            CheckEdges(true);
            tree.Refresh();
        }

        public void Init(int index, float yOff)
        {
            _index = index;
            MapAreaData mapArea = mapRender.mapData.areas[index];
            // Re-created from the area's seed on every Init.
            _rd = new MyRandom(mapArea.seed);
            mapArea.CreateEdges();
            Rect rect = mapArea.rect;
            Vector3 offSet = new Vector3(0, yOff, 0);
            transform.localPosition = offSet;
            // The id passed is index + 1, the same value MapRenderer.CreateMapGrid writes into
            // this area's grid cells (1 to 3).
            ground.CreateMesh(mapRender.mapGrid, index + 1);
            tree.Init();
            InitNodes();
            CreateEdges();
        }

        void InitNodes()
        {
            // Destroys nodes from an earlier Init so that a re-Init leaves no stale objects.
            foreach (var nodePair in _nodes)
            {
                if (nodePair.Value != null)
                    Destroy(nodePair.Value.gameObject);
            }

            _nodes.Clear();

            if (!IsFinishPreArea())
            {
                return;
            }

            foreach (var point in areaData.points)
            {
                if (point.IsShow()) 
                {
                    CreateNode(point.index);
                }
            }
        }

        void CreateNode(int posIndex)
        {
            // points is indexed by posIndex, so a point's index must equal its position in the
            // list.
            MapPointData point = areaData.points[posIndex];
            // The prefab depends on point type, local and area index, and whether the point
            // carries an event (eventIndex >= 0).
            var nodePre =
                SingletonConfig<S4ResConfig>.instance.nodePrefabs.Get(point.type, posIndex, _index, (point.eventIndex >= 0));
            for (int i = 0; i < 1; i++)
            {
                AMapNode node = Instantiate(nodePre, transform);
                // A point's 2D y becomes local z, and the height comes from the terrain at that
                // spot.
                Vector3 localPos = new Vector3(point.pos.x, 0, point.pos.y);
                localPos.y = mapRender.GetLocalHeightOffSet(localPos.x, localPos.z);
                node.transform.localPosition = localPos;
                node.Init(this, posIndex);
                // Assigning by key replaces any earlier entry for the same point.
                _nodes[posIndex] = node;
            }
        }

        #region 边 edge

        /// <summary>
        /// In edit mode, Destroy is not allowed, so DestroyImmediate is used there. This call
        /// destroys the GameObject of each stored MapEdge.
        /// </summary>
        void CreateEdges()
        {
            foreach (var nodePair in _edges)
            {
                if (nodePair.Value != null)
                {
                    if (Application.isPlaying)
                    {
                        Destroy(nodePair.Value.gameObject);
                    }
                    else
                    {
                        DestroyImmediate(nodePair.Value.gameObject);
                    }
                }
            }

            _edges.Clear();
            if (_toNextAreaEdge != null)
            {
                Destroy(_toNextAreaEdge.gameObject);
            }

            _toNextAreaEdge = null;

            // The same gate as InitNodes: no edges while this area's start point is Closed.
            if (!IsFinishPreArea())
            {
                return;
            }
            // refresh is false because the store was just emptied, so every edge is newly created.
            CheckEdges(false);
        }

        void CheckEdges(bool refresh)
        {
            //检测边
            MapAreaData area = areaData;
            foreach (var point in area.points)
            {
                if (!point.IsShow())
                    continue;
                // Neighbor indices are local to this area, and an edge forms only when both ends
                // are shown.
                foreach (var neighborIndex in point.neighbors)
                {
                    MapPointData neighbor = area.points[neighborIndex];
                    if (!neighbor.IsShow())
                        continue;
                    CreateEdge(point.index, neighborIndex, refresh);
                }
            }
            // Only areas 0 and 1 have a next area; the bridge is made once, after this area
            // reports finished.
            if(index < 2 && areaData.IsFinished() && _toNextAreaEdge == null)
            {
                // For area 0, this joins its endP to area 1's startP, both converted to global
                // indices.
                int pie1 = MapData.GetGlobalPosIndex(areaData.endP, index);
                int pie2 = MapData.GetGlobalPosIndex(mapRender.mapData.areas[index + 1].startP, index + 1);
                var edge = Instantiate(SingletonConfig<S4ResConfig>.instance.GetEdgePre(_index), transform);
                int posB1 = pie1, posB2 = pie2;
                edge.Init(this, posB1, posB2);
                _toNextAreaEdge = edge;
            }
        }

        public void CreateEdge(int p1, int p2, bool refresh = false)
        {
            int edgeId = MapAreaData.GetEdgeId(p1, p2);
            // An id that is already stored is not instantiated again, so a pair seen from both
            // ends gives one edge when both orders map to the same id.
            if (!_edges.ContainsKey(edgeId))
            {
                var edge = Instantiate(SingletonConfig<S4ResConfig>.instance.GetEdgePre(_index), transform);

                // The store key is the local edge id, but the edge itself receives global indices.
                int posB1 = MapData.GetGlobalPosIndex(p1, _index), posB2 = MapData.GetGlobalPosIndex(p2, _index);
                edge.Init(this, posB1, posB2);
                _edges[edgeId] = edge;
            }
            else
            {
                if (refresh)
                {
                    _edges[edgeId].Refresh();
                }
            }
        }

        public MapEdge GetEdge(int p1, int p2)
        {
            // Returns null when no edge exists for the pair; the bridge edge is never returned
            // here.
            var edgeId = MapAreaData.GetEdgeId(p1, p2);
            if (_edges.ContainsKey(edgeId))
            {
                return _edges[edgeId];
            }
            else
            {
                return null;
            }
        }
        #endregion
    }
}
