/*
 * One maintenance notice for a server. Init turns its begin, end and server-time strings into
 * dates, and leftSeconds reads those dates.
 */
using UnityEngine;

namespace DataNet
{
    [System.Serializable]
    public class MaintainMsgEntity
    {
        /// <summary>
        /// 开始时间
        /// </summary>
        public string beginTime;
        /// <summary>
        /// 结束时间
        /// </summary>
        public string endTime;
        /// <summary>
        /// 当前服务器时间
        /// </summary>
        public string nowTime;
        /// <summary>
        /// 备注 
        /// </summary>
        public string data;
        public string serverName;

        private System.DateTime _bTime;
        private System.DateTime _eTime;
        private System.DateTime _nTime;
        /// <summary>
        /// Call this only after nowTime is set, because it parses nowTime too; the list wrapper
        /// copies nowTime in first. Until Init runs, all three cached dates stay at
        /// default(DateTime).
        /// </summary>
        public void Init()
        {
            _bTime = NetDateUtil.ParseDateTimeOrZero(beginTime);
            _eTime = NetDateUtil.ParseDateTimeOrZero(endTime);
            _nTime = NetDateUtil.ParseDateTimeOrZero(nowTime);
        }
        /// <summary>
        /// 距离维护结束时间 多少秒
        /// </summary>
        public long leftSeconds
        {
            get
            {
                // The end time minus the server time, truncated to whole seconds. For example, an
                // end of 12:10:00 and a now of 12:00:30 give 570, and the value turns negative
                // once the end has passed. Before Init both dates are default, so it gives 0.
                return (long)(_eTime-_nTime).TotalSeconds;
            }
        }
    }
}
