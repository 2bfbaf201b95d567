/*
 * Drives one ghost's speech and select animations and passes the spoken text to the shared
 * GhostSpeekPanel. The Animator is disabled at start and switched on only for speech or the select
 * animation. Speech and PlayIdleAni cross-fade back to "idle", then disable it after 0.3 s of real
 * time.
 */
using System;
using System.Collections;
using UnityEngine;

namespace Season2
{
	public class GhostSpeekHandler : MonoBehaviour
	{
		[NonSerialized]
		public bool leader;
		public Animator ani;

		private void Start()
		{
			ani.enabled = false;
		}

		public void Speek(string str)
		{
			// Coroutines cannot start on an inactive object, so an inactive ghost skips speaking
			// entirely, including the bubble text.
			if (gameObject.activeInHierarchy)
			{
				StopAllCoroutines();
				StartCoroutine(DoSpeek(str));
			}
		}

		IEnumerator DoSpeek(string str)
		{
			ani.enabled = true;
			ani.CrossFadeInFixedTime("ghostSpeek", 0.1f);
			float showTime = Season2Config.instance.data.talkSet.wordPanelShowTime;
			AComCanvas<GhostSpeekPanel>.instance.Speek(transform, leader, str, showTime);
			// This real-time wait uses the same showTime as the bubble's unscaled countdown, so
			// animation and bubble end together even when the time scale changes.
			yield return new WaitForSecondsRealtime(showTime);
			ani.CrossFadeInFixedTime("idle", 0.1f);
			ani.Update(0); // 这个是为了后续动画停止后成idle静止，不至于成为其他动画静止态
			yield return new WaitForSecondsRealtime(0.3f);
			ani.enabled = false;
		}

		public void PlaySelectAni()
		{
			StopAllCoroutines();
			ani.enabled = true;
			ani.CrossFadeInFixedTime("piaofu_xh", 0.1f);
		}

		public void PlayIdleAni()
		{
			// A disabled Animator is already resting, so there is nothing to fade.
			if(ani.enabled)
			{
				ani.CrossFadeInFixedTime("idle", 0.1f);
				if (gameObject.activeInHierarchy)
				{
					StartCoroutine(DoDelay(0.3f, () => { ani.enabled = false; }));
				}
			}
		}

		IEnumerator DoDelay(float time, Action onFinish)
		{
			yield return new WaitForSecondsRealtime(time);
			onFinish?.Invoke();
		}
	}
}
