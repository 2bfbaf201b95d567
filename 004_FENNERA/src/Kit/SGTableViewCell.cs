/*
 * Defines table view cells: a base cell that carries a fixed reuse id and empty virtual hooks for
 * display, highlight and selection. There are two ready-made subclasses, one holding an SGLabel
 * and one holding an SGTextView. Each subclass stretches its content to the cell bounds whenever
 * the cell's size changes.
 */
namespace FENNERA.Kit
{
    public class SGTableViewCell : SGView
    {
        /// <summary>
        /// 重用id
        /// </summary>
        public readonly string ReuseId;

        /// <summary>
        /// True, so SGView runs LayoutIfNeeded for the cell on every graphic update.
        /// </summary>
        protected override bool HadLayoutSolver => true;

        /// <summary>
        /// Preserve keeps Unity's code stripping from removing members that can be reached through
        /// the Type passed to RegisterCell.
        /// </summary>
        [UnityEngine.Scripting.Preserve]
        public SGTableViewCell(string reuseId) : base(new SGRect())
        {
            ReuseId = reuseId;
        }

        /// <summary>
        /// Empty by default; subclasses override only the hooks they need.
        /// </summary>
        [UnityEngine.Scripting.Preserve]
        public virtual void WillDisplay() { }

        [UnityEngine.Scripting.Preserve]
        public virtual void OnCellDidHighlight() { }

        [UnityEngine.Scripting.Preserve]
        public virtual void OnCellUnDidHighlight() { }

        [UnityEngine.Scripting.Preserve]
        public virtual void OnCellDidSelect() { }
    }

    /// <summary>
    /// 自定义cell 长文本
    /// </summary>
    public class SGTableViewStoredTextCell : SGTableViewCell
    {
        public readonly SGLabel TitleLabel;

        [UnityEngine.Scripting.Preserve]
        public SGTableViewStoredTextCell(string reuseId) : base(reuseId)
        {
            // A clear label with 20 insets on each side and character wrapping.
            TitleLabel = new SGLabel();
            TitleLabel.BackgroundColor = SGColor.Clear;
            TitleLabel.TitleEdgeInsets = new SGEdgeInsets(20, 20, 20, 20);
            TitleLabel.LineBreakMode = SGLineBreakMode.CharWrapping;
            AddSubView(this.TitleLabel);
        }

        protected override void SizeDidChange()
        {
            // The base runs first, and then the label is resized to the new bounds.
            base.SizeDidChange();
            TitleLabel.Frame = this.Bounds;
        }
    }

    /// <summary>
    /// 自定义cell 大段文本
    /// </summary>
    public class SGTableViewBigTextCell : SGTableViewCell
    {
        public readonly SGTextView TextView;

        [UnityEngine.Scripting.Preserve]
        public SGTableViewBigTextCell(string reuseId) : base(reuseId)
        {
            TextView = new SGTextView();
            TextView.BackgroundColor = SGColor.Clear;
            // With interaction off, PointInside fails for the text view, so hit testing skips it
            // and its internal table, and touches fall through to the cell.
            TextView.UserInteractionEnabled = false;
            TextView.TitleEdgeInsets = new SGEdgeInsets(10, 10, 10, 10);
            TextView.LineBreakMode = SGLineBreakMode.CharWrapping;
            AddSubView(TextView);
        }

        protected override void SizeDidChange()
        {
            base.SizeDidChange();
            // Keeps the text view the same size as the cell on every resize.
            TextView.Frame = this.Bounds;

        }
    }
}
