/*
 * One ranking period: an id and the begin and end time strings.
 */
using System;

namespace DataNet
{
    [System.Serializable]
    public class RankTimeEntity
    {
        public int id;
        public string beginTime;
        public string endTime;
    }
}
