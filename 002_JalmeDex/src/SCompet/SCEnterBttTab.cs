/*
 * Drives the season competition tab in the game mode menu. RefreshShow refreshes the
 * Ui_GameMode_Mode on this object, then shows the tab with the competition dates only when the
 * mode is unlocked, the current competition is valid and the server time is strictly inside its
 * window. CanShow answers the unlock and window question without changing anything.
 */
using JalmeDex;
using UnityEngine;
using UnityEngine.UI;
using Ex = CommonCode.Ex;

namespace SCompet
{
    /// <summary>
    /// 赛季无尽入口按钮
    /// </summary>
    public class SCEnterBttTab : MonoBehaviour
    {
        public Text[] timeTxts;
        
        public void RefreshShow()
        {
            // This runs before any visibility check, so the mode entry is refreshed even when the
            // tab ends up hidden. It needs a Ui_GameMode_Mode on this object.
            GetComponent<Ui_GameMode_Mode>().Refresh();
            
            if (!Check.isSeasonCompetUnlocked())
            {
                gameObject.SetActive(false);
                return;
            }
            
            if (!NetSeasonRace.rInst.CurrentCompetIsValid())
            {
                gameObject.SetActive(false);
                return;
            }

            // 拥有该赛季活动数据并且正在时间段内
            if (NetSeasonRace.rInst.rCurCompet != null)
            {
                var comp = NetSeasonRace.rInst.rCurCompet;
                var nowDateTime = new System.DateTime(Game_SaveLoad.rTimeOnServer);
                var bDateTime = System.DateTime.Parse(comp.beginTime);
                var eDateTime = System.DateTime.Parse(comp.endTime);
                    
                if (bDateTime < nowDateTime && eDateTime > nowDateTime)
                {
                    gameObject.SetActive(true);
                    // The raw parsed dates are written as yyyy/MM/dd-yyyy/MM/dd into every time
                    // label, without the GetRealTime step the entry popup applies.
                    var dataFormat = "yyyy/MM/dd";
                    var bData = bDateTime.ToString(dataFormat);
                    var eData = eDateTime.ToString(dataFormat);

                    var timeStr = $"{bData}-{eData}";
                    foreach (var timeTxt in timeTxts)
                    {
                        timeTxt.text = timeStr;
                    }
                    return;
                }
            }

            {
                // Reached when competition data is missing or the time is outside the window.
                gameObject.SetActive(false);
            }
        }
        
        /// <summary>
        /// Unlike RefreshShow, this skips CurrentCompetIsValid, so it can return true for a
        /// competition that RefreshShow would hide.
        /// </summary>
        public bool CanShow()
        {
            if (!Check.isSeasonCompetUnlocked())
            {
                return false;
            }
            
            // 拥有该赛季活动数据并且正在时间段内
            if (NetSeasonRace.rInst.rCurCompet != null)
            {
                var comp = NetSeasonRace.rInst.rCurCompet;
                var nowDateTime = new System.DateTime(Game_SaveLoad.rTimeOnServer);
                var bDateTime = System.DateTime.Parse(comp.beginTime);
                var eDateTime = System.DateTime.Parse(comp.endTime);
                    
                if (bDateTime < nowDateTime && eDateTime > nowDateTime)
                {
                    return true;
                }
            }

            return false;
        }
    }
}
