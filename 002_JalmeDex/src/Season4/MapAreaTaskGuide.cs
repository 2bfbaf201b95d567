/*
 * Runs a one-time area task tutorial. The first bubble points at the task button, the code then
 * clicks that button itself, and a second bubble that needs no action follows. Completion is saved
 * only once the AreaTaskCanvas instance is gone or inactive. GuidEnter calls back at once when the
 * guide is done or no points are held.
 */
using System.Collections;
using UnityEngine;
using JalmeDex;
using System;
using Season2;

namespace Season4
{
    public class MapAreaTaskGuide: MonoBehaviour
    {
        public const string GUIDE_KEY = "areaTask";
        public const string word1 = "s4_guide_areaTask1";
        public const string word2 = "s4_guide_areaTask2";
        public Vector3 opWh = new Vector3(100, 100);
        public S4TaskShowBtt taskBtt;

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
            // With no points, onFinish runs but the guide key stays unset, so the tutorial can
            // still run on a later call.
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
            yield return Talk1();
            // The button is clicked only after the player has acted on the area highlighted by
            // Talk1.
            taskBtt.Click();
            yield return Talk2();

            // IsNullInstance is tested first, so instance is read only when one exists. The loop
            // ends when the canvas is closed or destroyed, and only then is the guide recorded.
            while (!AComCanvas<AreaTaskCanvas>.IsNullInstance()
                && AComCanvas<AreaTaskCanvas>.instance.gameObject.activeInHierarchy)
            {
                yield return null;
            }
            Season4Data.Data.self.setGuideComplete(GUIDE_KEY);
            Season4Dao.SaveSelf();
            onFinish?.Invoke();
        }

        IEnumerator Talk1()
        {
            yield return new WaitForSeconds(0.2f);
            bool wait = true;

            // The position is read after the 0.2 s wait, so the highlight uses wherever the button
            // sits at that moment.
            Vector3 opPos = taskBtt.transform.position;

            Ui_Guide.showGuide(new GuideInfos(word1)
            {
                posType = GuidePos.RightUp,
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

        IEnumerator Talk2()
        {
            bool wait = true;

            Ui_Guide.showGuide(new GuideInfos(word2)
            {
                posType = GuidePos.RightCenter_Up,
                opType = GuideOpType.NoOp,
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
