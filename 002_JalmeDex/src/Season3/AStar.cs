/*
 * Searches a node grid from a start node to an end node and, on success, leaves the nodes from
 * start to end in the static path list. The open list stays sorted by estimated total cost, and
 * each step expands its cheapest node. Expanded nodes are marked with the current search's version
 * number instead of having flags cleared. Each step costs one and the estimate is Manhattan
 * distance on pos. All state is static, so searches share openList, path and the counter and must
 * not overlap.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using CommonCode;
using JalmeDex;

namespace Season3
{
    public class AStar
    {
        /// <summary>
        /// Incremented per search. A neighbour whose version equals it was already expanded in this
        /// search and is skipped.
        /// </summary>
        private static int nowVersion = 0;
        /// <summary>
        /// Only a successful search rewrites this, so a failed search leaves the previous result in
        /// place.
        /// </summary>
        public static List<PathGridNode> path = new List<PathGridNode>();
        private static List<PathGridNode> openList = new List<PathGridNode>();
        public static bool Search(PathGridNode startNode, PathGridNode endNode)
        {
            if (startNode == null || endNode == null)
            {
                return false;
            }
            nowVersion ++;
            openList.Clear();
            PathGridNode tempStart = startNode;
            tempStart.preNode = null;
            tempStart.h = CallHValue(startNode, endNode);
            tempStart.f = 0;
            // Here f holds the step count from the start and g the ordering key f + h. For start
            // (0,0) and end (3,4), h = 7 and g = 7.
            tempStart.g = tempStart.h + tempStart.f;
            openList.Add(startNode);
            while (openList.Count > 0)
            {
                PathGridNode v = openList[0];
                openList.RemoveAt(0);
                if (v == endNode)
                {
                    tempStart = v;
                    break;
                }
                tempStart = v;
                tempStart.version = nowVersion;
                foreach (PathGridNode node in v.neighbors)
                {
                    bool nRoadChanged = false;
                    // Nodes expanded in this search are never reopened.
                    if (node.version < nowVersion)
                    {
                        if (openList.Contains(node))
                        {
                            // An open neighbour is re-queued only when the new step count is
                            // below its stored step count.
                            if ((tempStart.f + 1) < node.f)
                            {
                                nRoadChanged = true;
                                openList.Remove(node);
                            }
                        }
                        else
                        {
                            // A node that is neither open nor expanded this search counts as new,
                            // whatever f or preNode it keeps from earlier searches.
                            nRoadChanged = true;
                        }
                    }
                    if (nRoadChanged)
                    {
                        node.preNode = tempStart;
                        node.f = tempStart.f + 1;
                        node.h = CallHValue(node, endNode);
                        node.g = node.h + node.f;
                        int lastIdx = openList.Count;
                        // Inserts before the first entry with a strictly larger g, so the list
                        // stays ascending and ties keep arrival order. With keys [5,6,6,8], a new
                        // g of 6 goes in at index 3.
                        for (int i = 0; i < openList.Count; i++)
                        {
                            if (node.g < openList[i].g)
                            {
                                lastIdx = i;
                                break;
                            }
                        }
                        openList.Insert(lastIdx, node);
                    }
                }
            }
            bool suc = false;
            // If the list empties first, tempStart is the last expanded node and the search fails.
            // When start equals end, the path is that single node.
            if (tempStart == endNode)
            {
                CreatePath(endNode);
                suc = true;
            }
            return suc;
        }

        private static void CreatePath(PathGridNode endNode)
        {
            PathGridNode node = endNode;
            path.Clear();
            path.Add(node);
            // Follows preNode links back to the start, prepending each node so the list runs from
            // start to end.
            for (; node.preNode != null; node = node.preNode)
            {
                path.Insert(0, node.preNode);
            }
        }

        private static float CallHValue(PathGridNode node1, PathGridNode node2)
        {
            return Mathf.Abs(node1.pos.x - node2.pos.x) + Mathf.Abs(node1.pos.y - node2.pos.y);
        }
    }
    
}
