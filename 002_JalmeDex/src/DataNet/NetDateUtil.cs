/*
 * Converts server timestamps and date strings into DateTime, and DateTime back into fixed text
 * formats. ParseTimeStamp treats its input as milliseconds since 1970-01-01. The parse helpers try
 * the general DateTime.Parse first and fall back to the exact "yyyy-MM-dd HH:mm:ss" pattern. The
 * OrNow and OrZero variants never throw, returning the current time or the epoch instead.
 */
using System;
using UnityEngine;

namespace DataNet
{
    /// <summary>
    /// 此类完全采用timestamp
    /// </summary>
    public class NetDateUtil
    {
        const string DATE_TIME_FORMATE = "yyyy-MM-dd HH:mm:ss";
        const string DATE_FORMATE = "yyyy-MM-dd";
        public static DateTime ParseTimeStamp(long timeStamp)
        {
            DateTime jsDateTime = new DateTime(1970, 1, 1, 0, 0, 0, 0);
            // One millisecond is 10,000 ticks, so 1000 gives 1970-01-01 00:00:01. The result's
            // Kind is Unspecified, and no time zone conversion is applied.
            return new DateTime(jsDateTime.Ticks + timeStamp * 10000);
        }
        public static string FormateDateTime(DateTime date)
        {
            return date.ToString(DATE_TIME_FORMATE);
        }
        public static string FormateDate(DateTime date)
        {
            return date.ToString(DATE_FORMATE);
        }
        public static DateTime ParseDateTimeOrZero(string str)
        {
            bool r;
            var dt = ParseDateTimeOrNow(str, out r);
            // Failure gives 1970-01-01 instead of the current time, so callers can tell a missing
            // date from a real one.
            if (!r) dt = new DateTime(1970, 1, 1, 0, 0, 0, 0);
            return dt;
        }
        public static DateTime ParseDateTimeOrNow(string str)
        {
            bool r;
            return ParseDateTimeOrNow(str, out r);
        }
        public static DateTime ParseDateTimeOrNow(string str, out bool result)
        {
            // result is false for null or empty text and for text neither parser accepts. The
            // fallback is local DateTime.Now.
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
        /// Unlike the OrNow variants, this lets a ParseExact exception escape, including for null
        /// input.
        /// </summary>
        public static DateTime ParseDateTime(string str)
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
}
