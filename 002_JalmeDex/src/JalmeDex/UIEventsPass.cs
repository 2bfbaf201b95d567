/*
 * Forwards pointer and drag events that hit this object to whatever lies beneath it. Each handler
 * calls PassEvent with the matching ExecuteEvents function. PassEvent raycasts all UI at the
 * pointer and runs the event on the first other hit object whose hierarchy handles it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

namespace JalmeDex
{
    public class UIEventsPass : MonoBehaviour, IPointerDownHandler, IPointerClickHandler
        , IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler, IBeginDragHandler, IEndDragHandler, IDragHandler
    {
        private List<RaycastResult> _results = new List<RaycastResult>();
		private bool _hasPassEvent;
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

		private void PassEvent<T>(PointerEventData data, ExecuteEvents.EventFunction<T> function)
			where T : IEventSystemHandler
		{
			try
            {
				// The flag blocks re-entry: if forwarding makes this component receive an event
				// again before the first pass returns, the nested call does nothing. It is cleared
				// after the inner catch, so an exception does not leave it set.
				if (_hasPassEvent)
				{
					return;
				}

				_hasPassEvent = true;

				try
				{
					_results.Clear();
					EventSystem.current.RaycastAll(data, _results);
					GameObject current = data.pointerCurrentRaycast.gameObject;
					// The object at pointerCurrentRaycast is skipped, and the loop stops at the
					// first hit where ExecuteHierarchy finds a handler, so at most one object
					// below receives each event.
					for (int index = 0; index < _results.Count; index++)
					{
						if (current != _results[index].gameObject)
						{
							if (ExecuteEvents.ExecuteHierarchy(_results[index].gameObject, data, function))
							{
								break;
							}
						}
					}
				}
				catch (Exception e)
				{
					Debug.LogException(e);
				}
				_hasPassEvent = false;
            }
			catch
            {

            }
			

		}
	}
}
