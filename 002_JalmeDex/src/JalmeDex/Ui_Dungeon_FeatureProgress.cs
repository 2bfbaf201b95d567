/*
 * Tab-like entry for one dungeon feature that recolors its background and label for the selected
 * or unselected state. A button on it asks the parent dungeon UI to refresh.
 */
using CommonCode;
using UnityEngine;
using UnityEngine.UI;

namespace JalmeDex
{
	public class Ui_Dungeon_FeatureProgress : MonoBehaviour
	{
		[SerializeField]
		private Image _bg;

		[SerializeField]
		private Color _selectTypeTextColor;

		[SerializeField]
		private Color _notSelectTypeTextColor;

		[SerializeField]
		private Color _selectBgColor;

		[SerializeField]
		private Color _notSelectBgColor;

		[SerializeField]
		private Ui_Dungeon _root;

		public Text _typeText;

		public Vals_Dungeon.AdvDungeonDataCfg _data;

		/// <summary>
		/// Only colors change; selection state itself is kept elsewhere.
		/// </summary>
		public void SetStatus(bool isSelect)
		{
			_bg.color = (isSelect ? _selectBgColor : _notSelectBgColor);
			_typeText.color = (isSelect ? _selectTypeTextColor : _notSelectTypeTextColor);
		}

		public void ui_btnSelect()
		{
			// Passes no reference to this entry, so _root must work out the selection itself.
			_root.refreshAdvFeature();
		}
	}
}
