/*
 * Turns an SGLabel into multi-line text rendered by an internal table view, one section per
 * laid-out line. DrawRect sets the table frame from the bounds minus TitleEdgeInsets, splits Text
 * into lines with Font.JudgeTextContent at that width, stores the lines, and reloads the table.
 * Each section has one row, a StoredTextCell that receives the line's text and character sizes
 * along with this view's style. The nested delegate takes each row height from the line's measured
 * size and adds LineSpacing as a footer between lines.
 */
using System;
using System.Collections.Generic;
using FENNERA.Kit.render;

namespace FENNERA.Kit
{
    /// <summary>
    /// 文本试图
    /// </summary>
    public class SGTextView : SGLabel, SGTableViewDataSource
    {
        SGTableView tableView;

        /// <summary>
        /// Null until the first DrawRect, so the table reports 0 sections until then.
        /// </summary>
        List<SGTextLineItem> dataSource;

        /// <summary>
        /// Zero, because this view's own TitleEdgeInsets are already applied to the table frame.
        /// </summary>
        SGEdgeInsets labelEdgeInsets = SGEdgeInsets.Zero;

        public SGTextView(SGRect frame = default(SGRect)) : base(frame)
        {
            this.NumberOfLine = 0;

            tableView = new SGTableView();
            tableView.RegisterCell("StoredTextCell", typeof(SGTableViewStoredTextCell));
            // The delegate holds only a weak reference back to this view.
            tableView.Delegate = new TableViewDelegate(this);
            tableView.DataSource = this;
            this.AddSubView(tableView);
        }

        void TableViewSetFrame()
        {
            var frame = this.Bounds;
            var edgeInsets = TitleEdgeInsets;
            // For bounds of 300x200 with 10 insets on each side, the table frame is (10, 10, 280,
            // 180).
            float width = frame.Width - edgeInsets.Left - edgeInsets.Right;
            var height = this.Bounds.Height - edgeInsets.Top - edgeInsets.Bottom;

            tableView.Frame = new SGRect(edgeInsets.Left, edgeInsets.Top, width, height);
        }

        protected override void SizeDidChange()
        {
            base.SizeDidChange();
            TableViewSetFrame();
        }

        protected override void DrawRect(Func<SGGraphicAction> action, SGRect rect)
        {
            // The frame is recomputed first so that the line split uses the current bounds and
            // insets.
            TableViewSetFrame();

            // Only Item1 of the result, the list of lines, is used.
            var model = Font.JudgeTextContent(this.LineBreakMode, Text, GetCharSizes, tableView.Frame.Width, 100000, 0, NumberOfLine);

            var newText = model.Item1;
            this.dataSource = newText;
            tableView.ReloadData();
        }


        int SGTableViewDataSource.NumberOfSectionsInTableView(SGTableView tableView)
        {
            return dataSource?.Count ?? 0;
        }

        int SGTableViewDataSource.numberOfRowsInSection(SGTableView tableView, int section)
        {
            // One row per section, so indexPath.Section is the line index.
            return 1;
        }

        SGTableViewCell SGTableViewDataSource.CellForRowAtIndexPath(SGTableView tableView, SGIndexPath indexPath)
        {
            SGTableViewStoredTextCell cell = (SGTableViewStoredTextCell)tableView.DequeueReusableCell("StoredTextCell");

            cell.BackgroundColor = SGColor.Clear;
            // The style is reapplied on every dequeue, because a reused cell keeps whatever its
            // last owner set.
            cell.TitleLabel.TextAlignment = this.TextAlignment;
            cell.TitleLabel.Font = this.Font;
            cell.TitleLabel.TextColor = this.TextColor;
            cell.TitleLabel.TitleEdgeInsets = labelEdgeInsets;
            cell.TitleLabel.SetText(dataSource[indexPath.Section].text, dataSource[indexPath.Section].charSizes);

            return cell;
        }

        class TableViewDelegate : SGTableViewDelegateItem
        {
            WeakObj<SGTextView> weakObj;

            internal TableViewDelegate(SGTextView textView)
            {
                weakObj = new WeakObj<SGTextView>(textView);
            }

            public override float HeightForCell(SGTableView tableView, SGIndexPath indexPath)
            {
                return weakObj.Obj.dataSource[indexPath.Section].size.Height;
            }

            public override float HeightForFooter(SGTableView tableView, int section)
            {
                // With 3 lines, sections 0 and 1 get a LineSpacing footer and section 2 gets 0.
                if (section + 1 != weakObj.Obj.dataSource.Count)
                {
                    return weakObj.Obj.LineSpacing;
                }

                return 0;
            }
        }
    }
}
