/*
 * Season two helpers: department text looked up by keys built from the department name, and the
 * current time taken from the synced server clock when available.
 */
using System;
using CommonCode;
using JalmeDex;
using Shimmer;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace Season2 {
    public class Season2Util
    {
        public static string GetDeptNameLangeuage(string deptName)
        {
            return ("s2_dept_" + deptName).local();
        }
        /// <summary>
        /// Example: "x" gives the key "s2_dept_x_des" before localization.
        /// </summary>
        public static string GetDescription(string deptName)
        {
            return ("s2_dept_" + deptName + "_des").local();
        }
        public static string GetNowTimeStr()
        {
            DateTime now;
            if (Game_SaveLoad.rIsSyncServerTimeOk)
                now = Game_SaveLoad.rDateNow;
            else
                now = DateTime.Now;
            return DateUtil.FormateDateTime(now);
        }
        /// <summary>
        /// Falls back to the local clock when the server time sync has not succeeded.
        /// </summary>
        public static DateTime GetNowTime()
        {
            DateTime now;
            if (Game_SaveLoad.rIsSyncServerTimeOk)
                now = Game_SaveLoad.rDateNow;
            else
                now = DateTime.Now;
            return now;
        }
    }
}
