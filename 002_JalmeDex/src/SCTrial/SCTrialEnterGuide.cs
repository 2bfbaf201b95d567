/*
 * Runs the one-time guide that points the player at the trial entry. CheckGuide returns false when
 * the guide is already complete; if a current competition is loaded, the guide starts only for
 * mode "Trial" strictly inside its begin and end times on server time; if none is loaded, it asks
 * for the competition list and returns false, so a later call can try again. The guide nearly
 * freezes time, shows a talk step and a click step, then marks the key complete and saves.
 * TalkClick and TalkOnly are shared coroutines that the other trial guides also use.
 */
using UnityEngine;
using System.Collections;
using System;
using JalmeDex;
using DataNet;
using System.Collections.Generic;
using UnityEngine.UI;
using SCompet;
using Object = UnityEngine.Object;

namespace SCTrial
{
    public class SCTrialEnterGuide : MonoBehaviour
    {
        public Transform enterPos;
        
        public static string GUIDE_KEY = "scTrial_enter";
        const string word1 = "scTrial_guide_enter1";
        const string word2 = "scTrial_guide_enter2";
        
        public bool CheckGuide()
        {
            if (SCData.Data.isGuideComplete(GUIDE_KEY))
            {
                return false;
            }
            
            if (NetSeasonRace.rInst.rCurCompet != null)
            {
                SeasonCompetEntity curComp = NetSeasonRace.rInst.rCurCompet;
                if (curComp.mode != "Trial")
                {
                    return false;
                }
                // Server time is read as ticks, and both bounds are parsed from the competition's
                // strings and compared exclusively.
                DateTime time = new DateTime(Game_SaveLoad.rTimeOnServer);
                DateTime begin = DateTime.Parse(curComp.beginTime);
                DateTime end = DateTime.Parse(curComp.endTime);
                if (begin < time && end > time)
                {
                    StartGuide();
                    return true;
                }

                return false;
            }
            NetSeasonRace.rInst.LoadCompetList();
            return false;
        }
        
        void StartGuide()
        {
            // Near-zero time scale; the guide steps wait in real time, so they still advance.
            Game_ExFunc.timeScaleSet(0.0001f);
            StartCoroutine(DoGuide());
        }

        IEnumerator DoGuide(Action onFinish = null)
        {
            yield return TalkOnly(word1, GuidePos.LeftUp);
            yield return TalkClick(word2, enterPos, new Vector2(300, 100), GuidePos.LeftUp);
            
            SCData.Data.setGuideComplete(GUIDE_KEY);
            Game_SaveLoad.save();
            onFinish?.Invoke();
        }

        /// <summary>
        /// Waits 0.3 real seconds, shows a guide whose operation area sits at the target's position
        /// with the given size, then yields each frame until the guide reports success.
        /// </summary>
        public static IEnumerator TalkClick(string word, Transform guidPos, Vector2 opSize, GuidePos posType)
        {
            yield return new WaitForSecondsRealtime(0.3f);
            bool wait = true;
            
            Vector3 pos = guidPos.position;
            GuideInfos infos = new GuideInfos((word));
            infos.posType = posType;
            // Position and size are packed into one array, with the Vector2 size widened to a
            // Vector3.
            infos.opArea = new Vector3[] { pos, opSize };
            infos.animDataId = 0;
            infos.onOpSucc = (eventData) =>
            {
                wait = false;
            };
            Ui_Guide.showGuide(infos, EInputAction.None);

            while (wait)
            {
                yield return null;
            }
        }

        /// <summary>
        /// Same wait as TalkClick but with no operation area; the step ends when the guide reports
        /// success.
        /// </summary>
        public static IEnumerator TalkOnly(string word, GuidePos posType)
        {
            yield return new WaitForSecondsRealtime(0.3f);
            
            bool wait = true;
            Ui_Guide.showGuide(new GuideInfos(word)
            {
                posType = posType,
                opType = GuideOpType.NoOp,
                animDataId = 0,
                onOpSucc = (eventData =>
                {
                    wait = false;
                })
            }, EInputAction.None);

            while (wait)
            {
                yield return null;
            }
        }
        
        
    }
}
