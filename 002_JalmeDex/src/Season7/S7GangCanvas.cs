/*
 * Hosts the gang screen: five tabs paired by index with five panels, with index 4 being the one
 * ShowBattlePanel opens. It also handles exit and disband actions, plus bookkeeping that shows
 * unseen battle results and grants unclaimed activity rewards. Show wires the tabs, resets the
 * current index to -1 so the first panel appears without a hide animation, and connects chat.
 * Update then drains queued chat messages one per frame while connected. Result and reward checks
 * run as a chain, results first and rewards from its onFinish, and persist progress through
 * S7Dao.Save and Game_SaveLoad.save.
 */
using System.Collections.Generic;
using Season2;
using UnityEngine;

namespace Season7
{
    [Path("Canvas_S7/S7GangCanvas", true, true)]
    public class S7GangCanvas : AS7ComCanvas<S7GangCanvas>
    {
        public GameObject root;
        public GameObject bg;
        /// <summary>
        /// tabs[i] and panels[i] must stay paired. Show loops over tabs.Length and indexes panels,
        /// while ShowPanelByIndex loops over panels.Length and indexes tabs, so both arrays need
        /// the same length.
        /// </summary>
        public S7GangCanvasTab[] tabs = new S7GangCanvasTab[5];
        public AS7GangPanel[] panels = new AS7GangPanel[5];
        public S7GangMemberTool memberTool;
        public GameObject tabsRoot;
        
        [SerializeField]
        private int _nowTabIndex = 0;
        public int nowTabIndex
        {
            get { return this._nowTabIndex; }
        }

        private void TestShowActivity()
        {
            AComCanvas<S7ActivityRewardCanvas>.instance.Show(1, 1000);
        }

        private void Update()
        {
            // Sends at most one queued message per frame, oldest first, and only while the chat
            // connection is up; otherwise the queue waits.
            if (S7Data.Data.waitSendChats.Count > 0 && S7ChatDao.IsConnected())
            {
                var msg = S7Data.Data.waitSendChats[0];
                S7Data.Data.waitSendChats.RemoveAt(0);
                S7ChatDao.SendMsg(msg);
            }
        }

        public void UI_ExitBttClick()
        {
            var userPoint = S7Data.Data.GetFriendUserPoint(S7Dao.myUserGID);
            // A point of 0 or more blocks leaving with the in-battle-config tip, before any server
            // call is made.
            if (userPoint >= 0)
            {
                JalmeDex.Ex.showTip(CommonCode.Ex.local("s7_tip_cantExit_inBattleConfig"));
                return;
            }

            JalmeDex.Game_ExFunc.popMsgBox("hint", CommonCode.Ex.local("s7_exitGang_sure"), "ok", false, () =>
            {
                this.DoExit();
            });
        }

        private void DoExit()
        {
            JalmeDex.Game_GlbFunc.screenLock("", true, JalmeDex.eScreenLock.msgBlink, "", null);
            DataNet.GangNetDao.myRemoveMember((code, info2) =>
            {
                JalmeDex.Game_GlbFunc.screenLock("", false, JalmeDex.eScreenLock.msgBlink, "", null);
                // 10035 is handled like success: local gang data is cleared, saved, and the
                // join-or-create canvas shown.
                if (code == 0 || code == 10035)
                {
                    S7Data.Data.ClearGang();
                    S7Data.Data.self.oldGangId = 0;
                    S7Dao.InitGangParams();
                    
                    S7Dao.Save();
                    this.Hide();
                    S7Canvas.instance.ShowJoinOrCreateCanvas();
                }
                else if (code == 10036 || code == 10037)
                {
                    JalmeDex.Ex.showTip(CommonCode.Ex.local("s7_tip_cantExit_inBattleConfig"));
                }
                else if (code == 10029)
                {
                    JalmeDex.Ex.showTip(CommonCode.Ex.local("s7_tip_cantExit_inBattle"));
                }
                else
                {
                    JalmeDex.Ex.showTip(CommonCode.Ex.local("s7_optFailed"));
                }
            });
        }

