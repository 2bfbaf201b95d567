/*
 * Decides whether to show the season competition entry prompt, and shows it with play paused. Init
 * hooks scene loads so that the static _hasChecked flag is cleared for each scene. CheckPop reads
 * that flag, the unlock and guide state, the current battle kind and the server competition data,
 * and only the first check in a scene that finds competition data can reach the once-per-day
 * popup. Show writes the competition date range into timeTxt, and the OK button closes this prompt
 * and opens SCEEnterCanvas.
 */
using CommonCode;
using Season2;
using JalmeDex;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace SCompet
{
    /// <summary>
    /// 赛季无尽 - 提示入口canvas
    /// </summary>
    [Path("Canvas_SCompet/SCEEnterPopCanvas", true, isGlb: true)]
    public class SCEEnterPopCanvas : AComCanvas<SCEEnterPopCanvas>
    {
        public Text timeTxt;

        /// <summary>
        /// Set as soon as CheckPop finds competition data, whatever the mode. Later calls in the
        /// same scene then return false until OnSceneLoad clears it.
        /// </summary>
        private static bool _hasChecked;
        private static bool _inited;
        /// <summary>
        /// Repeat calls return early, so OnSceneLoad is subscribed to sceneLoaded only once.
        /// </summary>
        public static void Init()
        {
            if (_inited)
            {
                return;
            }
            
            _inited = true;
            SceneManager.sceneLoaded += OnSceneLoad;
        }

        /// <summary>
        /// Runs on every scene load, additive ones included, so the next CheckPop evaluates again.
        /// </summary>
        private static void OnSceneLoad(Scene scene, LoadSceneMode mode)
        {
            _hasChecked = false;
        }
        
        /// <summary>
        /// Returns true while a RogueLike competition is running, even on days when the popup was
        /// already shown. The popup itself appears at most once per day.
        /// </summary>
        public static bool CheckPop()
        {
            if (!Check.isSeasonCompetUnlocked())
            {
                return false;
            }

            if (_hasChecked)
            {
                return false;
            }

            if (!SCData.Data.isGuideComplete(SCGuideEnter.GUIDE_KEY))
            {
                return false;
            }

            // No prompt appears during endless, the listed season battles, arena, dungeon levels
            // or an active boss fight. These early returns leave _hasChecked untouched, so a later
            // call in the same scene can still pop.
            if (Check.isInEndlessLevel
                || Check.isS3Battle
                || Check.isS4Battle
                || Check.isS6Battle
                || Check.isS7Battle
                || Check.isInArena()
                || Check.isDungeonLevel
                || (Game_Level.rwInst != null && Game_Level.rwInst.rIsInBossFight))
            {
                return false;
            }
            
            // 拥有该赛季活动数据并且正在时间段内
            if (NetSeasonRace.rInst.rCurCompet != null)
            {
                _hasChecked = true;
                if (NetSeasonRace.rInst.rCurCompet.mode != "RogueLike")
                {
                    return false;
                }
                
                var comp = NetSeasonRace.rInst.rCurCompet;
                // The server time is used as DateTime ticks. Both bounds are strict, so a time
                // exactly equal to beginTime or endTime counts as outside the window.
                var nowDateTime = new System.DateTime(Game_SaveLoad.rTimeOnServer);
                var bDateTime = System.DateTime.Parse(comp.beginTime);
                var eDateTime = System.DateTime.Parse(comp.endTime);
                    
                if (bDateTime < nowDateTime && eDateTime > nowDateTime)
                {
                    var lastPopTime = Season2.DateUtil.ParseDateTimeOrZero(SCData.Data.lastPopTime);
                    var nowTime = Game_SaveLoad.rDateNow;
                    // The day comparison uses rDateNow, not the server ticks used for the window
                    // test. The stamp is saved before the canvas opens, so the day counts as shown
                    // even if the prompt is never closed normally.
                    if (!Season2.DateUtil.IsSameDay(nowTime, lastPopTime))
                    {
                        SCData.Data.lastPopTime = Season2.DateUtil.FormateDateTime(nowTime);
                        Game_SaveLoad.save(false);
                        instance.Show();
                    }
                    
                    return true;
                }
            }
            else
            {
                // Without cached data a list load is requested and false is returned. _hasChecked
                // stays false, so a later call can try again.
                NetSeasonRace.rInst.LoadCompetList();
            }

            return false;
        }
        
        public void Show()
        {
            // A near-zero time scale plus disabled battle freezes gameplay behind the prompt. Hide
            // restores both.
            Game_ExFunc.timeScaleSet(0.0001f);
            ComBattleUtil.EnableBattle(false);
            gameObject.SetActive(true);
            
            var comp = NetSeasonRace.rInst.rCurCompet;
            var bDateTime = Season2.DateUtil.ParseDateTimeOrZero(comp.beginTime);
            var eDateTime = Season2.DateUtil.ParseDateTimeOrZero(comp.endTime);
            // Unlike the window test in CheckPop, the dates shown here pass through
            // ParseDateTimeOrZero and GetRealTime before being formatted as yyyy/MM/dd.
            bDateTime = Season2.DateUtil.GetRealTime(bDateTime);
            eDateTime = Season2.DateUtil.GetRealTime(eDateTime);
            
            var dataFormat = "yyyy/MM/dd";
            var bData = bDateTime.ToString(dataFormat);
            var eData = eDateTime.ToString(dataFormat);
            
            var des = "sc_activityTime".local();
            timeTxt.text = $"{des}({bData}-{eData})";
        }

        public void Hide()
        {
            Game_ExFunc.timeScaleSet(1f);
            ComBattleUtil.EnableBattle(true);
            Destroy(gameObject);
        }

        public void UI_OkBttClick()
        {
            // Hide runs first, restoring time scale and battle, and only then does the enter
            // canvas open.
            Hide();
            AComCanvas<SCEEnterCanvas>.instance.Show();
        }
    }
}
