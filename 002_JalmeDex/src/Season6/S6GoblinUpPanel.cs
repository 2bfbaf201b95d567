/*
 * Builds one S6GoblinUpCell per configured goblin from a hidden template and keeps them in step. A
 * level-up in any cell, and each re-enable of the panel, refreshes every cell, since all of them
 * read the shared ore and depth state.
 */
using CommonCode;
using JalmeDex;
using System.Collections.Generic;
using UnityEngine;

namespace Season6
{
	public class S6GoblinUpPanel : MonoBehaviour
	{
		List<S6GoblinUpCell> _upCells = new List<S6GoblinUpCell>();

		public S6GoblinUpCell cellPre;


		void Start()
		{
			cellPre.gameObject.SetActive(false);

			for (int i = 0; i < SingletonConfig<S6Config>.instance.goblins.Count; i++)
			{
				var data = SingletonConfig<S6Config>.instance.goblins[i];
				var c = Instantiate(cellPre, cellPre.transform.parent);
				c.gameObject.SetActive(true);
				_upCells.Add(c);
				c.Show(i, data);
				c.onUpLvEvent = OnUpCellLv;
			}
		}

		void OnUpCellLv(S6GoblinUpCell cell)
		{
			foreach (var c in _upCells)
			{
				c.Refresh();
			}
		}

		/// <summary>
		/// On the first enable Start has not run yet, so the list is empty and nothing is
		/// refreshed.
		/// </summary>
		private void OnEnable()
		{
			foreach (var c in _upCells)
			{
				c.Refresh();
			}
		}
	}

}
