/*
 * Base class for timed activities. It holds the on/off switch, the activity code and the start and
 * end strings copied from config, and it routes all saved state through Game_SaveLoad under the
 * _saveKey that each subclass sets in its constructor. Subclasses check whether the activity is
 * running through rIsStartingActivity; when the time is inside the window, that check also calls
 * CheckActivityCode, so a raised _code wipes the saved data for that key. CheckActivityRefresh
 * gives subclasses a periodic reset anchored to _startTime, and GetHash turns stored JSON strings
 * into Hashtables for per-id counters.
 */
using System;
using System.Collections;
using CommonCode;

/*
 * 活动类
 * 包含作为活动需要的信息
 */
namespace JalmeDex {
    [Serializable]
    public class Game_Activity {
        #region 外部变量
        public bool _activitySwitch = false;
        #endregion

        #region 变量
        /// <summary>
        /// Empty here. Every Game_SaveLoad read, write and clear in this class is scoped by this
        /// key, so a subclass must assign it before any of them run.
        /// </summary>
        protected string _saveKey = "";             //获取活动数据用的key
        [UnityEngine.HideInInspector] public string _keyCode = "code"; //防止策划改活动时导致还没来得及领取的奖励丢失，所以加code验证一个活动有没有过期
        [UnityEngine.HideInInspector] public string _keyLastTime = "lastTime"; //上一次刷新时间

        public int _code = 1;                       //活动code
        public string _startTime = "";              //开始时间 yyyy.MM.dd HH:mm:ss
        public string _endTime = "";                //结束时间
        #endregion

        public Game_Activity() { }


        /*
         * 加载活动基础配置
         * cfg  : 配置项
         */
        public void LoadBaseCfg(Game_Activity cfg) {
            // Copies only the switch, the code and the time window; _saveKey and subclass fields
            // keep their current values.
            _activitySwitch = cfg._activitySwitch;

            _code = cfg._code;
            _startTime = cfg._startTime;
            _endTime = cfg._endTime;
        }

        #region 读
        /*
         * 活动是否在进行中
         */
        public bool rIsStartingActivity {
            get {
                // A disabled activity returns false here, before any time string is parsed.
                if (!_activitySwitch) {
                    return _activitySwitch;
                }

                // When Ex.isNull holds for either time, the activity counts as running, and this
                // path does not reach CheckActivityCode.
                if (CommonCode.Ex.isNull(_startTime) || CommonCode.Ex.isNull(_endTime)) {
                    return true;
                }

                var startTime = DateTime.Parse(_startTime);
                var endTime   = DateTime.Parse(_endTime);
                // Server time is stored as ticks, so it is rebuilt into a DateTime and compared
                // against a window that is inclusive at both ends.
                var time      = new DateTime(Game_SaveLoad.rTimeOnServer);
                var isStart   = startTime <= time && time <= endTime;

                // The saved code is checked only inside the window, so stale data is cleared the
                // first time the activity is seen running.
                if (isStart) {
                    CheckActivityCode();
                }

                return isStart;
            }
        }

        public bool rIsShowActivity {
            get {
                if (!_activitySwitch) {
                    return _activitySwitch;
                }

                // As in rIsStartingActivity an empty _endTime counts as always shown; showing
                // also covers the time before the start.
                if (CommonCode.Ex.isNull(_endTime)) {
                    return true;
                }

                var endTime     = DateTime.Parse(_endTime);
                var time        = new DateTime(Game_SaveLoad.rTimeOnServer);
                // The end is exclusive here, unlike the inclusive end in rIsStartingActivity.
                var isShow      = time < endTime;
                return isShow;
            }
        }

        /// <summary>
        /// The activity code saved under _saveKey and _keyCode; CheckActivityCode compares it with
        /// _code.
        /// </summary>
        public int rwActivitiesCode {
            get => Game_SaveLoad.GetActivitiesCode(_saveKey, _keyCode);
            set => Game_SaveLoad.SetActivitiesCode(_saveKey, _keyCode, value);
        }