        public void UI_DisbandBttClick()
        {
            // Only the gang master reaches the confirm box; anyone else gets no feedback.
            if (!S7Data.Data.IsMaster())
            {
                return;
            }

            // This is a local pre-check on cached match info. The confirm callback reloads match
            // info from the server and checks status 2 again before deleting.
            if (S7Data.Data.matchInfo != null && S7Data.Data.matchInfo.status != 0)
            {
                JalmeDex.Ex.showTip(CommonCode.Ex.local("s7_tip_cantDisband_inBattle"));
                return;
            }

            JalmeDex.Game_ExFunc.popMsgBox("hint", CommonCode.Ex.local("s7_disbandGang_sure"), "ok", false, () =>
            {
                JalmeDex.Game_GlbFunc.screenLock("", true, JalmeDex.eScreenLock.none, "", null);
                S7Dao.ReloadMatchInfo((code) =>
                {
                    if (code == 0)
                    {
                        if (S7Data.Data.matchInfo.status == 2)
                        {
                            JalmeDex.Game_GlbFunc.screenLock("", false, JalmeDex.eScreenLock.msgBlink, "", null);
                            Debug.Log("正在公会战中，不能解散");
                            JalmeDex.Ex.showTip(CommonCode.Ex.local("s7_optFailed"));
                            return;
                        }
                        DataNet.GangNetDao.delGang((code2) =>
                        {
                            JalmeDex.Game_GlbFunc.screenLock("", false, JalmeDex.eScreenLock.msgBlink, "", null);
                            if (code2 == 0)
                            {
                                S7Data.Data.ClearGang();
                                S7Data.Data.self.oldGangId = 0;
                                S7Dao.InitGangParams();
                                S7Dao.Save();
                                this.Hide();
                                S7Canvas.instance.ShowJoinOrCreateCanvas();
                            }
                            else
                            {
                                Debug.Log("解散公会失败:" + code2);
                                if (code2 == 10028)
                                {
                                    JalmeDex.Ex.showTip(CommonCode.Ex.local("s7_hasMemberCantDisband"));
                                }
                                else
                                {
                                    JalmeDex.Ex.showTip(CommonCode.Ex.local("s7_optFailed"));
                                }
                            }
                        });
                    }
                    else
                    {
                        JalmeDex.Game_GlbFunc.screenLock("", false, JalmeDex.eScreenLock.msgBlink, "", null);
                        JalmeDex.Ex.showTip(CommonCode.Ex.local("s7_optFailed"));
                    }
                });
            });
        }

        /// <summary>
        /// An initPanelIndex below 0 lets the cached match status choose: status 2 opens panel 4,
        /// anything else opens panel 0.
        /// </summary>
        public void Show(int initPanelIndex = -1)
        {
            this.ShowRoot(true);
            S7ChatDao.ConnectChat();
            this.memberTool.Hide();
            // base.Show is a non-virtual call to the base implementation, so it does not loop back
            // into the parameterless override below.
            base.Show();
            for (int i = 0; i < this.tabs.Length; i++)
            {
                this.tabs[i].index = i;
                this.tabs[i].onSelectEvent = this.OnTabSelect;
                this.panels[i].gameObject.SetActive(false);
            }
            // Reset after every panel is deactivated, so ShowPanelByIndex skips the hide animation
            // of a previous tab.
            this._nowTabIndex = -1;

            if (initPanelIndex < 0)
            {
                if (S7Data.Data.matchInfo.status == 2)
                {
                    this.ShowPanelByIndex(4);
                }
                else
                {
                    this.ShowPanelByIndex(0);
                }
            }
            else
            {
                this.ShowPanelByIndex(initPanelIndex);
            }

            if (S7Data.Data.HasGang())
            {
                this.CheckBattleResultAndReward();
            }

            var userGid = S7Dao.myUserGID;
            // 主要处理有的时候会发生数据加载失败而导致数据为空的问题
            if (S7Data.Data.GetUserBD(userGid) == null)
            {
                S7Dao.LoadUserBD(userGid, null);
            }
        }

