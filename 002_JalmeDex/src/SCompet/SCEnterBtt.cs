/*
 * Shows or hides the season competition entry button and opens SCEEnterCanvas when it is tapped.
 * Each enable first applies visibility from cached competition data, then fetches the list from
 * the server and applies it again once the fetch reports done. The button is visible only when the
 * mode is unlocked, there is no special battle, boss fight or running season competition, and the
 * server time lies strictly inside the competition window.
 */
using System.Collections;
using Season2;
using JalmeDex;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;

namespace SCompet
{
    /// <summary>
    /// 赛季无尽入口按钮
    /// </summary>
    public class SCEnterBtt : MonoBehaviour, IPointerClickHandler
    {
        public GameObject root;
        
        private void OnEnable()
        {
            RefreshShow();
            // Unity stops this coroutine if the object is deactivated, and a pending fetch result
            // is then not applied.
            StartCoroutine(ReLoad());
        }

        private void RefreshShow()
        {
            if (Check.isInEndlessLevel
                || (!Check.isSeasonCompetUnlocked())
                || Check.isS3Battle
                || Check.isS4Battle
                || Check.isS6Battle
                || Check.isS7Battle
                || Check.isDungeonLevel
                || Game_SaveLoad.inSeasonCompet
                || (Game_Level.rwInst != null && Game_Level.rwInst.rIsInBossFight))
            {
                root.SetActive(false);
                return;
            }
            
            // 拥有该赛季活动数据并且正在时间段内
            if (NetSeasonRace.rInst.rCurCompet != null)
            {
                var comp = NetSeasonRace.rInst.rCurCompet;
                // The server time is used as ticks. The strict bounds exclude the exact begin and
                // end instants.
                var nowDateTime = new System.DateTime(Game_SaveLoad.rTimeOnServer);
                var bDateTime = System.DateTime.Parse(comp.beginTime);
                var eDateTime = System.DateTime.Parse(comp.endTime);
                if (bDateTime < nowDateTime && eDateTime > nowDateTime)
                {
                    root.SetActive(true);
                    return;
                }
                
                root.SetActive(false);
            }
            else
            {
                root.SetActive(false);
            }
        }

        private IEnumerator ReLoad()
        {
            var wait = true;
            // The flag is polled every frame until the callback clears it. If the callback never
            // runs, the second refresh never happens.
            StartCoroutine(NetSeasonRace.rInst.GetCompetList(() =>
            {
                wait = false;
            }));

            while (wait)
            {
                yield return null;
            }
            
            RefreshShow();
        }

        void IPointerClickHandler.OnPointerClick(PointerEventData eventData)
        {
            // Taps are ignored when there is no level or no living player.
            if(Game_Level.rwInst == null || Game_Level.rwInst.rPlayer == null || !Game_Level.rwInst.rPlayer.rIsAlive) return;
            
            // The window is checked again at tap time, because the visible state is only updated
            // on enable and after the fetch.
            if (!Game_SaveLoad.inSeasonCompet)
            {
                // 拥有该赛季活动数据并且正在时间段内
                if (NetSeasonRace.rInst.rCurCompet != null)
                {
                    var comp = NetSeasonRace.rInst.rCurCompet;
                    var nowDateTime = new System.DateTime(Game_SaveLoad.rTimeOnServer);
                    var bDateTime = System.DateTime.Parse(comp.beginTime);
                    var eDateTime = System.DateTime.Parse(comp.endTime);
                    if (bDateTime < nowDateTime && eDateTime > nowDateTime)
                    {
                        AComCanvas<SCEEnterCanvas>.instance.Show();
                    }
                }
            }
        }
    }
}
