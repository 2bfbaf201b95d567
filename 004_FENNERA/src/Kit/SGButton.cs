/*
 * Builds a push button from an image view under a centered title label, both sized to the button's
 * bounds. Title, title color, background color and background image are stored per control state
 * in four dictionaries. The Set...ForState methods write an entry and apply it at once when it
 * matches the current state, and the State setter reapplies the stored entries whenever the state
 * changes. Font, alignment, title insets and auto-layout sizing all pass through to the label.
 */
using System.Collections.Generic;
using FENNERA.Kit.Event;

namespace FENNERA.Kit
{
    /// <summary>
    /// 按钮
    /// </summary>
    public class SGButton : SGControl<SGButton>
    {
        /// <summary>
        /// 标签
        /// </summary>
        protected SGLabel TitleLabel;

        /// <summary>
        /// 图片
        /// </summary>
        protected SGImageView ImageView;


        /// <summary>
        /// 状态属性/标题
        /// </summary>
        private Dictionary<SGControlState, string> titleSettingState = new Dictionary<SGControlState, string>();

        /// <summary>
        /// 状态属性/字体颜色
        /// </summary>
        private Dictionary<SGControlState, SGColor> colorSettingState = new Dictionary<SGControlState, SGColor>();

        /// <summary>
        /// 状态属性/背景色
        /// </summary>
        private Dictionary<SGControlState, SGColor> bgColorSettingState = new Dictionary<SGControlState, SGColor>();

        /// <summary>
        /// 状态属性/背景图片
        /// </summary>
        private Dictionary<SGControlState, SGImage> bgImageSettingState = new Dictionary<SGControlState, SGImage>();

        public SGButton(SGRect frame = default) : base(frame)
        {
            this.ImageView = new SGImageView(this.Bounds);
            // Interaction is disabled on both subviews, so touches are handled by the button
            // itself rather than by its image or label.
            this.ImageView.UserInteractionEnabled = false;
            this.AddSubView(this.ImageView);

            this.TitleLabel = new SGLabel(this.Bounds);
            this.TitleLabel.BackgroundColor = SGColor.Clear;
            this.TitleLabel.TextAlignment = SGTextAligment.Center;
            this.TitleLabel.UserInteractionEnabled = false;
            this.AddSubView(this.TitleLabel);


            // Defaults set a grey 220 background in Normal. Highlighted and Selected only change
            // the background to 180, so their title and text color stay whatever Normal left in
            // place.
            this.SetTitleForState("Button", SGControlState.Normal);
            this.SetTitleColorForState(SGColor.Black, SGControlState.Normal);
            this.SetBackgroundColorForState(SGColor.RGB(220, 220, 220), SGControlState.Normal);

            this.SetBackgroundColorForState(SGColor.RGB(180, 180, 180), SGControlState.Highlighted);
            this.SetBackgroundColorForState(SGColor.RGB(180, 180, 180), SGControlState.Selected);

            // The base state is first forced to Highlighted so the following Normal assignment
            // differs from it. Otherwise, if the base already held Normal, the overriding setter's
            // early return would skip applying the Normal title, colors and background.
            base.State = SGControlState.Highlighted;
            this.State = SGControlState.Normal;
        }

        protected override void FrameDidChange()
        {
            base.FrameDidChange();
            // Both subviews always fill the whole button, so a frame change resizes them to the
            // new bounds.
            this.ImageView.Frame = this.Bounds;
            this.TitleLabel.Frame = this.Bounds;
        }


        /// <summary>
        /// 按钮状态
        /// </summary>
        protected override SGControlState State
        {
            get => base.State;
            set
            {
                if (base.State == value)
                {
                    return;
                }
                base.State = value;
                // Only states with a stored entry change a property; a missing key leaves the
                // previous state's title, color, background or image showing. For example,
                // switching from Normal to Selected with the defaults changes only the background
                // color.
                if (this.titleSettingState.ContainsKey(value))
                {
                    this.TitleLabel.Text = this.titleSettingState[value];
                }

                if (this.colorSettingState.ContainsKey(value))
                {
                    this.TitleLabel.TextColor = this.colorSettingState[value];
                }

                if (this.bgColorSettingState.ContainsKey(value))
                {
                    this.BackgroundColor = this.bgColorSettingState[value];
                }

                if (this.bgImageSettingState.ContainsKey(value))
                {
                    this.ImageView.Image = this.bgImageSettingState[value];
                }
            }
        }

        protected override float GetAutoLayoutAdapteWidth()
        {
            // The auto-layout size is the title's fitted size; the background image plays no part
            // in it.
            return this.TitleLabel.GetAdapteWidth();
        }

        protected override float GetAutoLayoutAdapteHeight(float width)
        {
            return this.TitleLabel.GetAdapteHeight(width);
        }

        /// <summary>
        /// 字体
        /// </summary>
        public SGFont Font
        {
            get => this.TitleLabel.Font;
            set => this.TitleLabel.Font = value;
        }

        /// <summary>
        /// 字体对齐
        /// </summary>
        public SGTextAligment TextAlignment
        {
            get => this.TitleLabel.TextAlignment;
            set => this.TitleLabel.TextAlignment = value;
        }

        /// <summary>
        /// 文本间距
        /// </summary>
        public SGEdgeInsets TitleEdgeInsets
        {
            get => this.TitleLabel.TitleEdgeInsets;
            set => this.TitleLabel.TitleEdgeInsets = value;
        }

        /// <summary>
        /// 设置状态对应的标题
        /// </summary>
        /// <param name="title"></param>
        /// <param name="state"></param>
        public void SetTitleForState(string title, SGControlState state)
        {
            this.titleSettingState[state] = title;
            // Storing an entry for a state other than the current one has no visible effect until
            // State moves to that state.
            if (this.State == state)
            {
                this.TitleLabel.Text = title;
            }
        }

        /// <summary>
        /// 设置状态对应的字体颜色
        /// </summary>
        /// <param name="color"></param>
        /// <param name="state"></param>
        public void SetTitleColorForState(SGColor color, SGControlState state)
        {
            this.colorSettingState[state] = color;
            if (this.State == state)
            {
                this.TitleLabel.TextColor = color;
            }
        }

        /// <summary>
        /// 设置状态对应的背景色
        /// </summary>
        /// <param name="color"></param>
        /// <param name="state"></param>
        public void SetBackgroundColorForState(SGColor color, SGControlState state)
        {
            this.bgColorSettingState[state] = color;
            if (this.State == state)
            {
                this.BackgroundColor = color;
            }
        }

        /// <summary>
        /// 设置状态对应的背景图片 
        /// </summary>
        /// <param name="image"></param>
        /// <param name="state"></param>
        public void SetBackgroundImageForState(SGImage image, SGControlState state)
        {
            this.bgImageSettingState[state] = image;
            if (this.State == state)
            {
                this.ImageView.Image = image;
            }
        }
    }
}
