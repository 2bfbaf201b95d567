/*
 * Season info whose Init parses the begin, end and server-time strings into the dates that the
 * getters return.
 */
using UnityEngine;
using System;

namespace DataNet
{
    /// <summary>
    /// 赛季信息
    /// </summary>
    [System.Serializable]
    public class SeasonInfoEntity
    {
        public int num;
        /// <summary>
        /// 赛季开始时间
        /// </summary>
        public string beginTime;
        /// <summary>
        /// 赛季结束时间
        /// </summary>
        public string endTime;
        public string nowTime;
        public string data;
        private DateTime _bTime;
        private DateTime _eTime;
        private DateTime _nTime;
        public DateTime GetBeginTime(){
            return _bTime;
        }
        public DateTime GetEndTime(){
            return _eTime;
        }
        public DateTime GetNowTime(){
            return _nTime;
        }

        /// <summary>
        /// Call this before the getters, which otherwise return default(DateTime). DateTime.Parse
        /// throws on a null or unparsable string and reads the date in the current culture's
        /// format.
        /// </summary>
        public void Init(){
            _bTime = System.DateTime.Parse(this.beginTime);
            _eTime = System.DateTime.Parse(this.endTime);
            _nTime = System.DateTime.Parse(this.nowTime);
        }
    }
}
