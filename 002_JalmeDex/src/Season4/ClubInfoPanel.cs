/*
 * Drives the club info tab: it shows the player's title and progress toward the next one, the
 * remaining weekly battle entries, the club description and hidden flag, and the enter, disband
 * and leave buttons. OnEnable rebuilds all of this from Season4Data, and Update re-checks the
 * weekly entry counter once a second. Each action calls the server through ClubNetDao, mostly
 * under a screen lock, and changes the local Season4Data copy only after a zero result, then
 * re-renders through ClubInfoPanelShow. Entering battle splits into a leader path, which may
 * create a new map, and a member path, which can only join the running map.
 */
using System;
using CommonCode;
using DataNet;
using JalmeDex;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Season2;
using Ex = CommonCode.Ex;

namespace Season4
{
    public class ClubInfoPanel : MonoBehaviour
    {
        public GameObject editInfoBtt;
        public GameObject editInfoPanel;
        public InputField infoField;
        public MyToggle hideToggle;

        public GameObject titleTip;
        public Button titleTipBtt;
        public ClubInfoPanelShow panelShow;
        public GameObject disbandBtt;
        public GameObject disbandBttGray;
        public Text mapCountTxt;
        public GameObject enterBtt;
        public GameObject enterGrayBtt;
        public GameObject leaveBtt;

        public Text myTitleTxt;
        public Text nextTitleLeftScoreTxt;
        public GameObject nextTitleRoot;
        public Image nextTitleBar;

        /// <summary>
        /// The title tip is visible only while the pointer hovers over titleTipBtt.
        /// </summary>
        void Start()
        {
            CommonCode.Ex_GameObject.AddListener(this.titleTipBtt, EventTriggerType.PointerEnter, () =>
            {
                this.titleTip.SetActive(true);
            });
            CommonCode.Ex_GameObject.AddListener(this.titleTipBtt, EventTriggerType.PointerExit, () =>
            {
                this.titleTip.SetActive(false);
            });
        }

        /// <summary>
        /// Real time of the last weekly-count check; it starts at 0, so the first Update already
        /// runs the check.
        /// </summary>
        private float _lastCheckTime;

        /// <summary>
        /// Polls once per real-time second, so timeScale has no effect on it. When
        /// RefreshBattleCountOfWeek returns true, the player record is saved to the server and the
        /// count text and buttons are redrawn.
        /// </summary>
        private void Update()
        {
            if (_lastCheckTime + 1f < Time.realtimeSinceStartup)
            {
                _lastCheckTime = Time.realtimeSinceStartup;
                if (Season4Data.Data.self.RefreshBattleCountOfWeek())
                {
                    Season4Dao.SaveSelfToServer();
                    this.RefreshCountAndBtts();
                }                
            }
        }

        private void OnEnable()
        {
            // Only the leader gets the button that opens the description editor.
            if (Season4Data.Data.IsLeader())
            {
                editInfoBtt.SetActive(true);
            }
            else
            {
                editInfoBtt.SetActive(false);
            }

            editInfoPanel.SetActive(false);
            this.titleTip.SetActive(false);
            this.myTitleTxt.text = Season4Data.Data.GetMyTitle();

            // Clearing the handler before setting isOn keeps this sync from the stored hide flag
            // from reaching OnHideToggleChange, and the += afterwards cannot stack a second
            // handler across repeated enables.
            hideToggle.onValueChanged = null;
            hideToggle.isOn = Season4Data.Data.clubInfo.hide;
            hideToggle.onValueChanged += OnHideToggleChange;
            hideToggle.beforeClickChangeValueEvent = OnBeforeHideToggleClick;

            // GetNextTitleLeftScore returns the points still needed for the next title and writes
            // the bar fill into progress; a result of 0 or less hides the whole next-title row.
            // totalMoney is cast to int for the lookup.
            float progress = 0f;
            int left = SingletonConfig<Season4Config>.instance.data.GetNextTitleLeftScore(
                (int)Season4Data.Data.self.totalMoney,
                out progress);
            if (left > 0)
            {
                this.nextTitleRoot.SetActive(true);
                nextTitleLeftScoreTxt.text = left.ToString();
                nextTitleBar.fillAmount = progress;
            }
            else
            {
                this.nextTitleRoot.SetActive(false);
            }

            panelShow.Show(Season4Data.Data.clubInfo);
            // This is the same weekly-count check that Update runs, done once on enable so the
            // buttons below start from current counts.
            if (Season4Data.Data.self.RefreshBattleCountOfWeek())
            {
                Season4Dao.SaveSelfToServer();
            }
            this.RefreshCountAndBtts();
        }

