/*
 * Shows a two-line shop guide once. If it was already completed, GuidEnter goes straight to
 * onFinish. Otherwise, after both talk steps it restores time scale 1, marks the guide complete
 * and saves before calling onFinish.
 */
using System.Collections;
using SCompet;
using JalmeDex;
using UnityEngine;
using UnityEngine.EventSystems;

namespace SCompet
{
    public class SCGuideShop : MonoBehaviour
    {
        private const string GUIDE_KEY = "shop";
        private const string word1 = "sc_guide_shop1";
        private const string word2 = "sc_guide_shop2";

        public void GuidEnter(System.Action onFinish = null)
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

            yield return TalkOnly(word2, GuidePos.LeftDown);

            // Puts time scale back to 1 before the shop is used; how the game got slowed is
            // handled elsewhere.
            Game_ExFunc.timeScaleSet(1f);

            SCData.Data.setGuideComplete(GUIDE_KEY);
            Game_SaveLoad.save(false);
            onFinish?.Invoke();
        }

        /// <summary>
        /// Shows a guide bubble limited to an area of opSize around guidPos, then waits until
        /// onOpSucc fires.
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
        /// Each step starts 0.3 s later in real time and blocks until the guide reports success.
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
