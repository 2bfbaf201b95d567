/*
 * Runs a one-time tutorial for the proxy feature. GuidEnter skips it and calls onFinish at once
 * when the guide is already recorded or when map mark mode is active. Otherwise a bubble points at
 * guidPos. Once the player acts on it, ProxyCanvas opens for the point index held by
 * ComPointInfoCanvas and a text-only bubble explains it. Completion is recorded and saved only
 * after that.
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
    /// 代理功能引导
    /// </summary>
    public class MapProxyGuid : MonoBehaviour
    {
        /// <summary>
        /// Completion key read by IsFinish and GuidEnter and set at the end of DoEnterGuid.
        /// </summary>
        public const string GUIDE_KEY = "proxy";
        public const string word1 = "s4_guide_proxy1";//是否开启代理
        public const string word2 = "s4_guide_proxy2";
        public Transform guidPos;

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
        public void GuidEnter( System.Action onFinish ) 
        {
            if (Data.self.isGuideComplete(GUIDE_KEY))
            {
                onFinish?.Invoke();
                return;
            }
            // The check is made on each call, so a call made in mark mode skips the guide without
            // recording it and a later call can still show it.
            if (MapCanvas.instance.markBtts.isMarkMode())
            {
                onFinish?.Invoke();
                return;
            }
            StartCoroutine(DoEnterGuid( onFinish ));
        }

        /// <summary>
        /// Starts the sequence with no callback and without GuidEnter's checks.
        /// </summary>
        void DoGuidEnter()
        {
            StartCoroutine(DoEnterGuid(null));
        }
        IEnumerator DoEnterGuid( System.Action onFinish )
        {
            yield return Talk1();
            Ex.fmod_play("", Vals_Audio.Inst["onUiBtnClick"]);
            // The proxy panel opens for whatever point index ComPointInfoCanvas's instance
            // currently holds.
            int index = Season2.AComCanvas<ComPointInfoCanvas>.instance.gpIndex;

            Season2.AComCanvas<ProxyCanvas>.instance.Show(index);

            yield return Talk2();

            // Completion is saved last, so a sequence stopped before here shows the guide again on
            // the next GuidEnter.
            Data.self.setGuideComplete(GUIDE_KEY); 
            Season4Dao.SaveSelf(false);
            onFinish?.Invoke();
        }

        IEnumerator Talk1()
        {
            bool wait = true;

            Vector3 opP = this.guidPos.position;
            GuideInfos infos = new GuideInfos(word1);
            infos.posType = GuidePos.LeftCenter_Down;
            infos.opArea = new Vector3[] { opP, opWh };
            infos.animDataId = 0;
            infos.onOpSucc = (v) => wait = false;
            Ui_Guide.showGuide(infos);
            while (wait)
            {
                yield return null;
            }
        }

        IEnumerator Talk2()
        {
            bool wait = true;

            Vector3 opP = this.guidPos.position;
            GuideInfos infos = new GuideInfos(word2);
            infos.posType = GuidePos.RightCenter_Up;
            infos.opType = GuideOpType.NoOp;
            infos.animDataId = 0;
            infos.onOpSucc = (v) => wait = false;
            Ui_Guide.showGuide(infos);
            while (wait)
            {
                yield return null;
            }
        }


        /// <summary>
        /// Second element of Talk1's opArea, after guidPos's world position; defaults to (100, 100,
        /// 0).
        /// </summary>
        public Vector3 opWh = new Vector3(100, 100);


    }
}
