/*
 * Walks the player through a four-step intro on the map screen, showing a localized guide bubble
 * at a scene transform for each step and waiting for the player to act on it. After the fourth
 * step the guide is marked finished and saved, and then the caller's callback runs. If the guide
 * was already finished, the callback runs at once.
 */
using System;
using System.Collections;
using UnityEngine;

namespace Season6
{
    public class S6Guide : MonoBehaviour
    {
        public const string word1 = "s6_guide_1";
        public const string word2 = "s6_guide_2";
        public const string word3 = "s6_guide_3";
        public const string word4 = "s6_guide_4";
        public Transform guidPos1;
        public Transform guidPos2;
        public Transform guidPos3;
        public Transform guidPos4;

        public void GuidEnter(Action onFinish)
        {
            if (S6Data.Data.IsFinishGuid())
            {
                onFinish?.Invoke();
                return;
            }
            StartCoroutine(DoEnterGuid(onFinish));  
        }

        void DoGuidEnter()
        {
            StartCoroutine(DoEnterGuid());
        }
        
        IEnumerator DoEnterGuid(Action onFinish=null)
        {
            yield return Talk(word1,guidPos1, JalmeDex.GuidePos.LeftUp);
            yield return Talk(word2,guidPos2, JalmeDex.GuidePos.LeftUp);
            yield return Talk(word3,guidPos3, JalmeDex.GuidePos.LeftDown);
            yield return Talk(word4,guidPos4, JalmeDex.GuidePos.RightUp); 
            S6Dao.FinishGuid();
            S6Dao.Save(false);
            JalmeDex.Game_SaveLoad.save(true, null, null);
            onFinish?.Invoke();
        }
        
        IEnumerator Talk(string word, Transform guidPos, JalmeDex.GuidePos posType)
        {
            // Real-time delay, so the step still advances while scaled time is nearly frozen.
            yield return new WaitForSecondsRealtime(0.3f);

            bool wait = true;

            var pos = guidPos.position;
            var info = new JalmeDex.GuideInfos(word);
            info.posType = posType;
            info.opArea = new[] {pos, opWh};
            info.animDataId = 0;
            info.onOpSucc = eventData => { wait = false; };
            JalmeDex.Ui_Guide.showGuide(info);
            // Polls each frame until the guide UI invokes onOpSucc for this step.
            while (wait)
            {
                yield return null;
            }
        }

        /// <summary>
        /// Second entry of every step's opArea, placed next to the target position.
        /// </summary>
        public Vector3 opWh = new Vector3(100,100);
    }
}
