/*
 * A clickable filter entry that passes itself to the callback stored by Init and switches its
 * CustomUiState between the "selected" and "unselected" states.
 */
using UnityEngine;

namespace JalmeDex
{
	public class Ui_SkinChange_FiltrateItem : MonoBehaviour
	{
		[SerializeField]
		private Ui_SkinChange.eSkinFiltrateType _type;

		[SerializeField]
		private CustomUiState _uiState;

		private System.Action<Ui_SkinChange_FiltrateItem> _onClick;

		public Ui_SkinChange.eSkinFiltrateType rType
		{
			get { return _type; }
		}

		public void Init(System.Action<Ui_SkinChange_FiltrateItem> onClick)
		{
			_onClick = onClick;
		}

		public void OnClick()
		{
			// Init must be called before the first click, because the stored callback is invoked
			// as it stands.
			_onClick(this);
		}

		public void ChangeState(bool isSelect)
		{
			_uiState.Change(isSelect ? "selected" : "unselected");
		}
	}
}
