/*
 * Lets the player pay physical points to ask club members to act as proxies on one map point. Show
 * resets state, and LoadData fetches the club members and then all proxies from the server before
 * Refresh builds the member list; nothing loads without a club. Clicking members toggles them in
 * _nowSelectIds and updates the cost. Ok sends the selection, then updates local physical points,
 * proxies, the map node and task counts before closing.
 */
using CommonCode;
using DataNet;
using JalmeDex;
using Season2;
using Sirenix.OdinInspector;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/*
 * 代理
 */
namespace Season4
{
    [Path("Canvas_S4/ProxyCanvas", true, true)]
    public class ProxyCanvas : AComCanvas<ProxyCanvas>
    {
        public Text costTxt;
        public Color enoughColor;
        public Color notEnoughColor;

        public ProxyMemberItem itemPre;
        /// <summary>
        /// _nowItems holds the spawned rows that Clear destroys; _nowSelectIds holds member ids,
        /// not rows, so selections can survive a rebuild.
        /// </summary>
        private List<ProxyMemberItem> _nowItems = new List<ProxyMemberItem>();
        private List<int> _nowSelectIds = new List<int>();
        private Action _onOkCB;
        private int _gpIndex;
        /// <summary>
        /// True while CreateProxies is in flight; Ok returns early while it is set, so repeated
        /// clicks send only one request.
        /// </summary>
        private bool _connectingServer;

        private void Start()
        {
            itemPre.gameObject.SetActive(false);
        }

        /// <summary>
        /// onOkCB runs after a successful request, or right away when nothing is selected; it is
        /// not run on failure.
        /// </summary>
        public void Show(int gpIndex, Action onOkCB = null)
        {
            _connectingServer = false;
            _gpIndex = gpIndex;
            _onOkCB = onOkCB;
            gameObject.SetActive(true);
            Clear();

            _nowSelectIds.Clear();

            LoadData();
        }

        private void Clear()
        {
            foreach(var ele in _nowItems)
            {
                Destroy(ele.gameObject);
            }
            _nowItems.Clear();
        }

        private void RefreshCost()
        {
            // Cost is proxyCost times the number of selected members. For example, 10 per member
            // with 3 selected shows -30, colored notEnoughColor when it is above the player's
            // physical points.
            int cost = (int)SingletonConfig<Season4Config>.instance.data.proxyCost * _nowSelectIds.Count;
            costTxt.text = "-" + cost;
            if(cost > Season4Data.Data.self.physical)
            {
                costTxt.color = notEnoughColor;
            }
            else
            {
                costTxt.color = enoughColor;
            }
        }

        private void Refresh()
        {
            if (Season4Data.Data.HasClub() == false)
            {
                return;
            }
            Clear();

            // The list starts from all club members minus the player's own entry; the removal
            // stops at the first match.
            int mid = Season4Data.Data.memberId;
            List<S4ClubUserEntity> clubMembers = new List<S4ClubUserEntity>();
            clubMembers.AddRange(Season4Data.Data.clubMembers);
            for (int i = clubMembers.Count - 1; i >= 0; i--)
            {
                if (clubMembers[i].id == mid)
                {
                    clubMembers.RemoveAt(i);
                    break;
                }
            }
            // Members this player already made proxies for on this same point are also removed, so
            // they cannot be chosen twice.
            foreach (var ele in Season4Data.Data.allProxies)
            {
                if(ele.fromId == mid && ele.gpIndex == _gpIndex)
                {
                    for (int i = clubMembers.Count - 1; i >= 0; i--)
                    {
                        if (clubMembers[i].id == ele.toId)
                        {
                            clubMembers.RemoveAt(i);
                            break;
                        }
                    }
                }
            }

            // Previous selections are kept only for members still listed; item.Show resets each
            // row to unselected, so Select(true) must follow it.
            List<int> selIds = new List<int>();
            for (int i = 0; i < clubMembers.Count; i++)
            {
                var ele = clubMembers[i];
                GameObject go = GameObject.Instantiate<ProxyMemberItem>(itemPre, itemPre.transform.parent).gameObject;
                go.SetActive(true);
                ProxyMemberItem item = go.GetComponent<ProxyMemberItem>();
                item.Show(ele.id, ele.userName, ele.onLine);
                item.onClickEvent = OnClick;
                _nowItems.Add(item);

                if (_nowSelectIds.Contains(ele.id))
                {
                    item.Select(true);
                    selIds.Add(ele.id);
                }
            }
            _nowSelectIds.Clear();
            _nowSelectIds.AddRange(selIds);

            RefreshCost();
        }

