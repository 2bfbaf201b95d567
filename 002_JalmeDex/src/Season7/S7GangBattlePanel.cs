/*
 * Drives the gang battle tab. Show reloads season data, and RefreshShow then reads the gang's
 * start, end and match-deadline times and the match status to decide which buttons, hint, ambient
 * animation and day canvas to show. RefreshShow also records, on the realtimeSinceStartup clock,
 * when the period ends. Update watches for that moment, redraws once and asks the gang canvas once
 * to check battle results. The match and cancel buttons call the gang network service behind a
 * screen lock and redraw the same way when they succeed.
 */
namespace Season7
{
    using CommonCode;
    using Season2;
    using DataNet;
    using JalmeDex;
    using System;
    using UnityEngine;
    using UnityEngine.UI;

    public class S7GangBattlePanel : AS7GangPanel
    {
        public Text timeTxt;
        public Text rewardTimeTxt;
        public GameObject matchBtt;
        public GameObject cancelMatchBtt;
        public GameObject bttsRoot;
        public GameObject matchingTip;
        public S7BattlePanelGuide guide;
        /// <summary>
        /// The moment endTime is reached, on the realtimeSinceStartup clock, so it is not affected
        /// by Time.timeScale.
        /// </summary>
        private float _overTime;
        /// <summary>
        /// Set once Update has requested the battle-result check, so the check runs only once after
        /// each RefreshShow.
        /// </summary>
        private bool _hasCheckResult;
        /// <summary>
        /// True while a redraw is still owed when _overTime passes; it is false when the period is
        /// already outside its window or the times failed to parse.
        /// </summary>
        private bool _waitOver;

        public void Test()
        {
            DateTime now = DateTime.Now;
            var dt2 = now.AddSeconds(1);
            var sp = dt2 - now;
            Debug.Log("ticks:" + sp.Ticks);
        }

        public override void Show()
        {
            base.Show();
            // Buttons and the matching hint stay hidden until the reload finishes and RefreshShow
            // decides what to show.
            this.bttsRoot.SetActive(false);
            this.matchingTip.SetActive(false);
            _waitOver = false;
            // If the reloaded data has no gang, the main season canvas is shown instead of this
            // panel.
            S7Dao.CheckReload(this, delegate {
                if (S7Data.Data.HasGang())
                {
                    this.RefreshShow();
                }
                else
                {
                    S7Canvas.instance.Show(-1);
                }
            }, 15f);
        }

