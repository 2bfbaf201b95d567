/*
 * Shows two bubbles that need no action, one after the other, then records and saves the
 * battleResult guide as done and calls back. An already completed guide calls back at once.
 */
using System;
using System.Collections;
using UnityEngine;

namespace Season4
{
    public class MapBattleResultGuide : MonoBehaviour
    {
        public const string GUIDE_KEY = "battleResult";
        public const string word1 = "s4_guide_battleResult1";
        public const string word2 = "s4_guide_battleResult2";

        public bool IsFinish()
        {
            return Season4Data.Data.self.isGuideComplete(GUIDE_KEY);
        }

        /// <summary>
        /// onFinish is optional; with null the guide still runs and saves, with nothing to notify
        /// at the end.
        /// </summary>
        public void GuidEnter(Action onFinish = null)
        {
            if (Season4Data.Data.self.isGuideComplete(GUIDE_KEY))
            {
                onFinish?.Invoke();
                return;
            }

            StartCoroutine(DoEnterGuid(onFinish));
        }

        void DoGuidEnter()
        {
            StartCoroutine(DoEnterGuid(null));
        }

        IEnumerator DoEnterGuid(Action onFinish)
        {
            yield return ComTalk(word1);
            yield return ComTalk(word2);

            Season4Data.Data.self.setGuideComplete(GUIDE_KEY);
            Season4Dao.SaveSelf();

            onFinish?.Invoke();
        }


         IEnumerator ComTalk(string msg)
        {
            bool wait = true;
            JalmeDex.Ui_Guide.showGuide(new JalmeDex.GuideInfos(msg)
            {
                posType = JalmeDex.GuidePos.LeftCenter_Up,
                opType = JalmeDex.GuideOpType.NoOp,
                animDataId = 0,
                onOpSucc = (eventData) =>
                {
                    wait = false;
                }
            });
            // Waits frame by frame until this bubble's onOpSucc clears the flag, so the second
            // message appears only after the first is answered.
            while (wait)
            {
                yield return null;
            }
        }
    }
}
