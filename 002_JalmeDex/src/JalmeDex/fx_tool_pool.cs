/*
 * Keeps effect objects for reuse under this singleton's transform. addFx deactivates an effect and
 * pushes it onto a stack keyed by its object name, and getFx pops one for a resource name, moves
 * it, reactivates it and restarts it. A second dictionary of lists tracks playing effects, so that
 * addFx_active can cap how many of one kind overlap near a point. clearFx, clearHalf and clearAll
 * destroy pooled objects, and a per-type counter read by IsLimit, together with CanLoadedFx,
 * throttles effect loading.
 */
using System;
using System.Collections.Generic;
using CommonCode;
using DataNet;
using JetBrains.Annotations;
using Shimmer;
using UnityEngine;

namespace JalmeDex
{
    /// <summary>
    /// Fx对象池.有缓存为mb对象
    /// </summary>
    public class fx_tool_pool : SingletonUnity<fx_tool_pool>
    {
        //默认大小
        private int defaultCount = 30;

        //特效对象池
        private Dictionary<string, Stack<fx_pool_helper>> fx_polls = new Dictionary<string, Stack<fx_pool_helper>>();
        /// <summary>
        /// Effects reported as playing, per name key; addFx takes an effect out of here when it
        /// goes back into the pool.
        /// </summary>
        private Dictionary<string, List<fx_pool_helper>> fx_polls_active = new Dictionary<string, List<fx_pool_helper>>();

        //缓存变量
        private fx_pool_helper tempHelper;
        public void addFx(fx_pool_helper newFx)
        {
            if (newFx == null) return;
            newFx.transform.parent = this.transform;
            newFx.transform.localScale = UnityEngine.Vector3.one;
            newFx.gameObject.to(false);

            // The key is the name up to the first '(', so "Spark(Clone)" maps to "Spark". getFx
            // looks up by rResName, so an effect is reused only when the two match.
            string key = newFx.gameObject.name.Split('(')[0];
            if (!fx_polls.ContainsKey(key))
                fx_polls.Add(key, new Stack<fx_pool_helper>(defaultCount));
            if (fx_polls[key].Contains(newFx)) return;
            fx_polls[key].Push(newFx);
            newFx.rwIsInPool = true;
            if (fx_polls_active.ContainsKey(key))
                fx_polls_active[key].Remove(newFx);
        }

        public GameObject getFx(RefGameObject fxRef,Vector3 pos)
        {
            if (fxRef == null) return null;
            if (fxRef.loaded == null) return null;
            // If there is no stack for the name, or the stack is empty, getFx returns null and
            // creates nothing.
            if (!fx_polls.ContainsKey(fxRef.rResName)) return null;
            if (fx_polls[fxRef.rResName].Count < 1) return null;

            tempHelper = fx_polls[fxRef.rResName].Pop();
            // Entries whose objects were destroyed compare equal to null in Unity; they are
            // discarded until a live one turns up or the stack empties.
            while (tempHelper == null && fx_polls[fxRef.rResName].Count>0)
                tempHelper = fx_polls[fxRef.rResName].Pop();
            if (tempHelper == null) return null;
            tempHelper.transform.position = pos;
            tempHelper.gameObject.to(true);
            //resetting
            tempHelper.startGo();
            return tempHelper.gameObject;
        }
        
        public GameObject getFxWithDefaultGo(RefGameObject fxRef, Vector3 pos)
        {
            if (fxRef.loaded == null)
            {
                return null;
            }
            // When the pool has nothing, a fresh Instantiate at the position is used; that
            // instance is returned but recorded in neither dictionary.
            GameObject res = getFx(fxRef, pos);
            if (res==null)
            {
                res = GameObject.Instantiate(fxRef.loaded,pos,Quaternion.identity);
            }

            return res;
        }
        
