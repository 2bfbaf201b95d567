/*
 * Turns a past moment into a localized relative label (just now, minutes, hours or days ago),
 * measured against the game's current time. The long and string overloads convert their input to
 * DateTime and delegate to the third overload.
 */
using System;

namespace Season7 {
    public class S7DateUtil
    {

        public static string GetTimeDes(long serverTimeStamp)
        {
            return GetTimeDes(Season2.DateUtil.ParseTimeStamp(serverTimeStamp));
        }

        public static string GetTimeDes(string timeStr)
        {
            return GetTimeDes(Season2.DateUtil.ParseDateTimeOrNow(timeStr));
        }

        /// <summary>
        /// Picks a bucket from the elapsed span and truncates to whole units: 45 s gives the
        /// just-now text, 90 min gives 1 hour, and 30 h gives 1 day. A time in the future gives a
        /// negative span, which also falls into the just-now bucket.
        /// </summary>
        public static string GetTimeDes(DateTime time)
        {
            string logTimeStr;
            TimeSpan span = JalmeDex.Game_SaveLoad.rDateNow - time;
            if (span.TotalSeconds < 60)
            {
                logTimeStr = CommonCode.Ex.local("s7_logTime_just");
            }
            else if (span.TotalMinutes < 60)
            {
                logTimeStr = string.Format(CommonCode.Ex.local("s7_logTime_minute"),(int)span.TotalMinutes);
            }
            else if (span.TotalHours < 24)
            {
                logTimeStr = string.Format(CommonCode.Ex.local("s7_logTime_hour"),(int)span.TotalHours);
            }
            else
            {
                logTimeStr = string.Format(CommonCode.Ex.local("s7_logTime_day"),(int)span.TotalDays);
            }

            return logTimeStr;
        }

    }
}
