/*
 * Lets an assistant or master choose which gang members defend one friend stronghold and in what
 * order, then replaces that point's whole lineup on the server. Show reads the point's slot limit,
 * starts loading every friend BD, clears the picks and builds one row for each non-banned member
 * whose BD is cached; missing BDs load asynchronously and trigger a rebuild from Update. Clicks
 * toggle rows in _nowSelects, whose order becomes each row's slot index, and a pick past the limit
 * drops the oldest one. UI_OKBtnClick sends the picks with replaceDefense and on success removes
 * those members from every other point locally, replaces this point's list, reloads, hides and
 * raises onChangeEvent.
 */
using System.Collections.Generic;
using CommonCode;
using JalmeDex;
using UnityEngine;
using Ex = JalmeDex.Ex;

namespace Season7
{
    public class S7MasterBDSetPanel : MonoBehaviour
    {
        public S7MasterBDSetPanelItem itemPre;

        public System.Action onChangeEvent;

        /// <summary>
        /// Rows currently built; Refresh destroys and recreates them all.
        /// </summary>
        List<S7MasterBDSetPanelItem> _nowList = new List<S7MasterBDSetPanelItem>();

        /// <summary>
        /// Picked rows in pick order; the position in this list is the slot position sent to the
        /// server.
        /// </summary>
        List<S7MasterBDSetPanelItem> _nowSelects = new List<S7MasterBDSetPanelItem>();

        private int _pointIndex;
        /// <summary>
        /// Slot limit of the point, read from limitNum in Show.
        /// </summary>
        private int _maxMember;

        /// <summary>
        /// Set by BD load callbacks so the rebuild runs in Update.
        /// </summary>
        private bool _needRefresh;

        public S7MemberInfoPanel infoPanel;
        void Start()
        {
            this.itemPre.gameObject.SetActive(false);
        }

        void Update()
        {
            if (_needRefresh)
            {
                _needRefresh = false;
                Refresh();
            }
        }

        void ShowMemberInfo(string userGId)
        {
           
            infoPanel.Show(userGId, true);
        }

        /// <summary>
        /// 火种编号（0开始）
        /// </summary>
        public void Show(int posIndex)
        {
            // posIndex is zero-based; the info panel starts hidden until a row is picked.
            this.gameObject.SetActive(true);
            this.infoPanel.gameObject.SetActive(false);
            _pointIndex = posIndex;
            DataNet.GangStrongholdData taget = S7Data.Data.GetFriendBPData(_pointIndex);
            _maxMember = taget.limitNum;

            //一定是全部加载
            S7Dao.LoadAllFreindBDs(null);
            // Picks are cleared before Refresh so earlier picks are not carried over to this
            // point.
            _nowSelects.Clear();
            Refresh();
        }

        void Refresh()
        {
            _needRefresh = false;
            foreach (var item in _nowList)
            {
                GameObject.Destroy(item.gameObject);
            }
            _nowList.Clear();
            // Rebuilding the rows keeps the current picks, in order, on the new rows.
            List<string> selectedIds = new List<string>();
            foreach (var sel in _nowSelects)
            {
                selectedIds.Add(sel.userGId);
            }
            _nowSelects.Clear();
            string userGId = S7Dao.myUserGID;
            for (int i = 0; i < S7Data.Data.gangInfo.gangMembers.Count; ++i)
            {
                var gangMember = S7Data.Data.gangInfo.gangMembers[i];
                // Banned members get no row and cannot be picked.
                if (gangMember.isBan == true)
                {
                    continue;
                }

                DataNet.GangFightBDEntity bdData =  S7Data.Data.GetUserBD(gangMember.globlId);
                if (bdData == null)
                {
                    // The member gets no row until the load succeeds and sets _needRefresh.
                    LoadMemberDB(gangMember.globlId);
                }
                else
                {
                    S7MasterBDSetPanelItem newItem = GameObject.Instantiate<S7MasterBDSetPanelItem>(this.itemPre,this.itemPre.transform.parent);
                    newItem.gameObject.SetActive(true);
                    newItem.userGId = gangMember.globlId;
                    SimulateAIType simulateAIType = (SimulateAIType)bdData.type;
                    // Point the member already defends; a negative value means none, and the row
                    // then hides its point label.
                    int pointIndex = S7Data.Data.GetFriendUserPoint(gangMember.globlId);

                    // The player's own row uses the local role name instead of the gang record's
                    // name.
                    if (gangMember.globlId == userGId)
                    {
                        newItem.Show(Game_SaveLoad.rwRoleName, simulateAIType.Local(), pointIndex);
                    }
                    else
                    {
                        newItem.Show(gangMember.gameUserName, simulateAIType.Local(), pointIndex);
                    }

                    newItem.Select(false);
                    newItem.onClickEvent += OnClickItem;
                    _nowList.Add(newItem);
                }
            }

            // Picks whose member no longer has a row are dropped; the rest keep their order.
            foreach (var selId in selectedIds)
            {
                var found = _nowList.Find(x => x.userGId == selId);
                if (found != null)
                {
                    _nowSelects.Add(found);
                    found.Select(true);
                }
            }
            for (int i = 0; i < _nowSelects.Count; ++i)
            {
                _nowSelects[i].SetIndex(i);
            }
        }

        void LoadMemberDB(string userGId)
        {
            S7Dao.LoadUserBD(userGId, (result) =>
           {
               if (result == 0)
               {
                   _needRefresh = true;
               }
           });
        }

