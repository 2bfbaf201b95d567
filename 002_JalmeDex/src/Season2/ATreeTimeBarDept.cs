/*
 * Runs a department's periodic timed effect on the tree UI. Refresh decides whether the time bar
 * is shown; when it is, CalEffect asks DateUtil how many whole intervals have passed since the
 * saved lastCalTime, applies that many through the subclass's ApplyEffect and stores the new calc
 * time. Update counts down to _nextCalTime, redraws the label once per changed second, and calls
 * Refresh when the countdown passes. Clicking the bar opens the speed-up dialog; paying gems there
 * runs ImmediatelyRefresh, which grants one effect at once. Subclasses supply the interval, the
 * effect and the tip.
 */
using UnityEngine;

namespace Season2 {
    public abstract class ATreeTimeBarDept : UITreeDept {

        /// <summary>
        /// Active only while the department has members, a nonzero exp level and HasTimeBar is
        /// true; its active state gates Update and decides whether lastCalTime is kept or cleared.
        /// </summary>
        public UIDeptTimeBar timeBar;              
        
        /// <summary>
        /// Deadline for the next interval in Time.realtimeSinceStartup seconds; Update refreshes
        /// once realtime passes it and shows the remaining gap as the countdown.
        /// </summary>
        protected float _nextCalTime;
        protected abstract void ShowTimeSpeedUpTip();
        protected abstract float GetTimeInterval();
        protected abstract void ApplyEffect(int count);

        protected override void Start() {
            base.Start();
            // Wired after base setup so a click opens the speed-up dialog for this node.
            timeBar.onTimeClickEvent = OnTimeBttClick;
        }

        protected virtual bool HasTimeBar() {
            return true;
        }

        protected virtual void OnTimeBttClick() {
            var dept = Season2Data.Data.groups[groupIndex].depts[deptIndex];
            int lv = (int)deptDesign.CalExpLv(dept);
            // Passes the seconds left until the next tick and the department's exp level, with
            // OnTimeAccelerate as the callback that receives the chosen gem cost.
            TimeSpeedCanvas.instance.Show(_nextCalTime - Time.realtimeSinceStartup, lv, OnTimeAccelerate);
        }

        protected virtual void OnTimeAccelerate(int cost) {
            // A cost of zero or less does nothing. Gems are checked before anything changes, so 30
            // gems against cost 50 only shows the tip, while 80 gems leaves 30 and triggers one
            // immediate effect.
            if (cost > 0) {
                int nowGem = JalmeDex.Game_SaveLoad.rwGem;
                if (nowGem < cost) {
                    JalmeDex.Ex.showTip(JalmeDex.Ex.local("s2_lackGem"));
                    return;
                }
                JalmeDex.Game_SaveLoad.rwGem = nowGem - cost;

                ImmediatelyRefresh();
                ShowTimeSpeedUpTip();

                JalmeDex.Game_ExFunc.sendGaSourceEvt(GA_source.gems, (FENNERA.GAResourceFlowType)2, cost, GA_itemType.Season, "TimeAcc");
            }
        }

        protected override void OnSetNewGroupAndDeptIndex() {
            base.OnSetNewGroupAndDeptIndex();
            Refresh();
        }

        protected override void OnInit() {
            base.OnInit();
            Refresh();
        }

        protected override void OnEnable() {
            base.OnEnable();
            // Subscribed only while enabled, and removed in OnDisable, so membership changes for
            // this exact group and dept re-run Refresh.
            DeptDao.onMemberChangeEvent += OnDeptMemberChange;
        }

        protected override void OnDisable() {
            base.OnDisable();
            DeptDao.onMemberChangeEvent -= OnDeptMemberChange;
        }

        void OnDeptMemberChange(int groupIndex, int deptIndex) {
            if (groupIndex == this.groupIndex && deptIndex == this.deptIndex) {
                Refresh();
            }
        }

        protected virtual void DoRefresh() {
        }

