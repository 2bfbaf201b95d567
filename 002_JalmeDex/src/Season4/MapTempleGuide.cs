/*
 * Shows a one-time, two-bubble, text-only explanation while game time is slowed almost to a stop.
 * GuidEnter goes straight to onFinish when the "temple" guide is recorded. Otherwise DoEnterGuid
 * slows time, shows word1 then word2 through ComTalk, and records and saves completion. It then
 * restores normal time and calls onFinish.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using JalmeDex;
using Season4;
using static Season4.Season4Data;
namespace Season4
{
    /// <summary>
    /// 前探索模式引导
    /// </summary>
    public class MapTempleGuide : ABattleGuid<MapTempleGuide>
    {
        public const string GUIDE_KEY = "temple";
        public const string word1 = "s4_guide_temple1";//这里是前探索落脚点
        public const string word2 = "s4_guide_temple2";//这些奖励是前进模式才有的
        /// <summary>
        /// 判断是否完成该引导
        /// </summary>
        /// <returns></returns>
        public bool IsFinish()
        {
            return Data.self.isGuideComplete(GUIDE_KEY);
        }

        /// <summary>
        /// 进入关卡之后进行引导 
        /// </summary>
        /// <param name="onFinish"></param>
        public void GuidEnter(System.Action onFinish)
        {
            if (Data.self.isGuideComplete(GUIDE_KEY))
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
        IEnumerator DoEnterGuid(System.Action onFinish)
        {
            // The time scale stays at 0.0001 through both bubbles and returns to 1 only after
            // completion is saved.
            Game_ExFunc.timeScaleSet(0.0001f);
            yield return ComTalk(word1);
            yield return ComTalk(word2);

            Data.self.setGuideComplete(GUIDE_KEY); 
            Season4Dao.SaveSelf(false);
            Game_ExFunc.timeScaleSet(1f);
            onFinish?.Invoke();
        }

        /// <summary>
        /// Shows one NoOp bubble anchored left-centre above, then yields one frame at a time until
        /// the guide reports success.
        /// </summary>
        IEnumerator ComTalk(string msg)
        {
            bool wait = true;
            GuideInfos infos = new GuideInfos(msg);
            infos.posType = GuidePos.LeftCenter_Up;
            infos.opType = GuideOpType.NoOp;
            infos.animDataId = 0;
            infos.onOpSucc = (v) => wait = false;
            Ui_Guide.showGuide(infos);
            while (wait)
            {
                yield return null;
            }
        }
    }
}