        private void RefreshShow()
        {
            if (!base.gameObject.activeSelf)
            {
                return; //可能被弹窗在cesualView里覆盖 不弹了
            }

            DateTime nowEndTime;
            try
            {
                _waitOver = true;
                DateTime startTime = DateTime.Parse(S7Data.Data.gangInfo.startTime);
                // Server times go through GetRealTime before they are shown or compared, and they
                // are displayed as "yyyy/MM/dd HH:mm".
                startTime = Season2.DateUtil.GetRealTime(startTime);
                
                string format = "yyyy/MM/dd HH:mm";
                string timeSt = startTime.ToString(format);
                
                DateTime endTime = DateTime.Parse(S7Data.Data.gangInfo.endTime);
                endTime = Season2.DateUtil.GetRealTime(endTime);
                string timeEd = endTime.ToString(format);
                
                timeTxt.text = timeSt + "-" + timeEd;

                if (string.IsNullOrEmpty(S7Data.Data.gangInfo.endMatchTime)){
                    // With no endMatchTime, matching closes 48 hours before the period ends; a
                    // period ending at 20:00 closes matching at 20:00 two days earlier.
                    nowEndTime = endTime.AddHours(-48);
                }
                else {
                    nowEndTime = DateTime.Parse(S7Data.Data.gangInfo.endMatchTime);
                    nowEndTime = Season2.DateUtil.GetRealTime(nowEndTime);
                }

                string endTimeSt = nowEndTime.ToString(format);
                string rewardStr = CommonCode.Ex.local("s7_label_rewardTime");
                // Shown as "(label deadline-end)", which is the window between the match deadline
                // and the period end.
                this.rewardTimeTxt.text = "(" + rewardStr + endTimeSt + "-" + timeEd + ")";

                DateTime now = JalmeDex.Game_SaveLoad.rDateNow;
                // If the end is 3600 seconds away and realtimeSinceStartup is 100, _overTime
                // becomes 3700.
                _overTime = Time.realtimeSinceStartup + (float)(endTime - now).TotalSeconds;

                _hasCheckResult = false;

                // Outside the start–end window, only the buttons root is shown, with the match
                // button, cancel button and hint all hidden, and no end-of-period redraw is waited
                // for.
                if (now.Ticks >= endTime.Ticks || now.Ticks < startTime.Ticks)
                {
                    this.bttsRoot.SetActive(true);
                    this.matchBtt.SetActive(false);
                    this.cancelMatchBtt.SetActive(false);
                    this.matchingTip.SetActive(false);
                    _waitOver = false;
                    return;
                }
            }
            catch(Exception exception)
            {
                nowEndTime = JalmeDex.Game_SaveLoad.rDateNow; //时间显示没了 也还可以匹配
                _waitOver = false;
                Debug.LogException(exception);
            }
            
            
            this.bttsRoot.SetActive(true);
            

            // The match button appears only before the deadline, and only when IsAssistantOrMaster
            // holds.
            if (S7Data.Data.matchInfo.status == 0)
            {
                if (JalmeDex.Game_SaveLoad.rDateNow.Ticks >= nowEndTime.Ticks)
                {
                    this.matchBtt.SetActive(false); //报名时间已过
                }
                else
                {
                    if (S7Data.Data.IsAssistantOrMaster())
                    {
                        this.matchBtt.SetActive(true);
                    }
                    else
                    {
                        this.matchBtt.SetActive(false);
                    }
                }

                this.cancelMatchBtt.SetActive(false);
                this.matchingTip.SetActive(false);
                S7FogAndLight.instance.PlayAni("battle_waitMatch");
                guide.GuidEnter();
            }
            else if (S7Data.Data.matchInfo.status == 1)
            {
                this.matchBtt.SetActive(false);
                if (S7Data.Data.IsAssistantOrMaster())
                {
                    this.cancelMatchBtt.SetActive(true);
                }
                else
                {
                    this.cancelMatchBtt.SetActive(false);
                }

                this.matchingTip.SetActive(true);
                S7FogAndLight.instance.PlayAni("battle_matching");
                guide.GuidEnter();
            }
            else
            {
                this.matchingTip.SetActive(false);
            
                // Without valid battle info no buttons are shown at all.
                if (!S7Data.Data.IsValidBattleInfo())
                {
                    this.bttsRoot.SetActive(false);
                    return;
                }

                // A battleStatus of 0 opens the ready-day canvas, and any other value opens the
                // battle-day canvas; the other canvas is destroyed first so that only one of them
                // exists.
                if (S7Data.Data.battleInfo.battleStatus == 0)
                {
                    if (!AComCanvas<S7BattleDayCanvas>.IsNullInstance())
                    {
                        GameObject.Destroy(AComCanvas<S7BattleDayCanvas>.instance.gameObject);
                    }
                    AComCanvas<S7ReadyDayCanvas>.instance.Show();
                }
                else
                {
                    if (!AComCanvas<S7ReadyDayCanvas>.IsNullInstance())
                    {
                        GameObject.Destroy(AComCanvas<S7ReadyDayCanvas>.instance.gameObject);
                    }
                    AComCanvas<S7BattleDayCanvas>.instance.Show();
                }
            }
        }