        /// <summary>
        /// Shows the remaining entries and decides which of the five buttons (enter, gray enter,
        /// disband, gray disband, leave) are visible; each branch sets all five and returns. The
        /// used count is clamped to battleCountOfWeek so the remainder never drops below zero: with
        /// a limit of 3 and enterMapCount 5, nowCount becomes 3 and the text reads 0/3.
        /// </summary>
        private void RefreshCountAndBtts()
        {
            int nowCount = Season4Data.Data.self.enterMapCount;
            nowCount = Mathf.Min(nowCount, SingletonConfig<Season4Config>.instance.data.battleCountOfWeek);
            int leftCount = SingletonConfig<Season4Config>.instance.data.battleCountOfWeek - nowCount;

            mapCountTxt.text = leftCount.ToString() + "/" + SingletonConfig<Season4Config>.instance.data.battleCountOfWeek.ToString();

            bool isInBattle = Season4Data.Data.IsInBattle();

            // 队长
            if (Season4Data.Data.IsLeader())
            {
                // A leader whose battle is running with a map canvas present can neither enter
                // from here nor disband; only the gray disband button shows.
                if (isInBattle && MapCanvas.IsNotNull())
                {
                    this.enterGrayBtt.SetActive(false);
                    this.enterBtt.SetActive(false);
                    this.disbandBtt.SetActive(false);
                    this.disbandBttGray.SetActive(true);
                    this.leaveBtt.SetActive(false);
                    return;
                }
                else if (nowCount < SingletonConfig<Season4Config>.instance.data.battleCountOfWeek)
                {
                    // Entries are left, so the leader may start or re-enter a map and may also
                    // disband.
                    this.enterBtt.SetActive(true);
                    this.enterGrayBtt.SetActive(false);
                    this.disbandBtt.SetActive(true);
                    this.disbandBttGray.SetActive(false);
                    this.leaveBtt.SetActive(false);
                    return;
                }
                else if (isInBattle && Season4Data.Data.IsSameToLastMap())
                {
                    // No entries are left, but the running map is the one already entered, so
                    // re-entering costs nothing and enter stays active.
                    this.enterBtt.SetActive(true);
                    this.enterGrayBtt.SetActive(false);
                    this.disbandBtt.SetActive(true);
                    this.disbandBttGray.SetActive(false);
                    this.leaveBtt.SetActive(false);
                    return;
                }
                else
                {
                    // No entries are left and there is no own map to return to, so enter is grayed
                    // while disband stays available.
                    this.enterBtt.SetActive(false);
                    this.enterGrayBtt.SetActive(true);
                    this.disbandBtt.SetActive(true);
                    this.disbandBttGray.SetActive(false);
                    this.leaveBtt.SetActive(false);
                    return;
                }
            }
            // 队员
            else
            {
                // A member always gets the leave button and never a disband button; enter depends
                // on whether a map is running and whether joining it would cost an entry.
                if (isInBattle)
                {
                    if (Season4Data.Data.IsSameToLastMap())
                    {
                        this.enterGrayBtt.SetActive(false);
                        this.enterBtt.SetActive(false);
                        this.disbandBtt.SetActive(false);
                        this.disbandBttGray.SetActive(false);
                        this.leaveBtt.SetActive(true);
                        return;
                    }
                    else if (nowCount < SingletonConfig<Season4Config>.instance.data.battleCountOfWeek)
                    {

                        this.enterGrayBtt.SetActive(false);
                        this.enterBtt.SetActive(true);
                        this.disbandBtt.SetActive(false);
                        this.disbandBttGray.SetActive(false);
                        this.leaveBtt.SetActive(true);
                        return;
                    }
                    else
                    {
                        this.enterGrayBtt.SetActive(true);
                        this.enterBtt.SetActive(false);
                        this.disbandBtt.SetActive(false);
                        this.disbandBttGray.SetActive(false);
                        this.leaveBtt.SetActive(true);
                        return;
                    }
                }
                else
                {
                    // With no running map a member has nothing to join, so enter is gray.
                    this.enterGrayBtt.SetActive(true);
                    this.enterBtt.SetActive(false);
                    this.disbandBtt.SetActive(false);
                    this.disbandBttGray.SetActive(false);
                    this.leaveBtt.SetActive(true);
                    return;
                }
            }
        }

