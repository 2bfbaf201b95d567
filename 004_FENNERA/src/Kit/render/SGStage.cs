/*
 * Root of the render tree and its input bridge. SGStage builds a top-most screen-space overlay
 * canvas and registers its tree walk with SGNodeMonitor to run on each update. The canvas's
 * logical size keeps a 1920×1080 base (1080×1920 in portrait) on the limiting axis and stretches
 * the other axis to the screen's aspect. SGStageEvent sits on the same object and turns raycast
 * filter queries into touch start, move and end calls, in stage coordinates with y measured down
 * from the top.
 */
using System;
using FENNERA.Kit;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace FENNERA.Kit.render
{
    /// <summary>
    /// Stage 事件监听
    /// </summary>
    internal class SGStageEvent : MonoBehaviour, ICanvasRaycastFilter, IPointerExitHandler
    {

        internal interface Listener
        {
            bool OnTouchStart(SGPoint point);
            bool OnTouchMove(SGPoint point);
            bool OnTouchEnd(SGPoint point);
        }

        internal float scaleRatio = 1f;

        internal float ScreentHeight = 0f;

        // 是否点击处于触摸状态，触摸中是否响应事件
        private bool isTouching = false;

        // 侦听者
        internal Listener listener;

        // 最新的 触摸点
        private SGPoint lastPoint = SGPoint.Zero;

        /// <summary>
        /// The GraphicRaycaster asks this filter about the stage's clear Image, and the answer
        /// decides whether the stage captures the pointer. A press starts a touch only if the
        /// listener accepts it. While a touch is active, every query reports a move, or the end on
        /// release, and returns true. Points are divided by scaleRatio and y is flipped: with ratio
        /// 0.5 and ScreentHeight 1920, screen point (100, 300) becomes (200, 1320).
        /// </summary>
        public bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera)
        {
            if (!isTouching && Input.GetMouseButtonDown(0))
            {
                Vector3 point = sp / this.scaleRatio;
                lastPoint = new SGPoint(point.x, ScreentHeight - point.y);
                isTouching = listener != null && listener.OnTouchStart(lastPoint);
                return isTouching;
            }
            
            if (isTouching && Input.GetMouseButtonUp(0))
            {
                isTouching = false;
                Vector3 point = sp / this.scaleRatio;
                lastPoint = new SGPoint(point.x, ScreentHeight - point.y);
                listener.OnTouchEnd(lastPoint);
                // 结束事件运行点在点击区域外
                return true;
            }

            if (isTouching)
            {
                Vector3 point = sp / this.scaleRatio;
                lastPoint = new SGPoint(point.x, ScreentHeight - point.y);
                listener.OnTouchMove(lastPoint);
                return true;
            }
            
            return isTouching;
        }

        /// <summary>
        /// Ends an accepted touch when the pointer leaves the stage.
        /// </summary>
        public void OnPointerExit(PointerEventData eventData)
        {
            if (isTouching && listener != null)
            {
                Vector2 point = eventData.position / scaleRatio;
                lastPoint = new SGPoint(point.x, ScreentHeight - point.y);
                listener.OnTouchEnd(lastPoint);
            }
            isTouching = false;
        }
    }

    internal class SGStage : SGNode
    {
        internal SGStage() : base("SGStage")
        {
            float babWidth = Screen.width > ((float) Screen.height) ? 1920f : 1080f;
            float babHeight = Screen.width > ((float) Screen.height) ? 1080f : 1920f;
            // On a landscape 2340×1080 screen, ratioW = 1.21875, ratioH = 1 and ratio = 1, so the
            // stage is 2340×1080; each axis ends up as screen size divided by ratio.
            float ratioW = Screen.width / babWidth;
            float ratioH = Screen.height / babHeight;
            float ratio = Mathf.Min(ratioW, ratioH);
            babWidth = babWidth / ratio * ratioW;
            babHeight = babHeight / ratio * ratioH;

            this.stageEvent = gameObject.AddComponent<SGStageEvent>();
            Canvas canvas = gameObject.AddComponent<Canvas>();
            canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            // 32767 is the highest 16-bit sorting order, which puts this canvas above overlay
            // canvases with lower orders.
            canvas.sortingOrder = Int16.MaxValue;

            CanvasScaler canvasScaler = gameObject.AddComponent<CanvasScaler>();
            canvasScaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
            canvasScaler.screenMatchMode = CanvasScaler.ScreenMatchMode.Expand;
            // With Expand matching, the canvas scale is the smaller of the two screen-to-reference
            // ratios, and both equal ratio here, so scaleRatio converts screen pixels to stage
            // units.
            canvasScaler.referenceResolution = new Vector2(babWidth, babHeight);

            // 点击事件
            gameObject.AddComponent<GraphicRaycaster>();
            
            // add graphic raycast invoker
            gameObject.AddComponent<Image>().color = Color.clear;

            transform.anchorMin = new Vector2(0.5f, 0.5f);
            transform.anchorMax = new Vector2(0.5f, 0.5f);

            transform.localPosition = new Vector3(0, 0);

            // Uses base.Size because this class's own Size setter ignores assignments.
            base.Size = new SGSize(babWidth, babHeight);
            
            this.stageEvent.ScreentHeight = babHeight;
            this.stageEvent.scaleRatio = ratio;
            
            SGNodeMonitor.RegisterUpdateAction(PrepareTodraw);

            this.stageActive = base.IsActive;
        }

        private SGStageEvent stageEvent;

        internal SGStageEvent.Listener listener
        {
            set
            {
                stageEvent.listener = value;
            }
        }

        private bool stageActive;
        public override bool IsActive
        {
            get
            {
                return stageActive;
            }

            set
            {
                if (stageActive == value)
                {
                    return;
                }

                stageActive = value;
                // The flag changes at once, so the getter and PrepareTodraw see it immediately.
                // SetActive goes through SGThread.EnqueueMain and reads stageActive when it runs,
                // so the latest value is applied.
                SGThread.EnqueueMain(() =>
                {
                    gameObject.SetActive(stageActive);
                });
            }
        }

        override protected void PrepareTodraw(int deltaTime)
        {
            if (!IsActive)
            {
                return;
            }
            
            long time = SGTools.GetTimeMilliseconds();
            
            base.PrepareTodraw(deltaTime);
            
            time = SGTools.GetTimeMilliseconds() - time;
            // Tree walks slower than 16 ms, roughly one frame at 60 fps, are logged.
            if (time > 16)
            {
                SGLog.Info("Stage", "update time:" + time.ToString());
            }
        } 

        /// <summary>
        /// The constructor fixes the stage geometry; these setters ignore assignments, while the
        /// getters still come from SGNode.
        /// </summary>
        public override SGPoint Anchor { set { } }
		public override SGSize Size { set { } }
		public override float Rotate { set { } }
		public override float ScaleX { set { } }
		public override float ScaleY { set { } }
    }
}
