/*
 * Shows one club's details in a popup opened by the search panel, which passes the club record, a
 * join callback and a close callback. Show fills the panel, hides the join button for full clubs
 * and marks the club as in battle or waiting. Hide fires the close callback once and destroys the
 * popup. While the popup exists, it is registered with Game_SaveLoad as a UI item whose action is
 * Hide.
 */
using CommonCode;
using DataNet;
using UnityEngine;

namespace Season4
{
    [Season2.Path("Canvas_S4/ClubViewCanvas", isAddRoot: true, keepActive: true)]
    public class ClubViewCanvas : Season2.AComCanvas<ClubViewCanvas>
    {
        public GameObject statusBattle;

        public GameObject statusWait;

        public ClubInfoPanelShow infoPanel;

        public GameObject joinBtt;

        public MyToggle hideBtt;

        private S4ClubInfoEntity _clubInfo;

        private System.Action _onCloseCB;

        private System.Action<S4ClubInfoEntity> _onJoinCB;
        
        public static void HideIfNotNull()
        {
            if (_instance != null)
            {
                _instance.Hide();
            }
        }
        
        void Start()
        {
            JalmeDex.Game_SaveLoad.addUIItem(this.gameObject, new System.Action(Hide));
        }

        void OnDestroy()
        {
            JalmeDex.Game_SaveLoad.removeUIItem(this.gameObject);
        }

        public void Show(DataNet.S4ClubInfoEntity clubInfo, System.Action<S4ClubInfoEntity> onJoinCB, System.Action onClose)
        {
            _onCloseCB = onClose;
            _onJoinCB = onJoinCB;
            _clubInfo = clubInfo;
            // The hide toggle only displays the club's setting; disabling it keeps it from being
            // changed here.
            hideBtt.isOn = _clubInfo.hide;
            hideBtt.enabled = false;
            gameObject.SetActive(true);
            infoPanel.Show(clubInfo);
            if (clubInfo.memberCount >= SingletonConfig<Season4Config>.instance.clubMaxMember)
            {
                joinBtt.SetActive(false);
            }
            else
            {
                joinBtt.SetActive(true);
            }
            var t = Season2.DateUtil.ParseDateTimeOrZero(clubInfo.beginMapTime);
            var now = JalmeDex.Game_SaveLoad.rDateNow;
            // The club is in battle while beginMapTime plus battleTimeH hours is still ahead. With
            // a begin time of 10:00 and 2 hours, 11:30 shows battle and 12:30 shows waiting.
            if (t.AddHours(SingletonConfig<Season4Config>.instance.data.battleTimeH).Ticks > now.Ticks)
            {
                statusBattle.SetActive(true);
                statusWait.SetActive(false);
            }
            else
            {
                statusBattle.SetActive(false);
                statusWait.SetActive(true);
            }
        }

        public void JoinClub()
        {
            _onJoinCB?.Invoke(_clubInfo);
        }
        
        public void Hide()
        {
            // Clearing the callback after the call keeps it from firing twice if Hide runs again
            // before destruction.
            _onCloseCB?.Invoke();
            _onCloseCB = null;
            UnityEngine.Object.Destroy(this.gameObject);
        }
    }
}
