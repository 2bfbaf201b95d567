/*
 * Runs a one-time guide on the season entry screen: three talk steps, a click on the reward button
 * and one on the rank button, then opening the rank view on the hard panel, then two more talk
 * steps. GuidEnter skips straight to onFinish if the guide is already marked complete. Otherwise,
 * at the end, it marks the guide complete and saves, so the guide is not shown again after it
 * finishes.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;
using Season2;
using JalmeDex;

namespace SCompet
{
    public class SCGuidMainUI : MonoBehaviour
    {
        private const string GUIDE_KEY = "mainUI";
        private const string word1 = "s6_guide_mainUI1";
        private const string word2 = "s6_guide_mainUI2";
        private const string word3 = "s6_guide_mainUI3";
        private const string word4 = "s6_guide_mainUI4";
        private const string word5 = "s6_guide_mainUI5";

        public Transform rewardBttPos;
        public Transform rankBttPos;

        public void GuidEnter(System.Action onFinish)
        {
            if (SCData.Data.isGuideComplete(GUIDE_KEY))
            {
                onFinish?.Invoke();
                return;
            }

            StartCoroutine(DoEnterGuid(onFinish));
        }

        IEnumerator DoEnterGuid(System.Action onFinish)
        {
            yield return TalkOnly(word1, GuidePos.LeftDown);

            // The step ends only when the player acts in the 100 by 50 area at the reward button.
            yield return TalkClick(word2, rewardBttPos, new Vector2(100, 50), GuidePos.RightUp);
            yield return TalkClick(word3, rankBttPos, new Vector2(100, 50), GuidePos.LeftUp);
            // 打开排行榜
            AComCanvas<SCEEnterCanvas>.instance.hard.UI_ViewRankClick();
            yield return TalkOnly(word4, GuidePos.LeftDown);
            yield return TalkOnly(word5, GuidePos.LeftDown);
            SCData.Data.setGuideComplete(GUIDE_KEY);
            Game_SaveLoad.save(false);
            onFinish?.Invoke();
        }

        /// <summary>
        /// Waits 0.3 s in real time, then shows the guide limited to opSize around guidPos. opArea
        /// packs position and size as two Vector3s; the Vector2 converts with z = 0. The coroutine
        /// then polls until onOpSucc fires.
        /// </summary>
        IEnumerator TalkClick(string word, Transform guidPos, Vector2 opSize, JalmeDex.GuidePos posType)
        {
            yield return new WaitForSecondsRealtime(0.3f);
            var wait = true;
            var guidAreaPos = guidPos.position;
            GuideInfos infos = new GuideInfos(word)
            {
                posType = posType,
                opArea = new Vector3[] { guidAreaPos, opSize },
                animDataId = 0,
                onOpSucc = eventData => { wait = false; }
            };
            Ui_Guide.showGuide(infos);
            while (wait)
            {
                yield return null;
            }
        }

        /// <summary>
        /// Like TalkClick but with NoOp, so there is no click target; the step ends when the guide
        /// reports success.
        /// </summary>
        IEnumerator TalkOnly(string word, JalmeDex.GuidePos posType)
        {
            yield return new WaitForSecondsRealtime(0.3f);
            var wait = true;
            GuideInfos infos = new GuideInfos(word)
            {
                posType = posType,
                opType = GuideOpType.NoOp,
                animDataId = 0,
                onOpSucc = eventData => { wait = false; }
            };
            Ui_Guide.showGuide(infos);
            while (wait)
            {
                yield return null;
            }
        }
    }
}
