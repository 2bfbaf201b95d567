/*
 * The gang info page. Refresh fills the name, id, level bar, member count, master, battle record,
 * introduction and notice from S7Data.Data.gangInfo, and shows buttons according to the player's
 * role. Logs are fetched from the server at most once every 10 seconds of real time; at other
 * times they are rendered from the cached S7Data.Data.gangLogs. Introduction and notice edits are
 * filtered, sent through GangNetDao with the screen locked, and on success stored locally before
 * Refresh runs again.
 */
using System.Collections.Generic;
using CommonCode;
using DataNet;
using Season1;
using Season2;
using Season4;
using JalmeDex;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
namespace Season7
{
    public class S7GangInfoPanel : AS7GangPanel
    {
        public Text gangNameTxt;
        public Text gangIdTxt;
        public Text lvTxt;
        public Image lvBar;
        public Text expTxt;
        public Text memberCountTxt;
        public Text gangMasterTxt;
        public Text battleRecordTxt;
        public Text desTxt;
        public Text noticeTxt;
        public S7GangLogItem logItemPre;
        public ScrollRect logScroll;
        public GameObject disbandBtt;
        public GameObject exitBtt;
        public GameObject editDesBtt;
        public GameObject desEditorRoot;
        public InputField desEditField;
        public GameObject editNoticeBtt;
        public GameObject noticeEditorRoot;
        public InputField noticeEditField;
        /// <summary>
        /// Static, so all instances share the fetch throttle, and it still applies after the panel
        /// is recreated.
        /// </summary>
        static float _lastRefreshLogTime = 0;
        List<S7GangLogItem> _logList = new List<S7GangLogItem>();
        void Start()
        {
            logItemPre.gameObject.SetActive(false);
        }
        void OnDisable()
        {
            // Closing this page also destroys any open member info canvas.
            AS7ComCanvas<S7MemberInfoCanvas>.DestroyIfNotNull();
        }
        public override void Show()
        {
            base.Show();
            Refresh();
        }
        void Refresh()
        {
            var masterInfo = S7Data.Data.GetGangMaster();
            if (masterInfo != null)
            {
                gangMasterTxt.text = masterInfo.gameUserName;
            }
            else
            {
                // When GetGangMaster finds no record, the name stored in gangInfo is used.
                gangMasterTxt.text = S7Data.Data.gangInfo.masterGUserName;
            }

            gangNameTxt.text = S7Data.Data.gangInfo.gangName;
            gangIdTxt.text = (S7Data.Data.gangInfo.gangId).ToString() ?? "";
            int t = SingletonConfig<S7Config>.instance.data.gangLvExps.Length;
            int gangLv;
            bool maxLv;
            long exp;
            float fill;
            long useExp = S7Data.Data.gangInfo.exp;
            // CalGangLv returns the level, a max-level flag, the exp threshold for the bar and the
            // fill fraction.
            SingletonConfig<S7Config>.instance.data.CalGangLv(useExp, out gangLv, out maxLv, out exp, out fill);
            lvTxt.text = "LV:" + gangLv;
            if (maxLv)
            {
                lvBar.fillAmount = 1f;
                expTxt.text = "MAX";
            }
            else
            {
                lvBar.fillAmount = fill;
                // For example, useExp 350 with a threshold of 500 shows "350/500".
                expTxt.text = useExp.ToString() + "/" + exp;
            }
            // This overwrites the master name set above when a master record exists.
            var masterEntity = S7Data.Data.GetMaster();
            memberCountTxt.text = S7Data.Data.gangInfo.gangCurNum + "/" + S7Data.Data.gangInfo.maxLimit;

            if (masterEntity != null)
            {
                gangMasterTxt.text = masterEntity.gameUserName;
            }
            battleRecordTxt.text = string.Format(CommonCode.Ex.local("s7_gang_battleRecord"),
                S7Data.Data.gangInfo.victorNum,
                S7Data.Data.gangInfo.failNum,
                S7Data.Data.gangInfo.tieNum
            );
            desTxt.text = S7Data.Data.gangInfo.introduce;
            noticeTxt.text = S7Data.Data.gangInfo.notice;
            RefreshLogs();
            // The master gets the disband button and everyone else gets the exit button.
            if (S7Data.Data.IsMaster())
            {
                disbandBtt.SetActive(true);
                exitBtt.SetActive(false);
            }
            else
            {
                disbandBtt.SetActive(false);
                exitBtt.SetActive(true);
            }

            // Both editors are closed on every refresh, including the one that follows a
            // successful edit.
            desEditorRoot.SetActive(false);
            noticeEditorRoot.SetActive(false);

            if (S7Data.Data.IsAssistantOrMaster())
            {
                editDesBtt.SetActive(true);
                editNoticeBtt.SetActive(true);
            }
            else
            {
                editDesBtt.SetActive(false);
                editNoticeBtt.SetActive(false);
            }
        }
        void RefreshLogs()
        {
            // For example, with the last fetch at 100 s, a call at 105 s renders the cache and a
            // call at 111 s fetches. Because the value starts at 0, calls in the first 10 seconds
            // after startup only render the cache.
            if (_lastRefreshLogTime + 10 < Time.realtimeSinceStartup)
            {
                // The time is recorded before the reply arrives, so a failed fetch still blocks
                // another fetch for 10 seconds.
                _lastRefreshLogTime = Time.realtimeSinceStartup;
                GangNetDao.getGangNewUpLog((coce, obj) =>
                {
                    // On an error code or null rows nothing is re-rendered and the old log items
                    // stay.
                    if (coce == 0 && obj.rows != null)
                    {
                        S7Data.Data.LoadGangLogs(obj.rows);
                        this.RenderLogs();
                    }
                });
            }
            else
            {
                RenderLogs();
            }
        }
        void RenderLogs()
        {
            // The reply can arrive after the panel is destroyed or hidden; Unity's == null check
            // catches a destroyed object.
            if (this == null || !this.gameObject.activeInHierarchy)
            {
                return;
            }
            foreach (var temp in _logList)
            {
                GameObject.Destroy(temp.gameObject);
            }
            _logList.Clear();

            for (int i = 0; i < S7Data.Data.gangLogs.Count; i++)
            {
                var logEntity = S7Data.Data.gangLogs[i];
                var logItem = GameObject.Instantiate(logItemPre, logItemPre.transform.parent);
                logItem.gameObject.SetActive(true);
                _logList.Add(logItem);
                logItem.Show(logEntity);
            }
            // A normalized position of 1 is the top of the log list.
            this.logScroll.verticalNormalizedPosition = 1f;
        }

