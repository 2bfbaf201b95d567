/*
 * Battle HUD showing score, score multiplier and combo count, and spawning a combo effect clone at
 * most once per frame. OnEnable clears the effect, hides the combo, and destroys every clone left
 * from earlier use.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
namespace JalmeDex
{
	public class Ui_dunComboBattle : MonoBehaviour
	{
		public Text scoreTxt;

		public Text scoreMulTxt;

		public Text comboTxt;

		public GameObject comboRoot;

		public Animation comboAni;

		public GameObject comboEffect;

		private int _lastEffectFrame;

		private List<GameObject> _nowObjs = new List<GameObject>();

		private void OnEnable()
		{
			// -1 never equals Time.frameCount, so the first combo after enabling always plays.
			_lastEffectFrame = -1;
			comboEffect.gameObject.SetActive(false);
			comboRoot.gameObject.SetActive(false);
			// Clones already destroyed elsewhere read as null and are skipped before the list is
			// cleared.
			foreach (GameObject nowObj in _nowObjs)
			{
				if (nowObj != null)
				{
					UnityEngine.Object.Destroy(nowObj);
				}
			}
			_nowObjs.Clear();
		}

		private void PlayComboEffect()
		{
			// Several ShowCombo calls in one frame update the text but create only one effect and
			// one animation restart.
			if (_lastEffectFrame != Time.frameCount)
			{
				_lastEffectFrame = Time.frameCount;
				GameObject gameObject = UnityEngine.Object.Instantiate(comboEffect, comboEffect.transform.parent);
				gameObject.gameObject.SetActive(value: true);
				_nowObjs.Add(gameObject);
				comboAni.Play("combo");
			}
		}

		public void SetScore(string str)
		{
			scoreTxt.text = str;
		}

		public void SetScoreMul(float mulValue)
		{
			// Uses default float formatting, so 1.5 shows "x1.5" and 2 shows "x2".
			scoreMulTxt.text = "x" + mulValue;
		}

		public void ShowCombo(int count)
		{
			comboTxt.text = "x" + count;
			comboRoot.SetActive(value: true);
			PlayComboEffect();
		}

		public void HideCombo()
		{
			comboRoot.SetActive(value: false);
		}
	}
}
