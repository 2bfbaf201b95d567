/*
 * Holds the continuous-kill task's time limit and a floor-to-kill-count table, parsed from JSON
 * strings of the form floor,value.
 */
using System;
using CommonCode;
using System.Collections.Generic;

namespace SCTrial
{
    [Serializable]
    public class SCTrialContinueKillTaskSetting
    {
        public float time = 30;
        public List<SCTFloorValuePaire> killCountList = new List<SCTFloorValuePaire>();

        /// <summary>
        /// Scans from the end and returns the value of the last entry whose floor is at or below
        /// the given floor, so entries must be in ascending floor order. With (1,5) and (20,8),
        /// floor 25 gives 8, floor 10 gives 5, and floor 0 or an empty list gives 10.
        /// </summary>
        public int GetNeedKillCount(int floor)
        {
            for (int i = killCountList.Count - 1; i >= 0; --i)
            {
                if (floor >= killCountList[i].floor)
                {
                    return killCountList[i].value;
                }
            }
            return 10;
        }
    }
    [Serializable]
    public class JsonSCTrialContinueKillTaskSetting
    {
        public float time = 30;
        public List<string> killCountList = new List<string>();

        /// <summary>
        /// Each string is split on commas, and its first two parts are parsed as integers. A string
        /// without a comma, or with non-numeric parts, throws. Entries keep the order they were
        /// written in.
        /// </summary>
        public SCTrialContinueKillTaskSetting Parse()
        {
            var re = new SCTrialContinueKillTaskSetting();
            re.time = this.time;
            for(int i = 0; i < killCountList.Count; ++i)
            {
                var strs = killCountList[i].Split(',');
                SCTFloorValuePaire p = new SCTFloorValuePaire();
                p.floor = int.Parse(strs[0]);
                p.value = int.Parse(strs[1]);
                re.killCountList.Add(p);
            }
            return re;

        }
    }
}
