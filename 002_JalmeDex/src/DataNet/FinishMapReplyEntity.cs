using UnityEngine;

namespace DataNet
{
    /// <summary>
    /// 通关返回
    /// </summary>
    [System.Serializable]
    public class FinishMapReplyEntity
    {
        /// <summary>
        /// 通关个数
        /// </summary>
        public int finishCount;
        /// <summary>
        /// 通关时间
        /// </summary>
        public string finishTime;
    }
}