        /// <summary>
        /// When the bar ends up hidden, lastCalTime is cleared to null and saved; when shown,
        /// CalEffect catches up the elapsed intervals.
        /// </summary>
        protected void Refresh() {
            var dept = Season2Data.Data.groups[groupIndex].depts[deptIndex];
            if (!HasTimeBar() || dept.members.Count == 0) {
                timeBar.gameObject.SetActive(false);
            } else {
                float calExpLv = SingletonConfig<Season2Config>.instance.GetDeptDesignByName(dept.deptName).CalExpLv(dept);
                if (calExpLv == 0) {
                    timeBar.gameObject.SetActive(false);
                } else {
                    timeBar.gameObject.SetActive(true);
                }
            }

            if (!timeBar.gameObject.activeSelf) {
                DeptDao.SetLastCalTime(groupIndex, deptIndex, null);
                Season2Dao.Save(false);
            } else {
                CalEffect();
            }
        }

        protected virtual void CalEffect() {
            var dept = Season2Data.Data.groups[groupIndex].depts[deptIndex];

            float leftSeconds;
            int count;
            string calTime;
            float interval = GetTimeInterval();
            // DateUtil returns the number of whole intervals elapsed, the seconds left until the
            // next one, and the calc time to store.
            DateUtil.CalTimeInterval(dept.lastCalTime, interval, out calTime, out leftSeconds, out count);

            // For example, leftSeconds 30 at realtime 100 sets the deadline to 130.
            _nextCalTime = Time.realtimeSinceStartup + leftSeconds;
            dept.lastCalTime = calTime;

            // Effects and the pooled particle play only when at least one interval has elapsed;
            // the save after this stores the new lastCalTime either way.
            if (count > 0) {
                ApplyEffect(count);
                AMonoPool<TimeSpeedUpEffectPool, CommonObjEffect>.instance.PlayEffectAtPos(timeBar.transform.position, group.transform);
            }

            Season2Dao.Save(false);

            DoRefresh();

            // Re-checks after the effect and DoRefresh, hiding the bar if HasTimeBar turned false
            // or the department lost its members.
            if (!HasTimeBar() || dept.members.Count == 0) {
                timeBar.gameObject.SetActive(false);
            }
        }

        //加速功能
        void ImmediatelyRefresh() {
            // Same visibility check as Refresh, but using only member count and exp level.
            var dept = Season2Data.Data.groups[groupIndex].depts[deptIndex];
            if (dept.members.Count == 0) {
                timeBar.gameObject.SetActive(false);
            } else {
                float calExpLv = SingletonConfig<Season2Config>.instance.GetDeptDesignByName(dept.deptName).CalExpLv(dept);
                if (calExpLv == 0) {
                    timeBar.gameObject.SetActive(false);
                } else {
                    timeBar.gameObject.SetActive(true);
                }
            }

            if (!timeBar.gameObject.activeSelf) {
                DeptDao.SetLastCalTime(groupIndex, deptIndex, null);
                Season2Dao.Save(false);
            } else {
                // Grants exactly one effect and restarts a full interval from now, so any partial
                // progress toward the next tick is dropped.
                var now = Season2Util.GetNowTime();
                float interval = GetTimeInterval();

                int count = 1;

                _nextCalTime = Time.realtimeSinceStartup + interval;

                string calTime = DateUtil.FormateDateTime(now);
                dept.lastCalTime = calTime;

                Season2Dao.Save(false);
                ApplyEffect(count);

                AMonoPool<TimeSpeedUpEffectPool, CommonObjEffect>.instance.PlayEffectAtPos(timeBar.transform.position, group.transform);
                DoRefresh();
            }
        }


        /// <summary>
        /// Last whole-second value drawn; starting at -1 makes the first Update always draw the
        /// label.
        /// </summary>
        private int _nowLeftSeconds = -1;
        protected override void Update() {
            base.Update();
            if (!timeBar.gameObject.activeSelf) {
                return;
            }

            if (_nextCalTime < Time.realtimeSinceStartup) {
                // Refresh runs CalEffect, which moves _nextCalTime forward, so this fires about
                // once per interval.
                Refresh();
            }

            // Truncated toward zero and clamped at 0, so 59.7 s shows as 59 and a passed deadline
            // shows 0; the label is redrawn only when this number changes.
            int nowLeftSeconds = (int)(_nextCalTime - Time.realtimeSinceStartup);
            if (_nowLeftSeconds != nowLeftSeconds) {
                _nowLeftSeconds = nowLeftSeconds;
                _nowLeftSeconds = _nowLeftSeconds < 0 ? 0 : _nowLeftSeconds;
                string timeStr = DateUtil.ToMSShowStr(_nowLeftSeconds);
                timeBar.ShowTimeStr(timeStr);
            }
        }
    }
}
