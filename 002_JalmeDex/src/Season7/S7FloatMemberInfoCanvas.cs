/*
 * Floating member list. Each show rebuilds one item per non-banned gang member, sorts the items by
 * stars in descending order and selects the current user, whose info fills the panel. Clicking an
 * item moves the selection and shows that member's info. An optional hide callback runs once on
 * hide and is then cleared.
 */
using System.Collections.Generic;
using UnityEngine;
using Season2;
using DataNet;
using JalmeDex;
namespace Season7
{
    [Path("Canvas_S7/S7FloatMemberInfoCanvas",true, true)]
    public class S7FloatMemberInfoCanvas : AS7ComCanvas<S7FloatMemberInfoCanvas>
    {
        public S7MemberInfoPanel infoPanel;
        public S7UIFloatMemberItem memberPre;
        List<S7UIFloatMemberItem> _memberList = new List<S7UIFloatMemberItem>();
        private S7UIFloatMemberItem _nowSelectItem;
        protected override void Start()
        {
            base.Start();
            memberPre.gameObject.SetActive(false);
        }

        public override void Hide()
        {
            base.Hide();
            if (infoPanel.gameObject.activeInHierarchy)
            {
                infoPanel.Hide();
            }
            this._onHide?.Invoke();
            _onHide = null;
        }
        System.Action _onHide;
        public void Show(System.Action onHide)
        {
            _onHide = onHide;
            Show();
        }
        public override void Show()
        {
            infoPanel.gameObject.SetActive(false);
            base.Show();
            Refresh();
        }
        void Refresh()
        {
            foreach (var item in _memberList)
            {
                GameObject.Destroy(item.gameObject);
            }
            _memberList.Clear();
            _nowSelectItem = null;
            // Without a member list, the old items are already removed and the info panel stays
            // hidden from Show.
            if (S7Data.Data.gangInfo.gangMembers == null)
            {
                return;
            }
            string myId = S7Dao.myUserGID;
            foreach (var member in S7Data.Data.gangInfo.gangMembers)
            {
                if(member.isBan)
                {
                    continue;
                }
                S7UIFloatMemberItem memberItem = GameObject.Instantiate<S7UIFloatMemberItem>(memberPre, memberPre.transform.parent);
                memberItem.gameObject.SetActive(true);
                memberItem.Show(member);
                if (member.globlId == myId)
                {
                    memberItem.Select(true);
                    _nowSelectItem = memberItem;
                }
                else
                {
                    memberItem.Select(false);
                }
                memberItem.onClickEvent = OnItemClick;
                _memberList.Add(memberItem);
            }
            // Sorts by starCount in descending order, then sets each item's sibling order from the
            // sorted list so the layout matches. For example, stars 3, 7 and 5 display as 7, 5, 3.
            _memberList.Sort((S7UIFloatMemberItem left, S7UIFloatMemberItem right) =>
            {
                return right.starCount - left.starCount;
            });
            for (int i = 0; i < _memberList.Count; i++)
            {
                _memberList[i].transform.SetSiblingIndex(i);
            }
            // The panel opens on the current user even when that user is banned and left out of
            // the list.
            infoPanel.Show(myId,true,false);
        }

        private void OnItemClick(S7UIFloatMemberItem memberItem)
        {
            if (_nowSelectItem != null)
            {
                _nowSelectItem.Select(false);
            }
            _nowSelectItem = memberItem;
            _nowSelectItem.Select(true);
            infoPanel.Show(memberItem.memberEntity.globlId ,true,false);

        }

    }
}
