/*
 * Shows a single talk bubble, then marks "joinOrCreate" complete, saves and calls onFinish. If the
 * key is already complete, GuidEnter calls onFinish at once.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using CommonCode;
using JalmeDex;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Season7
{
	public class S7JoinOrCreateGuide : AS7Guide
	{
		public const string GUIDE_KEY = "joinOrCreate";
		public const string word1 = "s7_guide_joinOrCreate";
		public bool IsFinish()
		{
			return S7Data.Data.self.isGuideComplete(GUIDE_KEY);
		}

		public void GuidEnter(Action onFinish)
		{
			if (S7Data.Data.self.isGuideComplete(GUIDE_KEY))
			{
				onFinish?.Invoke();
				return;
			}
			// Stops any earlier run on this component so only one bubble waits at a time.
			StopAllCoroutines();
			StartCoroutine(DoEnterGuid(onFinish));
		}
		
		private void DoGuidEnter()
		{
			StopAllCoroutines();
			StartCoroutine(DoEnterGuid(null));
		}
		
		
		private IEnumerator DoEnterGuid(Action onFinish)
		{
			yield return CommonTalk(word1);
			// Set only after the bubble is dismissed, so stopping the coroutine earlier leaves the
			// guide pending.
			S7Data.Data.self.setGuideComplete(GUIDE_KEY);
			S7Dao.Save(false);
			onFinish?.Invoke();
		}
	}
}
