/*
 * One season event: the id, mode, begin and end time strings, a ban flag, info text and a test
 * flag.
 */
using UnityEngine;

namespace DataNet
{
    /// <summary>
    /// 赛事
    /// </summary>
    [System.Serializable]
    public class SeasonCompetEntity
    {
        public int id;
        public string mode;
        public string beginTime;
        public string endTime;
        public bool ban;
        public string info;
        public bool test;
    }
}
