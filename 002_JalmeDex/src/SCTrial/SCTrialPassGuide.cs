/*
 * Runs a one-time two-step click guide on the pass target: if its key is complete, onFinish runs
 * at once; otherwise both steps run, then the key is marked complete, saved, and onFinish is
 * called. It leaves the time scale unchanged, unlike SCTrialMainGuide.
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
    public class SCTrialPassGuide : MonoBehaviour
    {
        public Transform passPos;
        public void GuidEnter(Action onFinish)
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

        /// <summary>
        /// Same key string as the pass guide in SCTrialMainGuide.
        /// </summary>
        const string GUIDE_KEY = "scTrial_pass";

        const string word1 = "scTrial_guide_pass1";
        const string word2 = "scTrial_guide_pass2";
        
        IEnumerator DoEnterGuid(Action onFinish)
        {
            yield return SCTrialEnterGuide.TalkClick(word1, passPos, new Vector2(100, 50), GuidePos.LeftUp);
            yield return SCTrialEnterGuide.TalkClick(word2, passPos, new Vector2(100, 50), GuidePos.LeftUp);
            
            SCData.Data.setGuideComplete(GUIDE_KEY);
            Game_SaveLoad.save();
            onFinish?.Invoke();
        }
    }
}
