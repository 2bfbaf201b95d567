/*
 * Shows a dungeon's clear progress as a fill bar, a percentage label and star sprites for the
 * Lock, Active and Complete states. In the Active state with a positive rateStep, the bar first
 * shows the previous rate. After a short delay it animates to the new rate, shakes the parent and
 * can fly an effect along the bar. Cleanup actions for these tweens are collected in _onDisable,
 * which runs on the next showProgress call or when the component is disabled.
 */
using System;
using CommonCode;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace JalmeDex
{
	public class Ui_Dungeon_Progress : MonoBehaviour
	{
		[SerializeField]
		private Image _dungeonClearBar;

		[SerializeField]
		private Text _dungeonClearRate;

		[SerializeField]
		private Image[] _stars;

		[SerializeField]
		private Sprite[] _starSprs;

		private Action _onDisable;

		private DG.Tweening.Tween _tween;

		private float _stepDuration = 1f;

		private int _showId;

		[SerializeField]
		private Transform _fxStartPos;

		[SerializeField]
		private Transform _fxEndPos;

		public void showProgress(ProgressState state, float rate, float rateStep = 0f, RefGameObject fx = null, Action onEnd = null)
		{
			// Kills the tweens left by an earlier animated call before the new state is applied.
			_onDisable?.Invoke();
			_onDisable = null;
			// Each call bumps _showId and captures the new value in curId. A delayed callback from
			// an older call then sees a mismatch and does nothing.
			_showId++;
			int curId = _showId;
			switch (state)
			{
			case ProgressState.Lock:
				_dungeonClearBar.gameObject.SetActive(value: false);
				_dungeonClearRate.gameObject.SetActive(value: false);
				ShowStar(0);
				break;
			case ProgressState.Active:
				_dungeonClearBar.gameObject.SetActive(value: true);
				_dungeonClearRate.gameObject.SetActive(value: true);
				if (rateStep > 0f)
				{
					// The start value is clamped at zero. With rate 0.6 and rateStep 0.25 the bar
					// starts at 0.35, and "#0%" shows it as "35%" before climbing to "60%".
					float startRate = (rate - rateStep).max(0f);
					_dungeonClearBar.fillAmount = startRate;
					_dungeonClearRate.textSet(startRate.ToString("#0%"));
					Ex.delayCallAbsLite(0.5f, delegate
					{
						// this == null uses Unity's destroyed-object check, so the callback is
						// skipped if the component was destroyed during the delay.
						if (!(this == null) && base.isActiveAndEnabled && curId == _showId)
						{
							DOTween.timeScale = 1f;
							base.transform.parent.DOShakePosition(1f, 10f, 100, 90f).SetUpdate(isIndependentUpdate: true);
							float curRate = startRate;
							// This tween only drives the label text, and the bar is filled by its
							// own tween below. Both use _stepDuration, so they finish together.
							_tween = DOTween.To(() => curRate, delegate(float val)
							{
								_dungeonClearRate.textSet(val.ToString("#0%"));
							}, rate, _stepDuration).SetUpdate(isIndependentUpdate: true);
							_dungeonClearBar.DOFillAmount(rate, _stepDuration).OnComplete(delegate
							{
								// onEnd is called only on this animated path. The Lock, Complete
								// and no-step branches never call it.
								onEnd?.Invoke();
							}).SetUpdate(isIndependentUpdate: true);
							// Registered inside the delayed callback, so it exists only once the
							// animation has actually begun.
							_onDisable = (Action)Delegate.Combine(_onDisable, (Action)delegate
							{
								if (base.transform.parent != null)
								{
									base.transform.parent.DOKill();
								}
								_dungeonClearBar.DOKill();
								_tween?.Kill();
							});
							if (fx != null && fx.loaded != null)
							{
								Transform fxTrans = UnityEngine.Object.Instantiate(fx.loaded, _fxStartPos).transform;
								// The effect starts at _fxEndPos's local offset scaled by
								// startRate and ends at that offset scaled by rate. For 0.35 to
								// 0.6 it moves from 35% to 60% of that vector.
								Vector3 localPosition = _fxEndPos.localPosition * startRate;
								Vector3 localPosition2 = _fxEndPos.localPosition * rate;
								fxTrans.localPosition = localPosition;
								fxTrans.DOLocalMove(localPosition2, _stepDuration).SetUpdate(isIndependentUpdate: true);
								_onDisable = (Action)Delegate.Combine(_onDisable, (Action)delegate
								{
									if (fxTrans != null)
									{
										fxTrans.DOKill();
									}
								});
							}
						}
					});
				}
				else
				{
					// Without a step the new rate is applied at once and nothing is delayed.
					_dungeonClearBar.fillAmount = rate;
					_dungeonClearRate.textSet(rate.ToString("#0%"));
				}
				ShowStar(1);
				break;
			case ProgressState.Complete:
				_dungeonClearBar.gameObject.SetActive(value: true);
				_dungeonClearRate.gameObject.SetActive(value: false);
				_dungeonClearBar.fillAmount = 1f;
				ShowStar(1);
				break;
			}
		}

		private void OnDisable()
		{
			_onDisable?.Invoke();
		}

		/// <summary>
		/// sprId indexes _starSprs: 0 for Lock, and 1 for Active and Complete.
		/// </summary>
		private void ShowStar(int sprId)
		{
			for (int i = 0; i < _stars.Length; i++)
			{
				_stars[i].sprite = _starSprs[sprId];
				_stars[i].SetNativeSize();
			}
		}
	}
}
