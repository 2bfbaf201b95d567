/*
 * Shows the two-step battle result tutorial. Both steps highlight the guidePos area of the battle
 * result canvas with different texts. After the second click, "battleResult" is marked complete
 * and saved, then onFinish runs. A key that is already complete skips straight to onFinish.
 */
using System;
using Season2;
using System.Collections;
using System.Collections.Generic;
using CommonCode;
using DataNet;
using JalmeDex;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Season7
{
	public class S7BattleResultGuide : AS7Guide
	{
        /// <summary>
        /// Width and height of the click area, reused by both steps.
        /// </summary>
        public Vector3 guideSize = new Vector3(300f, 100f);
		public const string GUIDE_KEY = "battleResult";
		public const string word1 = "s7_guide_battleResult1";
		public const string word2 = "s7_guide_battleResult2";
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
			// The same area is highlighted twice, so the player clicks it once per text.
			yield return ScoreGuide(word1);
			yield return ScoreGuide(word2);
			S7Data.Data.self.setGuideComplete(GUIDE_KEY);
			S7Dao.Save(false);
			onFinish?.Invoke();
		}

		private IEnumerator ScoreGuide(string word)
		{
			yield return new WaitForSecondsRealtime(0.3f);
			// Read again at each step, so if guidePos moves between steps, the new position is
			// used.
			Transform guidPoint = S7BattleResultCanvas.instance.guidePos;
			bool wait = true;
			Vector3 guidWordPos = GetGuidPos(guidPoint);
			GuideInfos guideInfos = new GuideInfos(word);
			guideInfos.opType = GuideOpType.OpArea;
			guideInfos.posType = GuidePos.RightUp;
			guideInfos.opArea = new[] { guidWordPos, guideSize };
			guideInfos.animDataId = 1;
			guideInfos.onOpSucc = (PointerEventData eventData) =>
			{
				wait = false;
			};
			
			Ui_Guide.showGuide(guideInfos, EInputAction.None);
			while (wait)
			{
				yield return null;
			}
		}
	}
}
