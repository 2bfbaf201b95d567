/*
 * Lets a pointer event reach more than the top object: after a trigger's own hook accepts an
 * event, the event is forwarded to the next object in a raycast list kept by EventCastMgr. Each
 * On* handler calls its overridable *Cb hook. When the trigger is not disabled and the hook
 * returns true, PassEvent fetches the CastInfo for the event and CallNextEvent picks the next
 * entry past this object, sets pointerCurrentRaycast and executes the same handler interface on it
 * through ExecuteEvents. A rejecting hook, a disabled trigger or a missing target removes the cast
 * info instead, so the chain stops there. Pass types narrow which entries may be chosen.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Shimmer.UI
{
    /// <summary>
    /// 所比为事件遍历比较，false为不能遍历，求出最终对象执行事件，否则就不执行
    ///  该组件从前向后执行, 
    /// pointer-up
    /// pointer-down
    /// begindrag
    /// drag
    /// enddrag
    /// </summary>
    public class BaseTrigger : MonoBehaviour
    {
        /// <summary>
        /// When true, each On* handler below skips forwarding and drops the cast info. OnPointerUp
        /// still calls its hook before it checks this flag.
        /// </summary>
        [SerializeField]
        [Header("是否禁用操作,如：点击，默认可以")]
        public bool disable ;
        
        /// <summary>
        /// Holds the user data passed to the last TouchHelper registration on this object.
        /// </summary>
        public object useData;

        /// <summary>
        /// Switches CallNextEvent to the filtered search. AddPassType sets it only when it gets at
        /// least one type.
        /// </summary>
        private bool FilterPassType = false;
        /// <summary>
        /// Created on the first AddPassType call. ClearPassType leaves it filled, so a later
        /// AddPassType appends to the types already held.
        /// </summary>
        private List<System.Type> _passTypeList;
        /// <summary>
        /// AddPassType
        /// </summary>
        /// <param name="types"></param>
        public void AddPassType(params System.Type[] types)
        {
            // A null or empty argument still creates the list but leaves filtering off.
            if (this._passTypeList == null)
            {
                _passTypeList = new List<System.Type>();
            }
            if (types != null && types.Length != 0)
            {
                _passTypeList.AddRange(types);
                FilterPassType = true;
            }
        }
        /// <summary>
        /// ClearPassType
        /// </summary>
        public void ClearPassType()
        {
            FilterPassType = false;
        }

        public void SetDisable(bool isDisable)
        {
            this.disable = isDisable;
        }

        public bool IsDisable()
        {
            return disable;
        }

        /// <summary>
        /// Lets each subclass drop its delegates through Clear when the component is destroyed.
        /// </summary>
        private void OnDestroy()
        {
            Clear();
        }

        public virtual void Clear()
        {
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            if (!IsDisable() && EndDragCb(eventData))
            {
                PassEvent<IEndDragHandler>(eventData, ExecuteEvents.endDragHandler);
            }
            else
            {
                Shimmer.UI.EventCastMgr.Instance.RemoveCastInfo(eventData);
            }

            // This also runs after a successful pass. ExecuteEvents.Execute has already returned
            // by then, so the cast info is dropped after the forwarded end-drag handlers finish.
            Shimmer.UI.EventCastMgr.Instance.RemoveCastInfo(eventData);
        }

        public virtual bool EndDragCb(PointerEventData eventData)
        {
            return true;
        }

        public void OnDrag(PointerEventData eventData)
        {
            if (!IsDisable() && DragCb(eventData))
            {
                PassEvent<IDragHandler>(eventData, ExecuteEvents.dragHandler);
                return;
            }
            Shimmer.UI.EventCastMgr.Instance.RemoveCastInfo(eventData);
        }

        public virtual bool DragCb(PointerEventData eventData)
        {
            return true;
        }

        public void OnBeginDrag(PointerEventData eventData)
        {
            if (!IsDisable() && BeginDragCb(eventData))
            {
                PassEvent<IBeginDragHandler>(eventData, ExecuteEvents.beginDragHandler);
                return;
            }

            Shimmer.UI.EventCastMgr.Instance.RemoveCastInfo(eventData);
        }

        public virtual bool BeginDragCb(PointerEventData eventData)
        {
            return true;
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            if (!IsDisable() && PointerClickCb(eventData))
            {
                PassEvent<IPointerClickHandler>(eventData, ExecuteEvents.pointerClickHandler);
                return;
            }

            Shimmer.UI.EventCastMgr.Instance.RemoveCastInfo(eventData);
        }

        public virtual bool PointerClickCb(PointerEventData eventData)
        {
            return true;
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            if (!IsDisable() && PointerDownCb(eventData))
            {
                PassEvent<IPointerDownHandler>(eventData, ExecuteEvents.pointerDownHandler);
                return;
            }
            Shimmer.UI.EventCastMgr.Instance.RemoveCastInfo(eventData);
        }

        public virtual bool PointerDownCb(PointerEventData eventData)
        {
            return true;
        }


        public void OnPointerUp(PointerEventData eventData)
        {
            // The hook runs before the disable check here, unlike the other handlers, so side
            // effects in PointerUpCb happen even on a disabled trigger.
            if (PointerUpCb(eventData) && !IsDisable())
            {
                PassEvent<IPointerUpHandler>(eventData, ExecuteEvents.pointerUpHandler);
                return;
            }

            Shimmer.UI.EventCastMgr.Instance.RemoveCastInfo(eventData);
        }

        public virtual bool PointerUpCb(PointerEventData eventData)
        {
            return true;
        }

        public void PassEvent<T>(PointerEventData data, ExecuteEvents.EventFunction<T> function) where T : IEventSystemHandler
        {
            // The CastInfo holds the raycast hits for this event in CastL and the position reached
            // so far in CurrIdx.
            Shimmer.UI.CastInfo cast = Shimmer.UI.EventCastMgr.Instance.GetCastInfo(data);
            if (cast.CastL.Count > 0)
            {
                CallNextEvent<T>(data, function, cast);
            }
            else
            {
                EventCastMgr.Instance.RemoveCastInfo(data);
            }
        }

        /// <summary>
        /// Each forwarded object that is itself a BaseTrigger calls this again, so the walk moves
        /// down the list one hop at a time.
        /// </summary>
        private void CallNextEvent<T>(PointerEventData data, ExecuteEvents.EventFunction<T> function, CastInfo cast) where T : IEventSystemHandler
        {
            var currCastIdx = cast.CurrIdx;
            var nextIdx = currCastIdx;
            if (!FilterPassType)
            {
                // In the unfiltered path, the entry at CurrIdx is the target unless it is this
                // object. Example: CastL = [self, B, C] with CurrIdx 0 gives nextIdx 1, so B runs
                // with CurrIdx 1. If B also passes, it sees itself at 1 and moves on to C.
                if (currCastIdx > cast.CastL.Count - 1)
                {
                    EventCastMgr.Instance.RemoveCastInfo(data);
                    return;
                }
                if (cast.CastL[currCastIdx].gameObject == gameObject) // 如果是自身，执行下一个对象
                {
                    nextIdx = currCastIdx + 1;
                }

                if (nextIdx > cast.CastL.Count - 1)
                {
                    EventCastMgr.Instance.RemoveCastInfo(data);
                    return;
                }

                RaycastResult nextCast = cast.CastL[nextIdx];
                data.pointerCurrentRaycast = nextCast;
                // Stored before executing so the next trigger in the chain reads where the walk
                // stands.
                cast.CurrIdx = nextIdx;
                if (nextCast.gameObject)
                {
                    ExecuteEvents.Execute<T>(nextCast.gameObject, data, function);
                }
                else
                {
                    EventCastMgr.Instance.RemoveCastInfo(data);
                }
            }
            else
            {
                // The filtered path scans forward from CurrIdx, skipping entries that are this
                // object or that have none of the pass types. It stops at the first entry carrying
                // any listed component.
                while (nextIdx < cast.CastL.Count)
                {
                    if (cast.CastL[nextIdx].gameObject == gameObject) // 如果是自身，执行下一个对象
                    {
                        nextIdx++;
                        continue;
                    }

                    if (nextIdx >= cast.CastL.Count)
                    {
                        EventCastMgr.Instance.RemoveCastInfo(data);
                        return;
                    }
                    bool passSucc = false;
                    foreach (var type in _passTypeList)
                    {
                        if (cast.CastL[nextIdx].gameObject.GetComponent(type) != null)
                        {
                            passSucc = true;
                            break;
                        }
                    }

                    if (passSucc)
                    {
                        break;
                    }
                    nextIdx++;
                }
               
                // If the scan ran past the end, no entry qualified and the chain ends.
                if (nextIdx <= cast.CastL.Count - 1)
                {
                    RaycastResult nextCast = cast.CastL[nextIdx];
                    data.pointerCurrentRaycast = nextCast;
                    cast.CurrIdx = nextIdx;
                    if (nextCast.gameObject)
                    {
                        ExecuteEvents.Execute<T>(nextCast.gameObject, data, function);
                    }
                    else
                    {
                        EventCastMgr.Instance.RemoveCastInfo(data);
                    }
                }
                else
                {
                    EventCastMgr.Instance.RemoveCastInfo(data);
                }
            }
        }

        //执行监听事件集合（返回值是为了不让该事件继续传递）
        public bool PointerEventHandlerWrap(PointerEventHandler handler, GameObject go, PointerEventData eventData)
        {
            // Stays false when the handler throws, so an exception also stops forwarding.
            bool result = false;
            // Gives other code a way to tell that a click handler is running. The finally block
            // resets it even on an exception.
            TouchHelper.IsTouching = true;
            try
            {
                result = handler(go, eventData);
            }
            catch (System.Exception e)
            {
                Debug.LogError(e);
            }
            finally
            {
                TouchHelper.IsTouching = false;
            }
            return result;
        }
    }
}