        private void LoadData()
        {
            if (Season4Data.Data.HasClub())
            {
                //优先成员
                ClubNetDao.GetClubMembers(Season4Data.Data.clubInfo.id, (result, domain) =>
                {
                    // Members are reloaded first, then proxies, and Refresh runs only when both
                    // requests return 0; either failure shows a tip and leaves the list as it is.
                    if (result == 0)
                    {
                        Season4Data.Data.LoadMemers(domain.list);
                        ClubNetDao.GetAllProxies(Season4Data.Data.userGId, (result2, list) =>
                        {
                            if (result2 == 0)
                            {
                                Season4Data.Data.allProxies = list;
                                Refresh();
                            }
                            else
                            {
                                JalmeDex.Ex.showTip(CommonCode.Ex.local("s4_optFailed"));
                            }
                        });
                    }
                    else
                    {
                        JalmeDex.Ex.showTip(CommonCode.Ex.local("s4_optFailed"));
                    }
                });
            }
        }

        /// <summary>
        /// Reloads all proxies into Season4Data through LoadAllProxies; a nonzero result is
        /// ignored.
        /// </summary>
        private void LoadProxies()
        {
            ClubNetDao.GetAllProxies(Season4Data.Data.userGId, (result, list) =>
            {
                if (result == 0)
                {
                    Season4Data.Data.LoadAllProxies(list);
                }
            });
        }

        private void OnClick(ProxyMemberItem item)
        {
            if (_nowSelectIds.Contains(item.memberId))
            {
                _nowSelectIds.Remove(item.memberId);
                item.Select(false);
            }
            else
            {
                _nowSelectIds.Add(item.memberId);
                item.Select(true);
            }
            RefreshCost();
        }

        public void Hide()
        {
            gameObject.SetActive(false);
        }

        public void Ok()
        {
            if(_connectingServer == true)
            {
                return;
            }
            // With no selection, Ok only runs the callback and closes, with no request and no
            // cost.
            if(_nowSelectIds.Count > 0)
            {
                DInt cost = SingletonConfig<Season4Config>.instance.data.proxyCost;
                int num = (int)cost * _nowSelectIds.Count;
                // Same cost check as RefreshCost, so a red cost blocks the request with a
                // not-enough tip.
                if(num > Season4Data.Data.self.physical)
                {
                    JalmeDex.Ex.showTip(CommonCode.Ex.local("s4_phyNotEnough"));
                    return;
                }
                _connectingServer = true;
                ClubNetDao.CreateProxies(Season4Data.Data.userGId, _gpIndex, _nowSelectIds, result =>
                {
                    _connectingServer = false;
                    if (result == 0)
                    {
                        // On success, the cost num computed before the request is deducted locally
                        // and on the physical display, and one entry per selected id is added to
                        // allProxies with state None.
                        Season4Data.Data.self.physical -= num;
                        MapCanvas.instance.phyShow.Minus(num);
                        for (int i = 0; i < _nowSelectIds.Count; i++)
                        {
                            var ele = _nowSelectIds[i];
                            S4ClubProxyEntity entiy = new S4ClubProxyEntity();
                            entiy.fromId = Season4Data.Data.memberId;
                            entiy.toId = ele;
                            entiy.gpIndex = _gpIndex;
                            entiy.state = ClubProxyStatus.None;
                            Season4Data.Data.allProxies.Add(entiy);
                        }
                        // After the local update, the proxies are reloaded from the server, the
                        // point's node is redrawn, the task count is raised and the player's data
                        // is saved, all before the callback and Hide.
                        LoadProxies();
                        MapRenderer.instance.GetNode(_gpIndex).Refresh();
                        CheckTask(_gpIndex);
                        Season4Dao.SaveSelfToServer();
                        if(_onOkCB != null)
                        {
                            _onOkCB();
                        }
                        Hide();
                    }
                    else
                    {
                        JalmeDex.Ex.showTip(CommonCode.Ex.local("s4_optFailed"));
                    }
                });
            }
            else
            {
                if (_onOkCB != null)
                {
                    _onOkCB();
                }
                Hide();
            }
        }

        private void CheckTask(int gpIndex)
        {
            int to, ei;
            // The second out value is the area index: 0 and 1 map to their own proxy tasks, and
            // any other value maps to A2Proxy.
            MapData.ChangeGlobalToLocal(gpIndex, out to, out ei);
            if(ei == 0)
            {
                Season4Data.Data.self.AddTaskFinishedCount(S4TaskType.A0Proxy, 1);
            }
            else if(ei == 1)
            {
                Season4Data.Data.self.AddTaskFinishedCount(S4TaskType.A1Proxy, 1);
            }
            else
            {
                Season4Data.Data.self.AddTaskFinishedCount(S4TaskType.A2Proxy, 1);
            }
            S4TaskShowBtt.TryRefreshTip();
        }
    }
}
