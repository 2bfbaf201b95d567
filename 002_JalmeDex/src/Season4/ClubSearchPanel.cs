/*
 * Lists clubs in a two-column scroll view and handles joining one. Enabling the panel clears the
 * search field and fetches a random set of clubs. Entering an id searches for a single club
 * instead, and the full filter re-renders the stored list. Clicking a row highlights it and opens
 * ClubViewCanvas, whose join and close callbacks come back here. Joining asks for confirmation and
 * calls ClubNetDao.JoinClub. A coroutine then loads club info and map and battle data, retrying
 * each on failure, before hiding the create canvas and showing ClubCanvas.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace Season4
{
    public class ClubSearchPanel : MonoBehaviour
    {
        public InputField searchField;

        public Toggle fullFilter;

        public ClubItem itemPre;

        public RectTransform contentRoot;

        /// <summary>
        /// Offset of the first row from the top of the content area, also counted in the content
        /// height.
        /// </summary>
        public float top;

        public float bottom;

        /// <summary>
        /// Row pitch. Two items share a row, so item i sits at i / 2 * height below top.
        /// </summary>
        public float height = 100;

        /// <summary>
        /// Only its difference from height is used, as extra space added to the content height.
        /// </summary>
        public float selectHeight;

        public float column1X;

        /// <summary>
        /// X position of the right column, used for odd indices; column1X is used for even ones.
        /// </summary>
        public float colum2X = 280;
        
        private List<ClubItem> _nowItems = new List<ClubItem>();

        /// <summary>
        /// Last list passed to Render, reused when the filter toggle changes without a new request.
        /// </summary>
        private List<DataNet.S4ClubInfoEntity> _nowClubs;

        private ClubItem _nowSelectItem;
        /// <summary>
        /// Hides the template row so only clones appear, then hooks the filter toggle and the end
        /// of editing in the search field.
        /// </summary>
        private void Start()
        {
            itemPre.gameObject.SetActive(false);
            fullFilter.onValueChanged.AddListener(OnFilterValueChanged);
            searchField.onEndEdit.AddListener(OnEndEditPut);
        }
        
        /// <summary>
        /// Runs a search whenever editing ends, including with an empty field, which Search rejects
        /// with a tip.
        /// </summary>
        void OnEndEditPut(string value)
        {
            Search();
        }

        public void OnEnable()
        {
            searchField.text = "";
            SearchAll();
        }

        private void Clear()
        {
            foreach (var item in _nowItems)
            {
                Destroy(item.gameObject);
            }

            _nowItems.Clear();
        }
        void OnFilterValueChanged(bool value)
        {
            Render(_nowClubs);
        }

        public void Search()
        {
            var isAITest = JalmeDex.Game_SaveLoad.rwNetSaveSlot;
            int clubId;
            // Only numeric ids are searched. Text such as a club name fails TryParse and shows an
            // error tip without sending a request.
            if (int.TryParse(searchField.text, out clubId) == false)
            {
                JalmeDex.Ex.showTip(CommonCode.Ex.local("s4_search_error_clubId"));
                return;
            }
            JalmeDex.Game_GlbFunc.screenLock("", true, JalmeDex.eScreenLock.none, "");
            DataNet.ClubNetDao.SearchClubById(Vals_Season.Inst._teamVersion, clubId, delegate(int result, DataNet.S4ClubSearchReplyEntity reply)
            {
                JalmeDex.Game_GlbFunc.screenLock("", false, JalmeDex.eScreenLock.msgBlink, "");
                if (result != 0)
                {
                    JalmeDex.Ex.showTip(CommonCode.Ex.local("s4_searchClubFailed"));
                }
                else if (reply.rows.Count == 0)
                {
                    JalmeDex.Ex.showTip(CommonCode.Ex.local("s4_not_find_club"));
                }
                else
                {
                    // Only the first returned row is shown.
                    var instance = Season2.AComCanvas<ClubViewCanvas>.instance;
                    instance.Show(reply.rows[0], OnJoinCB, OnViewCanvasClose);
                }
            });
        }

        public void SearchAll()
        {
            JalmeDex.Game_GlbFunc.screenLock("", true, JalmeDex.eScreenLock.none, "");
            var isAITest = JalmeDex.Game_SaveLoad.rwNetSaveSlot;
            // With clubMaxMember at 30, the limit sent is 30 when the full filter is on and 31
            // when it is off.
            var memberLimit = (int)SingletonConfig<Season4Config>.instance.clubMaxMember;
            if (fullFilter.isOn == false)
            {
                memberLimit++;
            }
            DataNet.ClubNetDao.RandSearchClubs(Vals_Season.Inst._teamVersion, 10, memberLimit,
                delegate(int result, DataNet.S4ClubSearchReplyEntity reply)
                {
                    JalmeDex.Game_GlbFunc.screenLock("", false, JalmeDex.eScreenLock.msgBlink, "");
                    if (result != 0)
                    {
                        JalmeDex.Ex.showTip(CommonCode.Ex.local("s4_searchClubFailed"));
                    }
                    else
                    {
                        Render(reply.rows);
                    }
                });
        }

        private void Render(List<DataNet.S4ClubInfoEntity> clubs)
        {
            // Previous rows are destroyed first. A null list leaves the view empty and returns
            // before the selection is reset.
            Clear();
            _nowClubs = clubs;
            if (_nowClubs == null)
            {
                return;
            }

            _nowSelectItem = null;
            // The filter removes clubs in place from the same list stored in _nowClubs. It walks
            // backwards so RemoveAt does not shift indices still to be visited.
            if (fullFilter.isOn)
            {
                for (int i = clubs.Count - 1; i >= 0; i--)
                {
                    var club = clubs[i];
                    if (club.memberCount >= SingletonConfig<Season4Config>.instance.clubMaxMember)
                    {
                        clubs.RemoveAt(i);
                    }
                }
            }
            for (int i = 0; i < clubs.Count; i++)
            {
                var item = Instantiate<ClubItem>(itemPre, itemPre.transform.parent);
                item.index = i;
                item.gameObject.SetActive(true);
                item.Show(clubs[i]);
                item.onJoinBttClick = OnJoinClick;
                item.onClickEvent = OnItemClick;
                _nowItems.Add(item);
                // Integer division pairs items into rows. With top 10 and height 100, item 3 lands
                // in row 1 at y -110 in the right column.
                float rowY = (i / 2 * height) + top;
                float x = column1X;
                if (i % 2 == 1)
                {
                    x = colum2X;
                }
                Vector2 anchoredPosition = new Vector2(x, -rowY);
                (item.transform as RectTransform).anchoredPosition = anchoredPosition;
            }
            // With top 10, bottom 10, height 100, selectHeight 150 and 5 items, the row count is
            // ceil(2.5) = 3, so the height is 10 + 10 + 300 + 50 = 370.
            float contentHeight = top + bottom + Mathf.CeilToInt(_nowItems.Count / 2f) * height +
                         (selectHeight - height);
            var contentSize = contentRoot.sizeDelta;
            contentSize.y = contentHeight;
            contentRoot.sizeDelta = contentSize;
        }

        /// <summary>
        /// Only one row is highlighted at a time. The previous row is deselected before the clicked
        /// row is selected and shown in ClubViewCanvas.
        /// </summary>
        private void OnItemClick(ClubItem item)
        {
            if (_nowSelectItem != null)
            {
                _nowSelectItem.Select(false);
            }
            _nowSelectItem = item;
            _nowSelectItem.Select(true);

            var instance = Season2.AComCanvas<ClubViewCanvas>.instance;
            instance.Show(item.club, OnJoinCB, OnViewCanvasClose);
            SmoothItemsPos();
        }

        /// <summary>
        /// Called by ClubViewCanvas when it closes, clearing the highlight so the next click starts
        /// fresh.
        /// </summary>
        private void OnViewCanvasClose()
        {
            if (_nowSelectItem != null)
            {
                _nowSelectItem.Select(false);
                _nowSelectItem = null;
            }
        }

        private void OnJoinCB(DataNet.S4ClubInfoEntity info)
        {
            SureJoin(info);
        }

        /// <summary>
        /// Moves every row to the same grid slots Render uses, but as 0.2-second tweens. DOKill
        /// stops any tween still running on a row before the new one starts, and the content height
        /// is recomputed the same way.
        /// </summary>
        private void SmoothItemsPos()
        {
            for (int i = 0; i < _nowItems.Count; i++)
            {
                ClubItem clubItem = _nowItems[i];
                float rowY = (i / 2 * height) + top;
                float x = column1X;
                if (i % 2 == 1)
                {
                    x = colum2X;
                }
                Vector2 anchoredPosition = new Vector2(x, -rowY);
                RectTransform rectTransform = clubItem.transform as RectTransform;
                rectTransform.DOKill();
                Season2.TweenExtend.UseCustomTimeScale(rectTransform.DOAnchorPos(anchoredPosition, 0.2f));
            }
            float contentHeight = top + bottom + Mathf.CeilToInt(_nowItems.Count / 2f) * height +
                         (selectHeight - height);
            var contentSize = contentRoot.sizeDelta;
            contentSize.y = contentHeight;
            contentRoot.sizeDelta = contentSize;
        }

        private void OnJoinClick(ClubItem item)
        {
            SureJoin(item.club);
        }

        /// <summary>
        /// Shared by the row join button and the view canvas join callback. Nothing is sent until
        /// the message box confirm callback runs.
        /// </summary>
        void SureJoin(DataNet.S4ClubInfoEntity info)
        {
            JalmeDex.Game_ExFunc.popMsgBox("hint", CommonCode.Ex.local("s4_joinTeam_sure"), "ok", noCancelBtn: false, delegate
            {
                JalmeDex.Game_GlbFunc.screenLock("", true, JalmeDex.eScreenLock.none, "");
                var userGId = Season4Data.Data.userGId;
                var userName = Season4Data.Data.userName;
                var serverName = Season4Data.Data.serverName;
                // Local team money and last map are reset before the request, as in club creation.
                Season4Data.Data.self.teamMoney = 0;
                Season4Data.Data.self.lastEnterMapId = "";
                var totalMoney = (int)Season4Data.Data.self.totalMoney;
                var teamVersion = Vals_Season.Inst._teamVersion;
                DataNet.ClubNetDao.JoinClub(userGId, userName, serverName, totalMoney, info.id, teamVersion, delegate
                    (int result)
                {
                    // On failure the lock is removed here; on success it stays on until LoadData
                    // finishes.
                    if (result != 0)
                    {
                        JalmeDex.Game_GlbFunc.screenLock("", false, JalmeDex.eScreenLock.msgBlink, "");
                        JalmeDex.Ex.showTip(CommonCode.Ex.local("s4_optFailed"));
                    }
                    
                    else
                    {
                        Season4Data.Data.ClearClub();
                        // The club record from the search result is loaded locally before the full
                        // details are fetched.
                        Season4Data.Data.LoadClubInfo(info);
                        StartCoroutine(LoadData());
                    }
                });
            });
        }

        /// <summary>
        /// Runs the two loads in order, and each repeats until it succeeds. Only after both have
        /// returned success does the screen unlock, ClubViewCanvas close and the canvas switch
        /// happen.
        /// </summary>
        IEnumerator LoadData()
        {
            yield return LoadClubInfo();
            yield return LoadMapAndBattleData();
            JalmeDex.Game_GlbFunc.screenLock("", false, JalmeDex.eScreenLock.msgBlink, "");
            ClubViewCanvas.HideIfNotNull();
            JumpToClubCanvas();
        }

        IEnumerator LoadClubInfo()
        {
            // -1 marks that no reply has arrived yet. The loop below polls each frame until the
            // callback stores the result code, so a reply code below zero keeps the coroutine
            // waiting.
            var tempCode = -1;
            DataNet.ClubNetDao.GetClubInfo(Vals_Season.Inst._teamVersion, Season4Data.Data.userGId,
                Season4Data.Data.self.clubId, delegate(int result, DataNet.S4GetClubInfoReplyEntity entity)
                {
                    tempCode = result;
                    if (result == 0)
                    {
                        Season4Data.Data.memberId = entity.memberId;
                        Season4Data.Data.LoadClub(entity);
                    }
                });
            while (tempCode < 0)
            {
                yield return null;
            }

            // On failure, a message box with only a retry button waits for the click, and then the
            // whole load runs again as a nested coroutine. yield break ends this level once the
            // nested retry finishes.
            if (tempCode != 0)
            {
                bool bRetry = false;
                JalmeDex.Game_ExFunc.popMsgBox("error", "error_msgBox_getSeasonInfo_fail", "retry",
                    noCancelBtn: true, delegate { bRetry = true; });
                while (!bRetry)
                {
                    yield return null;
                }
                //重试
                yield return LoadClubInfo();
                yield break;
            }
        }

        IEnumerator LoadMapAndBattleData()
        {
            var tempCode = -1;
            // Takes its own screen lock around the request, released in the callback whatever the
            // result.
            JalmeDex.Game_GlbFunc.screenLock("", true, JalmeDex.eScreenLock.msgBlink, "");
            DataNet.ClubNetDao.LoadMapAndBattleData(Season4Data.Data.userGId,
                delegate(int result, DataNet.S4MapAndBattlesEntity entity)
                {
                    JalmeDex.Game_GlbFunc.screenLock("", false, JalmeDex.eScreenLock.msgBlink, "");
                    tempCode = result;
                    if (result == 0)
                    {
                        // Parsing errors are only logged, and the result code stays 0, so the load
                        // still counts as a success.
                        try
                        {
                            MapData mapData = null;
                            // An empty mapData string passes null map data to LoadMapData instead
                            // of being parsed.
                            if (string.IsNullOrEmpty(entity.mapData) == false)
                            {
                                mapData = JsonUtility.FromJson<MapData>(entity.mapData);
                            }

                            Season4Data.Data.LoadMapData(mapData, entity.mapFinish);

                            Season4Data.Data.LoadBattleData(entity.userDatas, entity.markData);
                        }
                        catch (System.Exception e)
                        {
                            Debug.LogException(e);
                        }
                    }
                });
            while (tempCode < 0)
            {
                yield return null;
            }

            if (tempCode != 0)
            {
                bool bRetry = false;
                JalmeDex.Game_ExFunc.popMsgBox("error", "error_msgBox_getSeasonInfo_fail", "retry",
                    noCancelBtn: true, delegate { bRetry = true; });
                while (!bRetry)
                {
                    yield return null;
                }
                //重试
                yield return LoadMapAndBattleData();
                yield break;
            }
        }

        void JumpToClubCanvas()
        {
            Season2.AComCanvas<ClubCreateCanvas>.instance.Hide();
            Season2.AComCanvas<ClubCanvas>.instance.Show();
        }
    }
}
