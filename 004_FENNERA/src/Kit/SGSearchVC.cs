/*
 * Shows a popup list of text messages, in which each message is one table section and its wrapped
 * lines are the rows. Depending on isAllowSearch, the header is either a title with an exit button
 * or a text field with a search button that filters messages by substring. dataSource keeps every
 * message, searchDataSource holds the filtered subset while a search text is set, and
 * trimDataSource picks which list the table reads. When selection is enabled it is tracked as an
 * index into dataSource, highlighted in visible cells and reported through IndexAction. exitAction
 * receives that index on dismissal.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace FENNERA.Kit
{
    /// <summary>
    /// One message: its full text for searching, its precomputed wrapped lines, and whether it is
    /// drawn highlighted.
    /// </summary>
    internal class SGSearchDataItem
    {
        public string text;
        public List<SGTextLineItem> items;
        public bool isSelected;
    }

    internal class SGSearchVC : SGViewController, SGTableViewDataSource
    {
        private string title;

        private SGFont textFont = SGFont.System(26);

        private Action<int> exitAction;

        private List<SGSearchDataItem> dataSource = new List<SGSearchDataItem>();

        private List<SGSearchDataItem> searchDataSource = new List<SGSearchDataItem>();

        private bool isAllowSearch;

        private bool isAllowSelect;

        private float contentWidth;

        private float contentHeight;

        private string searchText;

        private int selecteIndex;

        private SGLabel titleLabel;

        private SGTextField textField;

        private SGButton exitButton;

        private SGButton searchButton;

        private TableViewDelegate tableViewDelegate;

        private SGTableView tableView;

        public Action<int> IndexAction;

        /// <summary>
        /// Every table callback reads through this property. Section numbers are therefore indices
        /// into the filtered list while a search is active, and into dataSource otherwise.
        /// </summary>
        private List<SGSearchDataItem> trimDataSource => searchText == null ? dataSource : searchDataSource;

        private SGLabel TitleLabel
        {
            get
            {
                if (titleLabel == null)
                {
                    titleLabel = new SGLabel(SGRect.Zero);
                    titleLabel.Text = title;
                    titleLabel.TextAlignment = SGTextAligment.Center;
                    titleLabel.Font = SGFont.BoldSystem(32);
                }
                return titleLabel;
            }
        }

        private SGTextField TextField
        {
            get
            {
                if (textField == null)
                {
                    textField = new SGTextField(SGRect.Zero);
                    textField.TextAlignment = SGTextAligment.Center;
                    textField.Font = SGFont.System(32);
                }
                return textField;
            }
        }

        private SGButton ExitButton
        {
            get
            {
                if (exitButton == null)
                {
                    exitButton = new SGButton(SGRect.Zero);
                    exitButton.Font = SGFont.System(40);
                    exitButton.SetTitleForState("X", Kit.Event.SGControlState.Normal);
                    exitButton.SetTitleColorForState(SGColor.White, Kit.Event.SGControlState.Normal);
                    // Reports the current selection, which may be an index that no message has
                    // reached yet.
                    exitButton.RegisterControlEvent(Kit.Event.SGControlEvent.TouchUpInside, (button) => 
                    {
                        if (exitAction != null)
                        {
                            exitAction(SelecteIndex);
                        }
                    });
                }
                return exitButton;
            }
        }

        private SGButton SearchButton
        {
            get
            {
                if (searchButton == null)
                {
                    searchButton = new SGButton(SGRect.Zero);
                    searchButton.Font = SGFont.System(34);
                    searchButton.SetTitleForState("搜索", Kit.Event.SGControlState.Normal);
                    searchButton.SetTitleColorForState(SGColor.White, Kit.Event.SGControlState.Normal);
                    // Filtering runs when the search button is tapped, not on each keystroke.
                    searchButton.RegisterControlEvent(Kit.Event.SGControlEvent.TouchUpInside, SearchTextDidChange);
                }
                return searchButton;
            }
        }

        private SGTableView TableView
        {
            get
            {
                if (tableView == null)
                {
                    tableViewDelegate = new TableViewDelegate(this);
                    tableView = new SGTableView(SGRect.Zero);
                    // The cell type is registered before any dequeue, so CellForRowAtIndexPath can
                    // cast the reused cell to SGTableViewStoredTextCell.
                    tableView.RegisterCell("StoredTextCell", typeof(SGTableViewStoredTextCell));
                    tableView.Delegate = tableViewDelegate;
                    tableView.DataSource = this;
                }
                return tableView;
            }
        }

        public SGSearchVC(string title, Action<int> exitAction, bool isAllowSearch = false, bool isAllowSelect = false)
        {
            this.title = title;
            this.exitAction = exitAction;
            this.isAllowSearch = isAllowSearch;
            this.isAllowSelect = isAllowSelect;
            var bounds = SGScreen.Bounds;
            contentWidth = Math.Min(bounds.Width, bounds.Height) * 0.9f;
            // The card width is 90% of the shorter screen side. Its height is 90% of the width in
            // portrait and 60% of the height in landscape, e.g. 1080×1920 gives 972×972 and
            // 1920×1080 gives 972×648.
            contentHeight = bounds.Height > bounds.Width ? bounds.Width * 0.9f : bounds.Height * 0.6f;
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
            var bounds = View.Bounds;
            // The card is centred with explicit frames; AutoLayoutSetting adds no constraints.
            float x = (bounds.Width - contentWidth) / 2;
            float y = (bounds.Height - contentHeight) / 2;
            SGView contentView = new SGView(new SGRect(x, y, contentWidth, contentHeight));
            contentView.BackgroundColor = SGColor.RGB(220, 220, 220);
            View.AddSubView(contentView);

            if (isAllowSearch)
            {
                // The header row is 80 high. The table starts 10 below it, is inset by 10 on each
                // side, and is contentHeight - 100 high, which leaves a margin of 10 at the
                // bottom.
                TextField.Frame = new SGRect(0, 0, contentWidth - 140, 80);
                SearchButton.Frame = new SGRect(TextField.Frame.MaxX, 0, 140, 80);
                TableView.Frame = new SGRect(10, TextField.Frame.MaxY + 10, contentWidth - 20, contentHeight - 100);
                contentView.AddSubView(TextField);
                contentView.AddSubView(SearchButton);
                contentView.AddSubView(tableView);
            }
            else
            {
                // The properties are read first because the following lines use the titleLabel,
                // exitButton and tableView fields that they create.
                TitleLabel.Frame = new SGRect(0, 0, contentWidth - 80, 80);
                ExitButton.Frame = new SGRect(titleLabel.Frame.MaxX, 0, 80, 80);
                TableView.Frame = new SGRect(10, titleLabel.Frame.MaxY + 10, contentWidth - 20, contentHeight - 100);
                contentView.AddSubView(titleLabel);
                contentView.AddSubView(exitButton);
                contentView.AddSubView(tableView);
            }
            // Shows messages sent before the view loaded, since SendMessage only inserts sections
            // once tableView exists.
            TableView.ReloadData();
        }

        private void AutoLayoutSetting()
        {
            
        }

        private void SearchTextDidChange(SGButton control)
        {
            // Unchanged text does nothing. Empty text sets searchText to null, which switches the
            // table back to dataSource.
            if (searchText == textField.Text)
            {
                return;
            }
            searchDataSource.Clear();
            searchText = textField.Text != null && textField.Text.Length > 0 ? textField.Text : null;
            if (searchText != null)
            {
                for (int i = 0; i < dataSource.Count; i++)
                {
                    SGSearchDataItem searchDataItem = dataSource[i];
                    // A case-sensitive substring match with String.IndexOf; the filtered list
                    // keeps the dataSource order.
                    if (searchDataItem.text.IndexOf(searchText) >= 0)
                    {
                        searchDataSource.Add(searchDataItem);
                    }
                }
            }
            tableView.ReloadData();
        }

        protected override void TouchesBegan(SGPoint point, SGPoint localPoint)
        {
            base.TouchesBegan(point, localPoint);
            // In search mode, any touch that reaches the controller is first forwarded by the base
            // and then dismisses through exitAction with the current selection.
            if (isAllowSearch && exitAction != null)
            {
                exitAction(SelecteIndex);
            }
        }

        public void SendMessage(string message)
        {
            var sizes = textFont.MeasureText(message);
            // Lines are wrapped to contentWidth - 40, and each line becomes a table row with its
            // measured char sizes.
            var result = textFont.JudgeTextContent(SGLineBreakMode.WordWrapping, message, sizes, contentWidth - 40, 10000, 0, 0);
            var items = result.Item1;

            SGSearchDataItem searchDataItem = new SGSearchDataItem();
            searchDataItem.text = message;
            searchDataItem.items = items;
            // Marks the message selected when it lands at the selected index, so a selection set
            // before the message arrived still applies. With SelecteIndex 3, the fourth message
            // (dataSource.Count is 3 before it is added) starts highlighted.
            searchDataItem.isSelected = isAllowSelect && dataSource.Count == SelecteIndex;
            dataSource.Add(searchDataItem);

            // While a filter is active, the message is added to the filtered list only when it
            // matches; otherwise a new section is inserted at the end of dataSource.
            if (searchText != null)
            {
                if (message.IndexOf(searchText) < 0)
                {
                    return;
                }
                searchDataSource.Add(searchDataItem);
                tableView?.InsertSections(new int[] { searchDataSource.Count - 1});
                return;
            }

            tableView?.InsertSections(new int[] { dataSource.Count - 1 });
        }

        public void SendMessages(string[] messages)
        {
            foreach (var message in messages)
            {
                SendMessage(message);
            }
        }

        public int SelecteIndex
        {
            get
            {
                return selecteIndex;
            }
            set
            {
                // Does nothing when the index is unchanged or selection is disabled. selecteIndex
                // starts at 0, so with selection enabled the first message is selected by default.
                if (selecteIndex == value)
                {
                    return;
                }

                if (!isAllowSelect)
                {
                    return;
                }

                // An index beyond the messages received so far is still stored and reported, and
                // that message is highlighted when SendMessage adds it.
                if (dataSource.Count > value)
                {
                    var item = dataSource[value];
                    item.isSelected = true;
                    // index is -1 when the current filter hides the item, and -1 matches no
                    // visible section.
                    var index = trimDataSource.IndexOf(item);

                    // The previous selection may point past the messages added so far, and then
                    // there is no previous item to clear.
                    var beforeItem = selecteIndex >= 0 && selecteIndex < dataSource.Count ? dataSource[selecteIndex] : null;
                    if (beforeItem != null) beforeItem.isSelected = false;
                    var beforeIndex = beforeItem == null ? -1 : trimDataSource.IndexOf(beforeItem);

                    if (tableView != null)
                    {
                        // Only visible cells are recoloured here. Cells created later take their
                        // colour from isSelected in CellForRowAtIndexPath.
                        foreach (var indexPath in tableView.VisibleIndexPaths())
                        {
                            if (indexPath.Section == index)
                            {
                                tableView.CellForIndexPath(indexPath).BackgroundColor = SGColor.Gray;
                            }
                            else if (indexPath.Section == beforeIndex)
                            {
                                tableView.CellForIndexPath(indexPath).BackgroundColor = SGColor.White;
                            }
                        }
                    }
                }
                
                selecteIndex = value;
                IndexAction?.Invoke(value);
            }
        }

        /// <summary>
        /// Sections are messages, and rows are their wrapped lines.
        /// </summary>
        int SGTableViewDataSource.NumberOfSectionsInTableView(SGTableView tableView)
        {
            return trimDataSource.Count;
        }

        int SGTableViewDataSource.numberOfRowsInSection(SGTableView tableView, int section)
        {
            var item = trimDataSource[section];
            return item.items.Count;
        }

        SGTableViewCell SGTableViewDataSource.CellForRowAtIndexPath(SGTableView tableView, SGIndexPath indexPath)
        {
            SGTableViewStoredTextCell cell = (SGTableViewStoredTextCell)tableView.DequeueReusableCell("StoredTextCell");
            // Reused cells keep their font, so the font and insets are reset only when they differ
            // from textFont.
            if (!cell.TitleLabel.Font.IsEqual(textFont))
            {
                cell.TitleLabel.Font = textFont;
                cell.TitleLabel.TitleEdgeInsets = new SGEdgeInsets(10, 10, 10, 10);
            }
            var item = trimDataSource[indexPath.Section];
            var storedId = item.items[indexPath.Row];
            cell.TitleLabel.SetText(storedId.text, storedId.charSizes);
            cell.BackgroundColor = item.isSelected ? SGColor.Gray : SGColor.White;
            return cell;
        }

        private class TableViewDelegate : SGTableViewDelegateItem
        {
            WeakObj<SGSearchVC> weakObj;

            internal TableViewDelegate(SGSearchVC vc)
            {
                weakObj = new WeakObj<SGSearchVC>(vc);
            }

            /// <summary>
            /// Every line row is 50 high, and a footer 10 high separates consecutive messages.
            /// </summary>
            public override float HeightForCell(SGTableView tableView, SGIndexPath indexPath)
            {
                return 50;
            }

            public override float HeightForFooter(SGTableView tableView, int section)
            {
                return 10;
            }

            public override void DidSelectRowAtIndexPath(SGTableView tableView, SGIndexPath indexPath)
            {
                if (!weakObj.Obj.isAllowSelect)
                {
                    return;
                }
                // The section indexes the displayed list, so it is mapped back to a dataSource
                // index before being stored as the selection.
                var item = weakObj.Obj.trimDataSource[indexPath.Section];
                weakObj.Obj.SelecteIndex = weakObj.Obj.dataSource.IndexOf(item);
            }
        }
    }
}
