/*
 * Drives the club entry screen. The select panel offers join or create: joining opens the search
 * panel, and creating collects a name, a description and a hidden flag and sends them to
 * ClubNetDao.CreateClub. Show must run first. It resets the panels to the select view, parents the
 * canvas under Season4Canvas, resets the camera, sets game time near zero and wires the hide
 * toggle's pre-click check. OnCloseBttClick steps back one panel at a time. A successful create
 * reloads club info before switching to the club canvas.
 */
using UnityEngine;

namespace Season4
{
    [Season2.Path("Canvas_S4/ClubCreateCanvas", isAddRoot: true, keepActive: true)]
    public class ClubCreateCanvas : Season2.AComCanvas<ClubCreateCanvas>
    {
        public GameObject selectPanel;

        public GameObject searchPanel;

        public GameObject createPanel;

        public UnityEngine.UI.InputField nameField;

        public UnityEngine.UI.InputField detailField;

        public MyToggle hideToggle;

        public GameObject closeBtt;

        /// <summary>
        /// Lets other code close this canvas without creating it, since it only acts when the
        /// singleton instance already exists.
        /// </summary>
        public static void HideIfNotNull()
        {
            if (_instance != null)
            {
                _instance.Hide();
            }
        }

        public void Show()
        {
            base.gameObject.SetActive(value: true);
            searchPanel.SetActive(value: false);
            selectPanel.SetActive(value: true);
            createPanel.SetActive(value: false);
            base.transform.SetParent(Season4Canvas.instance.transform);
            base.transform.localPosition = Vector3.zero;
            var camPosSet = Season4Canvas.instance.camPosSet;
            camPosSet.SetCamPos();
            // Game time is set near zero rather than exactly zero while this menu is open.
            Time.timeScale = 0.0001f;
            hideToggle.isOn = false;
            // Assigning replaces any earlier handler, so repeated Show calls leave a single
            // pre-click check installed.
            hideToggle.beforeClickChangeValueEvent = OnBeforeHideToggleClick;
        }

        /// <summary>
        /// Gates turning the hide option on. When the toggle is off, a click opens
        /// SureHideClubCanvas and returns false, and the flip is made in that canvas's confirm
        /// callback instead. When the toggle is on, this returns true and the change goes ahead at
        /// once.
        /// </summary>
        private bool OnBeforeHideToggleClick()
        {
            if (hideToggle.isOn == false)
            {
                var instance = Season2.AComCanvas<Season2.SureHideClubCanvas>.instance;
                instance.Show(() =>
                {
                    hideToggle.isOn = !hideToggle.isOn;
                });
                return false;
            }
            return true;
        }

        public void OnJoinClick()
        {
            searchPanel.SetActive(true);
            selectPanel.SetActive(false);
        }

        public void OnCreateClick()
        {
            createPanel.SetActive(true);
        }

        public void Hide()
        {
            base.gameObject.SetActive(false);
            this.ui_close();
        }

        /// <summary>
        /// Works as a back button over three states. An open create panel closes first: it sits
        /// over the select panel, which OnCreateClick leaves active. If the select panel is
        /// showing, the menu exits. Otherwise the search panel is showing, and the view returns to
        /// select.
        /// </summary>
        public void OnCloseBttClick()
        {
            if (createPanel.gameObject.activeSelf)
            {
                createPanel.SetActive(false);
            }
            else if (selectPanel.activeSelf)
            {
                Season4Canvas.instance.ExitMenu();
            }
            else
            {
                searchPanel.SetActive(false);
                selectPanel.SetActive(true);
                createPanel.SetActive(false);
            }
        }

        private void OnDisable()
        {
            base.gameObject.SetActive(false);
        }

        public void SureCreateClub()
        {
            var userGId = Season4Data.Data.userGId;
            var userName = Season4Data.Data.userName;
            var serverName = Season4Data.Data.serverName;
            var teamName = nameField.text;
            var detail = detailField.text;
            // Cuts the description to its first 255 characters before filtering, so a
            // 300-character text is sent as at most 255.
            if (detail != null && detail.Length > 255)
            {
                detail = detail.Substring(0, 255);
            }

            // Both fields are checked after filtering, so a name that filtering reduces to blanks
            // is rejected like an empty one.
            teamName = CommonCode.Lang_Sensitive.getSafeStr(teamName);
            if (string.IsNullOrEmpty(teamName.Trim()))
            {
                JalmeDex.Ex.showTip(CommonCode.Ex.local("s4_createTeam_nameIsNull"));
                return;
            }
            detail = CommonCode.Lang_Sensitive.getSafeStr(detail);
            if (string.IsNullOrEmpty(detail.Trim()))
            {
                JalmeDex.Ex.showTip(CommonCode.Ex.local("s4_createTeam_desIsNull"));
                return;
            }
            // The screen stays locked until the request fails or, on success, until the
            // Season4Dao.LoadClubInfo callback unlocks it.
            JalmeDex.Game_GlbFunc.screenLock("", true, JalmeDex.eScreenLock.none, "");
            // Team money and the last entered map are reset on the local self record before the
            // request is sent.
            Season4Data.Data.self.teamMoney = 0;
            Season4Data.Data.self.lastEnterMapId = "";
            var totalMoney = (int)Season4Data.Data.self.totalMoney;
            var teamVersion = Vals_Season.Inst._teamVersion;
            var toggleValue = hideToggle.isOn;
            DataNet.ClubNetDao.CreateClub(teamVersion, userGId, userName, serverName, totalMoney, teamName, detail,
                toggleValue, delegate(int result)
                {
                    if (result != 0)
                    {
                        JalmeDex.Game_GlbFunc.screenLock("", false, JalmeDex.eScreenLock.msgBlink, "");
                        JalmeDex.Ex.showTip(CommonCode.Ex.local("s4_createClubFailed"));
                    }
                    else
                    {
                        nameField.text = "";
                        detailField.text = "";
                        Season4Data.Data.ClearClub();
                        Season4Dao.LoadClubInfo(this, delegate
                        {
                            JalmeDex.Game_GlbFunc.screenLock("", false, JalmeDex.eScreenLock.msgBlink, "");
                            Season4Canvas.instance.ShowClubCanvas();
                        });
                        var log = new S4LogDomain();
                        log.logType = S4LogType.CreateClub;
                        log.createTime = Season2.Season2Util.GetNowTimeStr();
                        var logInfoBean = new S4ComParamLogInfoBean();
                        var currentLogConfig = LangSingletonConfig<Season4LogLangConfig>.instance.GetInfoSet(S4LogType.CreateClub);
                        // Random.Range with ints excludes the upper bound, so with four
                        // descriptions the index is 0 to 3.
                        logInfoBean.desIndex = Random.Range(0, currentLogConfig.desList.Count);
                        // The log stores the filtered name held in teamName, not the input field
                        // text, which has already been cleared.
                        logInfoBean.value = teamName;
                        log.info = logInfoBean.GetInfoString();
                        S4LogDao.AddLog(log);
                    }
                });
        }

        public void CloseCreatePanel()
        {
            createPanel.SetActive(value: false);
        }
    }
}
