/*
 * Runs the sweep tutorial once and grants ten sweep cards at its end. When guides are skipped and
 * the sweep guide is unfinished, the tutorial is bypassed and the reward popup shows directly. If
 * the guide is already finished, onFinish runs at once; otherwise four guide steps play before the
 * popup. In both reward paths, the cards are added, the guide is marked finished and both stores
 * are saved only inside the popup's callback, before onFinish.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Season6
{
    public class S6GuideSweep : MonoBehaviour
    {
        public const string word1 = "s6_guideSweep_1";
        public const string word2 = "s6_guideSweep_2";
        public const string word3 = "s6_guideSweep_3";
        public const string word4 = "s6_guideSweep_4";
        public Transform guidPos1;
        public Transform guidPos2;

        public void Guide(Action onFinish)
        {
            if (JalmeDex.Game_SaveLoad.isSkipGuide&&!S6Data.Data.finishSweepGuide)
            {
                List<string[]> aws = new List<string[]>();// 创建动态数组储存数据
                // The displayed count "10" and the += 10 in the callback are separate literals and
                // must be changed together.
                string[] aw1 = {"goods", "s6_sweepCard", "10" };
                aws.Add(aw1);
                JalmeDex.Game_ExFunc.popGiftBox("ui_receiveAward", "collect", aws,() =>
                {
                    S6Data.Data.rwSweepCount += 10;
                    S6Dao.FinishSweepGuid();
                    S6Dao.Save(false);
                    JalmeDex.Game_SaveLoad.save(true, null, null);
                    onFinish?.Invoke();
                }, true);
                return;
            }
            if (S6Data.Data.IsfinishSweepGuide())
            {
                onFinish?.Invoke();
                return;
            }
            StartCoroutine(DoGuide(onFinish));
        }

        void TestGuide()
        {
            StartCoroutine(DoGuide());
        }
        
        IEnumerator DoGuide(Action onFinish=null)
        {
            yield return Talk(word1,guidPos1, JalmeDex.GuidePos.LeftUp);
            yield return Talk(word2,guidPos2, JalmeDex.GuidePos.LeftUp);
            // Steps three and four point at guidPos1 again, so only two anchors are needed.
            yield return Talk(word3,guidPos1, JalmeDex.GuidePos.LeftDown);
            yield return Talk(word4,guidPos1, JalmeDex.GuidePos.LeftDown);
            List<string[]> aws = new List<string[]>();// 创建动态数组储存数据
            string[] aw1 = {"goods", "s6_sweepCard", "10" };
            aws.Add(aw1);
            JalmeDex.Game_ExFunc.popGiftBox("ui_receiveAward", "collect", aws,() =>
            {
                S6Data.Data.rwSweepCount += 10;
                S6Dao.FinishSweepGuid();
                S6Dao.Save(false);
                JalmeDex.Game_SaveLoad.save(true, null, null);
                onFinish?.Invoke();
            }, true);
        }
        
        IEnumerator Talk(string word, Transform guidPos, JalmeDex.GuidePos posType)
        {
            // Real-time delay, since scaled game time may be nearly frozen on this screen.
            yield return new WaitForSecondsRealtime(0.3f);

            bool wait = true;

            var pos = guidPos.position;
            var info = new JalmeDex.GuideInfos(word);
            info.posType = posType;
            info.opArea = new[] {pos, opWh};
            info.animDataId = 0;
            info.onOpSucc = eventData => { wait = false; };
            JalmeDex.Ui_Guide.showGuide(info);
            // Waits frame by frame until this step's onOpSucc fires.
            while (wait)
            {
                yield return null;
            }
        }

        /// <summary>
        /// Shared by all steps as the second entry of opArea.
        /// </summary>
        public Vector3 opWh = new Vector3(100,100);
    }
}
