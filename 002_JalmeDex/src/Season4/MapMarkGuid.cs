/*
 * Runs a one-time tutorial for map marking. It is shown only to the leader, only after the
 * "battle" guide is complete, and only if this guide isn't already recorded. GuidEnter makes those
 * checks and otherwise calls onFinish at once. DoEnterGuid records and saves completion before any
 * step, then plays five guide bubbles in order, switching on mark mode itself between the second
 * and the third. Each Talk step builds a GuideInfos, shows it through Ui_Guide and polls a local
 * flag every frame until the guide's onOpSucc callback clears it.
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
    /// 地图标记引导
    /// </summary>
    public class MapMarkGuid : MonoBehaviour
    {
        /// <summary>
        /// Key under which completion is stored in Data.self; IsFinish and GuidEnter read it and
        /// DoEnterGuid sets it.
        /// </summary>
        public const string GUIDE_KEY = "mark";
        /// <summary>
        /// Each wordN is the text key handed to GuideInfos for step N, used by Talk1 to Talk5 in
        /// order.
        /// </summary>
        public const string word1 = "s4_guide_mark1";//点击开启标记模式
        public const string word2 = "s4_guide_mark2";
        public const string word3 = "s4_guide_mark3";
        public const string word4 = "s4_guide_mark4";
        public const string word5 = "s4_guide_mark5";

        /// <summary>
        /// 标记按钮
        /// </summary>
        public Transform markBtt;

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
            // Every early exit still invokes onFinish, so a caller chained on it carries on
            // whether or not the guide runs.
            if (!Data.IsLeader())
            {
                onFinish?.Invoke();
                return;
            }
            if (Data.self.isGuideComplete(GUIDE_KEY))
            {
                onFinish?.Invoke();
                return;
            }
            // This guide waits until the guide keyed "battle" has been completed.
            if (!Data.self.isGuideComplete("battle"))
            {
                onFinish?.Invoke();
                return;
            }
            StartCoroutine(DoEnterGuid( onFinish ));
        }

        /// <summary>
        /// Starts the sequence with no callback and without any of GuidEnter's checks.
        /// </summary>
        void DoGuidEnter()
        {
            StartCoroutine(DoEnterGuid(null));
        }
        IEnumerator DoEnterGuid( System.Action onFinish )
        {
            // Completion is saved before the first bubble, so GuidEnter skips the guide next time
            // even if this sequence never reaches its end.
            Data.self.setGuideComplete(GUIDE_KEY);
            Season4Dao.SaveSelf(false);

            yield return Talk1();
            yield return Talk2();

            // Enters mark mode from code and plays the UI click sound before the mode is
            // explained.
            MapCanvas.instance.markBtts.EnterMarkMode();
            Ex.fmod_play("", Vals_Audio.Inst["onUiBtnClick"]);

            yield return Talk3();

            yield return Talk4();


            // Polls once per frame until the player has placed at least one temporary mark point;
            // until then onFinish is not called.
            while( MapCanvas.instance.markBtts.tempMarkPoints.Count ==0 )
            {
                yield return null;
            }

            // The last bubble, pointing at the mark button again, appears only if the player is
            // still in mark mode after placing a mark.
            if( MapCanvas.instance.markBtts.isMarkMode() )
            {
                yield return Talk5();
            }

            onFinish?.Invoke();
        }

        IEnumerator Talk1()
        {
            bool wait = true;

            // The highlighted area is the mark button's world position paired with opWh, with the
            // bubble placed left-centre below.
            Vector3 opP = this.markBtt.position;
            GuideInfos infos = new GuideInfos(word1);
            infos.posType = GuidePos.LeftCenter_Down;
            infos.opArea = new Vector3[] { opP, opWh };
            infos.animDataId = 0;
            // The lambda captures this call's local wait, so the loop below ends only when this
            // step's guide reports success.
            infos.onOpSucc = (v) => wait = false;
            Ui_Guide.showGuide(infos);
            while (wait)
            {
                yield return null;
            }
        }


        /// <summary>
        /// 标记指引
        /// </summary>
        /// <returns></returns>
        IEnumerator Talk2()
        {
            bool wait = true;

            Vector3 opP = this.markBtt.position;
            GuideInfos infos = new GuideInfos(word2);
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

        /// <summary>
        /// 标记指引
        /// </summary>
        /// <returns></returns>
        IEnumerator Talk3()
        {
            bool wait = true;

            GuideInfos infos = new GuideInfos(word3);
            infos.posType = GuidePos.RightCenter_Up;
            // NoOp steps set no opArea; they only wait for the guide to report success.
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
        /// 标记指引
        /// </summary>
        /// <returns></returns>
        IEnumerator Talk4()
        {
            bool wait = true;

            GuideInfos infos = new GuideInfos(word4);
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
        /// 标记指引
        /// </summary>
        /// <returns></returns>
        IEnumerator Talk5()
        {
            bool wait = true;

            Vector3 opP = this.markBtt.position;
            GuideInfos infos = new GuideInfos(word5);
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

        /// <summary>
        /// Second element of every opArea built here (Talk1, Talk2, Talk5), after the button
        /// position; defaults to (100, 100, 0).
        /// </summary>
        public Vector3 opWh = new Vector3(100, 100);


    }
}