        public void UI_editDesBttClick()
        {
            this.desEditorRoot.SetActive(true);
            this.desEditField.text = S7Data.Data.gangInfo.introduce;
        }
        public void UI_editNoticeBttClick()
        {
            this.noticeEditorRoot.SetActive(true);
            this.noticeEditField.text = S7Data.Data.gangInfo.notice;
        }
        public void UI_FinishEditDes()
        {
            // The screen stays locked until the reply, and the callback unlocks it on both success
            // and failure.
            Game_GlbFunc.screenLock("", true, eScreenLock.msgBlink, "", null);
            string str = desEditField.text;
            str = Lang_Sensitive.getSafeStr(str);
            GangNetDao.setGangIntroduce(str, (code, list) =>
            {
                Game_GlbFunc.screenLock("", false, eScreenLock.msgBlink, "", null);

                if (code == 0)
                {
                    // The local copy takes the filtered text only after the server accepts it.
                    S7Data.Data.gangInfo.introduce = str;
                    // The panel may be destroyed before the reply arrives, so the UI is touched
                    // only if it still exists.
                    if (this != null)
                    {
                        this.Refresh();
                        this.desEditorRoot.SetActive(false);
                    }
                }
                else
                {
                    JalmeDex.Ex.showTip(CommonCode.Ex.local("s7_optFailed"));
                }
            });
        }
        public void UI_FinishEditNotice()
        {
            Game_GlbFunc.screenLock("", true, eScreenLock.msgBlink, "", null);
            string str = noticeEditField.text;
            str = Lang_Sensitive.getSafeStr(str);
            GangNetDao.setGangNotice(str, (code, list) =>
            {
                Game_GlbFunc.screenLock("", false, eScreenLock.msgBlink, "", null);

                if (code == 0)
                {
                    S7Data.Data.gangInfo.notice = str;
                    if (this != null)
                    {
                        this.Refresh();
                        this.noticeEditorRoot.SetActive(false);
                    }
                }
                else
                {
                    JalmeDex.Ex.showTip(CommonCode.Ex.local("s7_optFailed"));
                }
            });
        }
        public void UI_HideEditDes()
        {
            this.desEditorRoot.SetActive(false);
        }
        public void UI_HideEditNotice()
        {
            this.noticeEditorRoot.SetActive(false);
        }
    }
}
