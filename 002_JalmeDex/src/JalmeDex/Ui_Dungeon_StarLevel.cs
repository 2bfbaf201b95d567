/*
 * Shows a number of stars and scales the whole row down when it is inactive.
 */
using CommonCode;
using UnityEngine;

namespace JalmeDex
{
	public class Ui_Dungeon_StarLevel : MonoBehaviour
	{
		[SerializeField]
		private RectTransform[] _stars;

		public void showStar(int level, bool isActive = false)
		{
			int i = 0;
			// Inactive rows are drawn at 70% scale. For level 2 with three stars, stars 0 and 1
			// show and star 2 hides.
			float num = (isActive ? 1f : 0.7f);
			base.transform.localScale = Vector2.one * num;
			for (; i < level; i++)
			{
				_stars[i].gameObject.SetActive(value: true);
			}
			int j = _stars.Length;
			for (; i < j; i++)
			{
				_stars[i].gameObject.SetActive(value: false);
			}
		}
	}
}
