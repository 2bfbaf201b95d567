/*
 * Shows a single fort bubble that needs no action the first time GuidEnter runs, then records and
 * saves completion and calls back. Later calls invoke the callback straight away.
 */
using System;
using System.Collections;
using UnityEngine;

namespace Season4
{
    public class MapFortGuide : MonoBehaviour
    {
        public const string GUIDE_KEY = "fort";
        public const string word1 = "s4_guide_fort";

        public bool IsFinish()
        {
            return Season4Data.Data.self.isGuideComplete(GUIDE_KEY);
        }

        public void GuidEnter(Action onFinish)
        {
            if (Season4Data.Data.self.isGuideComplete(GUIDE_KEY))
            {
                onFinish?.Invoke();
                return;
            }

            StartCoroutine(DoEnterGuid(onFinish));
        }

        /// <summary>
        /// Skips the completion check, so it replays the bubble even for a finished guide, and
        /// calls nothing at the end.
        /// </summary>
        void DoGuidEnter()
        {
            StartCoroutine(DoEnterGuid(null));
        }

        IEnumerator DoEnterGuid(Action onFinish)
        {
            yield return Talk1();

            // Written only after the bubble's onOpSucc fires, so an interrupted run shows it again
            // next time.
            Season4Data.Data.self.setGuideComplete(GUIDE_KEY);
            Season4Dao.SaveSelf();

            onFinish?.Invoke();
        }

        IEnumerator Talk1()
        {
            bool wait = true;
            JalmeDex.Ui_Guide.showGuide(new JalmeDex.GuideInfos(word1)
            {
                posType = JalmeDex.GuidePos.LeftCenter_Up,
                opType = JalmeDex.GuideOpType.NoOp,
                animDataId = 0,
                onOpSucc = (eventData) =>
                {
                    wait = false;
                }
            });
            while (wait)
            {
                yield return null;
            }
        }
    }
}
