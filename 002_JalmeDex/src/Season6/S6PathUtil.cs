/*
 * Finds a four-way path on a floor's node grid from map.roleNodePos to a target using A*, with
 * each step costing 1 and Manhattan distance as the estimate. FindPath resets and seeds static
 * lists and maps, CheckNeighbor updates them as each node is expanded, and CreatePath follows the
 * recorded parents back from the target. A cell is passable when its parsed code is 1 or an ore,
 * and the target is entered whatever its code.
 */
using System.Collections.Generic;
using UnityEngine;
namespace Season6
{
    public class S6PathUtil
    {
        private static void CheckNeighbor(S6FloorDataEntity map, Vector2Int nowPos, Vector2Int neighbor, Vector2Int endPos)
        {
            // Only y below zero is filtered here; x and large y go straight to the map indexer.
            if (neighbor.y < 0)
                return;
            if (neighbor != endPos)
            {
                // The second parsed value is the cell code checked for passability.
                S6NodeCode.ParseNodeCode(map[neighbor.x, neighbor.y], out var t, out var code);
                if (code != 1 && !S6NodeCode.IsOre(code))
                    return;
            }
            bool isUpdate = false;
            // Expanded nodes are final and are never reopened.
            if (!_closeList.Contains(neighbor))
            {
                if (_openList.Contains(neighbor))
                {
                    var curGValue = _fvMap[neighbor];
                    var newGValue = _fvMap[nowPos];
                    // A stored 5 steps against nowPos at 3 gives 4, so the neighbor is queued
                    // again.
                    if (newGValue + 1 < curGValue)
                    {
                        isUpdate = true;
                        _openList.Remove(neighbor);

                    }
                }
                else
                {
                    isUpdate = true;
                }
            }


            if (isUpdate)
            {
                _preNodesMap[neighbor] = nowPos;
                var afv = _fvMap[nowPos] + 1;
                _fvMap[neighbor] = afv;
                var agv = CallHValue(neighbor, endPos) + afv;
                _gvMap[neighbor] = agv;

                // Inserts before the first node with a strictly larger estimate, which keeps the
                // list sorted and ties in arrival order.
                int index = _openList.Count;

                for (int i = 0; i < _openList.Count; i++)
                {
                    var nowIndexNode = _openList[i];
                    if (agv < _gvMap[nowIndexNode])
                    {
                        index = i;
                        break;
                    }
                }

                _openList.Insert(index, neighbor);
            }
        }

        /// <summary>
        /// Frontier sorted by _gvMap, lowest first; index 0 is expanded next.
        /// </summary>
        private static List<Vector2Int> _openList = new List<Vector2Int>();
        /// <summary>
        /// Expanded nodes; Contains on a List scans it, so each check costs time in proportion to
        /// its size.
        /// </summary>
        private static List<Vector2Int> _closeList = new List<Vector2Int>();

        /// <summary>
        /// Steps from the start to each reached node.
        /// </summary>
        private static Dictionary<Vector2Int, float> _fvMap = new Dictionary<Vector2Int, float>();

        /// <summary>
        /// Steps plus Manhattan distance to the target; this is the open-list sort key.
        /// </summary>
        private static Dictionary<Vector2Int, float> _gvMap = new Dictionary<Vector2Int, float>();

        /// <summary>
        /// Parent of each reached node, read back by CreatePath.
        /// </summary>
        private static Dictionary<Vector2Int, Vector2Int> _preNodesMap = new Dictionary<Vector2Int, Vector2Int>();
        public static bool FindPath(S6FloorDataEntity map, Vector2Int endPos, ref List<Vector2Int> path)
        {
            path.Clear();
            var startNode = map.roleNodePos;
            // Already at the target: returns true with an empty path.
            if (startNode == endPos)
                return true;

            _openList.Clear();
            _closeList.Clear();
            _fvMap.Clear();
            _gvMap.Clear();
            _preNodesMap.Clear();


            _openList.Add(startNode);

            var nowNode = startNode;
            var agv = CallHValue(nowNode, endPos);
            _fvMap[nowNode] = 0;
            _gvMap[nowNode] = agv;
            _openList.Add(startNode);

            var whileCount = 0;
            while (true)
            {
                whileCount++;
                // After 100 loop turns the search gives up with false, even when the target could
                // be reached further on.
                if (whileCount > 100)
                    return false;

                if (_openList.Count <= 0)
                    break;

                var firstNode = _openList[0];
                _openList.RemoveAt(0);
                // The target counts as reached when it is popped, not when it is first queued.
                if (firstNode == endPos)
                {
                    nowNode = firstNode;
                    break;
                }
                nowNode = firstNode;

                _closeList.Add(nowNode);

                CheckNeighbor(map, nowNode, new Vector2Int(nowNode.x - 1, nowNode.y), endPos);
                CheckNeighbor(map, nowNode, new Vector2Int(nowNode.x + 1, nowNode.y), endPos);
                CheckNeighbor(map, nowNode, new Vector2Int(nowNode.x, nowNode.y - 1), endPos);
                CheckNeighbor(map, nowNode, new Vector2Int(nowNode.x, nowNode.y + 1), endPos);
            }

            // True only after endPos was popped; an emptied open list leaves nowNode elsewhere.
            if (nowNode == endPos)
            {
                CreatePath(endPos, path);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Follows parents from the end until a node has none, prepending each one, so parents C to
        /// B to A give [A, B, C].
        /// </summary>
        private static void CreatePath(Vector2Int endNode, List<Vector2Int> path)
        {
            var nowNode = endNode;
            path.Clear();
            path.Add(nowNode);


            while (true)
            {
                if (!_preNodesMap.ContainsKey(nowNode))
                    break;
                var preNode = _preNodesMap[nowNode];
                path.Insert(0, preNode);
                nowNode = preNode;
            }
        }

        private static float CallHValue(Vector2Int node1, Vector2Int node2)
        {
            // (1, 2) to (4, 0) gives 3 + 2 = 5; with unit steps this never overestimates.
            return Mathf.Abs(node1.x - node2.x) + Mathf.Abs(node1.y - node2.y);
        }
    }
}
