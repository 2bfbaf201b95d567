/*
 * Preparation-day screen showing the friendly battle map with a countdown to the end of
 * preparation. Show redraws from cached stronghold data and asks S7Dao to reload it, redrawing
 * again on success. Clicking a stronghold rotates and slides the map to it and opens the config
 * canvas, whose callbacks move the map when the point changes and restore it on close. The
 * countdown becomes a realtime deadline in each Refresh, and Update only formats the time left.
 */
using CommonCode;
using DG.Tweening;
using DataNet;
using Season2;
using JalmeDex;
using UnityEngine;
using UnityEngine.UI;
using Ex = JalmeDex.Ex;

namespace Season7
{
    [Path("Canvas_S7/S7ReadyDayCanvas", true, true)]
    public class S7ReadyDayCanvas : AS7ComCanvas<S7ReadyDayCanvas>
    {
        public Text timeTxt;

        public GameObject hasDataRoot;
        public GameObject loadingRoot;

        public S7UIBattleMap battleMap;
        public S7BattleDayBttsPanel bttsPanel;
        public S7ReadyDayGuide guide;

        [Tooltip("选中据点时，地图偏移量")]
        public float selectPOffX = 500;

        private string _timeLocalStr = "";
        private float _overTime;
        private void OnEnable()
        {
            // Format string with one placeholder for the time left, read each time the canvas is
            // enabled.
            _timeLocalStr = Ex.local("s7_battleReadyTime");
        }

        public override void Show()
        {
            // True only when the canvas was inactive before this call, so the opening scroll plays
            // on a fresh open and not when Show is called while visible.
            bool hasScroll = !gameObject.activeInHierarchy;
            base.Show();
            S7FogAndLight.instance.PlayAni("friend", 0.2f);
            bttsPanel.Show();
            AComCanvas<S7GangCanvas>.instance.ShowRoot(false);
            RefreshBattlePointDatas();
            Refresh(hasScroll);
            guide.GuidEnter();
        }

        public override void Hide()
        {
            base.Hide();
            AComCanvas<S7GangCanvas>.instance.ShowInfoPanel();
        }

        void Refresh(bool hasScroll = true)
        {
            if (this == null)
            {
                return;
            }
            // Without valid stronghold data the loading view is shown and the map is left as it
            // was.
            if (S7Data.Data.IsValidFiendBPtData())
            {
                loadingRoot.SetActive(false);
                hasDataRoot.SetActive(true);
                battleMap.Show(true);
                battleMap.onBpClickEvent = OnBpClick;
            }
            else
            {
                loadingRoot.SetActive(true);
                hasDataRoot.SetActive(false);
            }

            // Deadline is the battle creation time plus the ready interval. If that lies 1800
            // seconds after the current game date and realtimeSinceStartup is 50, _overTime
            // becomes 1850, so Update needs no date math.
            var time = DateUtil.ParseTimeStamp(S7Data.Data.battleInfo.createTime);
            time = DateUtil.GetRealTimeFromGreen(time);
            var readyInterval = S7Data.Data.GetReadyInterval();
            var endTime = time.AddSeconds(readyInterval);
            var nowTime = Game_SaveLoad.rDateNow;
            var overTimeSpan = endTime - nowTime;
            this._overTime = (float)(Time.realtimeSinceStartup + overTimeSpan.TotalSeconds);
            RefreshTime();
            if (hasScroll && battleMap.gameObject.activeInHierarchy)
            {
                Debug.Log("准备日调用滚动:" + Time.frameCount);
                // Opening animation: turns the map from 0 to -20 degrees.
                battleMap.Scroll(0, -20);
            }
        }

        

        void OnBpClick(S7UIBattlePoint bp)
        {
            ShowPointConfig(bp.pointIndex);
        }

        /// <summary>
        /// Hides the bottom buttons, turns the map so the point faces front and slides it so the
        /// point's local x lands on selectPOffX; with selectPOffX 500 and a point at x 200 the map
        /// moves to x 300. DOKill stops a running slide first so two tweens don't compete.
        /// </summary>
        public void ShowPointConfig(int pointIndex)
        {
            var bp = battleMap.points[pointIndex];
            bttsPanel.gameObject.SetActive(false);
            battleMap.ScrollTo(bp);
            float x = bp.transform.localPosition.x;
            var offx = selectPOffX - x;
            battleMap.transform.DOKill();
            battleMap.transform.DOLocalMoveX(offx, 0.3f).UseCustomTimeScale();
            // The last callback redraws every point after the config changes.
            AComCanvas<S7FriendReadyDayConfigCanvas>.instance.Show(bp.pointIndex, OnConfigHide, OnChangePoint, () =>
            {
                foreach (var point in battleMap.points)
                {
                    point.Refresh();
                }
            });
        }

        /// <summary>
        /// Same turn and slide as ShowPointConfig, used when the config canvas switches to another
        /// point.
        /// </summary>
        void OnChangePoint(int pointIndex)
        {
            var bp = battleMap.points[pointIndex];
            battleMap.ScrollTo(bp);
            float x = bp.transform.localPosition.x;
            var offx = selectPOffX - x;
            battleMap.transform.DOKill();
            battleMap.transform.DOLocalMoveX(offx, 0.3f).UseCustomTimeScale();
        }

        /// <summary>
        /// Undoes ShowPointConfig: buttons back, map slid back to x 0 and point visuals refreshed,
        /// which rebuilds them if the stronghold count changed.
        /// </summary>
        void OnConfigHide()
        {
            bttsPanel.gameObject.SetActive(true);
            S7FogAndLight.instance.PlayAni("friend", 0);
            battleMap.StopScroll();
            battleMap.transform.DOKill();
            battleMap.transform.DOLocalMoveX(0, 0.3f).UseCustomTimeScale();
            battleMap.RefreshBPShows();
        }

        void RefreshBattlePointDatas()
        {
            S7Dao.ReloadFriendBattlePointDatas((code) => {
                if (code == 0)
                {
                    // false so the reload does not replay the opening scroll.
                    Refresh(false);
                }
                else
                {
                    Ex.showTip(Ex.local("s7_optFailed"));
                }
            });
        }

        void RefreshTime()
        {
            // Clamped so a passed deadline shows zero rather than a negative time.
            var deltaTime = _overTime - Time.realtimeSinceStartup;
            if (deltaTime < 0)
            {
                deltaTime = 0;
            }
            string timeStr = DateUtil.ToHMSShowStr(deltaTime);
            timeTxt.text = string.Format(_timeLocalStr, timeStr);
        }

        // Update is called once per frame
        void Update()
        {
            // Stops updating once the deadline has passed.
            if (this._overTime < Time.realtimeSinceStartup)
            {
                return;
            }
            RefreshTime();
        }
    }
}
