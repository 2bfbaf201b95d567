/*
 * Drives the five-step battle-day tutorial. The player clicks the first enemy map point, then the
 * battle button and the config area of the enemy config canvas, and then reads two talk bubbles.
 * Each step yields until the guide reports success. Only after the last step is "battleDay" set
 * complete, saved and onFinish invoked. Each step reads its target from a singleton canvas when it
 * starts, so that canvas must exist by then.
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
	public class S7BattleDayGuide : AS7Guide
	{
        /// <summary>
        /// Width and height of the click area over enemy map point 0.
        /// </summary>
        public Vector3 pointGuidSize = new Vector3(200f, 300f);
        /// <summary>
        /// Width and height of the click area over the enemy config region.
        /// </summary>
        public Vector3 pointConfigGuidSize = new Vector3(400, 200, 0);
        /// <summary>
        /// Added to the point's local y before conversion, e.g. a point at local y 50 gives an area
        /// centre at local y 250.
        /// </summary>
        public float pointGuidPosYOff = 200;
		public const string GUIDE_KEY = "battleDay";
		public const string word1 = "s7_guide_battleDay1";
		public const string word2 = "s7_guide_battleDay2";
		public const string word3 = "s7_guide_battleDay3";
		public const string word4 = "s7_guide_battleDay4";
		public const string word5 = "s7_guide_battleDay5";
		public bool IsFinish()
		{
			return S7Data.Data.self.isGuideComplete(GUIDE_KEY);
		}

		/// <summary>
		/// Returns through onFinish at once if the key is already complete, and otherwise restarts
		/// the sequence from the first step.
		/// </summary>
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
			// This 0.4s is added on top of the first step's own 0.3s, giving 0.7s of unscaled time
			// before the first bubble.
			yield return new WaitForSecondsRealtime(0.4f);
			yield return EnemyPoint1Guide(word1);
			// Opens the config for point 0 from code after the click, before the next step reads
			// the config canvas's battle button.
			S7BattleDayCanvas.instance.ShowPointConfig(0, false);
			yield return BattleBttGuide(word2);
			yield return EnemyConfigGuide(word3);
			yield return CommonTalk(word4);
			yield return CommonTalk(word5);
			S7Data.Data.self.setGuideComplete(GUIDE_KEY);
			S7Dao.Save(false);
			onFinish?.Invoke();
		}

		private IEnumerator EnemyPoint1Guide(string word)
		{
			yield return new WaitForSecondsRealtime(0.3f);
			Transform guidPoint = S7BattleDayCanvas.instance.enemyBattleMap.points[0].transform;
			
			// The offset is applied in the parent's local space and mapped back with the parent's
			// TransformPoint, so it scales and rotates with the map.
			Vector3 guidePos = guidPoint.transform.localPosition;
			guidePos.y += pointGuidPosYOff;
			Vector3 wordPos = guidPoint.transform.parent.TransformPoint(guidePos);
			bool wait = true;
			Vector3 guidWordPos = GetGuidPos(wordPos);
			GuideInfos guideInfos = new GuideInfos(word);
			guideInfos.opType = GuideOpType.OpArea;
			guideInfos.posType = GuidePos.RightCenter_Down;
			guideInfos.opArea = new[] { guidWordPos, pointGuidSize };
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

		private IEnumerator BattleBttGuide(string word)
		{
			yield return new WaitForSecondsRealtime(0.3f);
			Transform guidPoint = S7EnemyBattleDayConfigCanvas.instance.battleBtt.transform;

			bool wait = true;
			Vector3 guidWordPos = GetGuidPos(guidPoint);
			GuideInfos guideInfos = new GuideInfos(word);
			guideInfos.opType = GuideOpType.OpArea;
			guideInfos.posType = GuidePos.RightCenter_Up;
			// Uses a fixed 200 by 100 area, unlike the other steps, which read a field.
			guideInfos.opArea = new[] { guidWordPos, new Vector3(200f, 100f) };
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
		
		private IEnumerator EnemyConfigGuide(string word)
		{
			yield return new WaitForSecondsRealtime(0.3f);
			// guidPos on the config canvas supplies the centre of the config click area.
			Transform guidPoint = S7EnemyBattleDayConfigCanvas.instance.guidPos;
			
			bool wait = true;
			Vector3 guidWordPos = GetGuidPos(guidPoint);
			GuideInfos guideInfos = new GuideInfos(word);
			guideInfos.opType = GuideOpType.OpArea;
			guideInfos.posType = GuidePos.RightDown;
			guideInfos.opArea = new[] { guidWordPos, pointConfigGuidSize };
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
