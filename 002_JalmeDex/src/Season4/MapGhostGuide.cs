/*
 * Ghost tutorial reached through the inherited instance on the battle manager. It sets
 * Time.timeScale to 0.0001, records and saves completion up front, shows four bubbles that need no
 * action, then restores the scale to 1 and calls back. timeFrozen tracks whether this object
 * lowered the scale, so OnDestroy can put it back to 1 if the object goes away mid-dialogue.
 */
using System;
using System.Collections;
using UnityEngine;

namespace Season4
{
    public class MapGhostGuide : ABattleGuid<MapGhostGuide>
    {
        public const string GUIDE_KEY = "ghost";
        public const string word1 = "s4_guide_ghost1";
        public const string word2 = "s4_guide_ghost2";
        public const string word3 = "s4_guide_ghost3";
        public const string word4 = "s4_guide_ghost4";

        /// <summary>
        /// True only between lowering the time scale in DoEnterGuid and restoring it.
        /// </summary>
        bool timeFrozen;

        void OnDestroy()
        {
            if (timeFrozen)
            {
                timeFrozen = false;
                UnityEngine.Time.timeScale = 1f;
            }
        }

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
            UnityEngine.Time.timeScale = 0.0001f;
            timeFrozen = true;

            // Saved before the talks, so destroying the object mid-dialogue still leaves the guide
            // done and it will not play again.
            Season4Data.Data.self.setGuideComplete(GUIDE_KEY);
            Season4Dao.SaveSelf();

            // Each talk waits with per-frame yields, which advance whatever the time scale is, so
            // the near-zero scale does not stall the dialogue.
            yield return ComTalk(word1);
            yield return ComTalk(word2);
            yield return ComTalk(word3);
            yield return ComTalk(word4);

            UnityEngine.Time.timeScale = 1f;
            timeFrozen = false;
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
            while (wait)
            {
                yield return null;
            }
        }
    }
}
