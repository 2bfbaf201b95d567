/*
 * Shows parsed HTML as a vertical table. SetHtml parses the markup into an HtmlElement; when
 * drawing or sizing for auto layout, that element is laid out into a flat list of DrwaElement
 * items for the current content width. Each item becomes its own section with one SGHtmlCell row,
 * whose height is the item's height plus 20, with a 10-unit footer under each section. The list is
 * rebuilt only when the content width differs from the width last built for, and ContentEdgeInsets
 * inset the table inside the view.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FENNERA.Kit.Html.Parse;
using FENNERA.Kit.render;

namespace FENNERA.Kit
{
    public class SGHtmlView : SGView, SGTableViewDataSource
    {
        private SGEdgeInsets contentEdgeInsets = SGEdgeInsets.Zero;
        public SGEdgeInsets ContentEdgeInsets
        {
            get => this.contentEdgeInsets;
            set
            {
                if (this.contentEdgeInsets.IsEqual(value))
                {
                    return;
                }

                this.contentEdgeInsets = value;
                // Insets change both the table frame and the fitted height, so both the redraw and
                // the layout flags are set.
                this.IsNeedsRefresh = true;
                this.AdapteLayoutWillChange = true;
            }
        }

        private HtmlElement element;

        private SGTableView tableView;

        public DrwaElement.Listener listener;

        public SGHtmlView(SGRect frame = default) : base(frame)
        {
            this.tableView = new SGTableView(default(SGRect));
            this.tableView.RegisterCell("SGHtmlCell",typeof(SGHtmlCell));
            this.tableView.Delegate = new TableViewDelegate(this);
            this.tableView.DataSource = this;
            this.AddSubView(this.tableView);
  
        }

        public void SetHtml(string html)
        {
            // NaN never compares equal, so the next draw or height query always rebuilds the list
            // for the new markup.
            this.htmlWidth = float.NaN;
            this.element = new HtmlElement(html);

            this.IsNeedsRefresh = true;
            this.AdapteLayoutWillChange = true;
        }

        void TableViewSetFrame()
        {
            var width = this.Bounds.Width - this.contentEdgeInsets.Left - this.contentEdgeInsets.Right;
            var height = this.Bounds.Height - this.contentEdgeInsets.Top - this.contentEdgeInsets.Bottom;
            this.tableView.Frame = new SGRect(this.contentEdgeInsets.Left,this.contentEdgeInsets.Top,width,height);
        }

        protected override void SizeDidChange()
        {
            base.SizeDidChange();
            this.TableViewSetFrame();
        }

        protected override void DrawRect(Func<SGGraphicAction> action, SGRect rect)
        {
            // The frame is set first because the HTML is laid out for the table width, not the
            // view width.
            this.TableViewSetFrame();
            var width = this.tableView.Width;
            if (this.htmlWidth != width)
            {
                this.htmlWidth = width;
                this.dataSource = new List<DrwaElement>();
                this.element.DrawHtml(dataSource, width, null);
            }
            this.tableView.ReloadData();
        }

        protected override float GetAutoLayoutAdapteHeight(float width)
        {
            var cWidth = width - this.contentEdgeInsets.Left - this.contentEdgeInsets.Right;
            if (this.htmlWidth != cWidth)
            {
                this.htmlWidth = cWidth;
                this.dataSource = new List<DrwaElement>();
                this.element.DrawHtml(dataSource, cWidth, null);
            }

            // Mirrors the table's own sizing: each item's height plus 20, a 10-unit footer per
            // section, the vertical insets and 20 more. Example: items 30 and 50 high with 5-unit
            // top and bottom insets give 120 + 20 + 10 + 20 = 170.
            return this.dataSource.Sum(p => p.frame.Height + 20) + this.dataSource.Count *10+ this.contentEdgeInsets.Top + this.contentEdgeInsets.Bottom + 20;
        }
 

        class TableViewDelegate : SGTableViewDelegateItem
        {
            SGHtmlView htmlView;

            internal TableViewDelegate(SGHtmlView htmlView)
            {
                this.htmlView = htmlView;
            }
            public override float HeightForCell(SGTableView tableView, SGIndexPath indexPath)
            {
                // The section number indexes the item list, because every section holds exactly
                // one row.
                return this.htmlView.dataSource[indexPath.Section].frame.Height+20;
            }

            public override float HeightForFooter(SGTableView tableView, int section)
            {
                return 10;
            }
        }

        /// <summary>
        /// Content width the element list was last built for; NaN means nothing has been built yet.
        /// </summary>
        private float htmlWidth = float.NaN;

        private List<DrwaElement> dataSource;

        int SGTableViewDataSource.NumberOfSectionsInTableView(SGTableView tableView)
        {
            return dataSource.Count;
        }

        int SGTableViewDataSource.numberOfRowsInSection(SGTableView tableView, int section)
        {
            return 1;
        }
        SGTableViewCell SGTableViewDataSource.CellForRowAtIndexPath(SGTableView tableView, SGIndexPath indexPath)
        {
            var cell = (SGHtmlCell)tableView.DequeueReusableCell("SGHtmlCell");
            // The view's listener is copied onto each item as its cell is configured, so a
            // listener assigned later still reaches cells configured afterwards.
            this.dataSource[indexPath.Section].listener = this.listener;
            cell.Element = this.dataSource[indexPath.Section];
            return cell;
        }
    }
}
