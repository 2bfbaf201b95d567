/*
 * Shows a debug panel as a table, with one section per DebuggerCell. Row 0 of each section is a
 * header holding the cell's name. When the cell is selected, row 1 is the DebuggerCell instance
 * itself. Tapping a header flips IsSelected and then inserts or deletes row 1, and
 * numberOfRowsInSection reads the same flag, so the row count and the table edit stay in step.
 * Header rows are 60 tall, while content rows are measured by laying the cell out at the table's
 * width.
 */
using System;
using UnityEngine;
using FENNERA.Kit;
using FENNERA.Kit.Layout;

namespace FENNERA.Bridge.Debugger
{
	internal class DebugVC : SGViewController, SGTableViewDataSource
	{
		/// <summary>
		/// Section index equals array index. The caller's array is stored by reference.
		/// </summary>
		private DebuggerCell[] dataSource;

		public DebugVC (DebuggerCell[] views)
		{
			this.dataSource = views;
		}

		private SGTableView tableView;
		/// <summary>
		/// The table is created on first access. The registered "StoredTextCell" identifier is the
		/// one CellForRowAtIndexPath dequeues for header rows, and both the delegate and the data
		/// source point back at this controller.
		/// </summary>
		private SGTableView TableView {
			get {
				if(tableView == null) {
					tableView = new SGTableView (default(SGRect));
					tableView.RegisterCell ("StoredTextCell", typeof (SGTableViewStoredTextCell));
					tableView.Delegate = new TableViewDelegate (this);
					tableView.DataSource = this;
				}
				return tableView;
			}
		}

		protected override void ViewDidLoad ()
		{
			// The table is added to View before constraints are made against View.
			InitWithUserInterface ();
			AutoLayoutSetting ();
		}

		private void InitWithUserInterface ()
		{
			View.BackgroundColor = SGColor.Black;
			View.AddSubView (TableView);
			// Using the backing field here is fine, because the TableView getter on the line above
			// has already created the table.
			tableView.ReloadData ();
		}

		private void AutoLayoutSetting ()
		{
			// Centered with full height, and 20 narrower than View, which leaves 10 on each side.
			TableView.MakeConstraints ((make)=>{
				make.Center.Eq (this.View);
				make.Width.Eq (this.View).Offset (-20);
				make.Height.Eq (this.View);
			});
		}


		#region TableViewDataSource
		int SGTableViewDataSource.NumberOfSectionsInTableView(SGTableView tableView) {
			return dataSource.Length;
		}
		int SGTableViewDataSource.numberOfRowsInSection(SGTableView tableView, int section) {
			// Returns 2 when expanded (header plus content) and 1 when collapsed.
			return dataSource [section].IsSelected ? 2 : 1;
		}
		SGTableViewCell SGTableViewDataSource.CellForRowAtIndexPath(SGTableView tableView, SGIndexPath indexPath) {
			DebuggerCell cell = dataSource [indexPath.Section];
			// Row 0 gets a dequeued header cell. Any other row returns the DebuggerCell itself, so
			// each content row is a single long-lived instance.
			if (indexPath.Row == 0) {
				SGTableViewStoredTextCell label = (SGTableViewStoredTextCell)tableView.DequeueReusableCell("StoredTextCell");
				// An empty title marks a newly created header that still needs styling, while
				// reused headers keep their earlier style and only get new text.
				if (string.IsNullOrEmpty (label.TitleLabel.Text)) {
					label.TitleLabel.TextAlignment = SGTextAligment.Center;
					label.BackgroundColor = SGColor.White;
					label.TitleLabel.Font = SGFont.System (30);
				}
				label.TitleLabel.Text = cell.name;
				return label;
			}
			return cell;
		}
		#endregion

		#region TableViewDelegate
		private class TableViewDelegate : SGTableViewDelegateItem {
			/// <summary>
			/// Kept so the delegate can reach the controller's private dataSource.
			/// </summary>
			private DebugVC vc;
			internal TableViewDelegate(DebugVC vc) {
				this.vc = vc;
			}
			public override float HeightForCell(SGTableView tableView, SGIndexPath indexPath) {
				if (indexPath.Row == 0) return 60f;
				DebuggerCell cell = vc.dataSource [indexPath.Section];
				// A zero width means the cell has not been measured yet. It is sized to the table
				// width with zero height and laid out, and its resulting frame height is returned
				// now and on later calls.
				if (cell.Width == 0) {
					cell.Frame = new SGRect (0, 0, tableView.Width, 0);
					cell.LayoutIfNeeded ();
				}
				return cell.Frame.Height;
			}
			public override float HeightForFooter(SGTableView tableView, int section) {
				// Adds a 10-point gap below every section.
				return 10;
			}

			#region 高亮
			public override void DidHighlightRowAtIndexPath(SGTableView tableView, SGIndexPath indexPath) {
				// Only header rows change color, turning gray while pressed and back to white on
				// release.
				if(indexPath.Row != 0) return;

				tableView.CellForIndexPath (indexPath).BackgroundColor = SGColor.Gray;
			}
			public override void DidUnHighlightRowAtIndexPath(SGTableView tableView, SGIndexPath indexPath) {
				if(indexPath.Row != 0) return;

				tableView.CellForIndexPath (indexPath).BackgroundColor = SGColor.White;
			}
			#endregion

			#region 点击
			public override void DidSelectRowAtIndexPath(SGTableView tableView, SGIndexPath indexPath) {
				if(indexPath.Row != 0) return;

				DebuggerCell cell = vc.dataSource [indexPath.Section];
				// Setting IsSelected to true may run the cell's lazy loader, which fills it before
				// it is inserted. Because the flag changes before InsertRows,
				// numberOfRowsInSection already reports 2. For example, tapping the header of
				// collapsed section 3 inserts index path (3,1), and tapping it again deletes that
				// row.
				cell.IsSelected = !cell.IsSelected;
				bool isSelect = cell.IsSelected;

				SGIndexPath IndexPath = new SGIndexPath (indexPath.Section, indexPath.Row + 1);
				if (isSelect) {
					tableView.InsertRows (new SGIndexPath[1]{IndexPath});
				} else {
					tableView.DeleteRows (new SGIndexPath[1]{IndexPath});
				}
			}
			#endregion
		}
		#endregion
	}
}
