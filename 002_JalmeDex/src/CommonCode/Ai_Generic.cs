/*
 * Keeps undirected links between Ai_Node objects and searches that graph for a path, guided by
 * Manhattan distance on global positions. link, unlink and clearLinks edit both nodes' _adj lists
 * together. Both findPath overloads pass to pathFind, which uses the static open, closed and
 * expanded lists and clears them at the start of every call. It also writes cost and parent fields
 * straight onto the nodes it visits. The path leaves out the start node and ends at the target or,
 * with tryStep, at the cheapest node expanded so far.
 */
using System;
using System.Collections.Generic;

namespace CommonCode {
    public static class Ai_Generic {
        /// <summary>
        /// Kept in ascending _tC order by CheckNode, so First is always the cheapest candidate to
        /// expand next.
        /// </summary>
        private static RecycleLinkedList<Ai_Node> _openNodeList_findpath = new();
        private static HashSet<Ai_Node> _closedNodeList_findpath = new();
        /// <summary>
        /// Every expanded node, in ascending _tC order; used as the fallback end point when tryStep
        /// is set.
        /// </summary>
        private static RecycleLinkedList<Ai_Node> _list_fStep = new();

        static Ai_Generic() {
            LinkedListNodePool<Ai_Node>.Init(1024);
        }

        /// <summary>
        /// Adds the edge in both directions; the Contains checks keep repeated calls from adding
        /// duplicate entries, and a null on either side does nothing.
        /// </summary>
        public static void link(this Ai_Node node_0, Ai_Node node_1) {
            if (node_0 == null || node_1 == null)
                return;
            if (!node_0._adj.Contains(node_1))
                node_0._adj.Add(node_1);
            if (!node_1._adj.Contains(node_0))
                node_1._adj.Add(node_0);
        }

        public static void unlink(this Ai_Node node_0, Ai_Node node_1) {
            if (node_0 == null || node_1 == null)
                return;
            node_0._adj.Remove(node_1);
            node_1._adj.Remove(node_0);
        }

        public static void clearLinks(this Ai_Node node) {
            // Works on a copy because unlink removes entries from node._adj, which would otherwise
            // change the collection being enumerated.
            foreach (var item in node._adj.ToArray()) {
                unlink(node, item);
            }
        }

        /*寻路*/
        public static RecycleLinkedList<Ai_Node> findPath(this Ai_Node selfNode, Ai_Node targetNode, Func<Ai_Node, bool> isNodeBlocked, int stepLimit = -1, bool tryStep = false) {
            // Makes a new list on every call; the ref overload lets a caller reuse one list
            // instead.
            var rstNodes = new RecycleLinkedList<Ai_Node>();

            pathFind(selfNode, targetNode, ref rstNodes, isNodeBlocked, stepLimit, tryStep);

            return rstNodes;
        }

        public static void findPath(this Ai_Node selfNode, Ai_Node targetNode, ref RecycleLinkedList<Ai_Node> reList, Func<Ai_Node, bool> isNodeBlocked, int stepLimit = -1, bool tryStep = false) {
            pathFind(selfNode, targetNode, ref reList, isNodeBlocked, stepLimit, tryStep);
        }

        /// <summary>
        /// 使用全局代价排序插入寻路节点，得到的列表
        /// </summary>
        /// <param name="targetList">目标查找节点列表</param>
        /// <param name="addVal">校验的节点</param>
        private static void CheckNode(RecycleLinkedList<Ai_Node> targetList, Ai_Node addVal) {
            // Finds the slot that keeps ascending _tC order, with ties going after the equal
            // entries. Example: inserting 5 into [3,5,5,8] passes every entry whose next value is
            // <= 5 and lands after the second 5, giving [3,5,5,5,8]; inserting 2 goes first.
            if (targetList.First == null || addVal._tC < targetList.First.Value._tC) {
                targetList.AddFirst(addVal);
                return;
            }

            for (var sl = targetList.First; sl != null; sl = sl.Next) {
                if (sl.Next != null && addVal._tC >= sl.Next.Value._tC) continue;
                targetList.AddAfter(sl, addVal);
                return;
            }

            targetList.AddLast(addVal);
        }

