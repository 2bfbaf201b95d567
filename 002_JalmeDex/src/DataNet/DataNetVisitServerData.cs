/*
 * Per-server traffic counters: number of visits, start time, and uploaded and downloaded message
 * lengths. Clear zeroes all four fields for reuse. Clone copies them into a new instance, so the
 * snapshot does not change while the original keeps counting.
 */
using DataNet;
using UnityEngine;

namespace DataNet
{
    public class DataNetVisitServerData
    {
        /// <summary>
        /// 访问次数
        /// </summary>
        public int visitCount = 0;

        /// <summary>
        /// 开始时间
        /// </summary>
        public float startTime = 0f;

        /// <summary>
        ///上传消息长度
        /// </summary>
        public ulong upLoadLength = 0;

        /// <summary>
        /// 下载消息长度
        /// </summary>
        public ulong downLoadLength = 0;

        public void Clear()
        {
            this.visitCount = 0;
            this.startTime = 0;
            this.upLoadLength = 0;
            this.downLoadLength = 0;
        }

        /// <summary>
        /// The fields are value types, so this field-by-field copy leaves no shared state between
        /// the two objects.
        /// </summary>
        public DataNetVisitServerData Clone()
        {
            DataNetVisitServerData data = new DataNetVisitServerData();
            data.visitCount = visitCount;
            data.startTime = startTime;
            data.upLoadLength = upLoadLength;
            data.downLoadLength = downLoadLength;

            return data;
        }
    }
 }
