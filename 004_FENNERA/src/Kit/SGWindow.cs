/*
 * Implements a root view that holds a stack of view controllers next to ordinary subviews. After
 * each push or pop, VcStackDidChange shows the views from the last Default-style controller up to
 * the top of the stack, placed at the bottom of the child list. The InsertSubView override shifts
 * every ordinary insert above those controller views. Registration with SGApplication turns the
 * window on and off.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FENNERA.Kit.Cassowary.Extensions;
using FENNERA.Kit.Layout;
using UnityEngine;

namespace FENNERA.Kit
{
    /// <summary>
    /// 窗口 v1.5.6 支持堆栈模式入栈
    /// 权重：
    /// 权重值高的在整个根组件的最上层
    /// </summary>
    public class SGWindow : SGView
    {
        class ViewControllerItem
        {
            public SGViewController ViewController;
            public SGPopViewControllerStyle Style;
        }

        int windowLevel = 0;
        /// <summary>
        /// The controller views currently shown, lowest first; their count is the offset used by
        /// InsertSubView.
        /// </summary>
        List<SGView> showVCView = new List<SGView>();
        List<ViewControllerItem> vcStack = new List<ViewControllerItem>();

        protected override bool HadLayoutSolver => true;

        public SGWindow() : base(SGScreen.Bounds) { }

        public SGWindow(SGRect frame) : base(frame) { }

        /// <summary>
        /// With a stack of [A Default, B Default, C other, D other], the scan collects D, C and B
        /// and stops at B. The old views are removed, and B, C, D become children 0 to 2.
        /// base.InsertSubView skips the offset override.
        /// </summary>
        void VcStackDidChange()
        {
            List<SGView> tempArray = new List<SGView>();
            for (int i = vcStack.Count - 1; i >= 0; i--)
            {
                var item = vcStack[i];

                tempArray.Insert(0, item.ViewController.View);
                if (item.Style == SGPopViewControllerStyle.Default)
                { // 默认栈
                    break;
                }
            }

            foreach (var view in showVCView)
            {
                view.RemoveFromSuperView();
            }

            for (int i = tempArray.Count - 1; i >= 0; i--)
            {
                var view = tempArray[i];
                base.InsertSubView(0, view);
            }

            showVCView = tempArray;
        }

        /// <summary>
        /// 层级级数
        /// </summary>
        public int WindowLevel
        {
            get
            {
                return windowLevel;
            }
            set
            {
                if (windowLevel == value)
                {
                    return;
                }

                windowLevel = value;
                // Re-registers only a window that is already registered, so changing the level
                // never activates a window.
                if (SGApplication.IsRegisterWindow(this))
                {
                    SGApplication.RegisterWindow(this);
                }
            }
        }

        /// <summary>
        /// VC 栈
        /// </summary>
        public SGViewController[] ViewControllers
        {
            get
            {
                return vcStack.ConvertAll((item) => item.ViewController).ToArray();
            }
        }

        /// <summary>
        /// 激活window
        /// </summary>
        public void MakeKeyAndVisible()
        {
            SGApplication.RegisterWindow(this);
        }

        /// <summary>
        /// 注销window
        /// </summary>
        public void ResignKeyWindow()
        {
            SGApplication.UnRegisterWindow(this);
        }

        public override void InsertSubView(int index, SGView subView)
        {
            // Offsets the index by the number of shown controller views: with 2 of them and 5
            // children, index 0 becomes 2 and index 10 is clamped to 5.
            var insertIndex = Math.Min(Math.Max(index, 0) + showVCView.Count, SubViews.Count());
            base.InsertSubView(insertIndex, subView);
        }

        public void PushViewController(SGViewController viewController, SGPopViewControllerStyle style = SGPopViewControllerStyle.Default)
        {
            // Pushing a controller that is already on the stack is ignored.
            if (vcStack.Find((item) => item.ViewController == viewController) != null)
            {
                return;
            }
            ViewControllerItem item = new ViewControllerItem()
            {
                ViewController = viewController,
                Style = style,
            };
            vcStack.Add(item);

            viewController.PushToWindow(this, SGPopViewControllerStyle.Default);

            this.VcStackDidChange();
        }

        public void PopToViewController(SGViewController toVC)
        {
            // An unknown target does nothing. Otherwise every controller above toVC is popped from
            // the top down, and toVC itself stays.
            if (vcStack.Find((item) => item.ViewController == toVC) == null)
            {
                return;
            }

            bool shouldChange = false;
            while (vcStack.Count > 0)
            {
                if (vcStack.LastItem().ViewController == toVC)
                {
                    break;
                }

                shouldChange = true;
                var tempVC = vcStack.Pop();
                tempVC.ViewController.PopFromWindow();
            }

            if (shouldChange)
            {
                this.VcStackDidChange();
            }
        }

        public void PopViewController(SGViewController vc = null)
        {
            if (vcStack.Count == 0)
            {
                return;
            }

            // With no argument only the top controller is popped. With a given controller, it and
            // everything above it are popped: popping B from [A, B, C] removes C, then B, leaving
            // [A].
            vc = vc ?? vcStack.LastItem().ViewController;

            if (vcStack.Find((item) => item.ViewController == vc) == null)
            {
                return;
            }
            bool shouldChange = false;
            while (vcStack.Count > 0)
            {
                vcStack.LastItem();

                shouldChange = true;
                var tempVC = vcStack.Pop();
                tempVC.ViewController.PopFromWindow();
                if (tempVC.ViewController == vc)
                {
                    break;
                }
            }

            if (shouldChange)
            {
                this.VcStackDidChange();
            }
        }

        public override void Destroy()
        {
            // The window is unregistered before its views and graphics are torn down.
            SGApplication.UnRegisterWindow(this);
            base.Destroy();
        }
    }
}
