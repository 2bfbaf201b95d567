/*
 * Renders a club's header (id, name, finished count, team level, description) and its member list.
 * Show resets the selection and calls Refresh, which fills the texts and reloads members from the
 * server. Member rows are clones of the inactive memberPre template under the same parent, and
 * every load destroys and rebuilds them. The leader can select one non-leader row, which is
 * tracked by userGId so the selection survives a reload after a kick. Kick requests from the rows
 * come back through OnKickUser.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DataNet;
using JalmeDex;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Season2;
using CommonCode;
using Ex = CommonCode.Ex;

namespace Season4
{

    public class ClubInfoPanelShow : MonoBehaviour
    {
        public Text nameTxt;
        public Text finishCountTxt;
        public Text teamLvTxt;
        public Text desTxt;
        public Text idTxt;
        public ClubMemberInfoItem memberPre;
        private S4ClubInfoEntity _clubInfo;
        private List<ClubMemberInfoItem> _nowMembers = new List<ClubMemberInfoItem>();

        private string _nowSelectUserGId;
        private ClubMemberInfoItem _nowSelectItem;

        private VerticalLayoutGroup _layoutGroup;
        /// <summary>
        /// Finds the VerticalLayoutGroup above the template once and caches it. Toggling it off and
        /// on forces a relayout after a row's height changes.
        /// </summary>
        private VerticalLayoutGroup layoutGroup
        {
            get
            {
                if (_layoutGroup == null)
                    _layoutGroup = memberPre.GetComponentInParent<VerticalLayoutGroup>();
                return _layoutGroup;
            }
        }

        /// <summary>
        /// The template itself stays inactive; each clone is activated on its own.
        /// </summary>
        void Start()
        {
            memberPre.gameObject.SetActive(false);
        }

        private string GetTeamLv(S4ClubInfoEntity info)
        {
            return SingletonConfig<Season4Config>.instance.data.GetTeamLv(info.finishCount);
        }

        public void Show(S4ClubInfoEntity info)
        {
            this._nowSelectUserGId = "";
            _clubInfo = info;
            Refresh();
        }

        public void Refresh()
        {
            idTxt.text = _clubInfo.id.ToString();
            nameTxt.text = _clubInfo.clubName;
            finishCountTxt.text = _clubInfo.finishCount.ToString();

            teamLvTxt.text = this.GetTeamLv(_clubInfo) ?? "";
            desTxt.text = _clubInfo.info;

            LoadMembers();
        }

        private void ClearNowMembers()
        {
            foreach (var l in _nowMembers)
            {
                GameObject.Destroy(l.gameObject);
            }
            _nowMembers.Clear();
            _nowSelectItem = null;
        }

        private void LoadMembers()
        {
            // Stopping running coroutines first keeps an older load from rendering over the new
            // one.
            StopAllCoroutines();
            this.ClearNowMembers();
            this.StartCoroutine(this.DoLoadMembers());
        }

        /// <summary>
        /// Makes up to three GetClubMembers requests, waiting one frame at a time for each callback
        /// and one more frame between attempts. A zero result keeps the list and passes it to
        /// Season4Data.LoadMemers before rendering. If all three attempts fail, only a failure tip
        /// is shown and the list stays empty.
        /// </summary>
        private IEnumerator DoLoadMembers()
        {
            List<S4ClubUserEntity> users = null;
            int tryCount = 0;
            while (true)
            {
                tryCount++;
                if (tryCount > 3)
                {
                    break;
                }
                bool wait = true;
                ClubNetDao.GetClubMembers(this._clubInfo.id, (result, domain) =>
                {
                    if (result == 0)
                    {
                        users = domain.list;
                        Season4Data.Data.LoadMemers(users);
                    }

                    wait = false;
                });
                while (wait)
                {
                    yield return null;
                }
                if (users != null)
                    break;
                yield return null;
            }

            if (users != null)
                this.RenderMembers(users);
            else
                JalmeDex.Ex.showTip(Ex.local("s4_optFailed"));
        }

        private void RenderMembers( List<S4ClubUserEntity> users)
        {
            this.ClearNowMembers();
            this._nowSelectItem = null;

            List<S4ClubUserEntity> sortList = new List<S4ClubUserEntity>();
            sortList.AddRange(users);

            // Sorts by score, highest first: for scores 10 and 40, entity2.score - entity1.score
            // is positive, so 40 comes first. Sorting a copy leaves the caller's list in its
            // order.
            sortList.Sort(delegate(S4ClubUserEntity entity1, S4ClubUserEntity entity2) { return entity2.score - entity1.score; });
            
            foreach (var userData in sortList)
            {
                ClubMemberInfoItem item = GameObject.Instantiate<ClubMemberInfoItem>(memberPre, memberPre.transform.parent);
                item.gameObject.SetActive(true);
                item.Show(userData);
                item.onKickUser = this.OnKickUser;
                item.onClick = this.OnClickMember;
               
                // Restores the selection when the previously selected user is still listed; Show
                // resets the stored id, so after Show normally nothing is selected.
                if (userData.userGId == _nowSelectUserGId)
                {
                    this._nowSelectItem = item;
                }
                _nowMembers.Add(item);
            }
            // 如果选中了
            if (_nowSelectItem != null)
            {
                _nowSelectItem.Select(true);
            }
            layoutGroup.enabled = false;
            layoutGroup.enabled = true;
        }

        /// <summary>
        /// Only the leader can select, and never the leader's own row. The previous row collapses
        /// before the new one expands, so at most one row is selected at a time.
        /// </summary>
        private void OnClickMember(ClubMemberInfoItem member)
        {
            // 只有队长能选择
            if (!Season4Data.Data.IsLeader())
            {
                return;
            }

            // 不能选择队长
            if (member.user.userGId == Season4Data.Data.clubInfo.leaderId)
            {
                return;
            }

            // 取消之前的
            if (_nowSelectItem != null)
            {
                _nowSelectItem.Select(false);
            }

            // 选择当前的
            this._nowSelectItem = member;
            this._nowSelectItem.Select(true);
            this._nowSelectUserGId = this._nowSelectItem.user.userGId;

            layoutGroup.enabled = false;
            layoutGroup.enabled = true;
        }


        /// <summary>
        /// Does nothing for non-leaders, and the leader cannot kick themselves. On success the list
        /// is reloaded and the stored selection id is kept.
        /// </summary>
        private void OnKickUser(string userGId)
        {
            if (Season4Data.Data.IsLeader())
            {
                if (userGId == Season4Data.Data.userGId)
                {
                    JalmeDex.Ex.showTip(Ex.local("s4_cantKickSelf"));
                    return;
                }
                Game_GlbFunc.screenLock("", true, eScreenLock.msgBlink, "", null);
                ClubNetDao.Kick(userGId, (result) =>
                {
                    Game_GlbFunc.screenLock("", false, eScreenLock.msgBlink, "");
                    if (result == 0)
                    {
                        LoadMembers();
                    }
                    else
                    {
                        JalmeDex.Ex.showTip(Ex.local("s4_optFailed"));
                    }

                });

            }
        }
    }
}