        /// <summary>
        /// Set as hideToggle.beforeClickChangeValueEvent. It returns false for every non-leader.
        /// Turning hiding on (isOn currently false) also returns false and opens
        /// SureHideClubCanvas, whose confirm callback flips isOn itself and so fires
        /// OnHideToggleChange. Turning hiding off returns true with no confirmation.
        /// </summary>
        private bool OnBeforeHideToggleClick()
        {
            if (!Season4Data.Data.IsLeader())
            {
                return false;
            }
            if (!hideToggle.isOn)
            {
                AComCanvas<SureHideClubCanvas>.instance.Show(() =>
                {
                    hideToggle.isOn = !hideToggle.isOn;
                });
                return false;
            }
            return true;
        }

        /// <summary>
        /// Prefills the editor with the club's current description.
        /// </summary>
        public void EnterEditInfo()
        {
            editInfoPanel.SetActive(true);
            infoField.text = Season4Data.Data.clubInfo.info;
        }

        public void ExitEditInfo()
        {
            editInfoPanel.SetActive(false);
        }

        /// <summary>
        /// Cuts the text to its first 255 characters, rejects text that is blank after trimming,
        /// then replaces sensitive words before sending. The current hide flag is sent unchanged
        /// along with the new text. The local description is updated and the panel re-rendered only
        /// on a zero result; on failure the editor stays open with the typed text.
        /// </summary>
        public void SureEditInfo()
        {
            string infoStr = infoField.text;
            if (infoStr != null && infoStr.Length > 255)
                infoStr = infoStr.Substring(0, 255);
            if (string.IsNullOrEmpty(infoStr.Trim()))
            {
                JalmeDex.Ex.showTip(Ex.local("s4_createTeam_desIsNull"));
                return;
            }
            // 敏感词替换
            infoStr = Lang_Sensitive.getSafeStr(infoStr);

            // The screen lock set here is released at the start of the server callback, whatever
            // the result.
            Game_GlbFunc.screenLock("", true, eScreenLock.none, "", null);
            bool hide = Season4Data.Data.clubInfo.hide;

            ClubNetDao.SetClubInfo(Season4Data.Data.clubInfo.id, infoStr, hide, (result) =>
            {
                Game_GlbFunc.screenLock("", false, eScreenLock.msgBlink, "");
                if (result != 0)
                {
                    JalmeDex.Ex.showTip(Ex.local("s4_editClubInfoFailed"));
                    return;
                }

                this.ExitEditInfo();
                Season4Data.Data.clubInfo.info = infoStr;
                panelShow.Show(Season4Data.Data.clubInfo);

            });
        }

