/*
 * Season event info. Init parses the begin and end strings into dates and builds the current time
 * from the saved server tick count. The getters return these cached dates.
 */
using UnityEngine;
using System;

namespace DataNet
{
    /// <summary>
    /// 赛季信息
    /// </summary>
    [System.Serializable]
    public class SeasonCompetInfoEntity
    {
        public int id;
        /// <summary>
        /// 赛季开始时间
        /// </summary>
        public string beginTime;
        /// <summary>
        /// 赛季结束时间
        /// </summary>
        public string endTime;
       public string nowTime;
        public string info;
        public string mode;
        public bool test;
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
        /// throws on null or unparsable strings. The now value comes from rTimeOnServer read as
        /// ticks.
        /// </summary>
        public void Init(){
            _bTime = System.DateTime.Parse(this.beginTime);
            _eTime =  System.DateTime.Parse(this.endTime);
            _nTime = new DateTime(JalmeDex.Game_SaveLoad.rTimeOnServer);
        }
    }
}
