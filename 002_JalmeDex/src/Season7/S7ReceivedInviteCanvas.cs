/*
 * Lists the gang invitations the player has received, lets them pick one and accept it, or refuse
 * them all. Show marks the invites as seen, sets the time scale to 0.0001, activates the canvas
 * and rebuilds the list; Hide sets the time scale back to 1. Refresh builds rows from
 * S7Data.Data.inviteMeList, preselects the first row and keeps _nowSelectItem pointing at the
 * highlighted one. The accept and refuse buttons send join replies through S7Dao, then clear the
 * shared invite list and close.
 */
using DataNet;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
namespace Season7
{
    /// <summary>
    /// 接受的求邀请的列表
    /// </summary>
    [Season2.Path("Canvas_S7/S7ReceivedInviteCanvas", true, true)]
    public class S7ReceivedInviteCanvas : Season2.AComCanvas<S7ReceivedInviteCanvas>
    {

        /// <summary>
        /// Template row hidden in Start; every listed row is a clone placed under the template's
        /// parent.
        /// </summary>
        public S7ReceivedInviteCanvasItem itemPre;

        void Start()
        {
            itemPre.gameObject.SetActive(false);
        }

        private S7ReceivedInviteCanvasItem _nowSelectItem;
        private List<S7ReceivedInviteCanvasItem> _nowItems = new List<S7ReceivedInviteCanvasItem>();

        public void Show()
        {
            S7Data.Data.hasShowInviteMe = true;
            JalmeDex.Game_ExFunc.timeScaleSet(0.0001f);
            gameObject.SetActive(true);
            Refresh();
        }
        public void Hide()
        {
            JalmeDex.Game_ExFunc.timeScaleSet(1);
            gameObject.SetActive(false);
        }

        private void Refresh()
        {
            // Rows from a previous Refresh are destroyed before rebuilding, so calling Show again
            // never duplicates rows.
            foreach (var item in _nowItems)
            {
                Object.Destroy(item.gameObject);
            }
            _nowItems.Clear();
            _nowSelectItem = null;
            // Rows are deduplicated on gang id plus inviter name: gang 12 and inviter "A" give the
            // key "12,A", and any later entry with the same pair is skipped.
            var hasGang = new HashSet<string>();
            if (S7Data.Data.inviteMeList.Count > 0)
            {
                for (int i = 0; i < S7Data.Data.inviteMeList.Count; i++)
                {
                    var info = S7Data.Data.inviteMeList[i];
                    // Entries whose optType is 0 get no row, although they stay in inviteMeList.
                    if (info.optType != 0)
                    {
                        var key = info.gangId.ToString() + "," + info.invitName;
                        if (hasGang.Contains(key) == false)
                        {
                            hasGang.Add(key);

                            var item = GameObject.Instantiate(itemPre, itemPre.transform.parent);
                            item.msgEntity = info;
                            var des = CommonCode.Ex.local("s7_invite_des");
                            des = string.Format(des, info.invitName, info.gangName);
                            item.Show(des);
                            item.gameObject.SetActive(true);
                            item.Select(false);
                            item.onClickEvent = OnItemClick;

                            _nowItems.Add(item);
                        }
                    }
                }

                // The first row is preselected so Accept works without a click; with no rows,
                // _nowSelectItem stays null and Accept does nothing.
                if (_nowItems.Count > 0)
                {
                    _nowSelectItem = _nowItems[0];
                    _nowSelectItem.Select(true);
                }
            }
        }

        /// <summary>
        /// Single selection: the old row is unhighlighted before the clicked one is highlighted.
        /// </summary>
        private void OnItemClick(S7ReceivedInviteCanvasItem item)
        {
            if (_nowSelectItem != null)
            {
                _nowSelectItem.Select(false);
            }
            _nowSelectItem = item;
            _nowSelectItem.Select(true);
        }

        public void UI_AcceptBttClick()
        {
            if (_nowSelectItem != null)
            {
                // Only the selected invite is answered with true; on code 0 the whole local list
                // is cleared, so the other invites are dropped without a reply.
                S7Dao.DoJoinRequest(_nowSelectItem.msgEntity, true,
                (code) =>
                {
                    if (code == 0)
                    {
                        S7Data.Data.inviteMeList.Clear();
                        Hide();
                    }
                    else if (code == ((int)GangErrorEnum.gangMemberFull))
                    {
                        JalmeDex.Ex.showTip(CommonCode.Ex.local("s7_gangMemberFull"), default(Color), false, false, default(Color));
                    }
                    else
                    {
                        JalmeDex.Ex.showTip(CommonCode.Ex.local("s7_optFailed"), default(Color), false, false, default(Color));
                    }
                });
            }

        }
        public void UI_RefuseBttClick()
        {
            // Every raw entry is refused, including duplicates and optType 0 entries that had no
            // row; the callbacks only report failures.
            foreach (var msg in S7Data.Data.inviteMeList)
            {
                S7Dao.DoJoinRequest(msg, false,
                   (code) =>
                   {
                       if (code != 0)
                       {
                           JalmeDex.Ex.showTip(CommonCode.Ex.local("s7_optFailed"), default(Color), false, false, default(Color));
                       }
                   });
            }
            // The list is cleared and the canvas hidden at once, before any refusal reply arrives.
            S7Data.Data.inviteMeList.Clear();
            Hide();
        }
    }
}