        /// <summary>
        /// Sends the new hide flag together with the current description. It returns early when the
        /// value already matches the stored flag, so setting the toggle to the stored state causes
        /// no server call. clubInfo.hide changes only after the server answers zero.
        /// </summary>
        private void OnHideToggleChange(bool value)
        {
            if (value == Season4Data.Data.clubInfo.hide)
            {
                return;
            }

            string infoStr = Season4Data.Data.clubInfo.info;
            Game_GlbFunc.screenLock("", true, eScreenLock.none, "", null);
            bool hide = value;
            ClubNetDao.SetClubInfo(Season4Data.Data.clubInfo.id, infoStr, hide, (result) =>
            {
                Game_GlbFunc.screenLock("", false, eScreenLock.msgBlink, "");
                if (result != 0)
                {
                    JalmeDex.Ex.showTip(Ex.local("s4_editClubInfoFailed"));
                    return;
                }

                // A successful hide change also closes the description editor if it was open.
                this.ExitEditInfo();
                Season4Data.Data.clubInfo.hide = hide;
                panelShow.Show(Season4Data.Data.clubInfo);

            });
        }

        /// <summary>
        /// Asks for confirmation first, and the leader check runs inside the confirm callback, so
        /// confirming as a non-leader does nothing. DeleteClub is keyed by this player's userGId.
        /// On success the local club data is cleared, the create-club screen is shown and the
        /// player record is saved.
        /// </summary>
        public void DisbandClub()
        {
            Game_ExFunc.popMsgBox("hint", Ex.local("s4_disband_sure"), "ok", false, () =>
            {
                if (Season4Data.Data.IsLeader())
                {
                    Game_GlbFunc.screenLock("", true, eScreenLock.msgBlink, "", null);

                    ClubNetDao.DeleteClub(Season4Data.Data.userGId, (result) =>
                    {
                        Game_GlbFunc.screenLock("", false, eScreenLock.msgBlink, "");
                        if (result != 0)
                        {
                            JalmeDex.Ex.showTip(Ex.local("s4_optFailed"));
                        }
                        else
                        {
                            Season4Data.Data.ClearClub();
                            Season4Canvas.instance.ShowCreateCanvas();
                            Season4Dao.SaveSelfToServer();
                        }
                    });
                }
            });

        }


        /// <summary>
        /// Member path of BeginBattle. Re-entering the running map costs no entry when it is the
        /// map last entered. A different running map costs one entry after confirmation:
        /// lastEnterMapId is set to it, enterMapCount rises by one, the old map canvases are
        /// destroyed, the map is shown and the record is saved. Without a running map the member is
        /// told to wait for the leader.
        /// </summary>
        private void MemberEnterBattle()
        {
            // 如果当前是团队地图
            if (Season4Data.Data.IsInBattle())
            {
                // 是团队地图就进去
                if (Season4Data.Data.IsSameToLastMap())
                {
                    PointWorldNameManager.DestroyIfNotNull();
                    MapCanvas.DestroyIfNotNull();
                    Season4Canvas.instance.ShowMapCanvas();
                }
                // 不是团队地图，但是次数没满
                else if (Season4Data.Data.self.enterMapCount < SingletonConfig<Season4Config>.instance.data.battleCountOfWeek)
                {
                    this.ShowMemberSureEnterBattleTip(() =>
                    {
                        Season4Data.Data.self.lastEnterMapId = Season4Data.Data.global.mapData.id;
                        Season4Data.Data.self.enterMapCount++;
                        PointWorldNameManager.DestroyIfNotNull();
                        MapCanvas.DestroyIfNotNull();
                        Season4Canvas.instance.ShowMapCanvas();
                        Season4Dao.SaveSelfToServer();
                    });
                }
                // 不是团队地图，次数也满了
                else
                {
                    this.ShowNoBattleCountTip();
                }
            }
            // 没有团队地图
            else
            {
                JalmeDex.Ex.showTip(Ex.local("s4_waitLeaderBegin"));
            }
        }

