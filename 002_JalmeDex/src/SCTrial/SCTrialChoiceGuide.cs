/*
 * Plays a two-line talk guide once per save. If the key is already complete, onFinish runs at
 * once; otherwise the coroutine shows both lines in order, records and saves completion, then
 * calls onFinish.
 */
using CommonCode;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using JalmeDex;
using System;
using SCompet;
namespace SCTrial {
public class SCTrialChoiceGuide : MonoBehaviour
{
    private const string GUIDE_KEY = "scTrial_choice";
    private const string word1 = "scTrial_guide_choice1";
    private const string word2 = "scTrial_guide_choice2";


    public void GuidEnter(Action onFinish = null)
    {
        if (SCData.Data.isGuideComplete(GUIDE_KEY))
        {
            onFinish?.Invoke();
            return;
        }
        StartCoroutine(DoEnterGuid(onFinish));
    }

    IEnumerator DoEnterGuid(Action onFinish)
    {
        yield return SCTrialEnterGuide.TalkOnly(word1, GuidePos.RightUp);
        yield return SCTrialEnterGuide.TalkOnly(word2, GuidePos.LeftUp);
        // Completion is marked before the save, so the saved data already holds it.
        SCData.Data.setGuideComplete(GUIDE_KEY);
        Game_SaveLoad.save();
        onFinish?.Invoke();
    }
}
}
