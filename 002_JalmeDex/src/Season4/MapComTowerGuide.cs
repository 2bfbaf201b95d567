/*
 * Shows the two comTower messages as bubbles that need no action, one after the other, then
 * records and saves the guide and calls back. Talk1 and Talk2 differ only in their message key,
 * and each blocks until its bubble's onOpSucc fires.
 */
using System;
using System.Collections;
using UnityEngine;

namespace Season4
{
    public class MapComTowerGuide : MonoBehaviour
    {
        public const string GUIDE_KEY = "comTower";
        public const string word1 = "s4_guide_comTower1";
        public const string word2 = "s4_guide_comTower2";

        public bool IsFinish()
        {
            return Season4Data.Data.self.isGuideComplete(GUIDE_KEY);
        }

        /// <summary>
        /// A completed guide invokes the callback synchronously, before this method returns.
        /// </summary>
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
            yield return Talk2();

            // Reached only when both bubbles were answered. An interrupted run leaves the key
            // unset, so the next GuidEnter starts again from the first message.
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

        IEnumerator Talk2()
        {
            bool wait = true;
            JalmeDex.Ui_Guide.showGuide(new JalmeDex.GuideInfos(word2)
            {
                posType = JalmeDex.GuidePos.LeftCenter_Up,
                opType = JalmeDex.GuideOpType.NoOp,
                animDataId = 0,
                onOpSucc = (eventData) =>
                {
                    wait = false;
                }
            });
            // The flag is local to each call, so the two bubbles never share wait state.
            while (wait)
            {
                yield return null;
            }
        }
    }
}
