/*
 * Shows the one-time entry bubble, placed right-centre-up and needing no action, then records and
 * saves the enter guide and calls back. A completed guide calls back at once.
 */
using System;
using System.Collections;
using UnityEngine;

namespace Season4
{
    public class MapFirstGuide : MonoBehaviour
    {
        public const string GUIDE_KEY = "enter";
        public const string word1 = "s4_guide_enter";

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
        /// Skips the completion check, so it replays the entry bubble even for a finished guide,
        /// and calls nothing at the end.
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
                posType = JalmeDex.GuidePos.RightCenter_Up,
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
