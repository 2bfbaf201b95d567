/*
 * Shows the time left on the season map. On enable, Refresh turns the map's expiry date into a
 * deadline on Unity's realtime clock and marks the display active. Update then rewrites the text
 * each frame from that deadline. When time runs out, the display goes inactive, shows the
 * not-started text and pops a message box that returns to Season4Canvas.
 */
using DataNet;
using JalmeDex;
using Sirenix.OdinInspector;
using System;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

namespace Season4
{
    public class S4MapLeftTime : MonoBehaviour
    {
        public Text leftTimeTxt;
        /// <summary>
        /// Deadline in Time.realtimeSinceStartup seconds, so the countdown needs no further date
        /// reads after Refresh.
        /// </summary>
        private double _overTime;
        private bool _active;

        private StringBuilder _sb = new StringBuilder();

        void OnEnable()
        {
            Refresh();
        }

        private void RefreshShow()
        {
            string start = CommonCode.Ex.local("s4_leftTime_label");

            // Example: 93784 seconds left splits into 1 day, 2 hours, 3 minutes and 4 seconds, and
            // only the two largest units are shown, here day and hour.
            double ss = _overTime - Time.realtimeSinceStartup;
            if (ss > 0)
            {
                int day = (int)(ss / 86400d);
                ss -= day * 86400;
                int hour = (int)(ss / 3600d);
                ss -= hour * 3600;
                int min = (int)(ss / 60d);
                ss -= min * 60;
                int second = (int)ss;
                _sb.Clear();
                if (day > 0)
                {
                    _sb.Append(day);
                    _sb.Append(CommonCode.Ex.local("s4_day"));
                    _sb.Append(hour);
                    _sb.Append(CommonCode.Ex.local("s4_hour"));
                }
                else if (hour > 0)
                {
                    _sb.Append(hour);
                    _sb.Append(CommonCode.Ex.local("s4_hour"));
                    _sb.Append(min);
                    _sb.Append(CommonCode.Ex.local("s4_minute"));
                }
                else if (min > 0)
                {
                    _sb.Append(min);
                    _sb.Append(CommonCode.Ex.local("s4_minute"));
                    _sb.Append(second);
                    _sb.Append(CommonCode.Ex.local("s4_second"));
                }
                else
                {
                    _sb.Append(second);
                    _sb.Append(CommonCode.Ex.local("s4_second"));
                }
                leftTimeTxt.text = start + _sb.ToString();
            }
            else
            {
                // Cleared before the popup so Update stops calling RefreshShow and the message box
                // opens only once.
                _active = false;
                leftTimeTxt.text = start + CommonCode.Ex.local("s4_leftTime_noStart");
                Game_ExFunc.popMsgBox("hint", CommonCode.Ex.local("s4_mapOver"), "ok", true, () =>
                {
                    Season4Canvas.instance.Show();
                });
            }
        }

        private void Refresh()
        {
            // Starts inactive; only a club, the right map and an expiry later than now start the
            // countdown, and every other case shows the not-started text.
            _active = false;
            string start = CommonCode.Ex.local("s4_leftTime_label");
            if (Season4Data.Data.HasClub())
            {
                if (Season4Data.Data.IsRightMap())
                {
                    // The remaining span is added to the current realtime; for example, 2 hours
                    // left gives a deadline 7200 seconds after the current
                    // Time.realtimeSinceStartup.
                    DateTime et = Season2.DateUtil.ParseDateTimeOrZero(Season4Data.Data.global.mapData.expiredTime);
                    DateTime now = Game_SaveLoad.rDateNow;
                    if(et.Ticks > now.Ticks)
                    {
                        _active = true;
                        TimeSpan ts = et - now;
                        _overTime = Time.realtimeSinceStartup + ts.TotalSeconds;
                        RefreshShow();
                    }
                    else
                    {
                        leftTimeTxt.text = start + CommonCode.Ex.local("s4_leftTime_noStart");
                    }
                }
                else
                {
                    leftTimeTxt.text = start + CommonCode.Ex.local("s4_leftTime_noStart");
                }
            }
            else
            {
                leftTimeTxt.text = start + CommonCode.Ex.local("s4_leftTime_noStart");
            }
        }

        void Update()
        {
            if (_active)
            {
                RefreshShow();
            }
        }
    }
}
