/*
 * Shows the gang member list with the viewer's title progress, and routes each row's option button
 * to S7MemberOptPanel. Refresh rebuilds everything from S7Data.Data.gangInfo, cloning the row
 * template once for each member. ReloadMembers fetches the list from the server, stores it in
 * S7Data and then calls Refresh. Both this panel and the options menu call it after a member
 * change.
 */
using DataNet;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Season7 {
    public class S7MemberPanel : AS7GangPanel {
        public Text       titleTxt;
        public Text       expTxt;
        public Image      expBar;

        public Text       memberCountTxt;

        public S7GangMemberTool tool;
        public S7MemberOptPanel optPanel;

        public S7UIMemberItem memberPre;
        public CustomUiState _uiState;

        /// <summary>
        /// Holds the rows made by the last Refresh, which destroys them all before making new ones.
        /// </summary>
        private List<S7UIMemberItem> _memberList = new List<S7UIMemberItem>();

        void Start() {
            // Hides the template row so only the active clones show as members.
            memberPre.gameObject.SetActive(false);
        }

        private void OnDisable() {
            tool.Hide();
        }


        public override void Show() {
            base.Show();
            // Closes any open options menu before the rows it points to are destroyed and rebuilt.
            optPanel.gameObject.SetActive(false);
            Refresh();
        }

        public void Refresh() {
            foreach (var item in _memberList) {
                Object.Destroy(item.gameObject);
            }
            _memberList.Clear();

            // With a null member list the method returns after the old rows are cleared, leaving
            // the tool, counts and title unchanged.
            if (S7Data.Data.gangInfo.gangMembers == null) { return; }
            //加入成员
            for (int i = 0; i < S7Data.Data.gangInfo.gangMembers.Count; i++) {
                var mem = S7Data.Data.gangInfo.gangMembers[i];
                var item = Object.Instantiate(memberPre, memberPre.transform.parent);
                item.index = i;
                item.gameObject.SetActive(true);
                item.Show(mem);
                item.onClickOptEvent = OnOptBttClick;
                _memberList.Add(item);
            }
            if (S7Data.Data.IsAssistantOrMaster()) {
                tool.Show();
            } else {
                tool.Hide();
            }

            //人数
            memberCountTxt.text = S7Data.Data.gangInfo.gangMembers.Count + "/" + S7Data.Data.gangInfo.maxLimit;

            //称号
            var my = S7Data.Data.GetMyMemberInfo();
            float ratio;
            long expNeed;
            int lv = SingletonConfig<S7Config>.instance.CalUserTitleLv(my.titleExp, out expNeed, out ratio);
            var title = SingletonConfig<S7Config>.instance.GetUserTitle(my.titleExp);
            titleTxt.text = (title);
            // A level at or past the end of the title exp table counts as maxed, so the bar is
            // full and the text reads MAX.
            if (lv >= SingletonConfig<S7Config>.instance.data.userTitleExps.Length) {
                expBar.fillAmount = 1;
                expTxt.text = ("MAX");
            } else {
                expTxt.text = (my.titleExp + "/" + expNeed);
                expBar.fillAmount = ratio;
            }

            _uiState.Change(S7Data.Data.IsAssistantOrMaster() ? "master" : "notMaster");
        }

        public void ReloadMembers() {
            JalmeDex.Game_GlbFunc.screenLock("", true, JalmeDex.eScreenLock.msgBlink);
            DataNet.GangNetDao.getGangMemberList((code, list) => {
                JalmeDex.Game_GlbFunc.screenLock("", false, JalmeDex.eScreenLock.msgBlink);
                if (code == 0) {
                    S7Data.Data.LoadMembers(list.rows);
                    Refresh();
                } else {
                    // Retry calls ReloadMembers again, and this repeats until a request succeeds
                    // or the box is closed.
                    JalmeDex.Game_ExFunc.popMsgBox("error", "s7_optFailed", "retry", true, () => {
                        ReloadMembers();
                    });
                }
            });
        }

        private void OnOptBttClick(S7UIMemberItem memberItem) {
            // Clicking the same row's button while its menu is open closes the menu; any other
            // click reopens it at the new row.
            if(optPanel.gameObject.activeSelf && optPanel.nowMemberItem == memberItem) {
                optPanel.Hide();
            }else {
                optPanel.Show(memberItem);
                optPanel.memberPanel = this;
            }
        }
    }
}
