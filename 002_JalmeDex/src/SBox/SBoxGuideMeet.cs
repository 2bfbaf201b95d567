/*
 * Runs a one-time, single-message guide for a first encounter: it slows time to near zero, waits
 * for the player to dismiss the message, records the key, saves and calls back. When the key is
 * already recorded, the callback runs at once and no coroutine starts.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using JalmeDex;
using UnityEngine;
using UnityEngine.UI;
using CommonCode;
namespace SBox
{
    /// <summary>
    /// 遭遇的引导
    /// </summary>
    public class SBoxGuideMeet : MonoBehaviour
    {
        const string GUIDE_KEY = "meet";
        //需要引导一开始显示文字
        const string word1 = "sbox_guide_meet1";

        /// <summary>
        /// Unlike the get guide, there is no check for a living player here.
        /// </summary>
        public void GuidEnter(Action onFinish = null)
        {
            if (SBoxData.Data.isGuideComplete(GUIDE_KEY))
            {
                onFinish?.Invoke();
                return;
            }
            StartCoroutine(DoEnterGuid(onFinish));
        }

        private IEnumerator DoEnterGuid(Action onFinish)
        {
            Game_ExFunc.timeScaleSet(0.0001f);
            yield return TalkOnly(word1, GuidePos.LeftDown);
            SBoxData.Data.setGuideComplete(GUIDE_KEY);
            // Saves right away so the recorded key is kept.
            JalmeDex.Game_SaveLoad.save(false);
            onFinish?.Invoke();
        }

        IEnumerator TalkClick(string word, Transform guidPos, Vector2 opSize, GuidePos posType)
        {
            yield return new WaitForSecondsRealtime(0.3f);
            bool wait = true;
            // Read once, so the highlighted area doesn't follow the transform if it moves later.
            var opPos = guidPos.position;
            JalmeDex.GuideInfos guideInfo = new JalmeDex.GuideInfos(word)
            {
                posType = posType,
                opArea = new Vector3[] { opPos, opSize },
                animDataId = 0,
                onOpSucc = (ev) =>
                {
                    wait = false;
                }
            };
            JalmeDex.Ui_Guide.showGuide(guideInfo);
            while (wait)
            {
                yield return null;
            }
        }

        IEnumerator TalkOnly(string word, GuidePos posType)
        {
            // Real-time wait because game time has already been slowed almost to a stop.
            yield return new WaitForSecondsRealtime(0.3f);
            bool wait = true;
            JalmeDex.GuideInfos guideInfo = new JalmeDex.GuideInfos(word)
            {
                posType = posType,
                opType = GuideOpType.NoOp,
                animDataId = 0,
                onOpSucc = (ev) =>
                {
                    wait = false;
                }
            };
            JalmeDex.Ui_Guide.showGuide(guideInfo);
            while (wait)
            {
                yield return null;
            }
        }
    }
}
