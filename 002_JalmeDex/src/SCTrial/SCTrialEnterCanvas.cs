/*
 * Drives the entry screen for the trial mode. Show stores the current time scale, nearly pauses
 * it, disables battle and joins the current competition. It then fills in the dates, floor records
 * and challenge cost, and starts a coroutine that keeps polling the player's rank. The screen
 * closes in one of two ways: Hide restores time and battle and reports false, while UI_BattleClick
 * charges the cost when needed, saves, destroys the screen, reports true and starts the trial
 * battle. GetChallengeCost picks gold and gem prices from the config by how many trials were
 * already started today.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using CommonCode;
using DataNet;
using SCompet;
using Season2;
using FENNERA;
using JalmeDex;
using UnityEngine;
using UnityEngine.UI;

namespace SCTrial
{
    [Path("Canvas_SCTrial/SCTrialEnterCanvas", true, true)]
    public class SCTrialEnterCanvas : AComCanvas<SCTrialEnterCanvas>
    {
        /// <summary>
        /// Each canvas gets Camera.main as its world camera during onInit.
        /// </summary>
        public Canvas[] canvases;
        public GameObject rankMask;
        public Text timeTxt;
        public Text curFloorTxt;
        public Text maxFloorTxt;
        public Text rankTxt;
        public Text affixCountTxt;
        public Text costGoldTxt;
        public Text costGemTxt;
        public Text nowGoldTxt;
        public GameObject rankRoot;
        public SCTrialEnterGuide guide;
        /// <summary>
        /// The time scale in effect before Show, which Hide puts back.
        /// </summary>
        float _oldTimeScale;
        private Action<bool> _onHide;
        protected override void onInit()
        {
            base.onInit();
            foreach (var canvas in canvases)
            {
                canvas.worldCamera = Camera.main;
            }
        }

        public void Show(Action<bool> onHide = null)
        {
            _onHide = onHide;
            _oldTimeScale = Time.timeScale;
            JalmeDex.Game_ExFunc.timeScaleSet(0.0001f);
            ComBattleUtil.EnableBattle(false);
            gameObject.SetActive(true);

            NetSeasonRace.rInst.LoadCompetList();
            SeasonCompetEntity rCurCompetEntity = NetSeasonRace.rInst.rCurCompet;
            if (rCurCompetEntity != null)
            {
                // Joins the competition returned right after LoadCompetList; when there is none,
                // only an error is logged and the date text is left as is.
                SCData.Data.JoinCompet(rCurCompetEntity.id, rCurCompetEntity.mode);

                DateTime d = Season2.DateUtil.ParseDateTimeOrZero(rCurCompetEntity.beginTime);
                DateTime d2 = Season2.DateUtil.ParseDateTimeOrZero(rCurCompetEntity.endTime);
                d = Season2.DateUtil.GetRealTime(d);
                d2 = Season2.DateUtil.GetRealTime(d2);

                string fmt = "yyyy/MM/dd";
                string stringBegin = d.ToString(fmt);
                string stringEnd = d2.ToString(fmt);
                var timeStr = CommonCode.Ex.local("sc_activityTime");
                // Dates are converted by GetRealTime and shown as a yyyy/MM/dd range after the
                // localized label.
                timeTxt.text = timeStr + "(" + stringBegin + "-" + stringEnd + ")";
                //需要根据活动开启时间显示活动具体持续时间
            }
            else
            {
                Debug.LogError("竞赛为空");
            }

            rankMask.gameObject.SetActive(false);
            curFloorTxt.text = SCData.Data.trialData.floor.ToString();
            maxFloorTxt.text = SCData.Data.trialData.maxFloorRecord.ToString();
            nowGoldTxt.text = CommonCode.Ex.toKMBStr(Game_SaveLoad.rwGold);

            (DInt goldCost, DInt gemCost) = GetChallengeCost();
            int goldCostInt = goldCost;
            int gemCostInt = gemCost;
            // A floor above zero means a run is already in progress, so both costs display as 0
            // and their texts are hidden; UI_BattleClick also charges only at floor 0.
            if ((int)SCData.Data.trialData.floor > 0)
            {
                goldCostInt = 0;
                gemCostInt = 0;
            }
            costGoldTxt.text = CommonCode.Ex.toKMBStr(goldCostInt);
            costGemTxt.text = CommonCode.Ex.toKMBStr(gemCostInt);
            costGoldTxt.gameObject.SetActive(goldCostInt > 0);
            costGemTxt.gameObject.SetActive(gemCostInt > 0);

            rankRoot.SetActive(false);
            StartCoroutine(RefreshRank());

            guide?.CheckGuide();
        }

        IEnumerator RefreshRank()
        {
            // Stays -1 until one of the two callbacks runs: success sets 0 and an error sets the
            // returned code, and the loop below waits on that.
            int code = -1;
            NetSeasonRace.rInst.GetMyRank(
                rank =>
                {
                    // The Unity null check catches a canvas destroyed before the rank reply
                    // arrived.
                    if (this == null)
                    {
                        return;
                    }

                    Debug.Log("排名:" + rank);
                    code = 0;
                    SetRank(rank);
                    rankRoot.SetActive(true);
                },
                code2 =>
                {
                    code = code2;
                }
            );

            while (code < 0) yield return null;

            //避免轮询中界面已经切换时退出
            if (code != 0 && this != null &&
                gameObject.activeInHierarchy)
            {
                yield return new WaitForSecondsRealtime(1f);
                yield return RefreshRank();
            }
        }
        private void SetRank(int rank)
        {
            if (rankTxt != null)
            {
                // Ranks of 10000 or more show the localized no-rank text instead of a number.
                if (rank < 10000)
                {
                    rankTxt.text = rank.ToString();
                }
                else
                {
                    rankTxt.text = CommonCode.Ex.local("sc_no_rank");
                }
            }
        }
        public void Hide()
        {
            gameObject.SetActive(false);

            JalmeDex.Game_ExFunc.timeScaleSet(_oldTimeScale);
            ComBattleUtil.EnableBattle(true);

            _onHide?.Invoke(false);
        }

        /// <summary>
        /// Set when battle entry begins, so EscExit cannot hide the screen and report false during
        /// the switch.
        /// </summary>
        private bool _enteringBattle;
        void OnEnable()
        {
            _enteringBattle = false;
            JalmeDex.Game_SaveLoad.checkDailyReset();
        }
        private void OnDisable()
        {
            // Also removes the season rank UI opened from this screen, so it does not outlive the
            // screen.
            gameObject.SetActive(false);
            if (Season.SeasonRankUI.instance)
            {
                Season.SeasonRankUI.instance.ui_destroy();
            }
        }

        void EscExit()
        {
            if (_enteringBattle)
            {
                return;
            }

            Hide();
        }
        public void UI_ViewRankClick()
        {
            rankMask.SetActive(false);

            Season.SeasonRankUI.instance.Show(() => { });

            Season.SeasonRankUI.instance.RefreshRankPair(0);
            Season.SeasonRankUI.instance.RefreshRankPair(1);
            Season.SeasonRankUI.instance.ui_clickRankBtn(1);
        }
        public (DInt goldCost, DInt gemCost) GetChallengeCost()
        {
            // Defaults used when no config entry applies: 500 gold and no gems.
            DInt goldCost = 500;
            DInt gemCost = 0;

            // Counts the attempt being priced, e.g. 2 trials already started today gives 3.
            int gotDailyTime = Game_SaveLoad.rwDayTrialTimes + 1;
            var costList = SCTrialConfig.instance.data.costList;
            // Every entry whose time is not above the count overwrites the result, so the last
            // match in list order wins. With entries at times 1, 3 and 5 in that order and a count
            // of 3, the time-3 entry's prices apply.
            foreach (var costData in costList)
            {
                if (gotDailyTime >= (int)costData.time)
                {
                    goldCost = costData.gold;
                    gemCost = costData.gem;
                }
            }

            return (goldCost, gemCost);
        }

        public void UI_BattleClick()
        {
            // Only acts while a level exists and its player is alive; otherwise the click does
            // nothing.
            if (Game_Level.rwInst == null || Game_Level.rwInst.rPlayer == null ||
                !Game_Level.rwInst.rPlayer.rIsAlive)
            {
                return;
            }

            if (!JalmeDex.Check.isCanEnterOtherGameplay())
            {
                JalmeDex.Ex.showTip(CommonCode.Ex.local("hint_InSpecialNotEnter"), Color.red, true);
                return;
            }

            (DInt goldCost, DInt gemCost) = GetChallengeCost();
            int goldCostInt = goldCost;
            int gemCostInt = gemCost;

            // Payment and the daily counter apply only when starting fresh at floor 0; a run
            // already under way continues for free.
            if ((int)SCData.Data.trialData.floor == 0)
            {
                if (goldCostInt > Game_SaveLoad.rwGold)
                {
                    JalmeDex.Ex.showTip(CommonCode.Ex.local("tip_needMoreGold"));
                    return;
                }

                if (gemCostInt > Game_SaveLoad.rwGem)
                {
                    JalmeDex.Ex.showTip(CommonCode.Ex.local("s2_lackGem"));
                    return;
                }

                Game_SaveLoad.rwGold -= goldCostInt;
                Game_SaveLoad.rwGem -= gemCostInt;
                Game_SaveLoad.rwDayTrialTimes++;
            }

            Game_SaveLoad.save();
            nowGoldTxt.text = CommonCode.Ex.toKMBStr(Game_SaveLoad.rwGold);

            _enteringBattle = true;

            // Destroy takes effect at the end of the frame, so the callback and Begin below still
            // run; the true argument tells the caller a battle is starting.
            Destroy(gameObject);
            _onHide?.Invoke(true);
            SCBattleManager.instance.Begin(SCGameMode.Trial, SCDifficultyMode.Normal);
        }

        public void UI_GetRewardClick()
        {
            if (Season.SeasonRankUI.instance)
            {
                Season.SeasonRankUI.instance.ui_destroy();
            }

            SCTrialRewardViewCanvas.instance.Show();
        }

        public void UI_AffixBttClick()
        {
        }
    }
}
