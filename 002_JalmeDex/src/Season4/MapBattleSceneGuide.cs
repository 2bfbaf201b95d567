/*
 * Battle-scene tutorial reached through the inherited instance on the battle manager. It shows
 * five bubbles that need no action, in order, then records and saves completion. For the whole
 * dialogue, 0.0001 is passed to Game_ExFunc.timeScaleSet, and 1 is passed back just before the
 * callback.
 */
using JalmeDex;
using System;
using System.Collections;
using UnityEngine;

namespace Season4
{
    public class MapBattleSceneGuide : ABattleGuid<MapBattleSceneGuide>
    {
        public const string GUIDE_KEY = "battleScene";
        public const string word1 = "s4_guide_battleScene";
        public const string word2 = "s4_guide_battleScene2";
        public const string word3 = "s4_guide_battleScene3";
        public const string word4 = "s4_guide_battleScene4";
        public const string word5 = "s4_guide_battleScene5";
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
            // The talks wait only with per-frame yields, never timed waits, so they still advance
            // at this scale. The reset to 1 below runs only after the fifth talk is answered.
            Game_ExFunc.timeScaleSet(0.0001f);
            yield return Talk(word1);
            yield return Talk(word2);
            yield return Talk(word3);
            yield return Talk(word4);
            yield return Talk(word5);

            // Saved only once all five messages are answered. An interrupted run leaves the key
            // unset, so the next GuidEnter plays the whole dialogue again.
            Season4Data.Data.self.setGuideComplete(GUIDE_KEY);
            Season4Dao.SaveSelf();

            Game_ExFunc.timeScaleSet(1f);
            onFinish?.Invoke();
        }

        IEnumerator Talk(string word)
        {
            bool wait = true;
            Ui_Guide.showGuide(new GuideInfos(word)
            {
                posType = GuidePos.LeftCenter_Up,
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
