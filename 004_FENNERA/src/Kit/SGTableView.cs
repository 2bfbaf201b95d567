/*
 * Shows a vertically scrolling list of sections, each laid out as a header, its rows and a footer,
 * and creates views only for items in the visible area. allHeigtCache holds one ItemHeightCache
 * per header, row and footer, with its top y and height. ReloadData and the insert, delete and
 * reload methods edit this cache and call RefreshCell, which recomputes positions and content size
 * and sets willUpdate. OnUpdate then compares the visible items with visibleCells, pooling cells
 * that left by reuse id and asking the data source and delegate for views that entered. Inside the
 * cache each row index is one higher than the public index because the header sits at 0, so every
 * public call and callback shifts by one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FENNERA.Kit.Cassowary.Extensions;
using UnityEngine;

namespace FENNERA.Kit
{
    /// <summary>
    /// table view
    /// ContentView 为生成的所有 header footer cell的容器
    /// 由于content size只能为两个因子, 所以 编辑模式暂可暂不支持
    /// </summary>
    public class SGTableView : SGScrollView
    {
        /// <summary>
        /// Supplies heights, header and footer views, and display and touch callbacks. When null,
        /// the table uses RowHeight, SectionHeaderHeight and SectionFooterHeight and shows no
        /// header or footer views.
        /// </summary>
        public SGTableViewDelegate Delegate;
        /// <summary>
        /// Supplies section and row counts and the cells; without it the table has no sections.
        /// </summary>
        public SGTableViewDataSource DataSource;
        public float SectionHeaderHeight = 0;
        public float SectionFooterHeight = 0;
        public float RowHeight = 40;

        /// <summary>
        /// Keyed by ItemHeightCache instance, which compares by reference. Replacing an entry in
        /// allHeigtCache, as ReloadRows and ReloadSections do, makes its view count as gone, and a
        /// new view is requested.
        /// </summary>
        private Dictionary<ItemHeightCache, SGView> visibleCells = new Dictionary<ItemHeightCache, SGView>();
        private Dictionary<string, Type> registerCells = new();
        /// <summary>
        /// Cells that left the screen, waiting for DequeueReusableCell.
        /// </summary>
        private Dictionary<string, List<SGTableViewCell>> reuseCells = new();

        /// <summary>
        /// Registered types shared by headers and footers.
        /// </summary>
        private Dictionary<string, Type> registerFooterViews = new();
        private Dictionary<string, List<SGTableHeaderFooterView>> reuseHeaderFooterViews = new();

        /// <summary>
        /// Each section holds [header, row 0 .. row n-1, footer], so it always has at least two
        /// entries.
        /// </summary>
        private List<List<ItemHeightCache>> allHeigtCache = new List<List<ItemHeightCache>>();

        /// <summary>
        /// Set when positions, the frame or the scroll offset change; OnUpdate rebuilds the visible
        /// views only while it is set.
        /// </summary>
        private bool willUpdate = true;
        private SGIndexPath touchIndexPath = new SGIndexPath(-1, 0);

        public SGTableView(SGRect frame = default) : base(frame)
        {
        }

        /// <summary>
        /// 调用approve将要显示cell, 此时cell的ReuseId数据已经正确
        /// indexPath需要重新设置
        /// frame为最终的位置
        /// </summary>
        /// <param name="cell"></param>
        /// <returns></returns>
        private void WillDisplayCell(SGTableViewCell cell, SGIndexPath indexPath)
        {
            var selfBounds = Bounds;
            var cache = allHeigtCache[indexPath.Section][indexPath.Row];
            // The frame is set before and after the delegate call, so the delegate sees the final
            // frame and any frame it assigns is overwritten.
            cell.Frame = new SGRect(0, cache.y, selfBounds.Width, cache.Height);
            cell.WillDisplay();
            if (Delegate != null)
            {
                // The delegate gets the public row, one lower than the cache index.
                Delegate.WillDisplayCell(this, cell, new SGIndexPath(indexPath.Section, indexPath.Row - 1));
            }
            cell.Frame = new SGRect(0, cache.y, selfBounds.Width, cache.Height);
        }

        /// <summary>
        /// 调用approve将要显示view, 
        /// frame为最终的位置
        /// </summary>
        /// <param name="view"></param>
        /// <returns></returns>
        private void WillDisplayHeaderView(SGView view, int section)
        {
            if (view == null)
            {
                return;
            }
            var selfBounds = Bounds;
            // The header is always the first entry of its section.
            var cache = allHeigtCache[section][0];
            view.Frame = new SGRect(0, cache.y, selfBounds.Width, cache.Height);
            if (Delegate != null)
            {
                Delegate.WillDisplayHeaderView(this, view, section);
            }
            view.Frame = new SGRect(0, cache.y, selfBounds.Width, cache.Height);
        }

        /// <summary>
        /// 调用approve将要显示view, 
        /// frame为最终的位置
        /// </summary>
        /// <param name="view"></param>
        /// <returns></returns>
        private void WillDisplayFooterView(SGView view, int section)
        {
            if (view == null)
            {
                return;
            }
            var selfBounds = Bounds;
            // The footer is always the last entry of its section.
            var cache = allHeigtCache[section].LastItem();
            view.Frame = new SGRect(0, cache.y, selfBounds.Width, cache.Height);
            if (Delegate != null)
            {
                Delegate.WillDisplayFooterView(this, view, section);
            }
            view.Frame = new SGRect(0, cache.y, selfBounds.Width, cache.Height);
        }

        private void WillEndDisplayCell(SGTableViewCell cell, SGIndexPath indexPath)
        {
            // The cell is pooled under its reuse id before it is detached, ready for
            // DequeueReusableCell.
            if (!reuseCells.ContainsKey(cell.ReuseId))
            {
                reuseCells.Add(cell.ReuseId, new List<SGTableViewCell>());
            }
            reuseCells[cell.ReuseId].Add(cell);
            if (Delegate != null)
            {
                Delegate.WillEndDisplayCell(this, cell, indexPath);
            }
            cell.RemoveFromSuperView();
        }

        private void WillEndDisplayHeaderView(SGView view, int section)
        {
            if (view == null)
            {
                return;
            }
            // Only SGTableHeaderFooterView instances are pooled; other views are just detached.
            if (view is SGTableHeaderFooterView view1)
            {
                if (!reuseHeaderFooterViews.ContainsKey(view1.ReuseId))
                {
                    reuseHeaderFooterViews.Add(view1.ReuseId, new List<SGTableHeaderFooterView>());
                }
                reuseHeaderFooterViews[view1.ReuseId].Add(view1);
            }

            if (Delegate != null)
            {
                Delegate.WillEndDisplayHeaderView(this, view, section);
            }
            view.RemoveFromSuperView();
        }

        private void WillEndDisplayFooterView(SGView view, int section)
        {
            if (view == null)
            {
                return;
            }
            if (view is SGTableHeaderFooterView view1)
            {
                if (!reuseHeaderFooterViews.ContainsKey(view1.ReuseId))
                {
                    reuseHeaderFooterViews.Add(view1.ReuseId, new List<SGTableHeaderFooterView>());
                }
                reuseHeaderFooterViews[view1.ReuseId].Add(view1);
            }
            if (Delegate != null)
            {
                Delegate.WillEndDisplayFooterView(this, view, section);
            }
            view.RemoveFromSuperView();
        }

        private float HeightForCell(SGIndexPath indexPath)
        {
            return Delegate != null ? Delegate.HeightForCell(this, indexPath) : RowHeight;
        }

        private float HeightForHeader(int section)
        {
            return Delegate != null ? Delegate.HeightForHeader(this, section) : SectionHeaderHeight;
        }

        private float HeightForFooter(int section)
        {
            return Delegate != null ? Delegate.HeightForFooter(this, section) : SectionFooterHeight;
        }

        private SGView HeaderViewForSection(int section)
        {
            return Delegate != null ? Delegate.HeaderViewForSection(this, section) : null;
        }

        private SGView FooterViewForSection(int section)
        {
            return Delegate != null ? Delegate.FooterViewForSection(this, section) : null;
        }

        private void DidHighlightRowAtIndexPath(SGIndexPath indexPath)
        {
            // Headers and footers cannot be highlighted or selected, so cache row 0 and the last
            // cache row are skipped.
            if (indexPath.Row == 0 || indexPath.Row == allHeigtCache[indexPath.Section].Count - 1)
                return;
            var cache = allHeigtCache[indexPath.Section][indexPath.Row];
            // The cell callback runs only while the row's view is on screen; the delegate is told
            // either way.
            if (visibleCells.ContainsKey(cache))
            {
                ((SGTableViewCell)visibleCells[cache]).OnCellDidHighlight();
            }
            if (Delegate != null)
            {
                Delegate.DidHighlightRowAtIndexPath(this, new SGIndexPath(indexPath.Section, indexPath.Row - 1));
            }
        }

        private void DidUnHighlightRowAtIndexPath(SGIndexPath indexPath)
        {
            if (indexPath.Row == 0 || indexPath.Row == allHeigtCache[indexPath.Section].Count - 1)
                return;
            var cache = allHeigtCache[indexPath.Section][indexPath.Row];
            if (visibleCells.ContainsKey(cache))
            {
                ((SGTableViewCell)visibleCells[cache]).OnCellUnDidHighlight();
            }
            if (Delegate != null)
            {
                Delegate.DidUnHighlightRowAtIndexPath(this, new SGIndexPath(indexPath.Section, indexPath.Row - 1));
            }
        }

        private void DidSelectRowAtIndexPath(SGIndexPath indexPath)
        {
            if (indexPath.Row == 0 || indexPath.Row == allHeigtCache[indexPath.Section].Count - 1)
                return;
            var cache = allHeigtCache[indexPath.Section][indexPath.Row];
            if (visibleCells.ContainsKey(cache))
            {
                ((SGTableViewCell)visibleCells[cache]).OnCellDidSelect();
            }
            if (Delegate != null)
            {
                Delegate.DidSelectRowAtIndexPath(this, new SGIndexPath(indexPath.Section, indexPath.Row - 1));
            }
        }

        private int numberOfRowsInSection(int section)
        {
            return DataSource != null ? DataSource.numberOfRowsInSection(this, section) : 0;
        }

        private SGTableViewCell CellForRowAtIndexPath(SGIndexPath indexPath)
        {
            // Asks with the public row and throws on null, so the data source must return a cell
            // for every row it reports.
            var cell = DataSource.CellForRowAtIndexPath(this, new SGIndexPath(indexPath.Section, indexPath.Row - 1));
            if (cell == null)
            {
                throw new Exception("cellForRowAtIndexPath :return cell null");
            }
            return cell;
        }

        private int NumberOfSectionsInTableView()
        {
            return DataSource != null ? DataSource.NumberOfSectionsInTableView(this) : 0;
        }

        private SGView WillDisplay(SGIndexPath indexPath)
        {
            var cellCache = allHeigtCache[indexPath.Section][indexPath.Row];
            SGView view;
            // A header or footer may come back null. OnUpdate then does not record it and asks
            // again on each later refresh while it stays in view.
            if (cellCache.Type == ItemCellType.Header)
            {
                view = HeaderViewForSection(indexPath.Section);
                WillDisplayHeaderView(view, indexPath.Section);
            }
            else if (cellCache.Type == ItemCellType.Footer)
            {
                view = FooterViewForSection(indexPath.Section);
                WillDisplayFooterView(view, indexPath.Section);
            }
            else
            {
                view = CellForRowAtIndexPath(indexPath);
                if (view == null)
                {
                    throw new Exception("CellForRowAtIndexPath return null");
                }
                WillDisplayCell((SGTableViewCell)view, indexPath);
            }
            return view;
        }

        private void WillEndDisplay(ItemHeightCache cellCache, SGView view)
        {
            if (cellCache.Type == ItemCellType.Header)
            {
                WillEndDisplayHeaderView(view, cellCache.IndexPath.Section);
            }
            else if (cellCache.Type == ItemCellType.Footer)
            {
                WillEndDisplayFooterView(view, cellCache.IndexPath.Section);
            }
            else
            {
                WillEndDisplayCell((SGTableViewCell)view, cellCache.IndexPath);
            }
        }

        /// <summary>
        /// Lays out items again from minIndexPath to the end, starting at the bottom of the item
        /// just before it. It then sets the content size and pulls the offset back if it now
        /// exceeds the scroll range.
        /// </summary>
        private void RefreshCell(SGIndexPath minIndexPath)
        {
            willUpdate = true;
            var offsetY = 0f;
            if (minIndexPath.Section > 0 || minIndexPath.Row > 0)
            {
                // The preceding item is the previous row, or the previous section's footer when
                // starting at a header.
                var cache = minIndexPath.Row > 0 ?
                allHeigtCache[minIndexPath.Section][minIndexPath.Row - 1] :
                allHeigtCache[minIndexPath.Section - 1].LastItem();
                offsetY = cache.y + cache.Height;
            }
            for (int i = minIndexPath.Section; i < allHeigtCache.Count; i++)
            {
                var list = allHeigtCache[i];
                for (int j = i == minIndexPath.Section ? minIndexPath.Row : 0; j < list.Count; j++)
                {
                    var item = list[j];
                    // Writes each item's y and cache index path, keeping both correct after
                    // inserts and deletes: after a section ending at 80, the next header gets y
                    // 80.
                    item.y = offsetY;
                    offsetY += item.Height;
                    item.IndexPath.Section = i;
                    item.IndexPath.Row = j;
                }
            }
            if (allHeigtCache.Count > 0)
            {
                var cache = allHeigtCache.LastItem().LastItem();
                // Content height is the bottom of the last footer; content width follows the view.
                ContentSize = new SGSize(Bounds.Width, cache.y + cache.Height);
            }
            else
            {
                ContentSize = SGSize.Zero;
            }
            var maxInsetY = MaxInsetY;
            // Content that shrank can leave the offset past the end; it is moved to MaxInsetY
            // without animation.
            if (ContentOffsetY > maxInsetY)
                SetContentOffset(ContentOffsetX, maxInsetY);
        }

        /// <summary>
        /// Two binary searches, first for the section whose span contains y, then for the item in
        /// it. Returns a cache index path with the header at row 0, or SGIndexPath.Invalid when y
        /// lies outside every section. A y on the edge between two items can match either one.
        /// </summary>
        private SGIndexPath IndexPathForPoint(float y)
        {
            // 二分查找section
            var section = SGTools.BinarySearch(allHeigtCache, (list) =>
            {
                var first = list[0];
                var last = list.Last();
                if (first.y > y)
                {
                    return 1;
                }
                else if (last.y + last.Height < y)
                {
                    return -1;
                }
                return 0;
            });
            if (section < 0)
            {
                return SGIndexPath.Invalid;
            }
            // 二分查找 row
            var row = SGTools.BinarySearch(allHeigtCache[section], (item) =>
            {
                if (item.y > y)
                {
                    return 1;
                }
                else if (item.y + item.Height < y)
                {
                    return -1;
                }
                return 0;
            });
            if (row >= 0)
            {
                return new SGIndexPath(section, row);
            }
            return SGIndexPath.Invalid;
        }

        /// <summary>
        /// Collects, in order, the items of positive height that overlap the visible span;
        /// zero-height items such as default headers and footers are skipped.
        /// </summary>
        private void ShowedIndexPaths(List<ItemHeightCache> result)
        {
            // 计算当前显示的indexpath
            var winTop = SwitchPointToSupView(null, SGPoint.Zero);
            var winPoint1 = SwitchClipPointToWindow(SGPoint.Zero);
            var winPoint2 = SwitchClipPointToWindow(new SGPoint(Width, Height));
            // minY is the content offset pushed down by how far the first clip point lies below
            // the view's top, never by less than zero. maxY adds the vertical span between the two
            // clip points.
            var minY = ContentOffset.Y + Math.Max(0, winPoint1.Y - winTop.Y);
            var maxY = minY + (winPoint2.Y - winPoint1.Y);
            // Nothing is collected with no sections or when the span lies wholly outside the
            // content.
            if (allHeigtCache.Count == 0 || maxY <= 0 || minY >= ContentSize.Height)
            {
                return;
            }
            var indexPath = IndexPathForPoint(minY);
            if (!indexPath.IsValid)
            {
                // A point outside every section, as during a bounce past the top, starts the walk
                // at the first item.
                indexPath = SGIndexPath.Zero;
            }
            while (indexPath.IsValid)
            {
                var cache = allHeigtCache[indexPath.Section][indexPath.Row];
                if (cache.Height > 0)
                {
                    var cacheMax = cache.y + cache.Height;
                    result.Add(cache);
                    // The walk stops at the first item reaching past maxY; otherwise it runs on
                    // into later sections until items run out.
                    if (cacheMax > maxY)
                    {
                        break;
                    }
                }
                if (allHeigtCache[indexPath.Section].Count > indexPath.Row + 1)
                {
                    indexPath = new SGIndexPath(indexPath.Section, indexPath.Row + 1);
                }
                else if (allHeigtCache.Count > indexPath.Section + 1)
                {
                    indexPath = new SGIndexPath(indexPath.Section + 1, 0);
                }
                else
                {
                    indexPath = SGIndexPath.Invalid;
                }
            }
        }

        protected override void FrameDidChange()
        {
            willUpdate = true;
            base.FrameDidChange();
        }

        protected override void SizeDidChange()
        {
            base.SizeDidChange();
            var size = ContentSize;
            // Content width always tracks the view width.
            size.Width = Width;
            ContentSize = size;
        }

        protected override bool BounceVertical()
        {
            // Always bounces vertically and never scrolls horizontally.
            return true;
        }

        protected override bool BounceHorizontal()
        {
            return false;
        }

        protected override float GetDragHorDecelerating()
        {
            return 0f;
        }
        protected override void ScrollViewDidScroll()
        {
            willUpdate = true;
            base.ScrollViewDidScroll();
        }

        protected override void OnUpdate(int deltaTime)
        {
            // Scroll physics run first, so an offset change in this frame sets willUpdate before
            // the check below.
            base.OnUpdate(deltaTime);
            if (!willUpdate)
            {
                return;
            }
            willUpdate = false;
            var visibleCellCaches = CollectionPool<List<ItemHeightCache>, ItemHeightCache>.Get();
            var needRemoveCellCaches = CollectionPool<List<ItemHeightCache>, ItemHeightCache>.Get();
            var needAddCellCaches = CollectionPool<List<ItemHeightCache>, ItemHeightCache>.Get();
            ShowedIndexPaths(visibleCellCaches);
            // Compares by cache instance: items shown but no longer visible are removed, and
            // visible items without a view are added.
            foreach (var cache in visibleCells.Keys)
            {
                if (!visibleCellCaches.Contains(cache))
                {
                    needRemoveCellCaches.Add(cache);
                }
            }
            foreach (var cache in visibleCellCaches)
            {
                if (!visibleCells.ContainsKey(cache))
                {
                    needAddCellCaches.Add(cache);
                }
            }
            // 移除不可见的
            for (int i = 0; i < needRemoveCellCaches.Count; i++)
            {
                var cache = needRemoveCellCaches[i];
                if (visibleCells.TryGetValue(cache, out var view))
                {
                    // The entry leaves the map before WillEndDisplay pools and detaches the view.
                    visibleCells.Remove(cache);
                    WillEndDisplay(cache, view);
                }
            }
            var width = Width;
            // 更新正在显示的cell
            // 传递需要更新的cache
            foreach (var pair in visibleCells)
            {
                var cache = pair.Key;
                var view = pair.Value;
                if (view != null)
                {
                    // Views that stay are moved to their cache positions, which RefreshCell may
                    // have changed.
                    view.SetFrame(0, cache.y, width, cache.Height);
                }
            }
            // 显示需要显示的cell
            // 传递需要显示的cache
            for (int i = 0; i < needAddCellCaches.Count; i++)
            {
                var cache = needAddCellCaches[i];
                var view = WillDisplay(cache.IndexPath.Copy());
                if (view != null)
                {
                    visibleCells.Add(cache, view);
                    ContentView.AddSubView(view);
                }
            }

            // The rented lists go back to the pool at the end of each pass.
            CollectionPool<List<ItemHeightCache>, ItemHeightCache>.Release(visibleCellCaches);
            CollectionPool<List<ItemHeightCache>, ItemHeightCache>.Release(needRemoveCellCaches);
            CollectionPool<List<ItemHeightCache>, ItemHeightCache>.Release(needAddCellCaches);
        }

        public override void TouchesBegan(SGPoint point, SGPoint localPoint)
        {
            base.TouchesBegan(point, localPoint);
            // Content y of the touch, used to find the item to highlight.
            var touchY = ContentOffset.Y + localPoint.Y;
            touchIndexPath = IndexPathForPoint(touchY);
            if (touchIndexPath.IsValid)
            {
                DidHighlightRowAtIndexPath(touchIndexPath);
            }
        }

        public override void TouchesMoved(SGPoint point, SGPoint localPoint)
        {
            base.TouchesMoved(point, localPoint);
            if (touchIndexPath.IsValid)
            {
                // Any move cancels the pending tap: the row is unhighlighted and will not be
                // selected.
                DidUnHighlightRowAtIndexPath(touchIndexPath);
            }
            touchIndexPath = SGIndexPath.Invalid;
        }

        public override void TouchesEnded(SGPoint point, SGPoint localPoint)
        {
            base.TouchesEnded(point, localPoint);
            // A touch without movement highlights and then selects; headers and footers are
            // filtered out inside the callbacks.
            if (touchIndexPath.IsValid)
            {
                DidUnHighlightRowAtIndexPath(touchIndexPath);
                DidSelectRowAtIndexPath(touchIndexPath);
            }
            touchIndexPath = SGIndexPath.Invalid;
        }

        public SGTableViewCell CellForIndexPath(SGIndexPath indexPath)
        {
            // Returns the cell only while it is visible; public row r is cache row r + 1.
            if (allHeigtCache.Count > indexPath.Section && allHeigtCache[indexPath.Section].Count > indexPath.Row + 1)
            {
                var cache = allHeigtCache[indexPath.Section][indexPath.Row + 1];
                if (visibleCells.ContainsKey(cache))
                {
                    return (SGTableViewCell)visibleCells[cache];
                }
            }
            return null;
        }

        public SGIndexPath[] VisibleIndexPaths()
        {
            // Only cell entries, shifted to public rows, in dictionary order rather than sorted.
            return new List<ItemHeightCache>(visibleCells.Keys)
                .FindAll(item => item.Type == ItemCellType.Cell).Select(item => new SGIndexPath(item.IndexPath.Section, item.IndexPath.Row - 1)).ToArray();
        }

        public void RegisterCell(string reuseId, Type cellType)
        {
            // Types not derived from SGTableViewCell are ignored; Dictionary.Add throws if the
            // reuse id is already registered.
            if (!typeof(SGTableViewCell).IsAssignableFrom(cellType))
            {
                return;
            }
            registerCells.Add(reuseId, cellType);
        }

        public void RegisterHeaderFooterView(string reuseId, Type headerFooterType)
        {
            if (!typeof(SGTableHeaderFooterView).IsAssignableFrom(headerFooterType))
            {
                return;
            }
            registerFooterViews.Add(reuseId, headerFooterType);
        }

        /// <summary>
        /// 刷新所有cell, 如果cell很多, 要分段刷新
        /// </summary>
        public void ReloadData()
        {
            // Rebuilds the whole cache, querying every count and height. Two sections of three
            // 40-high rows with zero-height headers and footers put rows at y 0, 40, 80 and 120,
            // 160, 200, with content height 240.
            allHeigtCache = new List<List<ItemHeightCache>>();
            var offsetY = 0f;
            var sections = NumberOfSectionsInTableView();
            for (int i = 0; i < sections; i++)
            {
                var list = new List<ItemHeightCache>();
                var rowNum = numberOfRowsInSection(i);
                var headerHeight = HeightForHeader(i);
                list.Add(new ItemHeightCache(ItemCellType.Header, offsetY, headerHeight));
                offsetY += headerHeight;
                for (int j = 0; j < rowNum; j++)
                {
                    var cellHeight = HeightForCell(new SGIndexPath(i, j));
                    list.Add(new ItemHeightCache(ItemCellType.Cell, offsetY, cellHeight));
                    offsetY += cellHeight;
                }
                var footerHeight = HeightForFooter(i);
                list.Add(new ItemHeightCache(ItemCellType.Footer, offsetY, footerHeight));
                offsetY += footerHeight;
                allHeigtCache.Add(list);
            }
            RefreshCell(new SGIndexPath(0, 0));
        }

        public void InsertRows(SGIndexPath[] indexPaths)
        {
            if (indexPaths == null || indexPaths.Count() == 0)
            {
                return;
            }
            // Sorts by section, then row; the factor 100000 lets the section difference outweigh
            // any row difference smaller than it.
            var sortedPaths = SGTools.Commpare(indexPaths, (i, j) => (i.Section - j.Section) * 100000 + (i.Row - j.Row));
            var dic = new Dictionary<int, List<SGIndexPath>>();
            foreach (var indexPath in sortedPaths)
            {
                if (indexPath.Section > allHeigtCache.Count())
                {
                    throw new Exception($"InsertRows section:{indexPath.Section} 不存在");
                }
                if (!dic.ContainsKey(indexPath.Section))
                {
                    dic.Add(indexPath.Section, new List<SGIndexPath>());
                }
                dic[indexPath.Section].Add(indexPath);
            }
            foreach (var pair in dic)
            {
                var section = pair.Key;
                var list = pair.Value;
                var rowCount = allHeigtCache[section].Count - 2;
                var sectionNum = numberOfRowsInSection(section);
                // The data source must already report the new count: 3 cached rows plus 2 inserted
                // must equal 5.
                if (rowCount + list.Count != sectionNum)
                {
                    throw new Exception($"InsertRows section:{section} numberOfRowsInSection 数据差异");
                }
                foreach (var indexPath in list)
                {
                    if (indexPath.Row > sectionNum)
                    {
                        throw new Exception($"InsertRows indexPath section:{indexPath.Section} row:${indexPath.Row} >= numberOfRowsInSection");
                    }
                }
            }
            // Rows are inserted in ascending order at cache index row + 1, so each index path
            // names the row's place after all insertions: inserting rows 1 and 3 into A, B, C
            // gives A, X, B, Y, C. y stays 0 until RefreshCell fills it in.
            for (int i = 0; i < sortedPaths.Length; i++)
            {
                var indexPath = sortedPaths[i];
                var cellHeight = HeightForCell(indexPath);
                allHeigtCache[indexPath.Section].Insert(indexPath.Row + 1, new ItemHeightCache(ItemCellType.Cell, 0, cellHeight));
            }
            var minIndexPath = sortedPaths[0];
            RefreshCell(minIndexPath);
        }

        public void DeleteRows(SGIndexPath[] indexPaths)
        {
            if (indexPaths == null || indexPaths.Count() == 0)
            {
                return;
            }
            var sortedPaths = SGTools.Commpare(indexPaths, (i, j) => (i.Section - j.Section) * 100000 + (i.Row - j.Row));
            var dic = new Dictionary<int, List<SGIndexPath>>();
            foreach (var indexPath in sortedPaths)
            {
                if (indexPath.Section > allHeigtCache.Count())
                {
                    throw new Exception($"DeleteRows section:{indexPath.Section} 不存在");
                }
                if (!dic.ContainsKey(indexPath.Section))
                {
                    dic.Add(indexPath.Section, new List<SGIndexPath>());
                }
                dic[indexPath.Section].Add(indexPath);
            }
            foreach (var pair in dic)
            {
                var section = pair.Key;
                var list = pair.Value;
                var rowCount = allHeigtCache[section].Count - 2;
                var sectionNum = numberOfRowsInSection(section);
                // The data source must already report the reduced count.
                if (rowCount - list.Count != sectionNum)
                {
                    throw new Exception($"DeleteRows section:{section} numberOfRowsInSection 数据差异");
                }
                foreach (var indexPath in list)
                {
                    if (indexPath.Row >= rowCount)
                    {
                        throw new Exception($"DeleteRows indexPath section:{indexPath.Section} row:${indexPath.Row} >= numberOfRowsInSection");
                    }
                }
            }
            // Rows are removed from the highest index down, so earlier removals do not shift rows
            // still to be removed.
            for (int i = sortedPaths.Length - 1; i >= 0; i--)
            {
                var indexPath = sortedPaths[i];
                allHeigtCache[indexPath.Section].RemoveAt(indexPath.Row + 1);
            }
            var minIndexPath = sortedPaths[0];
            RefreshCell(minIndexPath);
        }

        public void ReloadRows(SGIndexPath[] indexPaths)
        {
            if (indexPaths == null || indexPaths.Count() == 0)
            {
                return;
            }
            var sortedPaths = SGTools.Commpare(indexPaths, (i, j) => (i.Section - j.Section) * 100000 + (i.Row - j.Row));
            foreach (var indexPath in sortedPaths)
            {
                if (indexPath.Section >= allHeigtCache.Count())
                {
                    throw new Exception($"ReloadRows section:{indexPath.Section} 不存在");
                }
                if (indexPath.Row >= allHeigtCache[indexPath.Section].Count - 2)
                {
                    throw new Exception($"ReloadRows section:{indexPath.Section} row:${indexPath.Row} 不存在");
                }
            }
            for (int i = 0; i < sortedPaths.Length; i++)
            {
                var indexPath = sortedPaths[i];
                var cellHeight = HeightForCell(indexPath);
                // A new cache object replaces the old one, so the row's visible cell is pooled and
                // requested again on the next update.
                allHeigtCache[indexPath.Section][indexPath.Row + 1] = new ItemHeightCache(ItemCellType.Cell, 0, cellHeight);
            }
            var minIndexPath = sortedPaths[0];
            RefreshCell(minIndexPath);
        }

        public void InsertSections(int[] sections)
        {
            if (sections == null || sections.Count() == 0)
            {
                return;
            }
            var sortedSections = SGTools.Commpare(sections, (i, j) => i - j);
            var numberOfSections = NumberOfSectionsInTableView();
            // The data source must already report the section count including the new sections.
            if (allHeigtCache.Count() + sections.Length != numberOfSections)
            {
                throw new Exception("InsertSections NumberOfSectionsInTableView 数据差异");
            }
            foreach (var section in sortedSections)
            {
                if (section > numberOfSections)
                {
                    throw new Exception($"InsertSections section:{section} 数据差异");
                }
            }
            for (int i = 0; i < sortedSections.Length; i++)
            {
                var section = sortedSections[i];
                var list = new List<ItemHeightCache>();
                var rowNum = numberOfRowsInSection(section);
                var headerHeight = HeightForHeader(section);
                list.Add(new ItemHeightCache(ItemCellType.Header, 0, headerHeight));
                for (int j = 0; j < rowNum; j++)
                {
                    var cellHeight = HeightForCell(new SGIndexPath(section, j));
                    list.Add(new ItemHeightCache(ItemCellType.Cell, 0, cellHeight));
                }
                var footerHeight = HeightForFooter(section);
                list.Add(new ItemHeightCache(ItemCellType.Footer, 0, footerHeight));
                // Sections are inserted in ascending order, so their numbers refer to positions
                // after all insertions.
                allHeigtCache.Insert(section, list);
            }
            var minSection = sortedSections[0];
            RefreshCell(new SGIndexPath(minSection, 0));
        }

        public void DeleteSections(int[] sections)
        {
            if (sections == null || sections.Count() == 0)
            {
                return;
            }
            var sortedSections = SGTools.Commpare(sections, (i, j) => i - j);
            var count = allHeigtCache.Count();
            var numberOfSections = NumberOfSectionsInTableView();
            if (count - sections.Length != numberOfSections)
            {
                throw new Exception("DeleteSections NumberOfSectionsInTableView 数据差异");
            }
            foreach (var section in sortedSections)
            {
                if (section > count)
                {
                    throw new Exception($"DeleteSections section:{section} 数据差异");
                }
            }
            // Sections are removed in descending order, which keeps the remaining indices valid.
            for (int i = sortedSections.Length - 1; i >= 0; i--)
            {
                var section = sortedSections[i];
                allHeigtCache.RemoveAt(section);
            }
            var minSection = sortedSections[0];
            RefreshCell(new SGIndexPath(minSection, 0));
        }

        public void ReloadSections(int[] sections)
        {
            if (sections == null || sections.Count() == 0)
            {
                return;
            }
            var sortedSections = SGTools.Commpare(sections, (i, j) => i - j);
            var numberOfSections = NumberOfSectionsInTableView();
            if (allHeigtCache.Count() != numberOfSections)
            {
                throw new Exception("ReloadSections NumberOfSectionsInTableView 数据差异");
            }
            foreach (var section in sortedSections)
            {
                if (section > numberOfSections)
                {
                    throw new Exception($"ReloadSections section:{section} 数据差异");
                }
            }
            for (int i = 0; i < sortedSections.Length; i++)
            {
                var section = sortedSections[i];
                var list = new List<ItemHeightCache>();
                var rowNum = numberOfRowsInSection(section);
                var headerHeight = HeightForHeader(section);
                list.Add(new ItemHeightCache(ItemCellType.Header, 0, headerHeight));
                for (int j = 0; j < rowNum; j++)
                {
                    var cellHeight = HeightForCell(new SGIndexPath(section, j));
                    list.Add(new ItemHeightCache(ItemCellType.Cell, 0, cellHeight));
                }
                var footerHeight = HeightForFooter(section);
                list.Add(new ItemHeightCache(ItemCellType.Footer, 0, footerHeight));
                // Whole section lists are replaced, so all their visible views are pooled and
                // created again.
                allHeigtCache[section] = list;
            }
            var minSection = sortedSections[0];
            RefreshCell(new SGIndexPath(minSection, 0));
        }

        /// <summary>
        /// 获取cell后需要马上设置DataSource提供的数据, WillDisplayCell调用时, 数据与reuserid必须正确
        /// </summary>
        /// <param name="reuseId"></param>
        /// <returns></returns>
        public SGTableViewCell DequeueReusableCell(string reuseId)
        {
            // A pooled cell for the id is taken first. Only when none comes back and a type is
            // registered is a new one built through a constructor taking the reuse id.
            var cell = (reuseCells.ContainsKey(reuseId) ? reuseCells[reuseId] : new List<SGTableViewCell>()).Pop();
            if (cell == null && registerCells.ContainsKey(reuseId))
            {
                cell = (SGTableViewCell)Activator.CreateInstance(registerCells[reuseId], new object[] { reuseId });
            }
            return cell;
        }

        /// <summary>
        /// 获取cell后需要马上设置DataSource提供的数据, WillDisplayCell调用时, 数据与reuserid必须正确
        /// </summary>
        /// <param name="reuseId"></param>
        /// <returns></returns>
        public SGTableViewCell DequeueReusableCell(string reuseId, SGIndexPath indexPath)
        {
            var cell = DequeueReusableCell(reuseId);
            if (cell != null)
            {
                // Places the cell at its final frame at once, reading cache row public row + 1.
                var cache = allHeigtCache[indexPath.Section][indexPath.Row + 1];
                cell.Frame = new SGRect(0, cache.y, Bounds.Width, cache.Height);
            }
            return cell;
        }

        public SGTableHeaderFooterView DequeueReusableHeaderFooterView(string reuseId)
        {
            // Headers and footers share one pool and one registry.
            var view = (reuseHeaderFooterViews.ContainsKey(reuseId) ? reuseHeaderFooterViews[reuseId] : new List<SGTableHeaderFooterView>()).Pop();
            if (view == null && registerFooterViews.ContainsKey(reuseId))
            {
                view = (SGTableHeaderFooterView)Activator.CreateInstance(registerFooterViews[reuseId], new object[] { reuseId });
            }
            return view;
        }

        public override void Destroy()
        {
            // Pooled cells are detached from the view tree, so they are destroyed here before the
            // base teardown.
            foreach (var cells in reuseCells)
            {
                foreach (var cell in cells.Value)
                {
                    cell.Destroy();
                }
            }
            base.Destroy();
        }
    }
}
