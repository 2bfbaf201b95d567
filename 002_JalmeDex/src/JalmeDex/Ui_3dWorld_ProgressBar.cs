/*
 * Animates an image fill toward a target, rising and falling at separate speeds driven by game
 * delta time. It shows a max marker only when the target is full.
 */
namespace JalmeDex
{
	public class Ui_3dWorld_ProgressBar : JalmeDex.Ui_3dWorld_Cell
	{
		[UnityEngine.SerializeField]
		private UnityEngine.UI.Image _imageFill;
		[UnityEngine.SerializeField]
		private UnityEngine.GameObject _maxFill;
		public float _fillAddTime = 2f;
		public float _fillReduceTime = 0.5f;
		public float rwImageFill
		{
			get
			{
				return _imageFill.fillAmount;
			}
			set
			{
				_imageFill.fillAmount = value;
			}
		}
		public void setFill(float fillAmont)
		{
			// Coroutines cannot start on an inactive object, so the value is set at once.
			if (!isActiveAndEnabled)
			{
				_imageFill.fillAmount = fillAmont;
				return;
			}
			if (_coFillAmont != null)
			{
				StopCoroutine(_coFillAmont);
				_coFillAmont = null;
			}
			_coFillAmont = coFillAmont(fillAmont);
			StartCoroutine(_coFillAmont);
		}
		private System.Collections.IEnumerator _coFillAmont;
		private System.Collections.IEnumerator coFillAmont(float fillAmont)
		{
			if (_imageFill.fillAmount == fillAmont)
			{
				yield break;
			}
			float addSpeed = 1f / _fillAddTime;
			// Speeds are in full bars per second: with the 2 s default, filling from 0.2 to 0.8
			// takes about 1.2 s.
			float reduceSpeed = 1f / _fillReduceTime;
			if (_imageFill.fillAmount < fillAmont)
			{
				while (_imageFill.fillAmount < fillAmont)
				{
					_imageFill.fillAmount += addSpeed * CommonCode.Glb.rGameDTime;
					if (_maxFill != null)
					{
						_maxFill.gameObject.SetActive(fillAmont >= 1f);
					}
					yield return null;
				}
			}
			else
			{
				while (_imageFill.fillAmount > fillAmont)
				{
					_imageFill.fillAmount -= reduceSpeed * CommonCode.Glb.rGameDTime;
					if (_maxFill != null)
					{
						_maxFill.gameObject.SetActive(fillAmont >= 1f);
					}
					yield return null;
				}
			}
			// Snaps to the exact target, since the last step can overshoot it.
			_imageFill.fillAmount = fillAmont;
			if (_maxFill != null)
			{
				_maxFill.gameObject.SetActive(fillAmont >= 1f);
			}
			_coFillAmont = null;
		}
	}
}
