/*
 * Base class for the Season 7 guides. It shows one talk bubble and waits for it, and it maps world
 * points to a depth of 1 so guide areas line up with the camera view.
 */
using System.Collections;
using System.Collections.Generic;
using CommonCode;
using JalmeDex;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Season7
{
    public abstract class AS7Guide : MonoBehaviour
    {
        /// <summary>
        /// Waits 0.3s of unscaled time, shows a NoOp bubble, then yields each frame until the guide
        /// invokes onOpSucc and clears the flag.
        /// </summary>
        protected IEnumerator CommonTalk(string word)
        {
            yield return new WaitForSecondsRealtime(0.3f);
            bool wait = true;
            GuideInfos guideInfos = new GuideInfos(word);
            guideInfos.opType = GuideOpType.NoOp;
            guideInfos.posType = GuidePos.RightDown;
            guideInfos.animDataId = 1;
            guideInfos.onOpSucc = (_) =>
            {
                wait = false;
            };
            Ui_Guide.showGuide(guideInfos, EInputAction.None);
            while (wait)
            {
                yield return null;
            }

        }
        
        /// <summary>
        /// Keeps the point's screen x and y from Camera.main but puts it 1 unit in front of the
        /// camera.
        /// </summary>
        protected Vector3 GetGuidPos(Vector3 wordPos)
        {
            Camera cam = Camera.main;
            Vector3 pos = cam.WorldToScreenPoint(wordPos);
            pos.z = 1;
            return cam.ScreenToWorldPoint(pos);
        }

        protected Vector3 GetGuidPos(Transform guidPoint)
        {
            return GetGuidPos(guidPoint.position);
        }
    }
}