        /// <summary>
        /// 清除指定特效
        /// </summary>
        /// <param name="fxRef"></param> 
        public void clearFx(RefGameObject fxRef)
        {
            // Only the pooled stack is destroyed and removed; this name's entries in the active
            // lists are left as they are.
            if (fx_polls.ContainsKey(fxRef.rResName))
            {
                Stack<fx_pool_helper> helpers = fx_polls[fxRef.rResName];
                while (helpers.Count > 0)
                {
                    fx_pool_helper helper = helpers.Pop();
                    if (helper != null)
                        UnityEngine.Object.Destroy(helper.gameObject);
                }
                fx_polls.Remove(fxRef.rResName);
            }
        }
        
        /// <summary>
        /// 清除一半特效
        /// </summary>
        public void clearHalf()
        {
            Ex.log("缩减对象池,清一半", Color.yellow);
            try
            {
                foreach (Stack<fx_pool_helper> helpers in fx_polls.Values)
                {
                    if (helpers == null)
                    {
                        Ex_DataNetOp.SendGameLog(LogTag.Error, "特效对象池报错", "清一半，池组报空！");
                        continue;
                    }
                    // Integer division keeps the lower half: a stack of 7 pops 4 and keeps 3, and
                    // a stack of 1 is emptied.
                    int half = helpers.Count / 2;
                    while (helpers.Count > half)
                    {
                        fx_pool_helper helper = helpers.Pop();
                        if (helper == null)
                        {
                            Ex_DataNetOp.SendGameLog(LogTag.Error, "特效对象池报错","清一半，池内对象被异常销毁！");
                            continue;
                        }
                        UnityEngine.Object.Destroy(helper.gameObject);
                    }
                }


            }
            catch (Exception e)
            {
                Ex_DataNetOp.SendGameLog(LogTag.Error, "特效对象池报错","清一半:"+e);
            }

            // This runs even after a caught exception, so active effects are cleared in every
            // case.
            clearActivePolls();
        }

        /// <summary>
        /// 清除所有特效
        /// </summary>
        public void clearAll()
        {
            Ex.log("清空对象池", Color.yellow);
            try
            {
                foreach (Stack<fx_pool_helper> helpers in fx_polls.Values)
                    while (helpers.Count > 0)
                        UnityEngine.Object.Destroy(helpers.Pop().gameObject);
                fx_polls.Clear();
            }
            catch (Exception e)
            {
                Ex_DataNetOp.SendGameLog(LogTag.Error, "特效对象池报错","全清:"+e);
            }
            clearActivePolls();
        }


        /// <summary>
        /// 添加活动的(即激活状态的)特效,如果checkDis>0,则 检测距离与对象个数，当超过最大限制时会移除之前记录的同类fx（通过移除的ref.dest强制销毁）
        /// </summary>
        /// <param name="newFx"></param>
        /// <param name="checkRadius"></param>
        /// <param name="maxCount"></param>
        public void addFx_active(fx_pool_helper newFx, float checkRadius = 0, int maxCount = 2)
        {
            if (newFx == null) return;
            string key = newFx.gameObject.name.Split('(')[0];
            // The first effect of a name only creates the list and is added with no distance
            // check.
            if (!fx_polls_active.ContainsKey(key))
                fx_polls_active.Add(key, new List<fx_pool_helper>(defaultCount));
            else if (checkRadius > 0)
            {
                List<fx_pool_helper> inFxs = fx_polls_active[key];
                // An effect that is already tracked is not checked again; the call only prunes
                // inactive entries and returns.
                if (inFxs.Contains(newFx))
                {
                    //移除关闭了的
                    for (int i = inFxs.Count - 1; i >= 0; i--)
                    {
                        if (!inFxs[i].isActiveAndEnabled)
                        {
                            inFxs.RemoveAt(i);
                        }
                    }
                    
                    return;
                }

                int iResCount = 0;
                fx_pool_helper removeHelper = null;
                // Both start at checkRadius, so only effects strictly closer than checkRadius are
                // counted and can be chosen for removal.
                float minDis = checkRadius, curDis = checkRadius;
                
                Vector3 fxPos = newFx.transform.position;
                for (int i = inFxs.Count - 1; i >= 0; i--)
                {
                    fx_pool_helper item = inFxs[i];
                    if (item==null||!item.isActiveAndEnabled)
                    {
                        inFxs.RemoveAt(i);
                        continue;
                    }
                    Vector3 tmpPos = item.transform.position;
                    curDis = (fxPos - tmpPos).magnitude;
                    if (curDis < checkRadius)
                    {
                        if (curDis < minDis)
                        {
                            minDis = curDis;
                            removeHelper = item;
                        }

                        iResCount++;
                        // When the in-radius count reaches maxCount, or an effect is within 0.2,
                        // the closest in-radius effect seen so far is removed. For example, with
                        // radius 3 and maxCount 2, distances 2.5 then 1.0 remove the one at 1.0;
                        // at most one effect is removed per call.
                        if (iResCount >= maxCount||curDis<0.2f)
                        {
                            inFxs.Remove(removeHelper);
                            // An effect with an rFx is ended through it; otherwise its object is
                            // destroyed directly.
                            if(removeHelper.rFx==null)
                            {
                                Ex_GameObject.safeDestory(removeHelper.gameObject);
                            }
                            else
                            {
                                removeHelper.rFx?.end();
                            }

                            break;
                        }
                    }
                }
            }

            if (!fx_polls_active[key].Contains(newFx))
                fx_polls_active[key].Add(newFx);
        }

