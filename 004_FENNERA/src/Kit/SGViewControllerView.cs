/*
 * Turns the per-frame updates of the view that hosts a view controller into lifecycle callbacks
 * supplied through DelegateItem. The first update calls viewDidLoad, every update calls onUpdate,
 * and viewWillAppear fires whenever the view is not marked as appeared. Each update also schedules
 * a start-of-frame reset and an end-of-frame check; if a frame passes with no update,
 * viewWillDisAppear fires. Touches are forwarded unchanged to the responder supplied by the
 * delegate.
 */
using System;
using UnityEngine;

namespace FENNERA.Kit
{
    /// <summary>
    /// 专门用于承载 viewController.View
    /// </summary>
    class SGViewControllerView : SGView
    {
        /// <summary>
        /// Set on every update and cleared at the start of the next frame; if it is still false
        /// when that frame ends, the view is treated as having disappeared.
        /// </summary>
        bool isUpdate;
        /// <summary>
        /// True from viewWillAppear until viewWillDisAppear.
        /// </summary>
        bool isAppear;
        /// <summary>
        /// Makes sure viewDidLoad runs only once.
        /// </summary>
        bool isDidLoad;

        /// <summary>
        /// Its callbacks are invoked without null checks, so each one must be assigned.
        /// </summary>
        DelegateItem delegateItem;

        protected override bool HadLayoutSolver => true;

        internal SGViewControllerView(SGRect frame, DelegateItem delegateItem) : base(frame)
        {
            this.delegateItem = delegateItem;
        }

        void StartNextFrameAction()
        {
            isUpdate = false;
        }

        /// <summary>
        /// Runs at the end of the next frame; no update in that frame means the view has
        /// disappeared.
        /// </summary>
        void EndNextFrameAction()
        {
            if (isUpdate)
            {
                return;
            }
            ViewWillDisAppear();
        }

        protected void ViewWillAppear()
        {
            isAppear = true;
            delegateItem.viewWillAppear();
        }

        protected void ViewWillDisAppear()
        {
            isAppear = false;
            delegateItem.viewWillDisAppear();
        }

        protected override void OnUpdate(int deltaTime)
        {
            base.OnUpdate(deltaTime);

            // The order within a frame is viewDidLoad (first frame only), then onUpdate, then
            // viewWillAppear.
            if (!isDidLoad)
            {
                isDidLoad = true;
                delegateItem.viewDidLoad();
            }

            delegateItem.onUpdate(deltaTime);
            if (!isAppear)
            {
                ViewWillAppear();
            }

            isUpdate = true;
            // Trace: frame N updates and schedules; frame N+1 resets the flag, updates again, and
            // its end check passes. If frame N+1 has no update, its end check fires
            // viewWillDisAppear, and the next update after that fires viewWillAppear again.
            SGApplication.RequestStartNextFrame(StartNextFrameAction);
            SGApplication.RequestEndNextFrame(EndNextFrameAction);
        }

        public override Event.SGResponder NextResponder
        {
            get
            {
                return delegateItem.nextResponder();
            }
        }

        public override void TouchesBegan(SGPoint point, SGPoint localPoint)
        {
            // The local point is passed on without conversion, unlike the SGView base class.
            NextResponder.TouchesBegan(point, localPoint);
        }

        public override void TouchesMoved(SGPoint point, SGPoint localPoint)
        {
            NextResponder.TouchesMoved(point, localPoint);
        }

        public override void TouchesEnded(SGPoint point, SGPoint localPoint)
        {
            NextResponder.TouchesEnded(point, localPoint);
        }

        internal class DelegateItem
        {
            public Func<Event.SGResponder> nextResponder;
            public Action<int> onUpdate;
            public Action viewDidLoad;
            public Action viewWillAppear;
            public Action viewWillDisAppear;
        }
    }
}
