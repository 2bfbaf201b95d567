/*
 * Time helpers that shift values between local time, a GMT-style time and an offset clock. They
 * also format seconds as clock strings, convert millisecond timestamps against 1970-01-01, parse
 * strings leniently and do interval catch-up math. Parsing tries DateTime.Parse first and then the
 * fixed yyyy-MM-dd HH:mm:ss pattern, the same pattern FormateDateTime writes. CalTimeInterval
 * combines Season2Util.GetNowTime, TryParseDateTime and FormateDateTime to count how many whole
 * intervals have passed since a stored time.
 */
using System;

namespace Season2
{
    /// <summary>
    /// 时间处理工具
    /// </summary>
    public class DateUtil
    {
        //时间格式化
        private const string DATE_TIME_FORMATE = "yyyy-MM-dd HH:mm:ss";

        //日期格式化
        private const string DATE_FORMATE = "yyyy-MM-dd";

        /// <summary>
        /// Pads to two digits: 7 becomes "07", while 12 stays "12".
        /// </summary>
        private static string ChangeTimeShowStr(int value)
        {
            if (value > 9)
            {
                return value.ToString();
            }
            else
            {
                return "0" + value.ToString();
            }
        }

        /// <summary>
        /// 将服务器时间转换为实质时间
        /// </summary>
        public static DateTime GetRealTime(DateTime serverTime)
        {
            // Shifts the time by the gap between a fixed 8-hour offset and the machine's current
            // UTC offset. Example: a local offset of +2h gives 8h - 2h = 6h, so 6 hours are
            // subtracted. At a local offset of +8h nothing changes.
            TimeSpan ts = TimeZone.CurrentTimeZone.GetUtcOffset(DateTime.Now);

            long offsetTick = ts.Ticks;

            long nowOffseetTick = 8 * TimeSpan.TicksPerHour - offsetTick;

            serverTime = serverTime.AddTicks(-nowOffseetTick);

            return serverTime;
        }

        /// <summary>
        /// 将格林时间转换为实质时间
        /// </summary>
        public static DateTime GetRealTimeFromGreen(DateTime greenTime)
        {
            // The offset added is the one in effect at DateTime.Now, not the one at greenTime.
            return greenTime.AddTicks(TimeZone.CurrentTimeZone.GetUtcOffset(DateTime.Now).Ticks);
        }

        /// <summary>
        /// 格林时间
        /// </summary>
        public static DateTime ToGreenTime(DateTime nowTime)
        {
            // Inverse of GetRealTimeFromGreen: subtracts the current local UTC offset.
            return nowTime.AddTicks(-TimeZone.CurrentTimeZone.GetUtcOffset(DateTime.Now).Ticks);
        }
         

        /// <summary>
        /// 将秒数转换为 xx:xx
        /// </summary>
        public static string ToMSShowStr(float seconds)
        {
            // The fraction is truncated and minutes are not capped, so 3725.9 seconds gives
            // "62:05".
            int iseconds = (int)seconds;

            var m = iseconds / 60;
            var s = iseconds % 60;

            return ChangeTimeShowStr(m) + ":" + ChangeTimeShowStr(s);
        }

        /// <summary>
        /// 将秒数转换为 xx:xx:xx
        /// </summary>
        public static string ToHMSShowStr(float seconds)
        {
            int iseconds = (int)seconds;
             
            // Example: 3725 seconds gives h=1 with 125 left over, then m=2 and s=5, shown as
            // "01:02:05".
            var h = iseconds / 3600;
            iseconds = iseconds % 3600;

            var m = iseconds / 60;
            var s = iseconds % 60;

            return ChangeTimeShowStr(h) + ":" + ChangeTimeShowStr(m) + ":" + ChangeTimeShowStr(s);
        }

        /// <summary>
        /// 将时间转换为时间戳
        /// </summary>
        public static long GetTimeStamp(DateTime date)
        {
            DateTime startTime = new DateTime(1970, 1, 1, 0, 0, 0, 0);

            // Ticks are 100 ns, so dividing by 10000 gives milliseconds since 1970-01-01. The
            // date's Kind is ignored, so a local time yields a timestamp on the local clock.
            return ((date.Ticks) - startTime.Ticks) / 10000L;
        }

        /// <summary>
        /// 将时间戳解析成时间 
        /// </summary>
        public static DateTime ParseTimeStamp(long timeStamp)
        {
            DateTime startTime = new DateTime(1970, 1, 1, 0, 0, 0, 0);

            // Reverses GetTimeStamp by multiplying milliseconds by 10000 to get ticks again. The
            // result has Unspecified kind.
            return new DateTime(startTime.Ticks + timeStamp * 10000L);
        }

