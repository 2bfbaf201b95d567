/*
 * Opens the season-six UI from a button handler, returning early during loading, during a boss
 * fight or when the player is dead. Before opening it slows game time, halves the "bgm" volume,
 * stops DOTween time and sets _gStopLootTimeCost. It also refreshes floor data while IsFinishGuid
 * reports false.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Season6
{
    public class S6MenuGuide :   Season2.ASingleton<S6MenuGuide>
    {
        // Start is called before the first frame update
        void Start()
        {
            // The singleton object is hidden from the Hierarchy window but keeps running.
            gameObject.hideFlags = HideFlags.HideInHierarchy;
        }

        void ui_btnOpenS6()
        {
            if(    JalmeDex.Game_Level.isInLoading())
            {
                return;
            }

            if (JalmeDex.Game_Level.rwInst.rIsInBossFight)
            {
                return;
            }

            if(!JalmeDex.Check.isPlayerAlive())
            {
                return;
            }

            JalmeDex.Game_ExFunc.showCtrlHint();
            JalmeDex.Game_ExFunc.cancelTimeCtrl(false);
            JalmeDex.Game_ExFunc.timeScaleSet(0.0001f);
            JalmeDex.Ex.fmod_volume("bgm", 0.5f);
            DOTween.timeScale = 0;
            JalmeDex.Game_GlbRtData._gStopLootTimeCost = true;
            if(!S6Data.Data.IsFinishGuid())
            {
                S6Data.Data.floorData.ForceRefreshForGuid();
            }

            JalmeDex.Ui_GameMode.OpenS6Ui();

            
        }
    }
}
