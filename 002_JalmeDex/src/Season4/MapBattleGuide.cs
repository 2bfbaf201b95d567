/*
 * Shows a one-time battle prompt anchored at guidPos. Once it is answered, the code saves
 * completion, plays the click sound and calls EnterBattle(1) on ComPointInfoCanvas before calling
 * back. GuidEnter checks only the completion flag, not held points.
 */
using System.Collections;
using UnityEngine;
using JalmeDex;
using System;
using Season2;

namespace Season4
{
    public class MapBattleGuide : MonoBehaviour
    {
        public const string GUIDE_KEY = "battle";
        public const string word1 = "s4_guide_battle";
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
            yield return Talk1();

            // Completion is saved before EnterBattle runs, so the record does not depend on what
            // entering battle does next.
            Season4Data.Data.self.setGuideComplete(GUIDE_KEY);
            Season4Dao.SaveSelf();

            Ex.fmod_play("", Vals_Audio.Inst["onUiBtnClick"]);
            AComCanvas<ComPointInfoCanvas>.instance.EnterBattle(1);
            onFinish?.Invoke();
        }

        IEnumerator Talk1()
        {
            bool wait = true;

            // No delay comes before the bubble, so guidPos's position is read on the coroutine's
            // first frame.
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
            while (wait)
            {
                yield return null;
            }
        }
    }
}