        /*
         * 获取上一次的活动刷新时间 
         */
        public Int64 GetActivityLastTime(string lastTimeKey) {
            return Game_SaveLoad.GetActivityLastTime(_saveKey, lastTimeKey);
        }

        /*
         * 收集上次刷新接取的时间
         */
        public void SetActivityLastTime(string lastTimeKey, Int64 time) {
            Game_SaveLoad.SetActivityLastTime(_saveKey, lastTimeKey, time);
        }
        #endregion

        #region 写
        public virtual void CheckRefreshData() {
        }

        /*
         * 清楚活动所有数据
         */
        public virtual void ClearAllActivityData() {
            Game_SaveLoad.ClearAllActivityData(_saveKey);
        }

        /*
         * 检查刷新时间
         * lastTime     : 上一次刷新时间
         * refreshDay   : 几天刷新
         * funcClear    : 自行处理数据方法
         */
        public virtual void CheckActivityRefresh(string lastTimeKey, int refreshDay, Action funcClear) {
            // A zero or negative period turns refreshing off, so funcClear is never called.
            if (refreshDay <= 0) {
                return;
            }

            // All three values are day counts since DateTime.MinValue, so only whole-day
            // differences matter. _startTime must hold a parseable date.
            var curTime            = TimeSpan.FromTicks(Game_SaveLoad.rTimeOnServer);
            var lastRefresh        = TimeSpan.FromTicks(GetActivityLastTime(lastTimeKey));
            var zeroTime           = TimeSpan.FromTicks(DateTime.Parse(_startTime).Ticks);

            // A last refresh on or before the start day always triggers funcClear.
            if (zeroTime.Days >= lastRefresh.Days) {
                funcClear?.Invoke();
                return;
            }

            // Rounds up to the next period boundary after the last refresh. Example: start day
            // 100, refreshDay 7, last refresh day 103 gives (3/7+1)*7 = 7, so funcClear runs once
            // the current day reaches 107.
            var day                = (((lastRefresh.Days - zeroTime.Days) / refreshDay) + 1) * refreshDay;
            if ((zeroTime.Days + day) <= curTime.Days) {
                funcClear?.Invoke();
                return;
            }
        }

        /*
         * 检测活动code
         * 活动code有了直接清理
         */
        public virtual void CheckActivityCode() {
            // Only a saved code lower than _code triggers the wipe; an equal or higher saved code
            // keeps the data.
            if (rwActivitiesCode < _code) {
                // ClearAllActivityData is virtual, so any clean-up a subclass adds also runs here.
                ClearAllActivityData();
                rwActivitiesCode = _code;
            }
        }

        public Hashtable GetHash(string rawPack) {
            Hashtable hash = null;
            // Empty or unparseable input yields a new 128-capacity Hashtable passed through
            // Ex.sync, so callers can always index into the result and write to it.
            if (CommonCode.Ex.isNull(rawPack)) {
                hash = CommonCode.Ex.sync(new Hashtable(128));
            }
            else {
                hash = CommonCode.JsonRW.loadStr<Hashtable>(rawPack, false);
                if (hash == null) {
                    hash = CommonCode.Ex.sync(new Hashtable(128));
                }
            }
            return hash;
        }
        #endregion

        #region 文库处理
        /*
        * 获取活动显示时间 2月2日至2月6日
        */
        public string GetStrActivityTime() {
            if (CommonCode.Ex.isNotNull(_startTime) && CommonCode.Ex.isNotNull(_endTime)) {


                var stamp = DateTime.Parse(_startTime);
                // Shows only month and day, joined by a dot, with no year or time of day.
                string startTime = stamp.Month.ToString() + "." + stamp.Day.ToString();
                stamp = DateTime.Parse(_endTime);
                // The displayed end is the day before _endTime.
                stamp = stamp.AddDays(-1);
                string endTime = stamp.Month.ToString() + "." + stamp.Day.ToString();

                // The two strings fill the placeholders of the text Ex.local returns for this key.
                string strTime = string.Format(CommonCode.Ex.local("ui_newYearTime"), startTime, endTime);
                return strTime;
            }
            // If either time is missing, the result is an empty string.
            return "";
        }
        #endregion
    }
}
