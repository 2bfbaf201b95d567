/*
 * A table cell holding a vertical stack of rows built from Debugger Item descriptors: Label,
 * Switch, Button, Menu and TextField. Each row is a horizontal stack with a white title label
 * followed by a control wired to the item's listener. OnLazyLoad stores a callback that runs only
 * the first time IsSelected becomes true, so rows can be built just before DebugVC inserts the
 * cell. GetCustomConstraints ties the layout width to the frame width, which lets the height
 * follow from the content at a given width.
 */
using System;
using static FENNERA.Debugger;
using FENNERA.Kit;
using FENNERA.Kit.Cassowary;
using FENNERA.Kit.Event;
using FENNERA.Kit.Layout;

namespace FENNERA.Bridge.Debugger
{
	internal class DebuggerCell : SGTableViewCell
	{
		/// <summary>
		/// Passed to the base constructor, and shown by DebugVC as the section header text.
		/// </summary>
		public readonly string name;
		/// <summary>
		/// Set to null after its first run, so loading happens at most once per cell.
		/// </summary>
		private Action<DebuggerCell> onLazyLoad;
		private SGStatckView statckView;
		/// <summary>
		/// Every AddStack* method appends one horizontal row here. Rows are separated by 10, with
		/// 10 of inset at the top and bottom.
		/// </summary>
		private SGStatckView StatckView {
			get {
				if (statckView == null) {
					statckView = new SGStatckView (default(SGRect)) {
						Axis = StatckViewAxis.Vertical,
						Alignment = StatckViewAlignment.Fill,
						EdgeInsets = new SGEdgeInsets (10, 0, 10, 0),
						Spacing = 10
					};
				}
				return statckView;
			}
		}
		private bool isSelected;

		/// <summary>
		/// Returns this so it can be chained, for example new DebuggerCell("x").OnLazyLoad(c =&gt;
		/// c.AddStackItem(items)).
		/// </summary>
		public DebuggerCell OnLazyLoad (Action<DebuggerCell> lazyLoad)
		{
			this.onLazyLoad = lazyLoad;
			return this;
		}
		public bool IsSelected {
			get {
				return isSelected;
			}
			set {
				// Assigning the current value does nothing, so repeated selects cannot re-run
				// anything.
				if(value == this.isSelected) return;

				this.isSelected = value;

				// The callback runs only on a false-to-true change. Once it has been nulled, later
				// selections skip it.
				if(value && onLazyLoad != null)
				{
					onLazyLoad(this);
					onLazyLoad = null;
				}
			}
		}

		public DebuggerCell(string name) : base(name)
		{
			this.name = name;
			AddSubView(StatckView);
			// The stack takes the cell's center and size, so the cell's height is the stack's
			// height.
			statckView.MakeConstraints((make) => {
				make.Center.And.Size.Eq(this);
			});
		}

		internal override Constraint[] GetCustomConstraints ()
		{
			// Pins the width expression to the current Frame.Width, so the width that
			// HeightForCell assigns drives the layout.
			return new Constraint[]{
				LayoutRect.GetExpression(LayoutAttribute.Width) | WeightedRelation.Eq(1001001000) | Frame.Width,
			};
		}


		private DebuggerCell AddStackLabel(Label item) {
			SGStatckView stackView = new SGStatckView (default(SGRect)) {
				Axis = StatckViewAxis.Horizontal,
				Alignment = StatckViewAlignment.Fill,
				Spacing = 10,
			};
			SGLabel title = new SGLabel(default(SGRect)) {
				BackgroundColor = SGColor.Clear,
				TextColor = SGColor.White,
				Font = SGFont.System(26),
				Text = item.name,
			};
			// The value is right-aligned, placing it at the far end of the row opposite the title.
			SGLabel value = new SGLabel(default(SGRect)) {
				BackgroundColor = SGColor.Clear,
				TextAlignment = SGTextAligment.Right,
				TextColor = SGColor.White,
				Font = SGFont.System(26),
				HorizontalHuggingPriority = 2,
				Text = item.value,
			};
			stackView.AddSubView(title);
			stackView.AddSubView(value);
			StatckView.AddSubView(stackView);
			stackView.MakeConstraints((make)=>{
				// Every row built by these methods is fixed at a height of 50.
				make.Height.Eq(50);
			});
			return this;
		}

