/*
 * Shared progress record for one update run: HUpdater fills in state, error, byte totals and
 * progress fractions while its coroutine runs, and passes the record to onFinish at the end, so a
 * caller may either poll it each frame or wait for the callback.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

namespace HUpdate
{
    /// <summary>
    /// 检查以及更新动态资源的过程中的数据
    /// </summary>
    public class HUpdateTrackData
    {
        public class UpdateFileData
        {
            public string name;
            public long length;
        }
        public HUpdateState state;
        /// <summary>
        /// 错误信息
        /// </summary>
        public string error;
        /// <summary>
        /// 需要更新的文件的文件总数
        /// </summary>
        public int totalCount;
        /// <summary>
        /// 需要更新的文件的当前正在更新第几个
        /// </summary>
        public int updatingIndex;

        /// <summary>
        /// 总体的更新进度 0～1
        /// </summary>
        public float totalProgress;
        /// <summary>
        /// 更新当前文件的更新进度 0～1
        /// </summary>
        public float smallProgress;
        /// <summary>
        /// 要更新的总大小以byte计
        /// </summary>
        public long totalSize;
        /// <summary>
        /// 已经更新的大小以byte计
        /// </summary>
        public long nowSize;

        /// <summary>
        /// Kept in download order; byte progress is computed from the lengths of the earlier
        /// entries.
        /// </summary>
        public List<UpdateFileData> updateFiles = new List<UpdateFileData>();
        public Action<HUpdateTrackData> onFinish;


    }
}