        /// <summary>
        /// Opens panel 0 directly rather than passing -1, so this path never picks panel 4 from
        /// match status.
        /// </summary>
        public override void Show()
        {
            this.Show(0);
        }
       
        public void CheckBattleResultAndReward()
        {
            // Activity rewards are checked only once the battle-result step calls its onFinish.
            this.CheckLastBattleResult(CheckActivityReward);
        }

        private void CheckLastBattleResult(System.Action onFinish)
        {
            if (S7Data.Data.self.joinedBattles.Count == 0)
            {
                onFinish?.Invoke();
                return;
            }
            // 先从战斗缓存中取，如果没有缓存，获取服务器数据时，正在战斗的判断会用到
            S7Data.Data.self.CheckJoinedBattles();

            // 先检查当前战斗是否已经结束
            var nowBattleId = -100;
            if (S7Data.Data.IsValidBattleInfo())
            {
                nowBattleId = S7Data.Data.battleInfo.id;
                // A finished current battle not yet shown is marked shown and saved before the
                // result canvas opens, so this path displays it at most once.
                if (S7Data.Data.battleInfo.battleStatus == 2 && !S7Data.Data.self.showResultBattles.Contains(S7Data.Data.battleInfo.id))
                {
                    S7Data.Data.self.AddShowResultBattle(S7Data.Data.battleInfo.id);
                    S7Dao.Save();
                    JalmeDex.Game_SaveLoad.save(true, null, null);
                    this.ShowResult(S7Data.Data.battleInfo, onFinish);
                    return;
                }
            }

            // 取一个有结果的战斗
            var lastBattleId = -1;
            // Scans from the newest joined battle backwards. It skips the current one (compared
            // against -100 when there is no valid current battle) and any already shown.
            for (int i = S7Data.Data.self.joinedBattles.Count - 1; i >= 0; i--)
            {
                var battleId = S7Data.Data.self.joinedBattles[i];
                if (battleId != nowBattleId && !S7Data.Data.self.showResultBattles.Contains(battleId))
                {
                    lastBattleId = battleId;
                    break;
                }
            }

            if (lastBattleId < 0)
            {
                onFinish?.Invoke();
                return;
            }

            DataNet.GangNetDao.getGangBattleInfoById(lastBattleId, (code, info) =>
            {
                // If the canvas was destroyed or hidden when the reply arrives, nothing runs,
                // onFinish included, so the activity reward check is skipped for this call.
                if (this != null && this.gameObject.activeInHierarchy)
                {
                    if (code == 0)
                    {
                        S7Dao.Save();
                        JalmeDex.Game_SaveLoad.save(true, null, null);
                        // An unfinished battle is not marked shown, so a later check will query it
                        // again.
                        if (info != null && info.battleStatus == 2)
                        {
                            this.ShowResult(info, onFinish);
                        }
                        else
                        {
                            onFinish?.Invoke();
                        }
                    }
                    else if (code == 10031)
                    {
                        // On 10031 the battle is dropped from the joined list, so it is not
                        // queried again.
                        S7Data.Data.self.joinedBattles.Remove(lastBattleId);
                        S7Dao.Save();
                        JalmeDex.Game_SaveLoad.save(true, null, null);
                        onFinish?.Invoke();
                    }
                    else
                    {
                        onFinish?.Invoke();
                    }
                }
            });
        }

        private void ShowResult(DataNet.GangBattleEntity battleInfo, System.Action onFinish)
        {
            var gangId = S7Data.Data.gangInfo.gangId;
            // A battle that involves neither side as the current gang is marked shown without
            // opening any canvas.
            if (battleInfo.oneGangId != gangId && battleInfo.twoGangId != gangId)
            {
                S7Data.Data.self.AddShowResultBattle(battleInfo.id);
                S7Dao.Save();
                JalmeDex.Game_SaveLoad.save(true, null, null);
                onFinish?.Invoke();
                return;
            }
            AComCanvas<S7RoundResultCanvas>.instance.Show(battleInfo, result =>
            {
                // Only a true result from the result canvas marks the battle shown; otherwise it
                // can appear again on the next check.
                if (result)
                {
                    if (!S7Data.Data.self.showResultBattles.Contains(battleInfo.id))
                    {
                        S7Data.Data.self.AddShowResultBattle(battleInfo.id);
                        S7Dao.Save();
                        JalmeDex.Game_SaveLoad.save(true, null, null);
                    }
                }
                onFinish?.Invoke();
            });
        }

