/*
 * Holds the layout record that SGTableView keeps per item, and an abstract delegate base whose
 * defaults match the table's own fallbacks.
 */
using System;
using FENNERA.Kit;

namespace FENNERA.Kit
{
    /// <summary>
    /// One header, row or footer of an SGTableView: its kind, top y in content coordinates, height,
    /// and the cache index path RefreshCell assigns. Used as a dictionary key, it compares by
    /// reference.
    /// </summary>
    internal class ItemHeightCache
    {
        public SGIndexPath IndexPath;

        public ItemCellType Type;

        public float y;

        public float Height;

        internal ItemHeightCache(ItemCellType type, float y, float Height)
        {
            this.Type = type;
            this.y = y;
            this.Height = Height;
        }
    }

	/// <summary>
	/// Each callback is an empty virtual and each height returns the table's matching default
	/// property, so a subclass overrides only what it needs. HeaderViewForSection and
	/// FooterViewForSection return null, meaning no header or footer view.
	/// </summary>
	public abstract class SGTableViewDelegateItem : SGScrollViewDelegateItem, SGTableViewDelegate
	{

        public virtual void WillDisplayCell(SGTableView tableView, SGTableViewCell cell, SGIndexPath indexPath) { }

        public virtual void WillDisplayHeaderView(SGTableView tableView, SGView cell, int section) { }

        public virtual void WillDisplayFooterView(SGTableView tableView, SGView view, int section) { }

        public virtual void WillEndDisplayCell(SGTableView tableView, SGTableViewCell cell, SGIndexPath indexPath) { }

        public virtual void WillEndDisplayHeaderView(SGTableView tableView, SGView view, int section) { }

        public virtual void WillEndDisplayFooterView(SGTableView tableView, SGView view, int section) { }

        public virtual float HeightForCell(SGTableView tableView, SGIndexPath indexPath) { return tableView.RowHeight; }

        public virtual float HeightForHeader(SGTableView tableView, int section) { return tableView.SectionHeaderHeight; }

        public virtual float HeightForFooter(SGTableView tableView, int section) { return tableView.SectionFooterHeight; }

        public virtual SGView HeaderViewForSection(SGTableView tableView, int section) { return null; }

        public virtual SGView FooterViewForSection(SGTableView tableView, int section) { return null; }
        
        public virtual void DidHighlightRowAtIndexPath(SGTableView tableView, SGIndexPath indexPath) { }

        public virtual void DidUnHighlightRowAtIndexPath(SGTableView tableView, SGIndexPath indexPath) { }

        public virtual void DidSelectRowAtIndexPath(SGTableView tableView, SGIndexPath indexPath) { }


    }
}
