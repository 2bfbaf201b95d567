/*
 * Battle-day screen that holds the friendly and enemy maps side by side under mapRoot. It switches
 * sides by sliding mapRoot between x 0 and -enemyXOff and moving the shared ground into the
 * visible map. Show works out the battle end time from the battle creation time plus the ready and
 * battle intervals. Update counts down to that time. After the countdown ends, Update polls every
 * 5 seconds until the battle changes or reaches status 2, then Reload closes the floating canvases
 * and returns to the battle panel. Clicking a map point opens a config canvas and shifts that map
 * so the point sits at selectPOffX.
 */
using CommonCode;
using DG.Tweening;
using Season2;
using JalmeDex;
using UnityEngine;
using UnityEngine.UI;

namespace Season7
{
    [Season2.Path("Canvas_S7/S7BattleDayCanvas", true, true)]
    public class S7BattleDayCanvas : AS7ComCanvas<S7BattleDayCanvas>
    {
        /// <summary>
        /// Horizontal distance between the two maps; mapRoot at -enemyXOff shows the enemy side.
        /// </summary>
        public float enemyXOff = 2000;
        /// <summary>
        /// Local x at which a selected point is placed while its config canvas is open.
        /// </summary>
        public float selectPOffX = 500;

        public S7CampBar selfCampBar;
        public S7CampBar enemyCampBar;
        public Text timeTxt;
        public GameObject selfCampTip;
        public GameObject enemyCampTip;
        public GameObject preBtt;
        public GameObject nextBtt;
        public RectTransform mapRoot;
        public RectTransform shareGround;
        public GameObject hasDataRoot;
        public GameObject loadingRoot;
        public S7UIBattleMap selfBattleMap;
        public S7UIBattleMap enemyBattleMap;
        public S7BattleDayBttsPanel bttsPanel;

        public S7BattleDayGuide guide;


        /// <summary>
        /// Localized format string whose {0} receives the remaining time; it is loaded in OnEnable.
        /// </summary>
        private string _timeLocalStr = "";


        /// <summary>
        /// Time.realtimeSinceStartup value at which the battle ends.
        /// </summary>
        private float _overTime;

        private bool _isShowSelf;


        /// <summary>
        /// While true, result polling in Update is suspended; it is set during the entry guide and
        /// after Reload.
        /// </summary>
        private bool _hasShowResult;
        /// <summary>
        /// Time of the last poll, used to space polls 5 seconds apart.
        /// </summary>
        private float _lastCheckResultTime;

        /// <summary>
        /// Battle id captured in Show, used to spot a new battle.
        /// </summary>
        private int _nowBattleId;


        private void OnEnable()
        {
            _timeLocalStr = "s7_battleOverTime".local();
        }

        private void RefreshCampTip()
        {
            selfCampTip.SetActive(_isShowSelf);
            enemyCampTip.SetActive(!_isShowSelf);
        }


        private void GoToSelfMap()
        {
            S7FogAndLight.instance.PlayAni("friend", 0);
            // The ground is lifted out of the maps during the slide and reparented into the target
            // map's ground root when the tween completes.
            shareGround.SetParent(mapRoot.parent);
            selfBattleMap.gameObject.SetActive(true);
            enemyBattleMap.gameObject.SetActive(false);
            // DOKill(false) stops a running slide without jumping to its end, so rapid switching
            // restarts from the current position.
            mapRoot.DOKill(false);
            mapRoot.DOAnchorPos(Vector2.zero, 0.3f).OnComplete(() =>
            {

                shareGround.SetParent(selfBattleMap.groundRoot);

            }).UseCustomTimeScale();
            selfBattleMap.Scroll(0, -20);
        }