        private void CheckActivityReward()
        {
            if (S7Data.Data.HasGang())
            {
                var curId = S7Data.Data.gangInfo.curActivityId;
                var lastActivityId = -1;
                // Picks the newest joined activity that is not the gang's current one and has no
                // reward yet; ids of 0 or below count as none found.
                for (int i = S7Data.Data.self.joinedActivities.Count - 1; i >= 0; i--)
                {
                    var aid = S7Data.Data.self.joinedActivities[i];
                    if (aid != curId && !S7Data.Data.self.rewardActivities.Contains(aid))
                    {
                        lastActivityId = aid;
                        break;
                    }
                }
                if (lastActivityId <= 0)
                {
                    return;
                }
                ReceiveActivityRewards(lastActivityId);
            }
        }


        private void ReceiveActivityRewards(int activityId)
        {
            var gangId = S7Data.Data.gangInfo.gangId;

            // Activities the player did not attack in are removed and the search repeats. Each
            // pass shortens joinedActivities, so the recursion ends.
            if (!S7Data.Data.self.HasJoinAttackByActivityId(gangId, activityId))
            {
                S7Data.Data.self.joinedActivities.Remove(activityId);
                this.CheckActivityReward();
                return;
            }

            DataNet.GangNetDao.getGangFightRankByGangIdNew(gangId, activityId, (code, info) =>
            {
                if (code == 0)
                {
                    if (this == null || !this.gameObject.activeInHierarchy)
                    {
                        return;
                    }
                    // Re-checked inside the callback because Show and every tab switch start this
                    // chain, so two requests for one activity can be in flight at once. The first
                    // reply marks it rewarded and the rest return here.
                    if (S7Data.Data.self.rewardActivities.Contains(activityId))
                    {
                        return;
                    }
                    S7Data.Data.self.AddRewardActivity(activityId);
                    var rankNum = info.rankNum;
                    var scoring = info.scoring;
                    AComCanvas<S7ActivityRewardCanvas>.instance.Show(rankNum, scoring);
                    var rankReward = SingletonConfig<S7Config>.instance.data.GetRankReward(rankNum);
                    int totalScore = 0;
                    // Gold, gem, coin and items go straight to the local save, while score entries
                    // are summed and sent once. For example, Gold 100, Score 30 and Score 20 add
                    // 100 gold and send 50.
                    foreach (var reward in rankReward.rewards)
                    {
                        switch (reward.type)
                        {
                            case S7RewardType.Gold:
                                JalmeDex.Game_SaveLoad.rwGold += (int)reward.count;
                                break;
                            case S7RewardType.Gem:
                                JalmeDex.Game_SaveLoad.rwGem += (int)reward.count;
                                break;
                            case S7RewardType.Coin:
                                JalmeDex.Game_SaveLoad.rwCoin += (int)reward.count;
                                break;
                            case S7RewardType.Score:
                                totalScore += (int)reward.count;
                                break;
                            case S7RewardType.Item:
                                JalmeDex.Game_SaveLoad.addItem(reward.item.loaded.GetComponent<JalmeDex.Game_Item>().name, (int)reward.count);
                                break;
                        }
                    }
                    if (totalScore > 0)
                    {
                        AddScoreToServer(totalScore);
                    }
                    S7Dao.Save();
                    JalmeDex.Game_SaveLoad.save(true, null, null);
                }
                else
                {
                    // Codes 1 and 2 keep the activity in the joined list so a later check retries
                    // it; any other failure drops it.
                    if (code != 1 && code != 2)
                    {
                        S7Data.Data.self.joinedActivities.Remove(activityId);
                    }
                    Debug.Log("活动ID:" + activityId + ",获取帮会排名信息失败:" + code);
                }
            });
        }

