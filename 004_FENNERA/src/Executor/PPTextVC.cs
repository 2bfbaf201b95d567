/*
 * Shows a dimmed overlay panel that fetches text from a URL and displays it under a title with a
 * close button. The label, button and text view are built lazily and laid out in ViewDidLoad.
 * ViewDidLoad then starts the download behind a loading indicator and reveals the text view with
 * either the body or an error message.
 */
using System;
using FENNERA.Kit;
using FENNERA.Kit.Event;
using UnityEngine;

namespace FENNERA.Executor
{
    public class PPTextVC : SGViewController
    {
        private SGLabel titleLabel;

        /// <summary>
        /// Created on first access. ViewDidLoad reads the titleLabel field directly only after this
        /// getter has run, so the field is set by then.
        /// </summary>
        private SGLabel TitleLabel
        {
            get
            {
                if (titleLabel == null)
                {
                    titleLabel = new SGLabel();
                    titleLabel.Text = title;
                    titleLabel.TextAlignment = SGTextAligment.Center;
                    titleLabel.Font = SGFont.BoldSystem(36);
                }
                return titleLabel;
            }
        }

        private SGButton exitButton;

        private SGButton ExitButton
        {
            get
            {
                if (exitButton == null)
                {
                    exitButton = new SGButton();
                    exitButton.Font = SGFont.System(40);
                    exitButton.SetTitleForState("X", SGControlState.Normal);
                    exitButton.SetTitleColorForState(SGColor.White, SGControlState.Normal);
                }
                return exitButton;
            }
        }

        private SGTextView textView;

        private SGTextView TextView
        {
            get
            {
                if (textView == null)
                {
                    textView = new SGTextView();
                    textView.Font = SGFont.System(30);
                    textView.TitleEdgeInsets = new SGEdgeInsets(10);
                    textView.LineSpacing = 6;
                    textView.Hidden = true;
                }
                return textView;
            }
        }


        private string title;
        private string url;

        /// <summary>
        /// Wiring the close callback here creates ExitButton before the view loads. onClose may be
        /// null.
        /// </summary>
        public PPTextVC(string title, string url, Action onClose)
        {
            this.title = title;
            this.url = url;
            ExitButton.RegisterControlEvent(SGControlEvent.TouchUpInside, view =>
            {
                onClose?.Invoke();
            });
        }

        protected override void ViewDidLoad() {
            View.BackgroundColor = SGColor.RGBA(0, 0, 0, 0.5f);
            var frame = View.Bounds;
            // The panel is a centered square, 90% of the shorter side. For example, bounds of
            // 1000x600 give a 540x540 panel at x 230, y 30.
            var width = (float)Math.Min(frame.Width, frame.Height)*0.9f;
            var height = (float)Math.Min(frame.Width, frame.Height)*0.9f;
            var x = (frame.Width - width) / 2;
            var y = (frame.Height - height) / 2;

            var view = new SGView(new SGRect(x, y, width, height));
            view.BackgroundColor = SGColor.RGB(0xDC, 0xDC, 0xDC);

            // Title and X button share an 80-unit top row, and the text view starts 10 below it
            // with height minus 100, leaving a 10-unit bottom margin. With the 540 panel, the text
            // view is 520 wide and 440 tall at y 90.
            TitleLabel.Frame = new SGRect(0, 0, width - 80, 80);
            ExitButton.Frame = new SGRect(titleLabel.Frame.MaxX, 0, 80, 80);
            TextView.Frame = new SGRect(10, titleLabel.Frame.MaxY + 10, width - 20, height - 80 - 20);

            View.AddSubView(view);
            view.AddSubView(TitleLabel);
            view.AddSubView(ExitButton);
            view.AddSubView(TextView);

            SGKitPop.StartLoading();
            SGHttp.Get_Promise(new SGHttpRequest<string>.Builder()
                        .Url(url)
                        .Build()
                    ).WhenComplete((res, err) =>
                    {
                        // StopLoading runs before either branch, so the indicator is removed on
                        // success and failure alike. The text view starts hidden and is shown once
                        // there is a body or error to display.
                        SGKitPop.StopLoading();
                        if (err != null)
                        {
                            textView.Hidden = false;
                            TextView.Text = "加载失败\n" + err;
                            return;
                        }
                        textView.Hidden = false;
                        TextView.Text = res;
                    }, true);
        }
    }
}