        void OnClickItem(S7MasterBDSetPanelItem item)
        {
            // Deselecting renumbers the remaining picks: with A, B, C picked and B removed, A
            // stays 0 and C becomes 1.
            if (_nowSelects.Contains(item))
            {
                _nowSelects.Remove(item);
                item.Select(false);
                this.infoPanel.gameObject.SetActive(false);

                for (int i = 0; i < _nowSelects.Count; ++i)
                {
                    var innerItem = _nowSelects[i];
                    innerItem.SetIndex(i);
                }
            }
            else
            {
                // A member already defending another point is moved only after a confirmation
                // naming both points.
                if (item.pointIndex >= 0 && item.pointIndex != _pointIndex)
                {
                    DataNet.GangMemberEntity member = S7Data.Data.GetFriendMemberInfoByUserGId(item.userGId);
                    string txtTmp = "s7_changePoint_sure".local();
                    string pointTmp = "s7_battlePoint".local();
                    txtTmp = string.Format(txtTmp, member.gameUserName, pointTmp + (item.pointIndex + 1).ToString(), pointTmp + (_pointIndex+1).ToString());
                    //提示一次
                    S7ConfirmCanvas.instance.Show(txtTmp, (result) =>
                    {
                        if (result)
                        {
                            // The row is looked up again by id because a rebuild may have replaced
                            // it while the dialog was open.
                            var current = _nowList.Find(x => x.userGId == item.userGId);
                            if (current != null)
                            {
                                OnSureSelItem(current);
                            }
                        }
                    });
                }
                else
                {
                    OnSureSelItem(item);
                }
            }
        }

        /// <summary>
        /// Adds the row as the newest pick; with a limit of 3 and A, B, C picked, adding D drops A
        /// and renumbers B, C, D as 0, 1, 2.
        /// </summary>
        void OnSureSelItem(S7MasterBDSetPanelItem item)
        {
            _nowSelects.Add(item);
            item.Select(true);
            ShowMemberInfo(item.userGId);
            //如果超过时，应该挤掉一个
            if (_nowSelects.Count > this._maxMember)
            {
                var last = _nowSelects[0];
                _nowSelects.RemoveAt(0);
                last.Select(false);
            }

            for (int i = 0; i < _nowSelects.Count; ++i)
            {
                var innerItem = _nowSelects[i];
                innerItem.SetIndex(i);
            }
        }

        public void UI_OKBtnClick()
        {
            // The server takes a one-based point index, unlike _pointIndex.
            int gangFriendBD = S7Data.Data.friendBPData.id;
            int pointIndex = this._pointIndex + 1;
            List<DataNet.GangFightDefenseData> changeDataList = new List<DataNet.GangFightDefenseData>();
            // BD ids of the new lineup, used to take those members off every other point after
            // success.
            HashSet<int> memberIds = new HashSet<int>();
            for (int i = 0; i < _nowSelects.Count; ++i)
            {
                var innerItem = _nowSelects[i];
                DataNet.GangFightBDEntity gangFightBDEntity = S7Data.Data.GetUserBD(innerItem.userGId);
                if (gangFightBDEntity == null)
                {
                    // Any pick without a cached BD aborts the whole save and starts loading it.
                    LoadMemberDB(innerItem.userGId);
                    Ex.showTip("s7_optFailed".local());
                    return;
                }
                DataNet.GangFightDefenseData addData = new DataNet.GangFightDefenseData();
                addData.gangMemberBDId = gangFightBDEntity.id;
                addData.position = innerItem.index;
                changeDataList.Add(addData);
                memberIds.Add(gangFightBDEntity.id);
            }


            var accentData = S7Data.Data.GetFriendBPData(_pointIndex);
            string otherData = accentData.otherData;
            if (otherData == null)
            {
                otherData = "";
            }
            // The existing extra data is sent back unchanged, so the affix survives a lineup
            // change.
            DataNet.GangNetDao.replaceDefense(gangFriendBD, pointIndex, changeDataList, otherData, (code) =>
             {
                 if (code == 0)
                 {
                     //清理其他据点成员
                     for (int i = 0; i < S7Data.Data.friendBPData.strongholdData.Count; ++i)
                     {
                         if (i == _pointIndex)
                             continue;
                         var target = S7Data.Data.friendBPData.strongholdData[i];
                         // Iterates backwards so RemoveAt does not skip the entry that follows a
                         // removed one.
                         for (int j = target.defenseData.Count - 1; j >= 0; --j)
                         {
                             var defendData = target.defenseData[j];
                             if (memberIds.Contains(defendData.gangMemberBDId))
                             {
                                 target.defenseData.RemoveAt(j);
                             }
                         }
                     }
                     //清理当前
                     var curData = S7Data.Data.GetFriendBPData(_pointIndex);
                     curData.defenseData.Clear();
                     curData.defenseData.AddRange(changeDataList);
                     S7Dao.ReloadFriendBattlePointDatas(null);
                     // Hidden before onChangeEvent so the listener's refresh sees the editor
                     // closed.
                     Hide();
                     this.onChangeEvent?.Invoke();
                 }
                 else
                 {
                     Ex.showTip("s7_optFailed".local());
                 }
             });
        }

        public void Hide()
        {
            infoPanel.gameObject.SetActive(false);
            this.gameObject.SetActive(false);
        }
    }
}