        /// <summary>
        /// Makes up to tryCount attempts: 3 gives calls with 3, 2 and 1, and the call with 0
        /// returns at once.
        /// </summary>
        private void AddScoreToServer(int addScore, int tryCount = 3)
        {
            if (tryCount <= 0)
            {
                return;
            }
            var myMember = S7Data.Data.GetMyMemberInfo();
            JalmeDex.Game_GlbFunc.screenLock("", true, JalmeDex.eScreenLock.none, "", null);
            // The new total is the locally cached score plus addScore. The cache is updated only
            // after the server accepts it, so a retry sends the same total.
            var newScore = myMember.gangFightScoring + addScore;
            DataNet.GangNetDao.updateMemberScoring(newScore, code =>
            {
                JalmeDex.Game_GlbFunc.screenLock("", false, JalmeDex.eScreenLock.msgBlink, "", null);
                if (code == 0)
                {
                    myMember.gangFightScoring = newScore;
                }
                else
                {
                    Debug.Log("激活公会buff:" + code);
                    this.AddScoreToServer(addScore, --tryCount);
                }
            });
        }

        private void OnDisable()
        {
            // Chat stays connected after this canvas is disabled while the chat window flag is
            // set.
            if (!S7Data.Data.self.showChatWindow)
            {
                S7ChatDao.StopChat();
            }
        }
       
        private void OnTabSelect(S7GangCanvasTab tab)
        {
            this.ShowPanelByIndex(tab.index);

            if (S7Data.Data.HasGang())
            {
                this.CheckBattleResultAndReward();
            }
        }

        private void ShowPanelByIndex(int index)
        {
            this.root.SetActive(true);
            // When switching from a shown tab, every panel but the current one is deactivated at
            // once. The current panel stays up until the hide animation finishes.
            if (this._nowTabIndex >= 0)
            {
                for (int i = 0; i < this.panels.Length; i++)
                {
                    if (i != this._nowTabIndex)
                    {
                        this.panels[i].gameObject.SetActive(false);
                    }
                    this.tabs[i].Select(false);
                }
                var oldPanel = this.panels[this._nowTabIndex];
                this._nowTabIndex = index;
                this.tabs[this._nowTabIndex].Select(true);
                // The callback reads _nowTabIndex when the animation ends, so if another switch
                // happens before then, it shows the latest selected panel.
                this.PlayHideAni(() =>
                {
                    oldPanel.Hide();
                
                    // The fog-and-light animation is skipped for panel 4.
                    if (_nowTabIndex != 4)
                        S7FogAndLight.instance.PlayAni("gangInfo", 0.2f);
                    this.panels[this._nowTabIndex].Show();
                    this.bg.SetActive(this.panels[this._nowTabIndex].hasBg);
                    this.PlayShowAni();
                });
            }
            else
            {
                // First panel since Show: with the index at -1 every panel is deactivated, and the
                // new one appears without a hide animation.
                for (int i = 0; i < this.panels.Length; i++)
                {
                    if (i != this._nowTabIndex)
                    {
                        this.panels[i].gameObject.SetActive(false);
                    }
                    this.tabs[i].Select(false);
                }

                this._nowTabIndex = index;
                if (this._nowTabIndex != 4)
                    S7FogAndLight.instance.PlayAni("gangInfo", 0.2f);
                this.PlayShowAni();
                this.tabs[this._nowTabIndex].Select(true);
                this.panels[this._nowTabIndex].Show();
                this.bg.SetActive(this.panels[this._nowTabIndex].hasBg);
            }
        }

        /// <summary>
        /// Index 4 is the same panel Show picks when match status is 2.
        /// </summary>
        public bool IsShowingBattlePanel()
        {
            return this._nowTabIndex == 4;
        }

        public void ShowInfoPanel()
        {
            this.ShowPanelByIndex(0);
        }

        public void ShowBattlePanel()
        {
            this.ShowPanelByIndex(4);
        }
  
        /// <summary>
        /// Only toggles root; ShowPanelByIndex turns root back on whenever a panel is shown.
        /// </summary>
        public void ShowRoot(bool value)
        {
            this.root.SetActive(value);
        }
    }
}