        /// <summary>
        /// On code 0, the cached match and battle info are cleared locally and the panel is redrawn
        /// from them; any other code leaves the data unchanged and only shows a failure tip.
        /// </summary>
        public void UI_CancelMatchBttClick()
        {
            Game_GlbFunc.screenLock("", true, eScreenLock.msgBlink, "", null);
            GangNetDao.cancelMath(delegate (int code) {
                Game_GlbFunc.screenLock("", false, eScreenLock.msgBlink, "", null);
                if (code == 0)
                {
                    S7Data.Data.SetNullMatchInfo();
                    S7Data.Data.SetNullBattleInfo();
                    
                    RefreshShow();
                }
                else
                {
                    Debug.Log("取消匹配失败:" + code);
                    JalmeDex.Ex.showTip(CommonCode.Ex.local("s7_optFailed"));
                }
            });
        }

        public void UI_MatchBttClick()
        {
            // The click does nothing unless the match status is 0.
            if (S7Data.Data.matchInfo.status == 0)
            {
                if (S7Data.Data.matchInfo.isBan)
                {
                    DateTime dt = Season2.DateUtil.ParseDateTimeOrZero(S7Data.Data.matchInfo.endBanTime);
                    dt = Season2.DateUtil.GetRealTime(dt);
                    
                    DateTime dt2 = Season2.DateUtil.ParseDateTimeOrZero(S7Data.Data.matchInfo.banTime);
                    dt2 = Season2.DateUtil.GetRealTime(dt2);
                    
                    DateTime nowTime = JalmeDex.Game_SaveLoad.rDateNow;
                    // A ban blocks matching only while the current time lies strictly between
                    // banTime and endBanTime.
                    if (nowTime.Ticks < dt.Ticks && nowTime.Ticks > dt2.Ticks)
                    {
                        var ts = dt - nowTime;
                        int leftSecond = (int) ts.TotalSeconds;
                        // 5430 seconds left gives hour 1 and minute 30; leftover seconds are
                        // dropped.
                        int hour = leftSecond / 3600;
                        
                        leftSecond = leftSecond % 3600;
                        int minute = leftSecond / 60;

                        string des = string.Format(CommonCode.Ex.local("s7_tip_ban_match"), hour, minute);
                        JalmeDex.Ex.showTip(des);
                        return;
                    }
                }
                
                Game_GlbFunc.screenLock("", true, eScreenLock.msgBlink, "", null);
                GangNetDao.startMatchFight(delegate (int code) {
                    Game_GlbFunc.screenLock("", false, eScreenLock.msgBlink, "", null);
                    Debug.Log("公会匹配:" + code);
                    if (code == 0)
                    {
                        Game_ExFunc.sendGa("s7", new []{"mathSuccess"});
                        // After a successful match, data is reloaded with 0 where Show passes 15,
                        // and the panel is then redrawn the same way.
                        S7Dao.CheckReload(this, delegate {
                            if (S7Data.Data.HasGang())
                            {
                                this.RefreshShow();
                            }
                            else
                            {
                                S7Canvas.instance.Show(-1);
                            }
                        }, 0);
                    }
                    else if(code == 10021){
                        JalmeDex.Ex.showTip(CommonCode.Ex.local("s7_match_noEnoughMember"));
                    }
                    else
                    {
                        JalmeDex.Ex.showTip(CommonCode.Ex.local("s7_optFailed"));
                    }
                });
            }
        }

        public void UI_SetBDBttClick()
        {
            AComCanvas<S7BDSetCanvas>.instance.Show();
        }

        public void UI_RankBttClick()
        {
            AComCanvas<S7RankCanvas>.instance.Show();
        }

        public void UI_RewardTipBtnClick()
        {
            AComCanvas<S7RankRewardViewCanvas>.instance.Show();
        }

        private void Update()
        {
            // Runs every frame; after _overTime passes, it redraws only while a redraw is owed and
            // requests the result check only once.
            if (_overTime < Time.realtimeSinceStartup)
            {
                if (_waitOver)
                {
                    _waitOver = false;
                    RefreshShow();
                }
                if (!_hasCheckResult)
                {
                    _hasCheckResult = true;
                    AComCanvas<S7GangCanvas>.instance.CheckBattleResultAndReward();
                }
            }
        }
    }
}