        /// <summary>
        /// Fills the ${hour} and ${minute} placeholders with the time left until the map's
        /// expiredTime. Hours are not wrapped at 24, so 90061 seconds left gives 25 and 1. onFinish
        /// runs only from the dialog callback.
        /// </summary>
        private void ShowMemberSureEnterBattleTip(Action onFinish)
        {
            string tip = Ex.local("s4_sureEnterBattleTip");
            var createTime = DateUtil.ParseDateTimeOrNow(Season4Data.Data.global.mapData.expiredTime);
            var now = Game_SaveLoad.rDateNow;
            var spn = createTime - now;
            // Truncates to whole seconds; minute is the remainder after the full hours, so 7380
            // seconds gives hour 2 and minute 3.
            int spnSecond = (int)spn.TotalSeconds;
            int hour = spnSecond / 3600;
            int minute = (spnSecond % 3600) / 60;

            tip = tip.Replace("${hour}", hour.ToString());
            tip = tip.Replace("${minute}", minute.ToString());
            Game_ExFunc.popMsgBox("hint", tip, "ok", false, () =>
            {
                onFinish?.Invoke();
            });
        }

        /// <summary>
        /// Tells the player when entries come back. The target is seven days after
        /// S4Util.GetWeekStart(now), and the gap is split into hours and minutes as in
        /// ShowMemberSureEnterBattleTip.
        /// </summary>
        private void ShowNoBattleCountTip()
        {
            string noBattleCountStr = Ex.local("s4_noBattleCount");
            var now = Game_SaveLoad.rDateNow;
            var weekStart = S4Util.GetWeekStart(now);
            weekStart = weekStart.AddDays(7);

            var spn = weekStart - now;
            int spnSecond = (int)spn.TotalSeconds;

            int hour = spnSecond / 3600;
            int minute = (spnSecond % 3600) / 60;

            noBattleCountStr = noBattleCountStr.Replace("${hour}", hour.ToString());
            noBattleCountStr = noBattleCountStr.Replace("${minute}", minute.ToString());
            JalmeDex.Ex.showTip(noBattleCountStr);
        }

        /// <summary>
        /// Leader-only creation of a new battle map. Every club member whose teamVersion is below
        /// the online _teamVersion is listed, comma-separated and in red, in a hint, and no map is
        /// created while any such member exists. Otherwise a map from Season4Config.BuildMapData is
        /// sent to the server under this player's userGId.
        /// </summary>
        private void BeginNewBattleMap()
        {
            int onLineVersion = Vals_Season.Inst._teamVersion;
            string errMsg = null;
            foreach (var l in Season4Data.Data.clubMembers)
            {
                if (l.teamVersion < onLineVersion)
                {
                    if (errMsg == null)
                    {
                        errMsg = l.userName;
                    }
                    else
                    {
                        errMsg = errMsg + ',' + l.userName;
                    }
                }
            }
            if (errMsg != null)
            {
                string setStr = Ex.local("s4_oldMemberTip");
                string showStr = string.Format(setStr, "<color=red>" + errMsg + "</color>");
                Game_ExFunc.popMsgBox("hint", showStr, "ok", false, () =>
                {
                });
                return;
            }

            MapData map = SingletonConfig<Season4Config>.instance.BuildMapData();
            var mapStr = map.GetSaveData();
            Game_GlbFunc.screenLock("", true, eScreenLock.msgBlink, "", null);
            ClubNetDao.CreateMapData(Season4Data.Data.userGId, map.id, mapStr, (resust) =>
            {
                // 战斗地图创建成功
                if (resust == 0)
                {
                    Season4Data.Data.self.lastEnterMapId = map.id;
                    Season4Data.Data.self.enterMapCount++;

                    var now = Game_SaveLoad.rDateNow;
                    Season4Data.Data.clubInfo.beginMapTime = DateUtil.FormateDateTime(now);


                    Season4Dao.LoadMapAndBattleData(this, () =>
                    {
                        Game_GlbFunc.screenLock("", false, eScreenLock.msgBlink, "");
                        PointWorldNameManager.DestroyIfNotNull();
                        MapCanvas.DestroyIfNotNull();
                        Season4Canvas.instance.ShowMapCanvas();
                    });

                    #region 日志记录
                    var l = new S4LogDomain();
                    l.logType = S4LogType.CreateClub;
                    l.createTime = Season2Util.GetNowTimeStr();

                    var info = new S4ComParamLogInfoBean();
                    var infoSet = LangSingletonConfig<Season4LogLangConfig>.instance.GetInfoSet(S4LogType.CreateClub);
                    // The int overload of Random.Range excludes its upper bound, so the index
                    // stays inside desList.
                    info.desIndex = UnityEngine.Random.Range(0, infoSet.desList.Count);
                    info.value = Season4Data.Data.userName;
                    l.info = info.GetInfoString();
                    S4LogDao.AddLog(l);
                    #endregion

                    Season4Dao.SaveSelfToServer();

                }
                else
                {
                    Game_GlbFunc.screenLock("", false, eScreenLock.msgBlink, "");
                    JalmeDex.Ex.showTip(Ex.local("s4_optFailed"));
                }
            });
        }

