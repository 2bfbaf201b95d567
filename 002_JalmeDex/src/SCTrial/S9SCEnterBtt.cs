/*
 * Opens the trial entry canvas on click, but only while a level instance exists and its player is
 * alive; each time the object is enabled, NetSeasonRace is asked to load the competition list.
 */
using JalmeDex;
using UnityEngine;
using UnityEngine.EventSystems;

namespace SCTrial
{
    public class S9SCEnterBtt : MonoBehaviour,IPointerClickHandler
    {
        public GameObject root;
        public void OnPointerClick(PointerEventData eventData)
        {
            if (Game_Level.rwInst == null || Game_Level.rwInst.rPlayer == null || !Game_Level.rwInst.rPlayer.rIsAlive)
            {
                return;
            }
            Season2.AComCanvas<SCTrialEnterCanvas>.instance.Show(null);
        }

        private void OnEnable()
        {
            NetSeasonRace.rInst.LoadCompetList();
        }
    }
}
