/*
 * Displays a time string and forwards button clicks to onTimeClickEvent, which may have no
 * subscribers.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
namespace Season2 {
    public class UIDeptTimeBar : MonoBehaviour {

		public Action onTimeClickEvent;

		public Text timeTxt;

		public void ShowTimeStr(string str)
        {
			timeTxt.text = str;
        }

		public void OnTimeBttClick()
        {
			onTimeClickEvent?.Invoke();
		}
	}
}
