/*
 * Forwards begin-drag, drag and end-drag events to delegates, returning the delegate's result so
 * BaseTrigger decides whether the event passes to the object beneath.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace Shimmer.UI
{
    public class DragTrigger : BaseTrigger, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        public PointerEventHandler BeginDrag;
        public PointerEventHandler Drag;
        public PointerEventHandler EndDrag;

        /// <summary>
        /// When false, drags from secondary touches (pointer id above 0) are rejected, which ends
        /// the forwarding chain.
        /// </summary>
        public bool dealMultiTouch;

        public override bool BeginDragCb(PointerEventData eventData)
        {
            if (!dealMultiTouch && eventData.pointerId > 0)
            {//不处理多指点击
                return false;
            }
            // With no delegate set this returns false, so the event is not forwarded further.
            return this.BeginDrag != null && this.BeginDrag(this.gameObject, eventData);
        }

        public override bool DragCb(PointerEventData eventData)
        {
            if (!dealMultiTouch && eventData.pointerId > 0)
            {//不处理多指点击
                return false;
            }
            return this.Drag != null && this.Drag(gameObject, eventData);
        }

        public override bool EndDragCb(PointerEventData eventData)
        {
            if (!dealMultiTouch && eventData.pointerId > 0)
            {//不处理多指点击
                return false;
            }
            return this.EndDrag != null && this.EndDrag(gameObject, eventData);
        }


        public override void Clear()
        {
            BeginDrag = null;
            Drag = null;
            EndDrag = null;
        }
    }

}
