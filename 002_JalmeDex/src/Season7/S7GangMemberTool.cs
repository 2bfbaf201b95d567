/*
 * The toolbar on the member page, with join-condition toggles, a join-request badge and an invite
 * button shown only when the player has a club. Show syncs the toggles to gangInfo.enterGangCond
 * with their listeners detached, so the sync does not send an update, and then reattaches them.
 * The badge is drawn from cached request data first and drawn again after S7Dao.LoadJoinApplys
 * replies.
 */
using DataNet;
using Season2;
using Season4;
using JalmeDex;
using UnityEngine;
using UnityEngine.UI;
namespace Season7
{
    public class S7GangMemberTool : MonoBehaviour
    {
        public S7MemberPanel memberPanel;
        public Text joinRequestCountTxt;
        public GameObject joinRequestCountRoot;
        public GameObject inviteBtt;
        public Toggle[] joinTypes;
        void OnJoinTypeChange(bool value)
        {
            // Uses the first toggle that is on, and falls back to index 0 when none is on.
            int useIndex = 0;
            for (int i = 0; i < joinTypes.Length; i++)
            {
                if (joinTypes[i].isOn)
                {
                    useIndex = i;
                    break;
                }
            }
            // Toggle i maps to condition value i + 1, so the second toggle (i = 1) gives 2. Show
            // uses the reverse mapping, value - 1.
            EnterGangCondtion condition = (EnterGangCondtion)(useIndex+1);
            // Sends a request only when the chosen condition differs from the stored one.
            if (S7Data.Data.gangInfo.enterGangCond != condition)
            {
                GangNetDao.upEnterGangCond(condition, (code, info) =>
                {
                    if (code != 0)
                    {
                        JalmeDex.Ex.showTip(CommonCode.Ex.local("s7_optFailed"));
                        return;
                    }
                    // The stored condition changes only after the server reports success.
                    S7Data.Data.gangInfo.enterGangCond = condition;
                });
            }
        }
        public void Show()
        {
            if (Season4Data.Data.HasClub())
            {
                inviteBtt.SetActive(true);
            }
            else
            {
                inviteBtt.SetActive(false);
            }
            this.gameObject.SetActive(true);
            // A stored condition of 0, or any value beyond the toggles, matches no index, and
            // every toggle is turned off.
            int index = (int)S7Data.Data.gangInfo.enterGangCond - 1;
            for (int i = 0; i < joinTypes.Length; i++)
            {
                // Detaching the listener first stops the isOn writes below from calling
                // OnJoinTypeChange. It also keeps repeated Show calls from adding the listener
                // twice.
                joinTypes[i].onValueChanged.RemoveListener(OnJoinTypeChange);
            }
            for (int i = 0; i < joinTypes.Length; i++)
            {
                if (i == index)
                {
                    joinTypes[i].isOn = true;
                }
                else
                {
                    joinTypes[i].isOn = false;
                }
            }
            for (int i = 0; i < joinTypes.Length; i++)
            {
                joinTypes[i].onValueChanged.AddListener(OnJoinTypeChange);
            }
            RfreshJoinRequest();
        }
        public void Hide()
        {
            this.gameObject.SetActive(false);
        }
        void RfreshJoinRequest()
        {
            if (this == null)
            {
                return;
            }
            // The cached data is shown immediately; with no data the badge is hidden and the count
            // is "0".
            if (S7Data.Data.joinRequest == null || S7Data.Data.joinRequest.rows == null)
            {
                this.joinRequestCountTxt.text = "0";
                joinRequestCountRoot.SetActive(false);
            }
            else
            {
                this.joinRequestCountTxt.text = S7Data.Data.joinRequest.total.ToString() ?? "";
                if (S7Data.Data.joinRequest.total > 0)
                {
                    joinRequestCountRoot.SetActive(true);
                }
                else
                {
                    joinRequestCountRoot.SetActive(false);
                }
            }
            // The refreshed count replaces the cached one only when the code is 0; on failure the
            // cached display stays.
            S7Dao.LoadJoinApplys((code) =>
            {
                if (code == 0)
                {
                    // The component may be destroyed before the reply arrives.
                    if (this == null)
                    {
                        return;
                    }
                    this.joinRequestCountTxt.text = S7Data.Data.joinRequest.total.ToString() ?? "";
                    if (S7Data.Data.joinRequest.total > 0)
                    {
                        joinRequestCountRoot.SetActive(true);
                    }
                    else
                    {
                        joinRequestCountRoot.SetActive(false);
                    }
                }
            });
        }
        public void UI_JoinRequestBttClick()
        {
            AComCanvas<S7JoinRequestCanvas>.instance.Show();
            // Assigned after Show, and it replaces any earlier handler. When the request canvas
            // closes, the badge and the member list are refreshed.
            AComCanvas<S7JoinRequestCanvas>.instance.onHideEvent = () =>
            {
                RfreshJoinRequest();
                this.memberPanel.Refresh();
            };

        }
        public void UI_InviteBttClick()
        {

            AComCanvas<S7InviteCanvas>.instance.Show();
            
        }
    }
}
