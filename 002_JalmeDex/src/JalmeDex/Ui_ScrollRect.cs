/*
 * A ScrollRect that reports mouse wheel movement and two-finger pinch changes through _onScroll.
 * It ignores drag events while more than one finger touches, so a pinch does not also pan the
 * content.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace JalmeDex
{
    public class Ui_ScrollRect : ScrollRect
    {
        /// <summary>
        /// When this is false, the wheel only raises _onScroll and does not move the content.
        /// </summary>
        public bool UseBaseScroll;
        /// <summary>
        /// The minimum per-frame change in finger distance, in pixels, that counts as a pinch.
        /// </summary>
        private const float _activeTouchLen = 6f;
        
        public event Action<float> _onScroll;
        
        public override void OnScroll(PointerEventData data)
        {
            if (_onScroll != null)
            {
                _onScroll(data.scrollDelta.y);
            }

            if (UseBaseScroll)
            {
                base.OnScroll(data);
            }
        }

        public override void OnBeginDrag(PointerEventData eventData)
        {
            if (Input.touchCount > 1)
            {
                return;
            }
            base.OnBeginDrag(eventData);
        }

        public override void OnEndDrag(PointerEventData eventData)
        {
            if (Input.touchCount > 1)
            {
                return;
            }
            base.OnEndDrag(eventData);
        }

        public override void OnDrag(PointerEventData eventData)
        {
            if (Input.touchCount > 1)
            {
                return;
            }
            base.OnDrag(eventData);
        }

        protected void Update()
        {
            if (Input.touchCount < 2)
            {
                return;
            }
            // Compares the distance between the fingers now with their distance one frame earlier,
            // found by subtracting deltaPosition. For example, 200 growing to 210 reports +10,
            // while a change of 4 is ignored.
            var point1 = Input.GetTouch(0).position - Input.GetTouch(1).position;
            var point0 = (Input.GetTouch(0).position - Input.GetTouch(0).deltaPosition) - (Input.GetTouch(1).position - Input.GetTouch(1).deltaPosition);
            float scroll =  point1.magnitude - point0.magnitude;
            if(CommonCode.Ex.abs(scroll) < _activeTouchLen)
                return;
            if (_onScroll != null)
            {
                _onScroll(scroll);
            }
        }
    }
}
