/*
 * Keeps the UI windows on one SGStage and routes the stage's touches to them. windowList stays
 * sorted by ascending WindowLevel, and each window's Graphic is added to the stage at the same
 * index. The stage is active only while shown and while some window has a level of zero or more. A
 * touch start hit-tests the windows from the top down, and the view it finds gets the move and end
 * events of that touch.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FENNERA.Kit.Event;
using FENNERA.Kit.render;
using UnityEngine.Scripting;

namespace FENNERA.Kit
{
    internal class SGApplication : SGSingleton<SGApplication>, SGStageEvent.Listener
    {
        private SGStage stage = new SGStage();
        private List<SGWindow> windowList = new List<SGWindow>();
        private bool _isShow = true;
        private SGPoint lastPoint = SGPoint.Zero;
        /// <summary>
        /// The view that accepted the current touch start; it is null between touches.
        /// </summary>
        private SGView responder = null;

        [Preserve]
        protected override void Init()
        {
            // Makes this object the receiver of the stage's touch callbacks.
            stage.listener = this;
        }

        private void registerWindow(SGWindow window)
        {
            // Removing first lets a re-registered window move to the slot for its current level
            // instead of appearing twice.
            this.unRegisterWindow(window);

            // A window with a negative level never activates the stage on its own.
            this.stage.IsActive = this.IsShow && (this.stage.IsActive || window.WindowLevel >= 0);

            // Inserts before the first strictly higher level, so equal levels keep registration
            // order: levels 0, 1, 3 plus a new 1 give 0, 1, new 1, 3.
            for (int i = 0; i < windowList.Count; i++)
            {
                if (this.windowList[i].WindowLevel > window.WindowLevel)
                {
                    this.stage.AddChildAt(window.Graphic, i);
                    windowList.Insert(i, window);
                    return;
                }
            }

            this.stage.AddChildAt(window.Graphic, windowList.Count);
            this.windowList.Insert(this.windowList.Count, window);
        }

        private void unRegisterWindow(SGWindow window)
        {
            if (!windowList.Contains(window))
                return;

            this.windowList.Remove(window);
            this.stage.RemoveChild(window.Graphic);
            this.stage.IsActive = this.IsShow && this.windowList.Count(item => item.WindowLevel >= 0) > 0;
        }

        private bool IsShow
        {
            get { return _isShow; }
            set
            {
                // An unchanged value skips the recount.
                if (_isShow == value)
                    return;

                _isShow = value;

                this.stage.IsActive = _isShow && this.windowList.Count(item => item.WindowLevel >= 0) > 0;
            }
        }

        bool SGStageEvent.Listener.OnTouchStart(SGPoint point)
        {
            // A miss also sets the responder to null, so moves and ends return false until a touch
            // start hits a view.
            this.responder = this.HitTextHandle(point);

            if (this.responder == null)
                return false;

            this.lastPoint = point;
            // Passes the stage point together with the same point converted into the responder's
            // own coordinates.
            this.responder.TouchesBegan(point, this.responder.SwitchPointFromSupView(null, point, true));
            return true;
        }

        bool SGStageEvent.Listener.OnTouchMove(SGPoint point)
        {
            if (this.responder == null)
                return false;

            // Repeated identical points are not forwarded.
            if (!this.lastPoint.IsEqual(point))
            {
                this.responder.TouchesMoved(point, this.responder.SwitchPointFromSupView(null, point, true));
                this.lastPoint = point;
            }

            return true;
        }

        bool SGStageEvent.Listener.OnTouchEnd(SGPoint point)
        {
            if (this.responder == null)
                return false;

            this.responder.TouchesEnded(point, this.responder.SwitchPointFromSupView(null, point, true));

            // Cleared so the next touch must hit-test again.
            this.responder = null;

            return true;
        }

        private SGView HitTextHandle(SGPoint point)
        {
            // Walks from the end of the list, where the highest level sits, so the topmost window
            // that reports a hit wins.
            for (int i = this.windowList.Count - 1; i >= 0; i--)
            {
                SGWindow window = this.windowList[i];
                var winPoint = window.SwitchPointFromSupView(null, point, true);
                var r = window.HitText(point, winPoint);
                if (r != null)
                    return r;
            }

            return null;
        }

        public static SGSize Size => Instance.stage.Size;

        public static bool IsRegisterWindow(SGWindow window)
        {
            return Instance.windowList.Contains(window);
        }

        /// 注册视窗
        public static void RegisterWindow(SGWindow window)
        {
            Instance.registerWindow(window);
        }

        /// 解除视窗注册
        public static void UnRegisterWindow(SGWindow window)
        {
            Instance.unRegisterWindow(window);
        }

        /// 可能可接受输入的节点
        public static SGResponder HitText(SGPoint point)
        {
            return Instance.HitTextHandle(point);
        }

        public static void RequestStartNextFrame(Action action)
        {
            SGNodeMonitor.RequestStartNextFrame(action);
        }

        public static void RequestEndNextFrame(Action action)
        {
            SGNodeMonitor.RequestEndNextFrame(action);
        }

        public static void ShowKitWindow()
        {
            Instance.IsShow = true;
        }

        /// <summary>
        /// Hiding deactivates the stage but keeps every window registered, so ShowKitWindow brings
        /// them back.
        /// </summary>
        public static void HideKitWindow()
        {
            Instance.IsShow = false;
        }
    }
}