        /// <summary>
        /// 格式化时间
        /// </summary>
        public static string FormateDateTime(DateTime date)
        {
            return date.ToString(DATE_TIME_FORMATE);
        }

        /// <summary>
        /// 格式化日期
        /// </summary>
        public static string FormateDate(DateTime date)
        {
            return date.ToString(DATE_FORMATE);
        }

        /// <summary>
        /// 解析成datetime
        /// </summary>
        public static bool TryParseDateTime(string str, out DateTime dt)
        {
            // dt is preset to now so callers get a value even on failure. The outer catch turns a
            // failure of both parse attempts into a false return.
            dt = DateTime.Now;

            try
            {
                if (!string.IsNullOrEmpty(str))
                {
                    try
                    {
                        // If Parse throws, the exact-pattern attempt covers strings in the
                        // FormateDateTime layout.
                        dt = DateTime.Parse(str);
                    }
                    catch
                    {
                        dt = DateTime.ParseExact(str, DATE_TIME_FORMATE, null);
                    }
                    return true;
                }
            }
            catch
            {
            }

            return false;
        }

        /// <summary>
        /// 解析成datetime
        /// </summary>
        public static DateTime ParseDateTimeOrZero(string str)
        {
            bool result;
            // Reuses the now-fallback parser and replaces its failure value with 1970-01-01, the
            // same epoch that GetTimeStamp uses.
            DateTime dt = ParseDateTimeOrNow(str, out result);
            if (!result)
            {
                dt = new DateTime(1970, 1, 1, 0, 0, 0, 0);
            }

            return dt;
        }

        /// <summary>
        /// 解析成datetime
        /// </summary>
        public static DateTime ParseDateTimeOrNow(string str)
        {
            bool result;
            return ParseDateTimeOrNow(str, out result);
        }
         
        /// <summary>
        /// 解析成datetime
        /// </summary>
        public static DateTime ParseDateTimeOrNow(string str, out bool result)
        {
            // result starts true. It is set false only when the string is null or empty, or when
            // both parse attempts throw; a successful parse returns from inside the try.
            result = true;
            try
            {
                if (!string.IsNullOrEmpty(str))
                {
                    try
                    {
                        return DateTime.Parse(str);
                    }
                    catch
                    {
                        return DateTime.ParseExact(str, DATE_TIME_FORMATE, null);
                    }
                }
            }
            catch
            {
            }

            result = false;
            return DateTime.Now;
        }

        /// <summary>
        /// 判断是否为同一天
        /// </summary>
        public static bool IsSameDay(DateTime day1, DateTime day2)
        {
            return day1.Year == day2.Year && day1.Month == day2.Month && day1.Day == day2.Day;
        }


        /// <summary>
        /// 根据间隔时间计算时间
        /// </summary>
        /// <param name="lastTime">上一次的时间</param>
        /// <param name="interval">间隔</param>
        /// <param name="nearLastTime">靠近当前时间的最近一次</param>
        /// <param name="nextTimeLeft">下一次的剩余時間</param>
        /// <param name="count">间隔次数</param>
        public static void CalTimeInterval(string lastTime, float interval, out string nearLastTime, out float nextTimeLeft, out int count)
        {
            // Outputs are preset so that an unparsable lastTime still returns. In that case the
            // cycle restarts at now, with a full interval left and count 0.
            nearLastTime = lastTime;
            nextTimeLeft = 0f;
            count = 0;

            #region 计算最近一次

            var now = Season2Util.GetNowTime();

            DateTime lastDt;

            if (!DateUtil.TryParseDateTime(lastTime, out lastDt))
            {
                lastDt = now;
                nearLastTime = DateUtil.FormateDateTime(lastDt);
                nextTimeLeft = interval;
                return;
            }

            TimeSpan ts = now - lastDt;

            #endregion

            #region 计算下一次

            //过去的时间
            float spareTime = (float)ts.TotalSeconds;
            // A lastTime in the future counts as zero elapsed time, giving count 0 and a full
            // interval left.
            spareTime = spareTime < 0 ? 0 : spareTime;

            // Example: 250 s elapsed with interval 60 gives count 4 and passTime 10, so
            // nextTimeLeft is 50. nearLastTime becomes now minus 10 s, the start of the current
            // interval.
            count = (int)(spareTime / interval);

            float passTime = spareTime - interval * count;

            nextTimeLeft = interval - passTime;

            var dtLast = now.AddSeconds(-passTime);

            nearLastTime = DateUtil.FormateDateTime(dtLast);

            #endregion

        } 
    }
}
