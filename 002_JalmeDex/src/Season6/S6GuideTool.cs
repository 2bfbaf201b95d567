/*
 * Runs the drilling-tool tutorial once, rewarding drill bits and bombs whose counts come from
 * MonMineBoosterConfig. When guides are skipped and the tool guide is unfinished, the reward popup
 * appears straight away. When it is already finished, onFinish runs immediately; otherwise four
 * guide steps play and then the popup. S6Canvas.Show calls GuideTool with no callback after its
 * first-open checks.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Season6
{
    public class S6GuideTool : MonoBehaviour
    {
        public const string word1 = "s6_guideTool_2";
        public const string word2 = "s6_guideTool_3";
        public const string word3 = "s6_guideTool_4";
        public const string word4 = "s6_guideTool_5";
        public Transform guidPos1;
        public Transform guidPos2;
        public Transform guidPos3;

        public void GuideTool(Action onFinish)
        {
            if (JalmeDex.Game_SaveLoad.isSkipGuide&&!S6Data.Data.finishToolGuide)
            {
                List<string[]> aws = new List<string[]>();// 创建动态数组储存数据
                // The displayed amounts and the amounts granted in the callback read the same
                // config fields, so the popup and the grant stay in step.
                string[] aw1 = {"goods", "s6_drillBit", JalmeDex.MonMineBoosterConfig.Data._drillBitCount.ToString() };
                aws.Add(aw1);
                string[] aw2 = {"goods", "s6_bomb", JalmeDex.MonMineBoosterConfig.Data._bombCount.ToString() };
                aws.Add(aw2);
                JalmeDex.Game_ExFunc.popGiftBox("ui_receiveAward", "collect", aws,() =>
                {
                    // Items, the finished flag and both saves are applied only when the popup's
                    // callback runs; onFinish comes last.
                    S6Dao.AddDrillBit(JalmeDex.MonMineBoosterConfig.Data._drillBitCount);
                    S6Dao.AddBomb(JalmeDex.MonMineBoosterConfig.Data._bombCount);
                    S6Dao.FinishToolGuid();
                    S6Dao.Save(false);
                    JalmeDex.Game_SaveLoad.save(true, null, null);
                    onFinish?.Invoke();
                }, true);
                return;
            }
            if (S6Data.Data.IsfinishToolGuide())
            {
                onFinish?.Invoke();
                return;
            }
            StartCoroutine(DoToolGuid(onFinish));
        }

        void TestGuidTool()
        {
            StartCoroutine(DoToolGuid());
        }
        
        IEnumerator DoToolGuid(Action onFinish=null)
        {
            yield return Talk(word1,guidPos1, JalmeDex.GuidePos.LeftUp);
            yield return Talk(word2,guidPos2, JalmeDex.GuidePos.LeftUp);
            // The last two steps share guidPos3 as their anchor.
            yield return Talk(word3,guidPos3, JalmeDex.GuidePos.LeftDown);
            yield return Talk(word4,guidPos3, JalmeDex.GuidePos.LeftDown);
            List<string[]> aws = new List<string[]>();// 创建动态数组储存数据
            string[] aw1 = {"goods", "s6_drillBit", JalmeDex.MonMineBoosterConfig.Data._drillBitCount.ToString() };
            aws.Add(aw1);
            string[] aw2 = {"goods", "s6_bomb", JalmeDex.MonMineBoosterConfig.Data._bombCount.ToString() };
            aws.Add(aw2);
            JalmeDex.Game_ExFunc.popGiftBox("ui_receiveAward", "collect", aws,() =>
            {
                S6Dao.AddDrillBit(JalmeDex.MonMineBoosterConfig.Data._drillBitCount);
                S6Dao.AddBomb(JalmeDex.MonMineBoosterConfig.Data._bombCount);
                S6Dao.FinishToolGuid();
                S6Dao.Save(false);
                JalmeDex.Game_SaveLoad.save(true, null, null);
                onFinish?.Invoke();
            }, true);
        }
        
        IEnumerator Talk(string word, Transform guidPos, JalmeDex.GuidePos posType)
        {
            // Real-time delay, so the step advances even while scaled time is nearly frozen.
            yield return new WaitForSecondsRealtime(0.3f);

            bool wait = true;

            var pos = guidPos.position;
            var info = new JalmeDex.GuideInfos(word);
            info.posType = posType;
            // Each step's opArea pairs the target position with opWh.
            info.opArea = new[] {pos, opWh};
            info.animDataId = 0;
            info.onOpSucc = eventData => { wait = false; };
            JalmeDex.Ui_Guide.showGuide(info);
            // Polls once per frame until the guide UI reports success through onOpSucc.
            while (wait)
            {
                yield return null;
            }
        }

        public Vector3 opWh = new Vector3(100,100);
    }
}
