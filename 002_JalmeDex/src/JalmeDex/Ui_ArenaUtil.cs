/*
 * Builds the arena map and the weekend extras. CreateMap picks a random count of nodes for each
 * layer and lays each layer out as a centred row. It then links neighbouring layers with chains of
 * generated path nodes. Every node is recorded by name in _mapNodes, and every battle or npc node
 * is also added to battleNodes. On weekends, gift nodes get a random weekend gift entry, and up to
 * two paths per layer pair get an npc node. CreateWeekEndBuffs picks weekend buff indices that
 * avoid ones recorded in the save until the pool runs out.
 */
using CommonCode;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace JalmeDex
{
    public class Ui_ArenaUtil
    {
        /// <summary>
        /// True only on Saturday and Sunday, read from the date's own DayOfWeek with no time zone
        /// change.
        /// </summary>
        public static bool IsWeekEnd(DateTime date)
        {
            DayOfWeek day = date.DayOfWeek;
            bool weekEnd = day == DayOfWeek.Saturday || day == DayOfWeek.Sunday;

            return weekEnd;
        }

        /// <summary>
        /// Returns indices into the weekend buff list, not buff values. An empty pool logs an error
        /// and returns an empty list.
        /// </summary>
        public static List<int> CreateWeekEndBuffs(Data_Arena arenaData)
        {
            List<int> result = new List<int>();
            if (arenaData._weekEnd._buffs.Count == 0)
            {
                Debug.LogError(arenaData.name + "竞技场周末BUFF为空");
                return result;
            }

            List<int> rwBuffs = Game_SaveLoad.rwArenaWeekEndBuffs;
            // If the used indices plus the ones to pick would exceed the pool, the record is
            // cleared and the pool starts over. For example, 5 buffs with 2 to pick and 4 already
            // used gives 6 > 5, so it resets.
            if (rwBuffs.Count + arenaData._weekEnd._buffCount > arenaData._weekEnd._buffs.Count)
            {
                rwBuffs.Clear();
            }

            int buffCount = arenaData._weekEnd._buffs.Count;

            for (int i = 0; i < arenaData._weekEnd._buffCount; i++)
            {
                // Starts at a random index and walks forward with wraparound to the first unused
                // one. For example, with 5 buffs, start 3 and indices 3 and 4 used, it takes 0.
                int rand = UnityEngine.Random.Range(0, buffCount);

                for (int j = 0; j < buffCount; j++)
                {
                    int index = (rand + j) % buffCount;
                    if (!rwBuffs.Contains(index))
                    {
                        rwBuffs.Add(index);

                        result.Add(index);

                        break;
                    }
                }
            }

            // The record is written back to the save only when something was picked.
            if (result.Count > 0)
            {
                Game_SaveLoad.rwArenaWeekEndBuffs = rwBuffs;
            }

            return result;
        }

        public static void CreateMap(Ui_Arena uiArena, Data_Arena arenaData, Hashtable _mapNodes, List<Ui_Arena_MapNode> battleNodes, bool weekEnd)
        {
            List<List<Data_Arena_Node>> nodesList = new List<List<Data_Arena_Node>>();
            List<List<Ui_Arena_MapNode>> mapNodeList = new List<List<Ui_Arena_MapNode>>();
            List<int> npcUsedList = new List<int>();
            // Phase one: each layer draws one layer setting at random, and that setting decides
            // how many nodes the row gets.
            int layerCount = arenaData.getGenLayerCount();

            for (int layer = 0; layer < layerCount; layer++)
            {
                Data_Arena_PathLayer pathLayer = Ex.randGet(arenaData.getLayers(layer));

                if (layer > nodesList.Count - 1)
                {
                    nodesList.Add(new List<Data_Arena_Node>());
                    mapNodeList.Add(new List<Ui_Arena_MapNode>());
                }

                List<Data_Arena_Node> nodes = nodesList[layer];

                // Unity's integer Random.Range excludes its upper bound, so the +1 makes _nodeMax
                // reachable.
                int nodeCount = UnityEngine.Random.Range(pathLayer._nodeMin, pathLayer._nodeMax + 1);
                for (int i = 0; i < nodeCount; i++)
                {
                    Data_Arena_Node node = arenaData.getRandNode(pathLayer);
                    nodes.Add(node);
                }
            }

            // Phase two centres each row on x = 0. With _pathDis 100, 3 nodes start at -100 and
            // give -100, 0, 100. With 4 nodes the start is -200 + 50, giving -150, -50, 50, 150.
            for (int layer = 0; layer < layerCount; layer++)
            {
                List<Data_Arena_Node> nodes = nodesList[layer];

                var nodePos = Vector3.zero;

                int offset = nodes.Count / 2;
                nodePos.x -= offset * arenaData._pathDis;

                if (nodes.Count % 2 == 0)
                {
                    nodePos.x += arenaData._pathDis * 0.5f;
                }

                // Each layer sits _layerDis above the previous one, starting at 256.
                nodePos.y = layer * arenaData._layerDis + 256f;

                for (int i = 0; i < nodes.Count; i++)
                {
                    Data_Arena_Node node = nodes[i];

                    string nodeType = node.getNodeType();
                    // The prefab is chosen by matching the node type string to a key in the UI's
                    // prefab table.
                    var pfbNode = Ex.find(uiArena._nodesPfb, val => val._key == nodeType)._val;
                    var tempPos = nodePos;
                    tempPos.x += i * arenaData._pathDis;

                    var item = GameObject.Instantiate(pfbNode.loaded, uiArena._scrollRect.content);
                    // Row nodes are named L_layer_index; that name is their key in _mapNodes and
                    // the name that path links refer to.
                    item.name = string.Format("L_{0}_{1}", layer, i);

                    var mapNode = item.GetComponent<Ui_Arena_MapNode>();
                    mapNode._ui = uiArena;

                    RectTransform rectTransform = mapNode.rRect;

                    rectTransform.anchoredPosition3D = tempPos;
                    rectTransform.localScale = Vector3.one;
                    rectTransform.localEulerAngles = Vector3.zero;

                    mapNode._nodeData = node._nodeData;

                    // On weekends, a gift node's data is replaced by a random entry from the
                    // weekend gift with the same node id, when such a gift exists.
                    if (weekEnd && nodeType == "gift")
                    {
                        var gift = arenaData._weekEnd.GetGift(node._id);
                        if (gift != null)
                        {
                            mapNode._nodeData = gift._list.randGet();
                        }
                    }

                    // Battle and npc nodes are also collected in battleNodes, both here and for
                    // the path nodes below.
                    if (nodeType == "battle" || nodeType == "npc")
                    {
                        battleNodes.Add(mapNode);
                    }

                    mapNodeList[layer].Add(mapNode);

                    _mapNodes[mapNode.name] = mapNode;
                }
            }

            // Phase three links each layer to the next one, so the last layer gets no outgoing
            // paths.
            int layerEnd = layerCount - 1;

            for (int layer = 0; layer < layerEnd; layer++)
            {
                List<Ui_Arena_MapNode> fromList = mapNodeList[layer];
                List<Ui_Arena_MapNode> toList = mapNodeList[layer + 1];

                int nodeAllIndex = 0;

                // num equals the number of paths made for this layer pair, because the wider
                // layer's indices are split so that each index lands in exactly one group.
                int num = Mathf.Max(fromList.Count, toList.Count);

                List<int> extraIndexs = new List<int>();
                // Chooses up to two distinct path numbers that get an npc on weekends. With num 1,
                // the second draw finds 0 already taken, so only one path is chosen.
                for (int i = 0; i < 2; i++)
                {
                    int rand = UnityEngine.Random.Range(0, num);

                    for (int j = 0; j < num; j++)
                    {
                        int index = (rand + j) % num;
                        if (!extraIndexs.Contains(index))
                        {
                            extraIndexs.Add(index);
                            break;
                        }
                    }
                }

                List<int> list = new List<int>();

                // When the next layer is wider, its indices are split into one contiguous group
                // per node of this layer, and each node links to its group. Otherwise this layer's
                // indices are split per node of the next layer. Either way every node on both
                // layers gets at least one link.
                if (fromList.Count < toList.Count)
                {
                    for (int i = 0; i < toList.Count; i++)
                    {
                        list.Add(i);
                    }

                    List<List<int>> randList = randSplitList(list, fromList.Count);

                    for (int i = 0; i < fromList.Count; i++)
                    {
                        Ui_Arena_MapNode from = fromList[i];

                        foreach (var id in randList[i])
                        {
                            Ui_Arena_MapNode to = toList[id];

                            // Each path draws its own path setting and its own count of
                            // intermediate nodes.
                            Data_Arena_PathLayer pathLayer = Ex.randGet(arenaData.getPaths(layer));

                            int nodeCount = UnityEngine.Random.Range(pathLayer._nodeMin, pathLayer._nodeMax + 1);

                            Ui_Arena_MapNode tempLast = from;
                            int index = -1;

                            // nodeAllIndex counts paths across this layer pair. A path whose count
                            // matches a chosen number gets an npc at a random position in its
                            // chain.
                            if (weekEnd && extraIndexs.Contains(nodeAllIndex))
                            {
                                index = UnityEngine.Random.Range(0, nodeCount);
                            }

                            nodeAllIndex += 1;

                            for (int j = 0; j < nodeCount; j++)
                            {
                                Data_Arena_Node node = null;

                                string nodeType;
                                string nodeData;

                                if (index == j)
                                {
                                    nodeType = "npc";
                                    // The npc's data is "npc " plus a role index from GetNpcIndex;
                                    // npcUsedList is shared across the whole map.
                                    nodeData = "npc " + GetNpcIndex(npcUsedList, arenaData._weekEnd._roles.Count);
                                }
                                else
                                {
                                    node = arenaData.getRandNode(pathLayer);
                                    nodeType = node.getNodeType();
                                    nodeData = node._nodeData;
                                }

                                var pfbNode = Ex.find(uiArena._nodesPfb, val => val._key == nodeType)._val;

                                // Intermediate nodes sit at evenly spaced fractions of the
                                // distance; for example, 3 nodes get 0.25, 0.5 and 0.75.
                                Ui_Arena_MapNode tempCur = genPathNode(uiArena, pfbNode, from, to, (j + 1) / (float)(nodeCount + 1), true);


                                // The running counter on uiArena names path nodes P1, P2 and so
                                // on, in creation order.
                                tempCur.name = string.Format("P{0}", ++uiArena._pathNodeCount);

                                tempCur._nodeData = nodeData;

                                // node is null for an injected npc, so only real gift nodes get
                                // the weekend swap.
                                if (weekEnd && nodeType == "gift" && node != null)
                                {
                                    var gift = arenaData._weekEnd.GetGift(node._id);
                                    if (gift != null)
                                    {
                                        tempCur._nodeData = gift._list.randGet();
                                    }
                                }

                                if (nodeType == "battle" || nodeType == "npc")
                                {
                                    battleNodes.Add(tempCur);
                                }

                                _mapNodes[tempCur.name] = tempCur;

                                // Each new node is linked by name from the previous one, forming a
                                // chain from the start node to the end node. With zero
                                // intermediate nodes, from links straight to to.
                                tempLast._nextNodeList.Add(tempCur.name);
                                tempLast = tempCur;
                            }

                            tempLast._nextNodeList.Add(to.name);
                        }
                    }
                }
                else
                {
                    for (int i = 0; i < fromList.Count; i++)
                    {
                        list.Add(i);
                    }

                    // Mirrors the branch above with the roles swapped. Each node of the next layer
                    // receives a group of nodes from this layer, and path nodes use the second x
                    // offset curve.
                    List<List<int>> randList = randSplitList(list, toList.Count);

                    for (int i = 0; i < toList.Count; i++)
                    {
                        Ui_Arena_MapNode to = toList[i];
                        foreach (var id in randList[i])
                        {
                            Ui_Arena_MapNode from = fromList[id];

                            Data_Arena_PathLayer pathLayer = Ex.randGet(arenaData.getPaths(layer));

                            int nodeCount = UnityEngine.Random.Range(pathLayer._nodeMin, pathLayer._nodeMax + 1);

                            Ui_Arena_MapNode tempLast = from;
                            int index = -1;

                            if (weekEnd && extraIndexs.Contains(nodeAllIndex))
                            {
                                index = UnityEngine.Random.Range(0, nodeCount);
                            }

                            nodeAllIndex += 1;

                            for (int j = 0; j < nodeCount; j++)
                            {
                                string nodeType;
                                string nodeData;
                                Data_Arena_Node node = null;

                                if (index == j)
                                {
                                    nodeType = "npc";
                                    nodeData = "npc " + GetNpcIndex(npcUsedList, arenaData._weekEnd._roles.Count);
                                }
                                else
                                {
                                    node = arenaData.getRandNode(pathLayer);
                                    nodeType = node.getNodeType();
                                    nodeData = node._nodeData;
                                }

                                var pfbNode = Ex.find(uiArena._nodesPfb, val => val._key == nodeType)._val;

                                Ui_Arena_MapNode tempCur = genPathNode(uiArena, pfbNode, from, to, (j + 1) / (float)(nodeCount + 1), false);


                                tempCur.name = string.Format("P{0}", ++uiArena._pathNodeCount);

                                tempCur._nodeData = nodeData;

                                if (weekEnd && nodeType == "gift" && node != null)
                                {
                                    var gift = arenaData._weekEnd.GetGift(node._id);
                                    if (gift != null)
                                    {
                                        tempCur._nodeData = gift._list.randGet();
                                    }
                                }

                                if (nodeType == "battle" || nodeType == "npc")
                                {
                                    battleNodes.Add(tempCur);
                                }

                                _mapNodes[tempCur.name] = tempCur;

                                tempLast._nextNodeList.Add(tempCur.name);
                                tempLast = tempCur;
                            }

                            tempLast._nextNodeList.Add(to.name);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Walks from a random start with wraparound to the first unused role index and records it.
        /// With no roles it returns 0. When every index is used it returns the random start, so
        /// roles repeat.
        /// </summary>
        static int GetNpcIndex(List<int> usedList, int maxCount)
        {
            if (maxCount <= 0)
            {
                return 0;
            }

            int rand = UnityEngine.Random.Range(0, maxCount);
            for (int i = 0; i < maxCount; i++)
            {
                int index = (rand + i) % maxCount;
                if (!usedList.Contains(index))
                {
                    usedList.Add(index);
                    return index;
                }
            }

            return rand;
        }

        /// <summary>
        /// Splits the list, keeping its order, into splitNum non-empty contiguous runs when it has
        /// at least splitNum items. Equal counts give one item per run.
        /// </summary>
        private static List<List<int>> randSplitList(List<int> list, int splitNum)
        {
            List<List<int>> ret = new List<List<int>>();

            if (list.Count == splitNum)
            {
                foreach (int i in list)
                {
                    List<int> tem = new List<int>();
                    tem.Add(i);
                    ret.Add(tem);
                }
                return ret;
            }
            //随机split
            //splitNum-1次
            int last = 0;
            for (int i = splitNum - 1; i > 0; i--)
            {
                // The exclusive upper bound leaves at least one item for each of the i runs still
                // to come. For example, 5 items into 3: a cut in [0,3) at 1 gives {0,1}, a cut in
                // [2,4) at 2 gives {2}, and the rest is {3,4}.
                int randNum = UnityEngine.Random.Range(last, list.Count - i);

                List<int> sub = new List<int>();
                for (int j = last; j <= randNum; j++)
                {
                    sub.Add(list[j]);
                }
                ret.Add(sub);
                last = randNum + 1;
            }

            //剩余的最后
            var lastSubList = new List<int>();
            for (int i = last; i < list.Count; i++)
            {
                lastSubList.Add(list[i]);
            }
            ret.Add(lastSubList);

            return ret;
        }

        /// <summary>
        /// Places a node between two map nodes. Its y and z follow a straight lerp at lerpRate,
        /// while x uses the same rate remapped by one of the UI's curves, which bends the path
        /// sideways.
        /// </summary>
        private static Ui_Arena_MapNode genPathNode(Ui_Arena uiArena, RefGameObject pfbNode, Ui_Arena_MapNode from, Ui_Arena_MapNode to, float lerpRate, bool xOffsetNormal)
        {
            Vector3 fromPos = from.rRect.anchoredPosition3D;
            Vector3 toPos = to.rRect.anchoredPosition3D;

            Vector3 pos = Vector3.Lerp(fromPos, toPos, lerpRate);

            // The first curve is used when the next layer is wider and paths fan out; the second
            // is used when they converge.
            lerpRate = xOffsetNormal ? uiArena._xOffsetCurve.Evaluate(lerpRate) : uiArena._xOffsetCurve_1.Evaluate(lerpRate);

            pos.x = Mathf.Lerp(fromPos.x, toPos.x, lerpRate);

            var item = GameObject.Instantiate(pfbNode.loaded, uiArena._scrollRect.content);
            Ui_Arena_MapNode node = item.GetComponent<Ui_Arena_MapNode>();
            node._ui = uiArena;

            RectTransform rectTransform = node.rRect;

            rectTransform.anchoredPosition3D = pos;
            rectTransform.localScale = Vector3.one;
            rectTransform.localEulerAngles = Vector3.zero;

            return node;
        }
    }
}
