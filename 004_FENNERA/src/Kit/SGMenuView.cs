/*
 * A button that shows a select menu through SGKitPop when tapped (TouchUpInside). The menu gets
 * the name, the options and the current index, and its callback sets Index. Index updates the
 * normal-state title from dataSource and fires ValueChange. Both SetDataSource and Index read
 * dataSource[index], so options must be set before either is used.
 */
using System;
using FENNERA.Kit.Event;

namespace FENNERA.Kit {
    /// <summary>
    /// 菜单选项(点击后会筹华出一个列表，里面有选项，点击选项后button会改变文字)
    /// </summary>
    public class SGMenuView: SGButton {

        public SGMenuView(string name, SGRect frame = default): base(frame) {
            RegisterControlEvent(SGControlEvent.TouchUpInside, (control) =>
            {
                SGKitPop.ShowSelectMenu(name, dataSource, index, (res) => {
                    Index = res;
                }, false);
            });
		}

		public void SetDataSource(string[] dataSource) {
			this.dataSource = dataSource;
			// The title comes from the current index, which is kept when the options are replaced.
			SetTitleForState(dataSource[index], SGControlState.Normal);
		}

		int index = 0;
		string[] dataSource;

        public int Index {
            get
            {
                return index;
            }
            set
            {
                // An unchanged index updates nothing and fires no ValueChange.
                if (index == value) {
                    return;
                }
                index = value;
				SetTitleForState(dataSource[index], SGControlState.Normal);
				PostValueChange();
			}
		}
	}
}
