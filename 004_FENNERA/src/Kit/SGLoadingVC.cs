/*
 * Shows a loading panel: a white, rounded, vertically stacked box centred in the controller's
 * View, holding a 100x100 image above an optional text label. The three subviews are built lazily
 * by their properties and put together once in ViewDidLoad. On each frame OnUpdate adds deltaTime
 * / 3 to the image's rotation, so the image spins for as long as the controller gets updates.
 * StartLoading sets the label text and shows the label only when that text is non-empty.
 */
using UnityEngine;

namespace FENNERA.Kit
{
    /// <summary>
    /// 加载动画 VC
    /// </summary>
    class SGLoadingVC : SGViewController
    {
        /// <summary>
        /// Backing fields for the lazily built properties below; other code goes through the
        /// properties so that each view is created before it is used.
        /// </summary>
        SGStatckView statckView;
        SGImageView imageView;
        SGLabel label;

        /// <summary>
        /// Built on first access: a vertical stack with 20 insets, 20 spacing and a corner radius
        /// of 20, with ClipsToBounds so the children are cropped to the rounded corners.
        /// </summary>
        SGStatckView StatckView
        {
            get
            {
                if (statckView == null)
                {
                    statckView = new SGStatckView();
                    statckView.BackgroundColor = SGColor.White;
                    statckView.Axis = StatckViewAxis.Vertical;
                    statckView.Alignment = StatckViewAlignment.Center;
                    statckView.EdgeInsets = new SGEdgeInsets(20, 20, 20, 20);
                    statckView.Spacing = 20;
                    statckView.CornersRadius = 20f;
                    statckView.ClipsToBounds = true;
                }
                return statckView;
            }
        }

        SGImageView ImageView
        {
            get
            {
                if (imageView == null)
                {
                    // The 100x100 starting frame matches the fixed-size constraint set in
                    // ViewDidLoad.
                    imageView = new SGImageView(new SGRect(0, 0, 100, 100));
                    imageView.Image = SGImage.FromBundle("fennera/loading_fennera");
                }
                return imageView;
            }
        }

        SGLabel Label
        {
            get
            {
                if (label == null)
                {
                    label = new SGLabel();
                    label.TextAlignment = SGTextAligment.Center;
                    label.Font = SGFont.System(26);
                    label.TextColor = SGColor.RGB(40, 40, 40);
                    label.NumberOfLine = 2;
                    // Starts hidden and stays hidden until StartLoading receives non-empty text.
                    label.Hidden = true;
                }
                return label;
            }
        }

        protected override void ViewDidLoad()
        {
            // The stack is attached to View before its constraint refers to View.
            this.View.AddSubView(StatckView);

            StatckView.AddSubView(ImageView);
            StatckView.AddSubView(Label);

            StatckView.MakeConstraints((make) =>
            {
                // 居中
                make.Center.Eq(this.View);
            });

            ImageView.MakeConstraints((make) =>
            {
                make.Width.Height.Eq(100);
            });

            Label.MakeConstraints((make) =>
            {
                // Caps the label width at 200; NumberOfLine 2 limits longer text to two lines.
                make.Width.LessOrEq(200);
            });
        }

        protected override void OnUpdate(int deltaTime)
        {
            // The rotation grows without bound; for example, a deltaTime of 30 adds 10 on each
            // frame.
            ImageView.Rotate += deltaTime / 3f;
        }

        public void StartLoading(string text)
        {
            // Null or "" hides the label, but the text is still assigned.
            Label.Hidden = string.IsNullOrEmpty(text);
            Label.Text = (text);
        }

        public void StopLoading()
        {

        }
    }
}
