/*
 * Holds two one-time in-battle guides, one on the shield gauge and one on the pass area. Each
 * entry point calls onFinish at once if its key is complete; otherwise a coroutine sets a
 * near-zero time scale, runs two click steps on its target, restores a time scale of 1, marks the
 * key complete, saves and then calls onFinish. SCTrialBattleUI starts these guides from shield
 * updates and floor changes.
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
    public class SCTrialMainGuide : MonoBehaviour
    {
        public Transform shieldPos;
        const string GUIDE_KEY = "scTrial_shield";
        const string word1 = "scTrial_guide_shield1";
        const string word2 = "scTrial_guide_shield2";

        public void GuidShield(Action onFinish)
        {
            if (SCData.Data.isGuideComplete(GUIDE_KEY))
            {
                if (onFinish != null)
                {
                    onFinish();
                }
                return;
            }

            StartCoroutine(DoShieldGuid(onFinish));
        }

        IEnumerator DoShieldGuid(Action onFinish)
        {
            Game_ExFunc.timeScaleSet(0.0001f);
            
            yield return SCTrialEnterGuide.TalkClick(word1, shieldPos, new Vector2(150, 150), GuidePos.LeftCenter_Up);
            yield return SCTrialEnterGuide.TalkClick(word2, shieldPos, new Vector2(150, 150), GuidePos.RightCenter_Up);
            
            // Time scale returns to 1 only after both steps, before the key is saved.
            Game_ExFunc.timeScaleSet(1);
            
            SCData.Data.setGuideComplete(GUIDE_KEY);
            Game_SaveLoad.save();
            onFinish?.Invoke();
        }


        public Transform passPos;
        /// <summary>
        /// Same key string as SCTrialPassGuide uses for its guide.
        /// </summary>
        const string GUIDE_KEY1 = "scTrial_pass";
        const string word3 = "scTrial_guide_pass1";
        const string word4 = "scTrial_guide_pass2";

        public void GuidPass(Action onFinish)
        {
            if (SCData.Data.isGuideComplete(GUIDE_KEY1))
            {
                if (onFinish != null)
                {
                    onFinish();
                }
                return;
            }

            StartCoroutine(DoPassGuid(onFinish));
        }

        IEnumerator DoPassGuid(Action onFinish)
        {
            Game_ExFunc.timeScaleSet(0.0001f);
            
            // Both steps use the same target and area size, with the bubble in the same position.
            yield return SCTrialEnterGuide.TalkClick(word3, passPos, new Vector2(400, 50), GuidePos.LeftCenter_Down);
            yield return SCTrialEnterGuide.TalkClick(word4, passPos, new Vector2(400, 50), GuidePos.LeftCenter_Down);
            
            Game_ExFunc.timeScaleSet(1);
            
            SCData.Data.setGuideComplete(GUIDE_KEY1);
            Game_SaveLoad.save();
            onFinish?.Invoke();
        }
        
        
    }
}
