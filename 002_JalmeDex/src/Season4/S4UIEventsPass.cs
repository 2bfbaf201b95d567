/*
 * Forwards pointer and drag events received by this UI object to the nearest AMapNode beneath it,
 * so map nodes behind an overlay still react. Each interface handler calls PassEvent with the
 * matching ExecuteEvents function. PassEvent raycasts all hits and skips the object that already
 * received the event. It delivers the event to the first hit that has an AMapNode on itself or an
 * ancestor.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Season4
{
    public class S4UIEventsPass : MonoBehaviour
    , IPointerDownHandler
    , IPointerClickHandler
    , IPointerUpHandler
    , IPointerEnterHandler
    , IPointerExitHandler
    , IBeginDragHandler
    , IEndDragHandler
    , IDragHandler
    {
        void IPointerDownHandler.OnPointerDown(PointerEventData eventData)
        {
            PassEvent(eventData, ExecuteEvents.pointerDownHandler);
        }

        void IPointerUpHandler.OnPointerUp(PointerEventData eventData)
        {
            PassEvent(eventData, ExecuteEvents.pointerUpHandler);
        }

        void IPointerClickHandler.OnPointerClick(PointerEventData eventData)
        {
            PassEvent(eventData, ExecuteEvents.pointerClickHandler);
        }

        void IPointerEnterHandler.OnPointerEnter(PointerEventData eventData)
        {
            PassEvent(eventData, ExecuteEvents.pointerEnterHandler);
        }

        void IPointerExitHandler.OnPointerExit(PointerEventData eventData)
        {
            PassEvent(eventData, ExecuteEvents.pointerExitHandler);
        }

        void IBeginDragHandler.OnBeginDrag(PointerEventData eventData)
        {
            PassEvent(eventData, ExecuteEvents.beginDragHandler);
        }

        void IEndDragHandler.OnEndDrag(PointerEventData eventData)
        {
            PassEvent(eventData, ExecuteEvents.endDragHandler);
        }

        void IDragHandler.OnDrag(PointerEventData eventData)
        {
            PassEvent(eventData, ExecuteEvents.dragHandler);
        }
        
        /// <summary>
        /// Reused between events to avoid allocating a new list for every pointer event.
        /// </summary>
        private List<RaycastResult> _results = new List<RaycastResult>();
        /// <summary>
        /// Re-entrancy guard. If forwarding leads back into PassEvent during Execute, the nested
        /// call returns at once instead of recursing.
        /// </summary>
        private bool _hasPassEvent = false;
        private void PassEvent<T>(PointerEventData data, ExecuteEvents.EventFunction<T> function)
            where T : IEventSystemHandler
        {
            if (_hasPassEvent)
            {
                return;
            }

            _hasPassEvent = true;
            try
            {
                _results.Clear();
                // The event system returns hits sorted front to back, so the loop finds the
                // closest node first.
                EventSystem.current.RaycastAll(data, _results);
                var currentObj = data.pointerCurrentRaycast.gameObject;
                for (var i = 0; i < _results.Count; i++)
                {
                    // Skips the current raycast target, which has already received this event
                    // directly.
                    if (currentObj != _results[i].gameObject)
                    {
                        var node = _results[i].gameObject.GetComponentInParent<AMapNode>();
                        if (node != null)
                        {
                            ExecuteEvents.Execute(node.gameObject, data, function);
                            // Only the first matching node receives the event.
                            break;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // The exception is logged and swallowed, so the flag reset below still runs.
                // Otherwise one failure would leave _hasPassEvent true and block all later
                // forwarding.
                Debug.LogException(e);
            }
            _hasPassEvent = false;
        }
    }
}
