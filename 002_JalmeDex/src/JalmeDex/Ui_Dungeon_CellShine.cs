/*
 * Makes a cell image flicker between two colors while it is flagged to shine, and toggles the
 * shine image and the "new" object with that flag. Shine stores the flag and colors and starts an
 * endless coroutine that tweens the image toward alternating colors. OnEnable restarts that loop
 * for shining cells, and OnDestroy stops it.
 */
using System;
using System.Collections;
using CommonCode;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace JalmeDex
{
	public class Ui_Dungeon_CellShine : MonoBehaviour
	{
		[SerializeField]
		private Image _shine;

		[SerializeField]
		private GameObject _new;

		private bool _isShine;

		/// <summary>
		/// Holds exactly the two colors the loop alternates between, read as index 0 and index 1.
		/// </summary>
		private Color[] _shineColors = new Color[2];

		private int shineId = 1;

		private float duration = 2f;

		private DG.Tweening.Tween tween;

		public void Shine(bool isShine, Color[] colors)
		{
			_isShine = isShine;
			_shine.gameObject.to(isShine);
			_new.to(isShine);
			_shineColors = colors;
			if (!isShine)
			{
				return;
			}
			// The image snaps to colors[0] and shineId restarts at 1, so the first tween heads
			// toward colors[1].
			_shine.color = colors[0];
			shineId = 1;
			DOTween.timeScale = 1f;
			// An inactive image gets no coroutine here. OnEnable starts one later because _isShine
			// is already set.
			if (_shine.isActiveAndEnabled)
			{
				// Stopping and killing first keeps repeated calls from stacking several loops on
				// one image.
				StopAllCoroutines();
				_shine.DOKill();
				StartCoroutine(doShine());
			}
		}

		private void OnEnable()
		{
			if (_isShine)
			{
				StopAllCoroutines();
				_shine.DOKill();
				StartCoroutine(doShine());
			}
		}

		private void OnDestroy()
		{
			StopAllCoroutines();
			_shine.DOKill();
		}

		private IEnumerator doShine()
		{
			while (true)
			{
				// Each step takes a random 0.2–1 s, and the wait matches the tween. With 0.5 s the
				// cell fades to colors[1], and shineId becomes 2, so the next step fades back to
				// colors[0].
				duration = UnityEngine.Random.Range(0.2f, 1f);
				tween = _shine.DOColor(_shineColors[shineId % 2], duration).SetUpdate(isIndependentUpdate: true);
				yield return new WaitForSecondsRealtime(duration);
				shineId++;
			}
		}
	}
}
