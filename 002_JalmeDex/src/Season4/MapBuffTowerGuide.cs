/*
 * Shows two buffTower bubbles that need no action, one after the other, then records and saves the
 * guide as complete and calls back. GuidEnter checks only the completion flag, so it runs whatever
 * the player holds.
 */
using System;
using System.Collections;
using UnityEngine;

namespace Season4
{
    public class MapBuffTowerGuide : MonoBehaviour
    {
        public const string GUIDE_KEY = "buffTower";
        public const string word1 = "s4_guide_buffTower1";
        public const string word2 = "s4_guide_buffTower2";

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
        /// Starts the dialogue with no callback and without GuidEnter's completion check, so it
        /// shows the messages again even for a finished guide.
        /// </summary>
        void DoGuidEnter()
        {
            StartCoroutine(DoEnterGuid(null));
        }

        IEnumerator DoEnterGuid(Action onFinish)
        {
            yield return Talk(word1);
            yield return Talk(word2);

            // Completion is written only after both messages are answered, so an interrupted run
            // replays from the first one.
            Season4Data.Data.self.setGuideComplete(GUIDE_KEY);
            Season4Dao.SaveSelf();

            onFinish?.Invoke();
        }

        IEnumerator Talk(string word)
        {
            bool wait = true;
            JalmeDex.Ui_Guide.showGuide(new JalmeDex.GuideInfos(word)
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
