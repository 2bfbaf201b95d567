/*
 * Shows a centred card with a bold title, a centred message of up to three lines and a row of
 * equal-width buttons, and reports the index of the tapped button to a callback. Each subview is
 * created lazily by its property. ViewDidLoad builds the hierarchy and then constrains the outer
 * stack to the view, and the constraint step relies on the stack already existing.
 */
using System;
using FENNERA.Kit;
using FENNERA.Kit.Layout;

namespace FENNERA.Kit
{
    internal class SGModalVC : SGViewController
    {

        private SGStatckView statckView;

        private SGLabel titleLabel;
        private SGLabel contentLabel;
        private SGStatckView buttonStackView;

        private string title;
        private string content;
        private string[] btns;
        /// <summary>
        /// Receives the zero-based index into btns of the tapped button. It is invoked without a
        /// null check, so it must be set.
        /// </summary>
        private Action<int> action;

        private SGStatckView StatckView
        {
            get
            {
                if (statckView == null)
                {
                    statckView = new SGStatckView(SGRect.Zero)
                    {
                        BackgroundColor = SGColor.Gray,
                        Axis = StatckViewAxis.Vertical,
                        Alignment = StatckViewAlignment.Fill,
                        Spacing = 2,
                        CornersRadius = 20,
                        ClipsToBounds = true
                    };
                }
                return statckView;
            }
        }

        /// <summary>
        /// title and content are copied into the labels on first access, so later changes to those
        /// fields are not shown.
        /// </summary>
        private SGLabel TitleLabel
        {
            get
            {
                if (titleLabel == null)
                {
                    titleLabel = new SGLabel(SGRect.Zero)
                    {
                        TextAlignment = SGTextAligment.Center,
                        Text = title,
                        Font = SGFont.BoldSystem(36),
                        TitleEdgeInsets = new SGEdgeInsets(20, 20, 20, 20)
                    };
                }
                return titleLabel;
            }
        }

        private SGLabel ContentLabel
        {
            get
            {
                if (contentLabel == null)
                {
                    contentLabel = new SGLabel(SGRect.Zero)
                    {
                        Text = content,
                        TextAlignment = SGTextAligment.Center,
                        NumberOfLine = 3,
                        Font = SGFont.System(30),
                        LineSpacing = 4,
                        TitleEdgeInsets = new SGEdgeInsets(30, 20, 30, 20)
                    };
                }
                return contentLabel;
            }
        }

        private SGStatckView ButtonStackView
        {
            get
            {
                if (buttonStackView == null)
                {
                    buttonStackView = new SGStatckView(SGRect.Zero)
                    {
                        Spacing = 2,
                        Axis = StatckViewAxis.Horizontal,
                        Dstribution = StatckViewDistribution.FillEqual,
                        Alignment = StatckViewAlignment.Fill
                    };
                }
                return buttonStackView;
            }
        }

        public SGModalVC(string title, string content, string[] btns, Action<int> action)
        {
            this.title = title;
            this.content = content;
            this.btns = btns;
            this.action = action;
        }

        protected override SGView LoadView()
        {
            return base.LoadView();
        }

        protected override void ViewDidLoad()
        {
            InitWithUserInterface();
            AutoLayoutSetting();
        }

        private void InitWithUserInterface()
        {
            // Reading StatckView here creates the stack. The following lines and AutoLayoutSetting
            // use the statckView field directly, so this call must come first.
            View.AddSubView(StatckView);
            statckView.AddSubView(TitleLabel);
            statckView.AddSubView(ContentLabel);
            statckView.AddSubView(ButtonStackView);
            // btns must not be null; an empty array leaves the button row empty.
            for (int i = 0; i < btns.Length; i++)
            {
                // j copies the loop index because the for variable is shared across iterations;
                // without the copy every button would report btns.Length. With btns {"Cancel",
                // "OK"}, tapping OK calls action(1).
                int j = i;
                string btn = btns[i];
                SGButton button = new SGButton(SGRect.Zero);
                button.Font = SGFont.System(30);
                button.TitleEdgeInsets = new SGEdgeInsets(20, 20, 20, 20);
                button.SetBackgroundColorForState(SGColor.White, Kit.Event.SGControlState.Normal);
                button.SetTitleForState(btn, Kit.Event.SGControlState.Normal);
                button.RegisterControlEvent(Kit.Event.SGControlEvent.TouchUpInside, (item) =>
                {
                    action(j);
                });
                ButtonStackView.AddSubView(button);
            }
        }

        private void AutoLayoutSetting()
        {
            // The card is centred on the view, at least 300 wide, and at most 80% of the view's
            // width and height. For a view 1000 wide, the card's width stays between 300 and 800.
            statckView.MakeConstraints(make =>
            {
                make.Center.Eq(View);
                make.Width.GreaterOrEq(300);
                make.Width.LessOrEq(View).MultipliedBy(0.8f);
                make.Height.LessOrEq(View).MultipliedBy(0.8f);
            });
        }
    }
}
