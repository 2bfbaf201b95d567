/*
 * Lists one collapsible S6UISmeltCell per craft formula. Cells are destroyed and rebuilt from the
 * config on every enable; each starts closed and the first is then opened without animation.
 * Open-state changes mark the layout for rebuild, and a craft re-opens every open cell so their
 * cost counts reflect what was spent.
 */
using CommonCode;
using JalmeDex;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Season6
{
	public class S6SmeltPanel : MonoBehaviour
	{
		List<S6UISmeltCell> _cellList = new List<S6UISmeltCell>();
		public S6UISmeltCell cellPre;
        public VerticalLayoutGroup layout;
		// Start is called before the first frame update
		void Start()
		{
			cellPre.gameObject.SetActive(false);
		}

		/// <summary>
		/// Open recomputes each open cell's need counts and make button against the resources just
		/// spent.
		/// </summary>
		void OnMake(S6UISmeltCell cell)
		{
            foreach (var s in _cellList)
            {
                if (s.IsOpen())
                {
					s.Open();
                }
            }
		}
        void OnCellOpenChange()
        {
            // A cell's height changes when it opens or closes, so the vertical layout has to
            // recompute positions.
            LayoutRebuilder.MarkLayoutForRebuild(layout.transform as RectTransform);
        }

		private void OnEnable()
		{
			foreach (var c in _cellList)
            {
				Destroy(c.gameObject);
            }
			_cellList.Clear();

			for (int i = 0; i < SingletonConfig<S6Config>.instance.craft.formulas.Count; i++)
			{
				var f = SingletonConfig<S6Config>.instance.craft.formulas[i];
				var c = Instantiate(cellPre, cellPre.transform.parent);
				c.gameObject.SetActive(true);
				c.Init(f);
				// Close starts a height tween; the first cell's SmoothOpen(false) completes that
				// tween before setting the open height.
				c.Close();
				c.onOpenChange = OnCellOpenChange;
				c.onMakeEvent = OnMake;
				_cellList.Add(c);
			}
            if (_cellList.Count > 0)
            {
				_cellList[0].SmoothOpen(false);
            }
		}
	}

}