        /// <summary>
        /// Leader path of BeginBattle. Re-entering the map last entered is free. Otherwise a new
        /// map is created whenever enterMapCount is below battleCountOfWeek, whether or not another
        /// map is running, and the reset time is shown once entries are used up.
        /// </summary>
        private void LeaderEnterBattle()
        {

            // 当前是团队地图
            if (Season4Data.Data.IsInBattle())
            {

                // 但是和  上次进的地图一样 
                if (Season4Data.Data.IsSameToLastMap())
                {
                    PointWorldNameManager.DestroyIfNotNull();
                    MapCanvas.DestroyIfNotNull();
                    Season4Canvas.instance.ShowMapCanvas();
                }
                else if (Season4Data.Data.self.enterMapCount < SingletonConfig<Season4Config>.instance.data.battleCountOfWeek)
                {
                    this.BeginNewBattleMap();
                }
                else
                {
                    this.ShowNoBattleCountTip();
                }
            }
            // 没有团队地图
            else
            {
                if (Season4Data.Data.self.enterMapCount < SingletonConfig<Season4Config>.instance.data.battleCountOfWeek)
                {
                    this.BeginNewBattleMap();
                }
                else
                {
                    this.ShowNoBattleCountTip();
                }

            }

        }
        /// <summary>
        /// Handler for the enter button; the player's role decides which path runs.
        /// </summary>
        public void BeginBattle()
        {
            if (Season4Data.Data.IsLeader())
            {
                LeaderEnterBattle();
            }
            else
            {
                MemberEnterBattle();
            }
        }

        /// <summary>
        /// The confirm text changes when the player is in the running battle map, judged by its id
        /// matching lastEnterMapId. On success the map canvas is destroyed, club data is cleared,
        /// the club window gives way to the Season 4 main canvas and the record is saved; on
        /// failure only a tip is shown.
        /// </summary>
        public void LeaveClub()
        {
            string uiKey = "s4_leave_sure";
            if (Season4Data.Data.IsInBattle() && Season4Data.Data.global.mapData.id == Season4Data.Data.self.lastEnterMapId)
            {
                uiKey = "s4_leaveBattleTeam_sure";
            }
            Game_ExFunc.popMsgBox("hint", Ex.local(uiKey), "ok", false, () =>
            {
                ClubNetDao.LeaveClub(Season4Data.Data.userGId, (result) =>
                {
                    if (result == 0)
                    {
                        MapCanvas.DestroyIfNotNull();
                        Season4Data.Data.ClearClub();

                        ClubCanvas.instance.Hide();
                        Season4Canvas.instance.Show();
                        Season4Dao.SaveSelfToServer();                     
                    }
                    else
                    {
                        JalmeDex.Ex.showTip(Ex.local("s4_optFailed"));
                    }
                });
            });
        }
    }
}
