/*
 * Runs a one-time guide of three messages that nearly freezes gameplay until the player taps
 * through each one, then records it as done and saves. GuidEnter goes straight to the callback
 * when the key is already recorded or there is no living player. Otherwise the coroutine shows the
 * messages in order, each after a short real-time pause, restores normal time scale, marks the
 * key, saves and calls back.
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
    /// 获得武器的引导
    /// </summary>
    public class SBoxGuideGet : MonoBehaviour
    {

        const string GUIDE_KEY = "get";
        //需要引导一开始显示文字
        const string word1 = "sbox_guide_get1";

        //需要引导完成文字
        const string word2 = "sbox_guide_get2";

        //需要引导完成文字
        const string word3 = "sbox_guide_get3";
        public void GuidEnter(Action onFinish = null)
        {
            if (SBoxData.Data.isGuideComplete(GUIDE_KEY))
            {
                onFinish?.Invoke();
                return;
            }
            //非玩家的引导不判断
            if (Game_Level.rwInst == null ||
                Game_Level.rwInst.rPlayer == null ||
                !Game_Level.rwInst.rPlayer.rIsAlive)
            {
                onFinish?.Invoke();
                return;
            }
            StartCoroutine(DoEnterGuid(onFinish));
        }

        private IEnumerator DoEnterGuid(Action onFinish)
        {
            // Near zero rather than zero; the real-time waits in TalkOnly still count down.
            Game_ExFunc.timeScaleSet(0.0001f);
            yield return TalkOnly(word1, GuidePos.RightUp);
            yield return TalkOnly(word2, GuidePos.RightUp);
            yield return TalkOnly(word3, GuidePos.RightUp);
            // Marked only after every message is dismissed, so leaving midway shows the full guide
            // again next time.
            SBoxData.Data.setGuideComplete(GUIDE_KEY);
            Game_ExFunc.timeScaleSet(1f);
            // Saves at once so the completed key is kept even without a later regular save.
            JalmeDex.Game_SaveLoad.save(false);
            onFinish?.Invoke();
        }

        /// <summary>
        /// Shows a message tied to an area at the transform's current position and waits until the
        /// guide reports the operation done.
        /// </summary>
        IEnumerator TalkClick(string word, Transform guidPos, Vector2 opSize, GuidePos posType)
        {
            yield return new WaitForSecondsRealtime(0.3f);
            bool wait = true;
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

        /// <summary>
        /// Shows a message needing no action and yields each frame until the guide fires onOpSucc.
        /// </summary>
        IEnumerator TalkOnly(string word, GuidePos posType)
        {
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
