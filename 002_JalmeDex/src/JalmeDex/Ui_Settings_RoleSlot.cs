/*
 * Draws one role slot in a selection row. It switches between a filled look and an empty look,
 * marks the chosen slot, and reports its slot number when clicked.
 */
using System;
using CommonCode;
using UnityEngine;
using UnityEngine.UI;

namespace JalmeDex
{
	public class Ui_Settings_RoleSlot : MonoBehaviour
	{
		public void setActive(bool isChoose, bool isEmpty, int slot, string _headid, Action<int> onClick)
		{
			this._slot = slot;
			this._onClick = onClick;
			// The slot number and callback are kept even when the object is inactive in the
			// hierarchy, but the visual update is skipped entirely in that case.
			if (base.gameObject.activeInHierarchy)
			{
				GameObject[] rolePart = this._rolePart;
				for (int i = 0; i < rolePart.Length; i++)
				{
					Ex_GameObject.to(rolePart[i], !isEmpty);
				}
				rolePart = this._emptyPart;
				for (int i = 0; i < rolePart.Length; i++)
				{
					Ex_GameObject.to(rolePart[i], isEmpty);
				}
				// The width stays 227.7, while the height is 232 for an empty slot and 271 for a
				// filled one.
				this._rect_bg.sizeDelta = new Vector2(227.7f, isEmpty ? 232 : 271);
				this._img_name.color = (isEmpty ? this._color_empty : this._color_role);
				// The chosen slot is scaled to 1.2 and sits upright; the others stay at normal
				// size, tilted 2 degrees about the z axis.
				if (isChoose)
				{
					base.gameObject.transform.localScale = Vector3.one * 1.2f;
					base.gameObject.transform.localRotation = Quaternion.Euler(0f, 0f, 0f);
					Ex_GameObject.to(this._sel, true);
				}
				else
				{
					base.gameObject.transform.localScale = Vector3.one;
					base.gameObject.transform.localRotation = Quaternion.Euler(0f, 0f, 2f);
					Ex_GameObject.to(this._sel, false);
				}
				this.UpdateHead(_headid);
			}
		}

		public void ui_btnClick()
		{
			Action<int> onClick = this._onClick;
			if (onClick != null)
			{
				onClick(this._slot);
			}
		}

		public void UpdateHead(string _head)
		{
			// With no icon image assigned, the head lookup is skipped.
			if (this._PlayerHeadIcon != null)
			{
				Vals_HeadPortrait.HeadPortraitData dataBak = Vals_HeadPortrait.Inst.GetData(_head);
				// An unknown head id falls back to the base portrait, so the icon still gets a
				// sprite.
				if (dataBak == null)
				{
					dataBak = Vals_HeadPortrait.Inst.mBaseProtrait;
				}
				this._PlayerHeadIcon.sprite = dataBak._spriteIcon;
			}
		}

		public Text _textLv;

		public GameObject _sel;

		public Text _textName;

		[SerializeField]
		private GameObject[] _rolePart;

		[SerializeField]
		private GameObject[] _emptyPart;

		[SerializeField]
		private RectTransform _rect_bg;

		[SerializeField]
		private Image _img_name;

		[SerializeField]
		private Color _color_role;

		[SerializeField]
		private Color _color_empty;

		public Image _PlayerHeadIcon;

		private Action<int> _onClick = null;

		private int _slot = 0;
	}
}
