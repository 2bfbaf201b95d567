/*
 * Makes a UI object act as a button that fires onClick on pointer release only when no drag
 * happened since the press, so a swipe starting on it does not count as a tap.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace JalmeDex
{
    public class UI_NoDragBtt : MonoBehaviour, IDragHandler, IEventSystemHandler, IPointerDownHandler, IPointerUpHandler
    {
        public UnityEvent onClick;

        /// <summary>
        /// Cleared on each press and set by any drag before release.
        /// </summary>
        private bool _hasDrag;

        void IDragHandler.OnDrag(PointerEventData eventData)
        {
            _hasDrag = true;
        }

        void IPointerDownHandler.OnPointerDown(PointerEventData eventData)
        {
            _hasDrag = false;
        }

        void IPointerUpHandler.OnPointerUp(PointerEventData eventData)
        {
            if (!_hasDrag)
            {
                onClick?.Invoke();
            }
        }

        private void Start()
        {
        }
    }
}
