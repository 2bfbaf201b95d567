/*
 * Runs a one-time, two-step affix tutorial. GuidEnter calls back at once when the guide is done or
 * no points are held. Otherwise a coroutine shows two bubbles anchored at guidPos, one after the
 * other, then records and saves completion before calling back.
 */
using System.Collections;
using UnityEngine;
using JalmeDex;
using System;
using Season2;
using Season1;

namespace Season4
{
    public class MapAffixGuide : MonoBehaviour
    {
        public const string GUIDE_KEY = "affix";
        public const string word1 = "s4_guide_affix1";
        public const string word2 = "s4_guide_affix2";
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
            // With no points held, the callback runs but the guide stays unrecorded, so a later
            // call can still show it.
            if (Season4Data.Data.self.points.keys.Count == 0)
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
            yield return Talk(word1);
            yield return Talk(word2);


            Season4Data.Data.self.setGuideComplete(GUIDE_KEY);
            Season4Dao.SaveSelf();
            onFinish?.Invoke();
        }

        IEnumerator Talk(string word)
        {
            // WaitForSeconds counts scaled time, so this 0.3 s pause gets longer if the time scale
            // is lowered.
            yield return new WaitForSeconds(0.3f);
            bool wait = true;

            Vector3 opPos = guidPos.position;

            Ui_Guide.showGuide(new GuideInfos(word)
            {
                posType = GuidePos.RightUp,
                opArea = new[] { opPos, opWh },
                animDataId = 0,
                onOpSucc = (eventData) =>
                {
                    wait = false;
                }
            });
            // Polls each frame until onOpSucc clears the captured flag. If that never happens, the
            // sequence stops here and completion is never saved.
            while (wait)
            {
                yield return null;
            }
        }
    }
}
