/*
 * Stacks short toast labels at the bottom centre of the view and removes each one when its timeout
 * fires. Once the last label is gone, it invokes the clear callback a single time and then forgets
 * it.
 */
using System;
using FENNERA.Kit;
using FENNERA.Kit.Layout;

namespace FENNERA.Kit
{
    internal class SGToastVC : SGViewController
    {
        private SGStatckView statckView;

        private Action onClearAction;

        private SGStatckView StatckView
        {
            get
            {
                if (statckView == null)
                {
                    statckView = new SGStatckView(SGRect.Zero);
                    statckView.Axis = StatckViewAxis.Vertical;
                    statckView.EdgeInsets = new SGEdgeInsets(60, 0, 60, 0);
                    statckView.Spacing = 20;
                    statckView.Alignment = StatckViewAlignment.Center;
                }
                return statckView;
            }
        }

        protected override SGView LoadView()
        {
            var res = base.LoadView();
            // The root view is built with user interaction turned off.
            res.UserInteractionEnabled = false;
            return res;
        }

        protected override void ViewDidLoad()
        {
            InitWithUserInterface();
            AutoLayoutSetting();
        }

        private void InitWithUserInterface()
        {
            View.AddSubView(StatckView);
        }

        private void AutoLayoutSetting()
        {
            statckView.MakeConstraints(make =>
            {
                // Pinned to the bottom and centred horizontally, at 80% of the view's width and at
                // most 80% of its height.
                make.Bottom.And.CenterX.Eq(View);
                make.Width.Eq(View).MultipliedBy(0.8f);
                make.Height.LessOrEq(View).MultipliedBy(0.8f);
            });
        }

        public void OnClearAction(Action onClearAction)
        {
            this.onClearAction = onClearAction;
        }

        public void ShowToastMessage(string message, int duration = 1000, ToastType type = ToastType.White)
        {
            SGLabel label = new SGLabel(SGRect.Zero);
            label.TextAlignment = SGTextAligment.Center;
            label.Text = message;
            label.NumberOfLine = 2;
            label.CornersRadius = 10;
            label.LineSpacing = 6;
            label.ClipsToBounds = true;
            label.Font = SGFont.System(26);
            label.TitleEdgeInsets = new SGEdgeInsets(10, 10, 10, 10);
            // ToastType.White gives black text on white; any other type gives white text on black.
            label.BackgroundColor = type == ToastType.White ? SGColor.White : SGColor.Black;
            label.TextColor = type == ToastType.White ? SGColor.Black : SGColor.White;
            StatckView.AddSubView(label);
            SGPlayTimer.SetTimeout(() => 
            {
                label.Destroy();
                // The check runs after the label is destroyed. The callback is then cleared, so a
                // later empty stack does not call it again unless OnClearAction sets a new one.
                if (statckView.SubViews.Length == 0)
                {
                    onClearAction?.Invoke();
                    onClearAction = null;
                }
            }, duration);
        }
    }
}
