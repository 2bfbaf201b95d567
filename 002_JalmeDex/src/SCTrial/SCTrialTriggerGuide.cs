/*
 * Plays a one-time pair of talk-only guide messages. If its key is already complete, onFinish,
 * which defaults to null, runs at once; otherwise both messages show in turn, then the key is
 * marked complete, saved, and onFinish runs. Talk-only steps need no click target, so no transform
 * is held.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using SCompet;
using JalmeDex;
using Season2;

namespace SCTrial
{
    public class SCTrialTriggerGuide : MonoBehaviour
    {
        public void GuidEnter(Action onFinish = null)
        {
            if (SCData.Data.isGuideComplete(GUIDE_KEY))
            {
                if (onFinish != null)
                {
                    onFinish();
                }
                return;
            }
            
            StartCoroutine(DoEnterGuid(onFinish));
        }
        
        const string GUIDE_KEY = "scTrial_trigger";
        
        const string word1 = "scTrial_guide_trigger1";
        const string word2 = "scTrial_guide_trigger2";
        
        IEnumerator DoEnterGuid(Action onFinish)
        {
            yield return SCTrialEnterGuide.TalkOnly(word1, GuidePos.LeftCenter_Up);
            yield return SCTrialEnterGuide.TalkOnly(word2, GuidePos.RightCenter_Up);
            
            SCData.Data.setGuideComplete(GUIDE_KEY);
            Game_SaveLoad.save();
            onFinish?.Invoke();
        }
    }
}
