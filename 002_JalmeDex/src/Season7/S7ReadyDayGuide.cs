/*
 * Runs the one-time "readyDay" tutorial as one coroutine of sequential steps. There are two talk
 * steps, then highlight steps on the first map point, its config target, the drop list and the
 * train button. Each highlight step waits 0.3 s of real time, shows a Ui_Guide over an area and
 * waits until the user acts on it. The guide is marked complete and saved only after all steps
 * finish.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using CommonCode;
using DataNet;
using Season2;
using Season4;
using JalmeDex;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Random = UnityEngine.Random;

namespace Season7 {
public class S7ReadyDayGuide : AS7Guide {
	/// <summary>
	/// pointGuidSize and pointConfigGuidSize are the highlight area sizes for the map-point step
	/// and the config step.
	/// </summary>
	public Vector3 pointGuidSize = new Vector3(200, 100);
	public Vector3 pointConfigGuidSize = new Vector3(200, 100, 0);
	/// <summary>
	/// Vertical offset added to the map point's local position before it is converted to world
	/// space.
	/// </summary>
	public float pointGuidPosYOff = 100;

	public const string GUIDE_KEY = "readyDay";

	public const string word1 = "s7_guide_readyDay1";
	public const string word2 = "s7_guide_readyDay2";
	public const string word3 = "s7_guide_readyDay3";
	public const string word4 = "s7_guide_readyDay4";
	public const string word5 = "s7_guide_readyDay5";
	public const string word6 = "s7_guide_readyDay6";

	public bool IsFinish() {
		return S7Data.Data.self.isGuideComplete(GUIDE_KEY);
	}
	
	/// <summary>
	/// If the guide is already complete, the callback runs at once and nothing is shown. Otherwise
	/// any running guide coroutine is stopped so two sequences never run together.
	/// </summary>
	public void GuidEnter(Action onFinish = null) {
		if (S7Data.Data.self.isGuideComplete(GUIDE_KEY)) {
			onFinish?.Invoke();
			return;
		}
		StopAllCoroutines();
		StartCoroutine(DoEnterGuid(onFinish));
	}

	private void DoGuidEnter() {
		StopAllCoroutines();
		StartCoroutine(DoEnterGuid(null));
	}

	private IEnumerator DoEnterGuid(Action onFinish) {
		yield return CommonTalk(word1);
		yield return CommonTalk(word2);
		yield return Point1Guide(word3);
		// Called before the steps that read their targets from
		// S7FriendReadyDayConfigCanvas.instance.
		S7ReadyDayCanvas.instance.ShowPointConfig(0);
		yield return Point1ConfigGuide(word4);
		yield return AffixGuide(word5);
		yield return TrainGuide(word6);
		// Completion is saved only here, so a guide that stops partway through starts from the
		// first step next time.
		S7Data.Data.self.setGuideComplete(GUIDE_KEY);
		S7Dao.Save(false);
		onFinish?.Invoke();
	}

	private IEnumerator Point1Guide(string word) {
		// Real-time seconds are used so the delay still passes when the time scale is reduced.
		yield return new WaitForSecondsRealtime(0.3f);
		var item = S7ReadyDayCanvas.instance.battleMap.points[0].transform;
		var pos = item.transform.localPosition;
		pos.y += pointGuidPosYOff;
		// The offset is applied in the parent's local space before converting to world. A local y
		// of 50 becomes 150 with the default 100.
		var guidPos = item.transform.parent.TransformPoint(pos);
		var wait = true;
		var pos1 = GetGuidPos(guidPos);
		var guideInfo = new GuideInfos(word);
		guideInfo.opType = GuideOpType.OpArea;
		guideInfo.posType = GuidePos.RightDown;
		guideInfo.opArea = new[]{ pos1, pointGuidSize };
		guideInfo.animDataId = 1;
		guideInfo.onOpSucc = (eventData =>
		{
			wait = false;
		});
		Ui_Guide.showGuide(guideInfo, EInputAction.None);
		// The coroutine spins one frame at a time until onOpSucc clears wait; the same pattern
		// repeats in every step below.
		while (wait) {
			yield return null;
		}
	}
	
	private IEnumerator Point1ConfigGuide(string word) {
		yield return new WaitForSecondsRealtime(0.3f);
		var point = S7FriendReadyDayConfigCanvas.instance.guidePoint;
		var wait = true;
		var pos1 = GetGuidPos(point);
		var guideInfo = new GuideInfos(word);
		guideInfo.opType = GuideOpType.OpArea;
		guideInfo.posType = GuidePos.RightDown;
		guideInfo.opArea = new[]{ pos1, pointConfigGuidSize };
		guideInfo.animDataId = 1;
		guideInfo.onOpSucc = (eventData =>
		{
			wait = false;
		});
		Ui_Guide.showGuide(guideInfo, EInputAction.None);
		while (wait) {
			yield return null;
		}
	}
	
	private IEnumerator AffixGuide(string word) {
		yield return new WaitForSecondsRealtime(0.3f);
		var point = S7FriendReadyDayConfigCanvas.instance.daDropList.transform;
		var wait = true;
		var pos1 = GetGuidPos(point);
		var guideInfo = new GuideInfos(word);
		guideInfo.opType = GuideOpType.OpArea;
		guideInfo.posType = GuidePos.RightDown;
		guideInfo.opArea = new[]{ pos1, new Vector3(200, 60)};
		guideInfo.animDataId = 1;
		guideInfo.onOpSucc = (eventData =>
		{
			wait = false;
		});
		Ui_Guide.showGuide(guideInfo, EInputAction.None);
		while (wait) {
			yield return null;
		}
	}
	
	private IEnumerator TrainGuide(string word) {
		yield return new WaitForSecondsRealtime(0.3f);
		var point = S7FriendReadyDayConfigCanvas.instance.trainBtt.transform;
		var wait = true;
		var pos1 = GetGuidPos(point);
		var guideInfo = new GuideInfos(word);
		guideInfo.opType = GuideOpType.OpArea;
		// Only this step anchors the guide text at RightUp; the others use RightDown.
		guideInfo.posType = GuidePos.RightUp;
		guideInfo.opArea = new[]{ pos1, new Vector3(200, 60)};
		guideInfo.animDataId = 1;
		guideInfo.onOpSucc = (eventData =>
		{
			wait = false;
		});
		Ui_Guide.showGuide(guideInfo, EInputAction.None);
		while (wait) {
			yield return null;
		}
	}
}
}