        /// <summary>
        /// 寻路算法
        /// </summary>
        /// <param name="selfNode">查找的节点</param>
        /// <param name="targetNode">目标节点</param>
        /// <param name="reList">查找节点路径返回列表</param>
        /// <param name="isNodeBlocked">判定节点给是否可以查找添加</param>
        /// <param name="stepLimit">查找时间消耗限定</param>
        /// <param name="tryStep">如果无法在限定的时间内查找完毕获最终结果路径，是否使用当前节点查找出的路径结果</param>
        private static void pathFind(Ai_Node selfNode, Ai_Node targetNode, ref RecycleLinkedList<Ai_Node> reList, Func<Ai_Node, bool> isNodeBlocked, int stepLimit = -1, bool tryStep = false) {
            // The output and all shared working lists are cleared first, so nothing from an
            // earlier search is carried over; null ends give an empty result.
            reList.Clear();
            _openNodeList_findpath.Clear();
            _closedNodeList_findpath.Clear();
            _list_fStep.Clear();
            if (targetNode == null || selfNode == null)
                return;
            Ai_Node startNode = selfNode;

            //目标点和出发点相同
            if (startNode == targetNode) {
                // A start equal to the target gives a one-node path holding only the target.
                reList.AddLast(targetNode);
                return;
            }

            Ai_Node curNode;

            Vector2I tGlbPos = targetNode.getGlbPos();
            Vector2I glbPos = startNode.getGlbPos();

            // The start's total is just the heuristic. Example: start (0,0), target (3,4) gives
            // _tC 7.
            startNode._tC = Math.Abs(tGlbPos.x - glbPos.x) + Math.Abs(tGlbPos.y - glbPos.y);
            startNode._hC = 0;
            _openNodeList_findpath.AddLast(startNode);

            while (_openNodeList_findpath.Count > 0) {
                //①从开启列表中找到消耗最小(T)的节点 作为当前节点
                curNode = _openNodeList_findpath.First.Value;
                //②从开启列表删除当前节点
                _openNodeList_findpath.Remove(curNode);
                //③把当前节点添加到关闭列表
                _closedNodeList_findpath.Add(curNode);
                //记录最小消耗T
                CheckNode(_list_fStep, curNode);
                //对当前节点的每个相邻节点
                for (var i = 0; i < curNode._adj.Count; i++) {
                    // Each neighbour gets cost from the start (_hC), heuristic and total (_tC),
                    // and is added to the open list or re-sorted in it.
                    var node = curNode._adj[i];
                    //该节点已在关闭列表
                    if (_closedNodeList_findpath.Contains(node))
                        continue;
                    //编辑器模式的时候，targetNode（移动的位置）可能是在障碍上，无法找到通路，目标点无视障碍
                    if (node != targetNode && isNodeBlocked(node))
                        continue;
                    Vector2I curGlbPos = curNode.getGlbPos();
                    Vector2I glbPos1 = node.getGlbPos();
                    Vector2I tGlbPos1 = targetNode.getGlbPos();
                    //计算从起点到当前节点相邻节点的消耗
                    var hCost = curNode._hC + Math.Abs(glbPos1.x - curGlbPos.x) + Math.Abs(glbPos1.y - curGlbPos.y) +
                                node.getRtC() /*边长度消耗*/;
                    //计算预估消耗（传入相邻节点与结束节点）
                    var eCost = Math.Abs(tGlbPos1.x - glbPos1.x) + Math.Abs(tGlbPos1.y - glbPos1.y);
                    //总消耗
                    var tCost = hCost + eCost;
                    //该节点不在开启列表，把该节点加到开启列表，并且记录父节点
                    var res = _openNodeList_findpath.Find(node);
                    // Find scans the open list for this node; null means it has not been queued in
                    // this search.
                    if (res == null) {
                        node._hC = hCost;
                        node._tC = tCost;
                        node._p = curNode;
                        CheckNode(_openNodeList_findpath, node);

                        //查找到目标点
                        if (node == targetNode) {
                            // The search ends as soon as the target is queued as a neighbour,
                            // before it is expanded. Following _p back to the start and inserting
                            // each node at the front gives the path in travel order, without the
                            // start node.
                            for (var pn = targetNode; pn != startNode; pn = pn._p)
                                reList.AddFirst(pn);
                            return;
                        }
                    }
                    else {
                        // A cheaper route to a queued node changes its parent and costs. It is
                        // removed and inserted again because CheckNode only places new entries and
                        // does not move existing ones.
                        if (hCost < node._hC) {
                            node._p = curNode;

                            _openNodeList_findpath.Remove(res);

                            node._hC = hCost;
                            node._tC = tCost;
                            CheckNode(_openNodeList_findpath, node);
                        }
                    }
                }

                // stepLimit counts expansions; -1 or 0 means no limit. Example: with 3, the search
                // stops right after the third node is expanded.
                if (stepLimit > 0) {
                    stepLimit--;
                    if (stepLimit == 0) {
                        //无法找到
                        if (!tryStep)
                            return;

                        if (_list_fStep.First == null) {
                            return;
                        }

                        //使用目前路径最小消耗的节点进行路径返回
                        targetNode = _list_fStep.First.Value; /*最小消耗T*/
                        // If the cheapest node is the start itself, this loop adds nothing and the
                        // result is empty.
                        for (var pn = targetNode; pn != startNode; pn = pn._p)
                            reList.AddFirst(pn);

                        return;
                    }
                }
            }

            //无法找到
            if (!tryStep)
                return;

            // When the open list runs dry, the start node has already been expanded, so
            // _list_fStep has at least one entry here.
            targetNode = _list_fStep.First.Value; /*最小消耗T*/
            for (var pn = targetNode; pn != startNode; pn = pn._p)
                reList.AddFirst(pn);
        }
    }
}