        /// <summary>
        /// 清理所有处于非关闭状态的特效(每当开始新地图时，需强制清理激活状态的特效)
        /// </summary>
        public void clearActivePolls()
        {
            fx_polls_active.Clear();
            try
            {
                // Without the includeInactive argument, GetComponentsInChildren skips inactive
                // objects, so pooled effects that addFx deactivated are not destroyed here; only
                // active children are.
                fx_pool_helper[] helpers = this.GetComponentsInChildren<fx_pool_helper>();

                // The loop visits every helper found, down to index 0.
                // Helpers flagged _notClearActivePolls survive.
                for (int i = helpers.Length - 1; i >= 0; i--)
                {
                    if (helpers[i] != null&&!helpers[i]._notClearActivePolls)
                        GameObject.Destroy(helpers[i].gameObject);
                }

            }
            catch (Exception e)
            {
                Ex_DataNetOp.SendGameLog(LogTag.Error, "特效对象池报错","清理激活状态对象:"+e);

            }
        }

        /// <summary>
        /// Running count of live effects per EEffectType, kept by AddCount and RemoveCount; a type
        /// with no entry counts as zero.
        /// </summary>
        Dictionary<EEffectType, int> _limitDict = new Dictionary<EEffectType, int>();

        public void AddCount(EEffectType type)
        {
            if (_limitDict.ContainsKey(type) == false)
            {
                _limitDict.Add(type,1);
                return;
            }

            _limitDict[type]++;
        }

        public void RemoveCount(EEffectType type)
        {
            if (_limitDict.ContainsKey(type) == false)
            {
                return;
            }

            // The count never goes below 0, and types that were never added are ignored.
            _limitDict[type] = Mathf.Max(_limitDict[type] - 1, 0);
        }

        /// <summary>
        /// A type with no entry reads as 0, so it is limited only when count is 0 or less.
        /// </summary>
        public bool IsLimit(EEffectType type, int count)
        {
            //改为 >= 否则最大数量为6个时只会同时存在5个
            return _limitDict.GetValue(type, 0) >= count;
        }

        /// <summary> 这只限制 OnlyEffect类型的 </summary>
        public bool CanLoadedFx(RefGameObject refGo, EBusyLevel level = EBusyLevel.Middle)
        {
            if (refGo == null) return false;
            var go = refGo.loaded;
            if (go == null) return false;
            var once = go.GetComponent<OnlyEffect>();
            // Objects without an OnlyEffect component are never throttled here, even on busy
            // frames.
            if (once == null) return true;
            // A busy frame at the given level blocks loading before the component's own limit is
            // checked.
            if (FrameHelper.IsFrameBusy(level)) return false;
            return once.IsLimit() == false;
        }
    }
}
