/*
 * Base controller that creates its root view on first access to View and wires the view's update
 * and lifecycle callbacks to overridable methods. It remembers the window it was pushed to through
 * a WeakReference, without owning it. Touch events arriving through SGResponder are routed to
 * protected virtual handlers. By default these pass the events up to the view's superview, with
 * the point converted into that superview's coordinates.
 */
using System;
using FENNERA.Kit.Event;

namespace FENNERA.Kit
{
    public class SGViewController: SGResponder
    {
        public SGViewController()
        {
        }

        private WeakReference<SGWindow> windowWeakReference;
        private SGView view;

        protected virtual SGView LoadView()
        {
            // The view receives the controller as its next responder and the lifecycle methods as
            // callbacks. Subclasses that override LoadView keep that wiring by returning
            // base.LoadView().
            return new SGViewControllerView(SGScreen.Bounds, new SGViewControllerView.DelegateItem()
            {
                nextResponder = () =>
                {
                    return this;
                },
                onUpdate = OnUpdate,
                viewDidLoad = ViewDidLoad,
                viewWillAppear = ViewWillAppear,
                viewWillDisAppear = ViewWillDisAppear
            });
        }

        protected virtual void OnUpdate(int deltaTime)
        {
        }

        protected virtual void ViewDidLoad()
        {
        }

        protected virtual void ViewWillAppear()
        {
        }

        protected virtual void ViewWillDisAppear()
        {
        }

        public SGView View
        {
            get
            {
                // LoadView runs only on first access, so a controller whose View is never read has
                // no view.
                if (view == null)
                {
                    view = LoadView();
                }
                return view;
            }
        }

        public SGWindow Window
        {
            get
            {
                SGWindow window = null;
                if (windowWeakReference != null)
                {
                    windowWeakReference.TryGetTarget(out window);
                }
                return window;
            }
        }

        public void PushToWindow(SGWindow window, SGPopViewControllerStyle style = SGPopViewControllerStyle.Default)
        {
            if (window == null)
            {
                return;
            }
            // Pushing to the window already recorded is ignored. The reference is stored before
            // PushViewController, so Window is already set during the push.
            if (Window == window)
            {
                return;
            }
            windowWeakReference = new WeakReference<SGWindow>(window);
            window.PushViewController(this, style);
        }

        public void PopFromWindow()
        {
            var window = Window;
            if (window == null)
            {
                return;
            }
            // The reference is cleared before popping, so Window already reads null while
            // PopViewController runs.
            windowWeakReference = null;
            window.PopViewController(this);
        }

        #region EventHandling

        public virtual SGResponder NextResponder
        {
            get
            {
                // Reads the view field directly, so it requires the view to be loaded.
                return view.SuperView;
            }
        }

        protected virtual void TouchesBegan(SGPoint point, SGPoint localPoint)
        {
            var next = NextResponder;
            if (next == null)
            {
                return;
            }
            SGPoint selectedLocal = view.SwitchPointToSupView(view.SuperView, localPoint, true);
            next.TouchesBegan(point, selectedLocal);
        }

        protected virtual void TouchesMoved(SGPoint point, SGPoint localPoint)
        {
            var next = NextResponder;
            if (next == null)
            {
                return;
            }
            SGPoint selectedLocal = view.SwitchPointToSupView(view.SuperView, localPoint, true);
            next.TouchesMoved(point, selectedLocal);
        }

        protected virtual void TouchesEnded(SGPoint point, SGPoint localPoint)
        {
            var next = NextResponder;
            if (next == null)
            {
                return;
            }
            SGPoint selectedLocal = view.SwitchPointToSupView(view.SuperView, localPoint, true);
            next.TouchesEnded(point, selectedLocal);
        }

        #endregion

        /// <summary>
        /// SGResponder calls land here and go to the protected virtual handlers, which are the
        /// methods subclasses such as SGSearchVC override.
        /// </summary>
        void SGResponder.TouchesBegan(SGPoint point, SGPoint localPoint)
        {
            TouchesBegan(point, localPoint);
        }

        void SGResponder.TouchesMoved(SGPoint point, SGPoint localPoint)
        {
            TouchesMoved(point, localPoint);
        }

        void SGResponder.TouchesEnded(SGPoint point, SGPoint localPoint)
        {
            TouchesEnded(point, localPoint);
        }

        /// <summary>
        /// Pops first, then destroys the view only if it was ever created, so Destroy never forces
        /// a view to load.
        /// </summary>
        public virtual void Destroy()
        {
            PopFromWindow();
            if (view == null)
            {
                return;
            }
            view.Destroy();
        }
    }
}
