/*
 * Runs a one-time tutorial that points first at timePos and then at phyPos. GuidEnter goes
 * straight to onFinish if "timeAndPhy" is already recorded. Otherwise the two bubbles run in
 * order, each waiting for the guide's success callback. Completion is recorded and saved only
 * after both, so a sequence stopped earlier shows again on the next GuidEnter.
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
    /// 时间与体力引导
    /// </summary>
    public class MapTimeAndPhyGuide : MonoBehaviour
    {
        /// <summary>
        /// Completion key, read in GuidEnter and written at the end of DoEnterGuid.
        /// </summary>
        public const string GUIDE_KEY = "timeAndPhy";
        public const string word1 = "s4_guide_time";//时间
        public const string word2 = "s4_guide_phy";//体力
        public Transform timePos;
        public Transform phyPos;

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
            StartCoroutine(DoEnterGuid( onFinish ));
        }

        /// <summary>
        /// Starts the sequence with no callback and without the completion check.
        /// </summary>
        void DoGuidEnter()
        {
            StartCoroutine(DoEnterGuid(null));
        }
        IEnumerator DoEnterGuid( System.Action onFinish )
        {

            yield return Talk1();

            yield return Talk2();

            Data.self.setGuideComplete(GUIDE_KEY); 
            Season4Dao.SaveSelf(false);
            onFinish?.Invoke();
        }

        IEnumerator Talk1()
        {
            bool wait = true;

            // Each step highlights the area formed by its Transform's world position and the
            // matching size field, with the bubble right-centre above.
            Vector3 opP = this.timePos.position;
            GuideInfos infos = new GuideInfos(word1);
            infos.posType = GuidePos.RightCenter_Up;
            infos.opArea = new Vector3[] { opP, timeSize };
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

            Vector3 opP = this.phyPos.position;
            GuideInfos infos = new GuideInfos(word2);
            infos.posType = GuidePos.RightCenter_Up;
            infos.opArea = new Vector3[] { opP, phySize };
            infos.animDataId = 0;
            infos.onOpSucc = (v) => wait = false;
            Ui_Guide.showGuide(infos);
            while (wait)
            {
                yield return null;
            }
        }


        /// <summary>
        /// timeSize and phySize are the second elements of Talk1's and Talk2's opArea respectively;
        /// both default to (100, 100, 0).
        /// </summary>
        public Vector3 timeSize = new Vector3(100, 100);
        public Vector3 phySize = new Vector3(100, 100);


    }
}
