/*
 * Forwards pointer down and pointer up on this UI element to two inspector-set UnityEvents, so
 * press and release can trigger separate actions.
 */
using CommonCode;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Season7
{
    public class S7PressBtt : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
    {
        public UnityEngine.Events.UnityEvent onPressDown;
        public UnityEngine.Events.UnityEvent onPressUp;

        void IPointerDownHandler.OnPointerDown(PointerEventData eventData)
        {
            onPressDown?.Invoke();
        }

        void IPointerUpHandler.OnPointerUp(PointerEventData eventData)
        {
            onPressUp?.Invoke();
        }
    }
}