        private void GoToEnemyMap()
        {
            S7FogAndLight.instance.PlayAni("enemy", 0);
            shareGround.SetParent(mapRoot.parent);
            enemyBattleMap.gameObject.SetActive(true);
            selfBattleMap.gameObject.SetActive(false);
            mapRoot.DOKill(false);
            mapRoot.DOAnchorPos(new Vector2(-enemyXOff, 0), 0.3f).OnComplete(() =>
            {
                shareGround.SetParent(enemyBattleMap.groundRoot);
            }).UseCustomTimeScale();
            enemyBattleMap.Scroll(0, -20);
        }

        public void UI_PreBtnClick()
        {
            _isShowSelf = true;
            GoToSelfMap();
            preBtt.SetActive(false);
            nextBtt.SetActive(true);
            RefreshCampTip();
        }

        public void UI_NextBtnClick()
        {
            _isShowSelf = false;
            GoToEnemyMap();
            preBtt.SetActive(true);
            nextBtt.SetActive(false);
            RefreshCampTip();
        }

        /// <summary>
        /// Sums limitNum over the friendly strongholds, for example 3, 3 and 2 give 8; it returns 0
        /// when the data is absent and serves as the maximum for both camp bars.
        /// </summary>
        int GetTotalStarCount()
        {
            if (S7Data.Data.friendBPData == null || S7Data.Data.friendBPData.strongholdData == null)
                return 0;
            int num = 0;
            for (int i = 0; i < S7Data.Data.friendBPData.strongholdData.Count; i++)
            {
                var bpData = S7Data.Data.friendBPData.strongholdData[i];
                num += bpData.limitNum;
            }
            return num;
        }


        public override void Show()
        {
            base.Show();
            S7FogAndLight.instance.PlayAni("friend", 0);
            bttsPanel.Show();
            _isShowSelf = true;
            _nowBattleId = S7Data.Data.battleInfo.id;
            _lastCheckResultTime = Time.realtimeSinceStartup;
            RefreshCampTip();
            mapRoot.anchoredPosition = Vector2.zero;
            selfBattleMap.gameObject.SetActive(true);
            enemyBattleMap.gameObject.SetActive(false);
            shareGround.SetParent(selfBattleMap.groundRoot.transform);
            var localPos = shareGround.localPosition;
            localPos.x = 0;
            shareGround.localPosition = localPos;
            preBtt.SetActive(false);
            nextBtt.SetActive(true);
            S7GangCanvas.instance.ShowRoot(false);

            // End time = creation + ready interval + battle interval; for example ready 3600 s and
            // battle 7200 s end the battle three hours after creation.
            var createTime = Season2.DateUtil.ParseTimeStamp(S7Data.Data.battleInfo.createTime);
            createTime = DateUtil.GetRealTimeFromGreen(createTime);
            var readyInterval = S7Data.Data.GetReadyInterval();
            var battleInterval = S7Data.Data.GetBatteInterval();
            var battleStart = createTime.AddSeconds(readyInterval);
            var battleOver = battleStart.AddSeconds(battleInterval);
            var rDateNow = Game_SaveLoad.rDateNow;
            var timeSpan = battleOver - rDateNow;
            // Converts the remaining span into a real-time deadline: at realtime 100 with 1800 s
            // left, _overTime is 1900, and a negative span means the battle is already over.
            _overTime = (float)(Time.realtimeSinceStartup + timeSpan.TotalSeconds);
            RefreshTime();
            // RefreshBattleMap ends with the enemy map shown and _isShowSelf false, so after Show
            // the enemy side is the one visible.
            RefreshBattleMap();
            // Polling stays blocked until the guide calls back.
            _hasShowResult = true;
            guide.GuidEnter(() =>
            {
                _hasShowResult = false;
            });
        }

        public override void Hide()
        {
            base.Hide();
            S7GangCanvas.instance.ShowInfoPanel();
        }

