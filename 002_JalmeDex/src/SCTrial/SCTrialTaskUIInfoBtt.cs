/*
 * Press-and-hold button: pressing opens the task detail panel, which pauses play, and releasing
 * closes it.
 */
using CommonCode;
using SCompet;
using JalmeDex;
using UnityEngine;
using UnityEngine.EventSystems;

namespace SCTrial
{
    public class SCTrialTaskUIInfoBtt : MonoBehaviour,IPointerDownHandler,IPointerUpHandler
    {
        public SCTrialTaskUI taskUI;
        public void OnPointerDown(PointerEventData eventData)
        {
            taskUI.ShowDesRoot(true);
            
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            taskUI.ShowDesRoot(false);
        }
    }
}
