/*
 * Shows a one-time battle progress bubble anchored at guidPos after a 0.3 s pause, then saves
 * completion and calls back. A completed guide calls back at once.
 */
using System;
using System.Collections;
using UnityEngine;
using JalmeDex;

namespace Season4
{
    public class MapBattlleProgressGuide : MonoBehaviour
    {
        public const string GUIDE_KEY = "battleP";
        public const string word1 = "s4_guide_battleProgress";
        public Vector3 opWh = new Vector3(100, 100);
        public Transform guidPos;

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

        void DoGuidEnter()
        {
            StartCoroutine(DoEnterGuid(null));
        }

        IEnumerator DoEnterGuid(Action onFinish)
        {
            // WaitForSeconds counts scaled time, so a lowered time scale makes this pause longer.
            yield return new WaitForSeconds(0.3f);
            yield return Talk1();

            Season4Data.Data.self.setGuideComplete(GUIDE_KEY);
            Season4Dao.SaveSelf();

            onFinish?.Invoke();
        }

        IEnumerator Talk1()
        {
            bool wait = true;

            // Read after the pause, so the highlight reflects any movement of guidPos during it.
            Vector3 opPos = guidPos.position;

            Ui_Guide.showGuide(new GuideInfos(word1)
            {
                posType = GuidePos.LeftCenter_Down,
                opArea = new[] { opPos, opWh },
                animDataId = 0,
                onOpSucc = (eventData) =>
                {
                    wait = false;
                }
            });
            // If onOpSucc never fires, the coroutine never ends and the guide stays unrecorded.
            while (wait)
            {
                yield return null;
            }
        }
    }
}