        public void RefreshCampBars()
        {
            int totalStarCount = GetTotalStarCount();
            string enemyName;
            // The enemy is whichever side of the battle is not the player's gang.
            if (S7Data.Data.battleInfo.oneGangId == S7Data.Data.gangInfo.gangId)
            {
                enemyName = S7Data.Data.battleInfo.twoGangName;
            }
            else
            {
                enemyName = S7Data.Data.battleInfo.oneGangName;
            }
            selfCampBar.Show(S7Data.Data.gangInfo.gangName, S7Data.Data.GetFriendTotalWinStar(), totalStarCount);
            enemyCampBar.Show(enemyName, S7Data.Data.GetEnemyTotalWinStar(), totalStarCount);
        }

        /// <summary>
        /// Places the maps directly, with no tween.
        /// </summary>
        private void RefreshBattleMap(bool scroll = true)
        {
            loadingRoot.SetActive(false);
            hasDataRoot.SetActive(true);
            selfBattleMap.Show(true);
            selfBattleMap.onBpClickEvent = OnFriendBpClick;
            enemyBattleMap.Show(false);
            enemyBattleMap.onBpClickEvent = OnEnemyBpClick;
            _isShowSelf = false;
            S7FogAndLight.instance.PlayAni("enemy", 0);
            shareGround.SetParent(mapRoot.parent);
            enemyBattleMap.gameObject.SetActive(true);
            mapRoot.anchoredPosition = new Vector2(-enemyXOff, 0);
            selfBattleMap.gameObject.SetActive(false);
            shareGround.SetParent(enemyBattleMap.groundRoot);
            preBtt.SetActive(true);
            nextBtt.SetActive(false);
            RefreshCampTip();
            RefreshCampBars();
            // Scrolling only runs while the enemy map is active in the hierarchy.
            if (scroll && enemyBattleMap.gameObject.activeInHierarchy)
            {
                enemyBattleMap.Scroll(0, -20);
            }
        }

        private void OnFriendBpClick(S7UIBattlePoint bp)
        {
            ShowPointConfig(bp.pointIndex, true);
        }
        public void ShowPointConfig(int pointIndex, bool friend)
        {
            if (friend)
            {
                // Switches to the friendly map first so the point is on screen.
                if (!_isShowSelf)
                {
                    UI_PreBtnClick();
                }
                var point = selfBattleMap.points[pointIndex];
                nextBtt.SetActive(false);
                bttsPanel.gameObject.SetActive(false);
                selfBattleMap.ScrollTo(point);
                // Moves the map so the point lands at selectPOffX: a point at local x 300 with
                // selectPOffX 500 shifts the map to 200.
                var pX = point.transform.localPosition.x;
                var off = selectPOffX - pX;
                selfBattleMap.transform.DOKill(false);
                selfBattleMap.transform.DOLocalMoveX(off, 0.3f).UseCustomTimeScale();
                // The config canvas reports closing and switching points through the two
                // callbacks.
                S7FriendReadyDayConfigCanvas.instance.Show(pointIndex, OnFriendConfigHide, OnFriendChangePoint);
            }
            else
            {
                if (_isShowSelf)
                {
                    UI_NextBtnClick();
                }
                var point = enemyBattleMap.points[pointIndex];
                preBtt.SetActive(false);
                bttsPanel.gameObject.SetActive(false);
                enemyBattleMap.ScrollTo(point);
                var pX = point.transform.localPosition.x;
                // The enemy map rests at local x enemyXOff, so that offset is added: point x 300
                // gives 500 - 300 + 2000 = 2200.
                var off = selectPOffX - pX + enemyXOff;
                enemyBattleMap.transform.DOKill(false);
                enemyBattleMap.transform.DOLocalMoveX(off, 0.3f).UseCustomTimeScale();
                S7EnemyBattleDayConfigCanvas.instance.Show(point.pointIndex, OnEnemyConfigHide, OnEnemyChangePoint);
            }

        }
        /// <summary>
        /// Keeps the newly chosen point aligned when the config canvas moves to another point.
        /// </summary>
        private void OnFriendChangePoint(int pointIndex)
        {
            var point = selfBattleMap.points[pointIndex];
            selfBattleMap.ScrollTo(point);
            var pX = point.transform.localPosition.x;
            var off = selectPOffX - pX;
            selfBattleMap.transform.DOKill(false);
            selfBattleMap.transform.DOLocalMoveX(off, 0.3f).UseCustomTimeScale();
        }
        /// <summary>
        /// Restores the buttons and slides the friendly map back to its rest x of 0.
        /// </summary>
        private void OnFriendConfigHide()
        {
            nextBtt.SetActive(true);
            bttsPanel.gameObject.SetActive(true);
            S7FogAndLight.instance.PlayAni("friend", 0);
            selfBattleMap.StopScroll();
            selfBattleMap.transform.DOKill(false);
            selfBattleMap.transform.DOLocalMoveX(0f, 0.3f).UseCustomTimeScale();
            selfBattleMap.RefreshBPShows();
        }
        private void OnEnemyBpClick(S7UIBattlePoint bp)
        {
            ShowPointConfig(bp.pointIndex, false);
        }
        private void OnEnemyChangePoint(int pointIndex)
        {
            var point = enemyBattleMap.points[pointIndex];
            enemyBattleMap.ScrollTo(point);
            var pX = point.transform.localPosition.x;
            var off = selectPOffX - pX + enemyXOff;
            enemyBattleMap.transform.DOKill(false);
            enemyBattleMap.transform.DOLocalMoveX(off, 0.3f).UseCustomTimeScale();
        }
        private void OnEnemyConfigHide()
        {
            preBtt.SetActive(true);
            bttsPanel.gameObject.SetActive(true);
            S7FogAndLight.instance.PlayAni("enemy", 0);
            enemyBattleMap.StopScroll();
            enemyBattleMap.transform.DOKill(false);
            // Returns the enemy map to its rest position at enemyXOff.
            enemyBattleMap.transform.DOLocalMoveX(enemyXOff, 0.3f).UseCustomTimeScale();
            enemyBattleMap.RefreshBPShows();
        }

