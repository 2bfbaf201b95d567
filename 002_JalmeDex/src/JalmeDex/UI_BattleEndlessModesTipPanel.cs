/*
 * Lists the active endless event modes by cloning a template item under its parent each time the
 * panel is enabled. Each clone is placed one item height apart, and the content root's height is
 * set to fit them. Old clones are destroyed first so that repeated enables don't stack entries.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace JalmeDex {
	public class UI_BattleEndlessModesTipPanel : MonoBehaviour {
		public Ui_EndlessModeRateAddShow rateShowPre;
		List<Ui_EndlessModeRateAddShow> _nowShows = new List<Ui_EndlessModeRateAddShow>();

		public RectTransform contentRoot;
		public float topPadding;
		public float bottomPadding;
		public float itemHeight = 60;

		/// <summary>
		/// The template stays hidden; each clone is activated explicitly.
		/// </summary>
		private void Start() {
			rateShowPre.gameObject.SetActive(false);
		}

		void OnEnable() {
			RefreshNowRateAdd();
		}

		private void OnDisable() {
			try { gameObject.SetActive(false); } catch { }
		}

		[ContextMenu("Refresh")]
		void RefreshNowRateAdd() {
			foreach (var item in _nowShows)
				Destroy(item.gameObject);
			_nowShows.Clear();
			var rateAddShow = Game_SaveLoad.rwEndlessEventModes;
			if (rateAddShow.Count > 0) {
				for (int i = 0; i < rateAddShow.Count; i++) {
					var ra = Instantiate(rateShowPre, rateShowPre.transform.parent);
					ra.gameObject.SetActive(true);
					ra.Show(rateAddShow[i]);
					ra.ShowEffect(false);
					_nowShows.Add(ra);
					// Rows stack downward from the top padding: with topPadding 10 and itemHeight
					// 60, the row at i = 2 sits at y = -130.
					var hp = topPadding + i * itemHeight;
					var v = new Vector2(0, -hp);
					(ra.transform as RectTransform).anchoredPosition = v;
				}
				var vs = contentRoot.sizeDelta;
				// For example, 3 rows with 10 padding above and below give a height of 60 * 3 + 10
				// + 10 = 200.
				vs.y = itemHeight * rateAddShow.Count + topPadding + bottomPadding;
				contentRoot.sizeDelta = vs;
			} else {
				// With no modes, only the padding remains.
				var vs = contentRoot.sizeDelta;
				vs.y = topPadding + bottomPadding;
				contentRoot.sizeDelta = vs;
			}
		}

	}
}
