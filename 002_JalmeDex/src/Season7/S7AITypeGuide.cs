/*
 * Runs the one-step guide on the AI type drop list of the battle-day settings canvas. GuidEnter
 * calls onFinish at once when "aiType" is already complete. Otherwise it restarts the coroutine,
 * which waits for a click in the highlighted area, marks the key complete, saves and calls back.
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
	public class S7AITypeGuide : AS7Guide
	{
        /// <summary>
        /// Width and height of the click area, passed as the second entry of opArea.
        /// </summary>
        public Vector3 opSize = new Vector3(200f, 100f);
		public const string GUIDE_KEY = "aiType";
		public const string word1 = "s7_guide_aiType1";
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
			// Stops any earlier run on this component so only one run waits for the click.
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
			yield return SetAITypeTalk(word1);
			// The key is set only after the click, so a run stopped before the click shows the
			// guide again next time.
			S7Data.Data.self.setGuideComplete(GUIDE_KEY);
			S7Dao.Save(false);
			onFinish?.Invoke();
		}

		private IEnumerator SetAITypeTalk(string word)
		{
			// Waits in unscaled time, so a tiny time scale does not stall the guide.
			yield return new WaitForSecondsRealtime(0.6f);
            bool wait = true;
            Transform guidPoint = S7BDSetCanvas.instance.infoPanel.aiTypeDropList.transform;
            Vector3 guidWordPos = GetGuidPos(guidPoint);
            GuideInfos guideInfos = new GuideInfos(word);
            guideInfos.opType = GuideOpType.OpArea;
            guideInfos.posType = GuidePos.LeftDown;
            guideInfos.opArea = new[] { guidWordPos, opSize };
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