        void RefreshTime()
        {
            var timeSpan = _overTime - Time.realtimeSinceStartup;
            // Clamped so the countdown never shows a negative time.
            timeSpan = Mathf.Max(0, timeSpan);
            string result = DateUtil.ToHMSShowStr(timeSpan);
            timeTxt.text = string.Format(_timeLocalStr, result);
        }

        private void Update()
        {
            // Once the deadline has passed the countdown stops refreshing and only polling runs.
            if (_overTime < Time.realtimeSinceStartup)
            {
                if (!_hasShowResult && _lastCheckResultTime + 5 < Time.realtimeSinceStartup)
                {
                    _lastCheckResultTime = Time.realtimeSinceStartup;
                    // A locally changed battle id triggers a reload without asking the server.
                    if (S7Data.Data.battleInfo.id != _nowBattleId)
                    {
                        Reload();
                        return;
                    }
                    if (S7Data.Data.battleInfo.battleStatus == 2)
                    {
                        Reload();
                        return;
                    }
                    // Asks the server for fresh battle info and reloads only if the reply succeeds
                    // with status 2.
                    S7Dao.ReloadBattleInfo(code =>
                    {
                        // this != null skips the reply if the canvas was destroyed while the
                        // request was pending.
                        if (code == 0 && this != null)
                        {
                            if (S7Data.Data.battleInfo.battleStatus == 2)
                            {
                                Reload();
                            }
                        }
                    });
                }
                return;
            }
            RefreshTime();
        }

        void Reload()
        {
            // Blocks further polling while the screen is torn down.
            _hasShowResult = true;
            S7BDSetCanvas.DestroyIfNotNull();
            S7FloatChatCanvas.DestroyIfNotNull();
            S7RankCanvas.DestroyIfNotNull();
            S7FloatMemberInfoCanvas.DestroyIfNotNull();
            // base.Hide is used so the override's S7GangCanvas.ShowInfoPanel call is skipped.
            base.Hide();
            S7Data.Data.lastLoadInfoTime = -1;
            S7Canvas.instance.ShowBattlePanel();
        }
    }
}
