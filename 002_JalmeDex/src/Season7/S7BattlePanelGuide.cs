/*
 * Runs the four-step battle panel tutorial. Two talk bubbles come first, then clicks at
 * setBDGuidPos and rewardTimeGuidPos, which are assigned in the inspector. GuidEnter calls
 * onFinish at once if "battlePanel" is complete. Otherwise it restarts the sequence, and
 * completion is saved only after the final click.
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
	public class S7BattlePanelGuide : AS7Guide
	{
        /// <summary>
        /// Width and height of the click area centred at setBDGuidPos.
        /// </summary>
        public Vector3 setBDOPpWh = new Vector3(200f, 100f);
        /// <summary>
        /// Width and height of the click area centred at rewardTimeGuidPos, twice as wide as the
        /// set-BD area by default.
        /// </summary>
        public Vector3 rewardTimeGuidOPpWh = new Vector3(400f, 100f);
        /// <summary>
        /// Must be assigned before SetBDTalk runs, because GetGuidPos reads its position.
        /// </summary>
        public Transform setBDGuidPos;
        public Transform rewardTimeGuidPos;
		public const string GUIDE_KEY = "battlePanel";
		public const string word1 = "s7_guide_battlePanel1";
		public const string word2 = "s7_guide_battlePanel2";
		public const string word3 = "s7_guide_battlePanel3";
		public const string word4 = "s7_guide_battlePanel4";
		
		public bool IsFinish()
		{
			return S7Data.Data.self.isGuideComplete(GUIDE_KEY);
		}

		/// <summary>
		/// onFinish defaults to null and is invoked with ?., so callers may omit it.
		/// </summary>
		public void GuidEnter(Action onFinish = null)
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
			// Each yield on a nested iterator resumes only when that step's wait loop ends, so the
			// bubbles appear strictly one after another.
			yield return CommonTalk(word1);
			yield return CommonTalk(word2);
			yield return SetBDTalk(word3);
			yield return RewardTimeGuide(word4);
			// Reached only after all four steps. Stopping the coroutine earlier leaves the key
			// unset.
			S7Data.Data.self.setGuideComplete(GUIDE_KEY);
			S7Dao.Save(false);
			onFinish?.Invoke();
		}

		private IEnumerator SetBDTalk(string word)
		{
			yield return new WaitForSecondsRealtime(0.3f);
			bool wait = true;
			Vector3 guidWordPos = GetGuidPos(setBDGuidPos);
			GuideInfos guideInfos = new GuideInfos(word);
			guideInfos.opType = GuideOpType.OpArea;
			guideInfos.posType = GuidePos.RightUp;
			guideInfos.opArea = new[] { guidWordPos, setBDOPpWh };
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
		
		private IEnumerator RewardTimeGuide(string word)
		{
			yield return new WaitForSecondsRealtime(0.3f);
			bool wait = true;
			Vector3 guidWordPos = GetGuidPos(rewardTimeGuidPos);
			GuideInfos guideInfos = new GuideInfos(word);
			guideInfos.opType = GuideOpType.OpArea;
			guideInfos.posType = GuidePos.RightUp;
			guideInfos.opArea = new[] { guidWordPos, rewardTimeGuidOPpWh };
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
