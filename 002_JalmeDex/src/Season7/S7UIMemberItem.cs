/*
 * Draws one gang member row: role text, level, name, title and last login, with the option button
 * shown only when the viewer may act on this member. S7MemberPanel clones it, calls Show with a
 * member entity and sets onClickOptEvent, which the option button calls back through
 * UI_OptBttClick.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
namespace Season7 {
    public class S7UIMemberItem : MonoBehaviour {
        public Action<S7UIMemberItem> onClickOptEvent;
        public Text careeTxt;
        public Text nameTxt;
        public Text titleTxt;
        public Text lvTxt;
        public Text loginTimeTxt;
        public GameObject banTip;
        public GameObject optBtt;
        public CustomUiState _uiState;

        [NonSerialized] public int index;

        private DataNet.GangMemberEntity _memberEntity;
        public DataNet.GangMemberEntity memberEntity => _memberEntity;

        public void Show(DataNet.GangMemberEntity memberEntity) {
            _memberEntity = memberEntity;
            if (_uiState) {
                _uiState.Change(S7Data.Data.IsAssistantOrMaster() ? "master" : "notMaster");
            }
            
            if (banTip != null) { 
                banTip.SetActive(memberEntity.isBan);
            }
            // The master row never shows the option button, an assistant row shows it only to the
            // master, and any other row shows it to the assistant or master.
            switch (memberEntity.identity) {
                case DataNet.GangIdentity.MASTER:
                    careeTxt.text = (CommonCode.Ex.local("s7_gang_master"));
                    if (optBtt != null) { optBtt.SetActive(false); }
                    break;
                case DataNet.GangIdentity.ASSISTANTMASTER:
                    careeTxt.text = (CommonCode.Ex.local("s7_gang_assistant"));
                    if (optBtt != null) { optBtt.SetActive(S7Data.Data.IsMaster()); }
                    break;
                default:
                    if (optBtt != null) optBtt.SetActive(S7Data.Data.IsAssistantOrMaster());
                    careeTxt.text = (CommonCode.Ex.local("s7_gang_member"));
                    break;
            }
            lvTxt.text = ("Lv" + memberEntity.playerLv);
            nameTxt.text = (memberEntity.gameUserName);
            titleTxt.text = (SingletonConfig<S7Config>.instance.GetUserTitle(memberEntity.titleExp));
            RefreshLoginTime(memberEntity.loginTime);
        }
        public void RefreshLoginTime(long timeTicks) {
            // For other viewers loginTimeTxt is left as it was.
            if (!S7Data.Data.IsAssistantOrMaster()) {
                return;
            }
            // timeTicks is read as milliseconds since the Unix epoch in UTC, then compared with
            // the server time read as .NET ticks.
            var theDate = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddMilliseconds(timeTicks);
            var spNowTime = TimeSpan.FromTicks(JalmeDex.Game_SaveLoad.rTimeOnServerNoZone);
            var spLastTime = TimeSpan.FromTicks(theDate.Ticks);
            var addTime = spNowTime - spLastTime;
            string str = "";
            // These use the Days, Hours and Minutes parts, not totals. A gap of 2 h 30 min gives 2
            // hours, and a gap of 40 s gives 0 minutes, which max raises to 1.
            if (addTime.Days > 0) {
                str = string.Format(CommonCode.Ex.local("ui_dayBefore"), CommonCode.Ex.min(addTime.Days, 999));
            } else if (addTime.Hours > 0) {
                str = string.Format(CommonCode.Ex.local("ui_hourBefore"), addTime.Hours);
            } else {
                str = string.Format(CommonCode.Ex.local("ui_minuteBefore"), CommonCode.Ex.max(addTime.Minutes, 1));
            }
            loginTimeTxt.text = (str);
        }

        public void UI_OptBttClick() {
            // Does nothing until the owner has set onClickOptEvent.
            onClickOptEvent?.Invoke(this);
        }
    }
}
