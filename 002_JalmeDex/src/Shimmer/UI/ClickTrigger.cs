/*
 * Handles click, down, up and two long-press modes on one object, feeding the BaseTrigger
 * forwarding through the bool each *Cb override returns. A down press starts coroutines that poll
 * _up. Pointer-up, Clear and loss of application focus set _up, which ends those coroutines on
 * their next check. Static callbacks are told about every accepted click, down and up on any
 * ClickTrigger.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Shimmer.UI
{
    /// <summary>
    /// 点击/按下/抬起/长按触发
    /// </summary>
    public class ClickTrigger : BaseTrigger, IPointerClickHandler, IPointerUpHandler, IPointerDownHandler
    {
        public delegate void ClickCallBack(GameObject obj);

        public PointerEventHandler Click;
        public PointerEventHandler Up;
        public PointerEventHandler Down;
        public LongPressHandler LongPress;
        public EventHandler LongPressUpdate;

        /// <summary>
        /// Long-press threshold in seconds, shared by the LongPress and LongPressUpdate modes.
        /// </summary>
        float _longPressTime = 1f;
        float _pressTotalTime = 0;

        /// <summary>
        /// A value of 0 turns the movement check off. When it is greater than 0, a click whose
        /// release lies farther than this many screen pixels from its press is rejected.
        /// </summary>
        public float moveDelta;
        /// <summary>
        /// Touch pointer ids above 0 are secondary fingers. The first finger has id 0 and mouse
        /// buttons have negative ids, so both get through when this is false.
        /// </summary>
        public bool dealMultiTouch;
        public bool disComAct = false;

        /// <summary>
        /// True while no press is active. The long-press coroutines poll it each time they resume.
        /// </summary>
        bool _up = true;
        public Vector3 targetScale = Vector3.zero;

        /// <summary>
        /// Static, so shared by every ClickTrigger. Errors are logged and not rethrown. Shutdown
        /// clears all three.
        /// </summary>
        public static ClickCallBack PointerClicked { get; set; }

        public static ClickCallBack PointerUp { get; set; }

        public static ClickCallBack PointerDown { get; set; }
        public Tween act = null;
        public bool isDown =false;
        private void OnDisable()
        {
            if (OnDisableAction != null)
            {
                OnDisableAction();
            }
        }

        public static void Shutdown()
        {
            PointerClicked = null;
            PointerUp = null;
            PointerDown = null;
        }

        public void SetLongPressTime(float time)
        {
            this._longPressTime = time;
        }

        public override bool PointerClickCb(PointerEventData eventData)
        {
            if (!dealMultiTouch && eventData.pointerId > 0)
            {//不处理多指点击
                return false;
            }
            // This fires even when the click is later rejected for moving too far or for having no
            // Click delegate.
            if (PointerClicked != null)
            {
                try
                {
                    PointerClicked(gameObject);
                }
                catch (Exception e)
                {
                    Debug.LogError(e);
                }
            }

            if (Click != null)
            {
                if (this.moveDelta > 0 && Vector3.Distance(eventData.pressPosition, eventData.position) > this.moveDelta)
                {
                    return false;
                }
                return this.PointerEventHandlerWrap(Click, gameObject, eventData);
            }
            return false;
        }

        public override bool PointerUpCb(PointerEventData eventData)
        {
            if (!dealMultiTouch && eventData.pointerId > 0)
            {//不处理多指点击
                return false;
            }
            if (LongPress != null)
            {
                // Setting the flag only tells the coroutines to stop; they notice on their next
                // step.
                _up = true;
            }
            if (LongPressUpdate != null)
            {
                _up = true;
            }
            if (PointerUp != null)
            {
                try
                {
                    PointerUp(gameObject);
                }
                catch (Exception e)
                {
                    Debug.LogError(e);
                }
            }
            return this.Up != null && this.Up(gameObject, eventData);
        }

        public override bool PointerDownCb(PointerEventData eventData)
        {
            if (!dealMultiTouch && eventData.pointerId > 0)
            {//不处理多指点击
                return false;
            }
            if (LongPress != null)
            {
                _up = false;
                // No handle is kept for this coroutine. Each press starts a new one, which ends
                // once it fires or sees _up.
                StartCoroutine(Grow(eventData));
            }
            if (LongPressUpdate != null)
            {
                _up = false;
                // StartCoroutine runs PressUpdate up to its first yield before returning. At that
                // point this field still holds the previous press's coroutine, which PressUpdate
                // stops.
                _longPressCor = StartCoroutine(PressUpdate());
            }
            if (PointerDown != null)
            {
                try
                {
                    PointerDown(gameObject);
                }
                catch (Exception e)
                {
                    Debug.LogError(e);
                }
            }

            return this.Down != null && this.Down(gameObject, eventData);
        }

        /// <summary>
        /// The static hooks and OnDisableAction are left in place.
        /// </summary>
        public override void Clear()
        {
            _up = true;
            Click = null;
            Up = null;
            Down = null;
            LongPressUpdate = null;
            LongPress = null;
        }

        /// <summary>
        /// Adds unscaled frame time until it reaches the threshold, then fires once. Example: with
        /// a 1 s threshold at 60 fps, LongPress fires after about 60 frames. A release before then
        /// resets the total and fires nothing.
        /// </summary>
        IEnumerator Grow(PointerEventData eventData)
        {
            while (true)
            {
                if (_up)
                {
                    _pressTotalTime = 0;
                    yield break;
                }

                _pressTotalTime += Time.unscaledDeltaTime;
                if (_pressTotalTime >= _longPressTime)
                {
                    LongPress(gameObject, eventData, _pressTotalTime);
                    _pressTotalTime = 0;
                    yield break;
                }

                yield return null;
            }
        }

        private Coroutine _longPressCor;
        IEnumerator PressUpdate()
        {
            if (_longPressCor != null)
            {
                StopCoroutine(_longPressCor);
            }
            float startTime = Time.unscaledTime;

            // Unscaled time is used, as in Grow, so that this still works while Time.timeScale is
            // 0.
            yield return new WaitForSecondsRealtime(_longPressTime);

            while (true)
            {
                if (_up)
                {
                    yield break;
                }
                // Passes the unscaled time elapsed since the press began.
                LongPressUpdate(gameObject, Time.unscaledTime - startTime);
                // Real-time wait. TouchHelper replaces an interval of 0 or less with 0.02 s.
                yield return new WaitForSecondsRealtime(longPressUpdateTime);

            }
        }

        public float longPressUpdateTime = 0;

        public System.Action OnDisableAction;
        
        /// <summary>
        /// A pointer-up may never arrive after focus is lost, so this ends any long press in
        /// progress.
        /// </summary>
        void OnApplicationFocus(bool isFocus)
        {
            if (!isFocus)
            {
                _up = true;
            }
        }
    }
}
