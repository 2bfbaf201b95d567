/*
 * Draws the connector lines of the department tree using pooled line objects. Callers only request
 * a redraw through Refresh. The work happens once in the next LateUpdate, where every current line
 * goes back to the pool and a new set is built from Season2UIDeptTree.instance.nowGroups. Each
 * group's departments are split at a middle index: the first half chain toward the leader through
 * one top point, and the rest chain outward from the leader through the other. One more line joins
 * the leader, or the last department, to the group's add button.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Season2
{
    /// <summary>
    /// 同步管理连接线
    /// <para>1.刷新时间启用</para>
    /// </summary>
    public class UITreeLinkLineManager : MonoBehaviour
    {
        /// <summary>
        /// Found with FindObjectOfType on first access and cached. Returns null while no instance
        /// exists in the scene.
        /// </summary>
        private static UITreeLinkLineManager _instance; 

        public static UITreeLinkLineManager instance
        {
            get 
            {
                if (_instance == null)
                {
                    _instance = GameObject.FindObjectOfType<UITreeLinkLineManager>();   
                }

                return _instance; 
            }
        }

        public AUITreeLinkLine linePre;

        private List<AUITreeLinkLine> _pool = new List<AUITreeLinkLine>();

        private List<AUITreeLinkLine> _nowLines = new List<AUITreeLinkLine>();

        private bool _needRefresh = false;

        /// <summary>
        /// Reuses the first pooled line, otherwise clones linePre under the same parent. Either way
        /// the line comes back active and enabled.
        /// </summary>
        private AUITreeLinkLine GetLineFromPool()
        {
            AUITreeLinkLine ret = null;

            if (_pool.Count > 0)
            {
                ret = _pool[0];
                _pool.RemoveAt(0);
            }
            else
            {
                ret = GameObject.Instantiate<AUITreeLinkLine>(linePre, linePre.transform.parent);
            }

            ret.gameObject.SetActive(true);
            ret.enabled = true;

            return ret;
        }

        private void ReleaseLine(AUITreeLinkLine line)
        { 
            // Guards against pooling the same line twice, so one object is never handed out to two
            // callers.
            if (!_pool.Contains(line))
            {
                _pool.Add(line);
                line.gameObject.SetActive(false);
            }
        }

        void Start()
        {
            // The template itself stays hidden; only its clones are shown.
            linePre.gameObject.SetActive(false);
        }

        void LateUpdate()
        {
            // Because the flag is cleared before the rebuild, any number of Refresh calls in one
            // frame collapse into a single rebuild, which runs after all Update calls.
            if (_needRefresh)
            {
                _needRefresh = false;

                DoRefresh();
            }
        }

        public void Refresh()
        {
            _needRefresh = true;
        }

        private void DoRefresh()
        {
            // Every line from the last rebuild returns to the pool before new ones are drawn, so
            // lines are never updated in place.
            foreach (var l in _nowLines)
            {
                ReleaseLine(l);
            }
            _nowLines.Clear();

            for (int k = 0; k < Season2UIDeptTree.instance.nowGroups.Count; k++)
            {
                var g = Season2UIDeptTree.instance.nowGroups[k];

                int count = g.nowDepts.Count; 

                // A group with no departments gets a single line from the leader straight to the
                // add button.
                if (count == 0)
                {
                    var line = GetLineFromPool();
                     
                    line.startP = g.leader.lineBottomP;
                    line.endP = g.addBtt.transform;

                    line.RefreshPos();
                    _nowLines.Add(line);
                }
                else
                {

                    // middle splits the row. With 4 departments middle is 1: indices 0 and 1 use
                    // top point true and link to the next department or to the leader. Indices 2
                    // and 3 use top point false and link to the leader or to the previous
                    // department.
                    int middle = (count - 1) / 2;
                    for (int i = 0; i < count; i++)
                    {
                        var dept = g.nowDepts[i];

                        //返回时不管
                        if (dept.inDragAni && i == 0)
                        {
                            // While the first department is in its drag animation it gets no line
                            // at all, and its own top link is hidden.
                            dept.HideTopLinkLine();
                            continue;
                        }

                        Transform endThisPoint = null; 

                        Transform endNextPoint = null;

                        if (i <= middle)
                        {
                            endThisPoint = dept.GetLineTopPoint(true);   

                            if (i < middle)
                            {
                                var nextDept = g.nowDepts[i + 1];
                                endNextPoint = nextDept.GetLineTopPoint(true);
                            }
                            else
                            {
                                endNextPoint = g.leader.lineBottomP;
                            }
                        }
                        else
                        {
                            endThisPoint = dept.GetLineTopPoint(false);

                            if (i == middle + 1)
                            {
                                endNextPoint = g.leader.lineBottomP;
                            }
                            else
                            {
                                var nextDept = g.nowDepts[i - 1];
                                endNextPoint = nextDept.GetLineTopPoint(false);
                            }
                        }

                        var line = GetLineFromPool();

                        line.startP = endThisPoint;
                        line.endP = endNextPoint;

                        _nowLines.Add(line);

                        line.RefreshPos();

                        // Other dragging departments still get a pooled line but hide their own
                        // top link. The flag passed to ShowTopLinkLine matches the side chosen
                        // above.
                        if (dept.inDragAni)
                        {
                            dept.HideTopLinkLine();
                        }
                        else
                        {
                            dept.ShowTopLinkLine(i <= middle);
                        }
                    }

                    //添加到最后的部门
                    if (g.nowDepts.Count == 1)
                    {
                        //添加的线
                        var line = GetLineFromPool(); 
                        // With a single department the add-button line starts at the leader. With
                        // more, it starts from the last department's false-side top point.
                        line.startP = g.leader.lineBottomP;
                        line.endP = g.addBtt.transform;
                        line.RefreshPos();
                        _nowLines.Add(line);
                    }
                    else
                    {
                        var lastDept = g.nowDepts[g.nowDepts.Count - 1];
                        //添加的线
                        var line = GetLineFromPool();
                         
                        line.startP = lastDept.GetLineTopPoint(false);
                        line.endP = g.addBtt.transform;
                         
                        line.RefreshPos();
                        _nowLines.Add(line);
                    }
                } 
            }
        }
    }
}
