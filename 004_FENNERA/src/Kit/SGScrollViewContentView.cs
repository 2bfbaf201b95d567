/*
 * Internal view placed inside a scroll view, whose HadLayoutSolver override always returns true.
 */
using FENNERA.Kit.render;

namespace FENNERA.Kit {
    /// <summary>
    /// ScrollView所包含的ContentView,可用此VIEW设置其子VIEW的位置
    /// </summary>
    internal class SGScrollViewContentView : SGView {

        protected override bool HadLayoutSolver {
            get
            {
				return true;
			}
		}

		public SGScrollViewContentView(): base() {
            
        }
    }
}