		private DebuggerCell AddStackSwitch(Switch item) {
			SGStatckView stackView = new SGStatckView (default(SGRect)) {
				Axis = StatckViewAxis.Horizontal,
				Alignment = StatckViewAlignment.Fill,
				Spacing = 10,
			};
			SGLabel title = new SGLabel(default(SGRect)) {
				BackgroundColor = SGColor.Clear,
				TextColor = item.listener != null ? SGColor.White : SGColor.Red,
				Font = SGFont.System(26),
				Text = item.name,
			};
			SGSwitch switch_ = new SGSwitch () {
				IsSelected = item.value,
				HorizontalHuggingPriority = 2,
				UserInteractionEnabled = item.listener != null,
			};
			if(item.listener != null) {
				switch_.RegisterControlEvent (SGControlEvent.ValueChange, (control) => {
					// Passes the switch's new selection state to the listener.
					item.listener (switch_.IsSelected);
				});
			}
			stackView.AddSubView(title);
			stackView.AddSubView(switch_);
			StatckView.AddSubView(stackView);
			switch_.MakeConstraints ((make)=>{
				make.Width.Eq (100);
				make.Height.Eq (50);
			});
			return this;
		}

		private DebuggerCell AddStackButton(Button item) {
			SGStatckView stackView = new SGStatckView (default(SGRect)) {
				Axis = StatckViewAxis.Horizontal,
				Alignment = StatckViewAlignment.Fill,
				Spacing = 10,
			};
			SGLabel title = new SGLabel(default(SGRect)) {
				BackgroundColor = SGColor.Clear,
				TextColor = SGColor.White,
				Font = SGFont.System(26),
				Text = item.name,
			};
			SGButton button = new SGButton (default(SGRect)) {
				Font = SGFont.System(26),
				TitleEdgeInsets = new SGEdgeInsets(0, 30, 0, 30),
				HorizontalHuggingPriority = 2,
			};
			button.SetTitleForState (item.value, SGControlState.Normal);
			button.RegisterControlEvent (SGControlEvent.TouchUpInside, (control) => {
				// The listener is checked at tap time, so with no listener a tap does nothing, and
				// unlike the switch row the title stays white.
				if(item.listener != null) item.listener();
			});
			stackView.AddSubView(title);
			stackView.AddSubView(button);
			StatckView.AddSubView(stackView);
			button.MakeConstraints ((make)=>{
				make.Height.Eq (50);
				// The control width comes from the item, and the title takes the rest of the row.
				make.Width.Eq (item.width);
			});
			return this;
		}

		private DebuggerCell AddStackMenu(Menu item) {
			SGStatckView stackView = new SGStatckView (default(SGRect)) {
				Axis = StatckViewAxis.Horizontal,
				Alignment = StatckViewAlignment.Fill,
			};
			SGLabel title = new SGLabel(default(SGRect)) {
				BackgroundColor = SGColor.Clear,
				TextColor = SGColor.White,
				Font = SGFont.System(26),
				Text = item.name,
			};
			SGMenuView menu = new SGMenuView (item.name, default(SGRect)) {
				Font = SGFont.System(26),
				TitleEdgeInsets = new SGEdgeInsets(0, 30, 0, 30),
				HorizontalHuggingPriority = 2,
			};
			menu.SetDataSource (item.value);
			// The index is set after SetDataSource, since it refers to an entry of item.value.
			menu.Index = item.index;
			menu.RegisterControlEvent (SGControlEvent.ValueChange, (control) => {
				// Reports the newly chosen index.
				if(item.listener != null) item.listener(menu.Index);
			});
			stackView.AddSubView(title);
			stackView.AddSubView(menu);
			StatckView.AddSubView(stackView);
			menu.MakeConstraints ((make)=>{
				make.Height.Eq (50);
				make.Width.Eq (item.width);
			});
			return this;
		}

		private DebuggerCell AddStacTextField(TextField item) {
			SGStatckView stackView = new SGStatckView (default(SGRect)) {
				Axis = StatckViewAxis.Horizontal,
				Alignment = StatckViewAlignment.Fill,
			};
			SGLabel title = new SGLabel(default(SGRect)) {
				BackgroundColor = SGColor.Clear,
				TextColor = SGColor.White,
				Font = SGFont.System(26),
				Text = item.name,
			};
			SGTextField text = new SGTextField (default(SGRect)) {
				Text = item.value,
			};
			text.RegisterControlEvent (SGControlEvent.ValueChange, (res) => {
				// Sends the field's current text on each change.
				if(item.listener != null) item.listener(res.Text);
			});
			stackView.AddSubView(title);
			stackView.AddSubView(text);
			StatckView.AddSubView(stackView);
			text.MakeConstraints ((make)=>{
				make.Height.Eq (50);
				make.Width.Eq (item.width);
			});
			return this;
		}

		public DebuggerCell AddStackItem (Item[] items)
		{
			// Rows are appended in array order, dispatched by runtime type. An item of any other
			// type adds no row. Returns this for chaining.
			for (int i = 0; i < items.Length; i++) {
				Item item = items[i];
				if(item is Label) {
					AddStackLabel ((Label)item);
				} else if(item is Switch) {
					AddStackSwitch ((Switch)item);
				} else if(item is Button) {
					AddStackButton ((Button)item);
				} else if(item is Menu) {
					AddStackMenu ((Menu)item);
				} else if(item is TextField) {
					AddStacTextField ((TextField)item);
				}
			}
			return this;
		}
	}
}
