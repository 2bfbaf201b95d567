/*
 * Resizes a scroll content rect to match its items: fix adds up the heights of the items active in
 * the hierarchy and sets the content height from that sum and _minY.
 */
using System;
using UnityEngine;

namespace JalmeDex
{
	[Serializable]
	public class ContentFix
	{
		public void fix()
		{
			float num = 0f;
			foreach (RectTransform rectTransform in this._items)
			{
				if (rectTransform.gameObject.activeInHierarchy)
				{
					// Items hidden in the hierarchy add nothing, so hiding an item shrinks the
					// content the next time fix runs.
					num += rectTransform.sizeDelta.y;
				}
			}
			this._content.sizeDelta = new Vector2(this._content.sizeDelta.x, CommonCode.Ex.max(num, this._minY));
		}

		[SerializeField]
		private float _minY;

		[SerializeField]
		private RectTransform _content;

		[SerializeField]
		private RectTransform[] _items;
	}
}
