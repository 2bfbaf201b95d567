/*
 * Defines how a table view gets its content and reports what happens to it. A data source supplies
 * the section count, the rows in each section and a cell for each index path. A delegate supplies
 * cell, header and footer heights and the header and footer views, and is told when each item is
 * about to appear or disappear and when a row is highlighted, unhighlighted or selected. An
 * internal enum names the three item kinds: header, cell and footer.
 */
using UnityEngine;

namespace FENNERA.Kit
{
    public interface SGTableViewDataSource
    {
        int numberOfRowsInSection(SGTableView tableView, int section);

        SGTableViewCell CellForRowAtIndexPath(SGTableView tableView, SGIndexPath indexPath);

        int NumberOfSectionsInTableView(SGTableView tableView);
    }

    /// <summary>
    /// Extends the scroll view delegate, so an implementer must also provide all five scroll
    /// callbacks.
    /// </summary>
    public interface SGTableViewDelegate : SGScrollViewDelegate
    {
        void WillDisplayCell(SGTableView tableView, SGTableViewCell cell, SGIndexPath indexPath);

        void WillDisplayHeaderView(SGTableView tableView, SGView cell, int section);

        void WillDisplayFooterView(SGTableView tableView, SGView view, int section);

        void WillEndDisplayCell(SGTableView tableView, SGTableViewCell cell, SGIndexPath indexPath);

        void WillEndDisplayHeaderView(SGTableView tableView, SGView view, int section);

        void WillEndDisplayFooterView(SGTableView tableView, SGView view, int section);

        float HeightForCell(SGTableView tableView, SGIndexPath indexPath);

        float HeightForHeader(SGTableView tableView, int section);

        float HeightForFooter(SGTableView tableView, int section);

        SGView HeaderViewForSection(SGTableView tableView, int section);

        SGView FooterViewForSection(SGTableView tableView, int section);

        void DidHighlightRowAtIndexPath(SGTableView tableView, SGIndexPath indexPath);

        void DidUnHighlightRowAtIndexPath(SGTableView tableView, SGIndexPath indexPath);
        
        void DidSelectRowAtIndexPath(SGTableView tableView, SGIndexPath indexPath);
    }

    /// <summary>
    /// Kind of item shown in a table view.
    /// </summary>
    internal enum ItemCellType
    {
        Header,
        Cell,
        Footer,
    }
}
