using UnityEngine;

namespace DataNet
{
    /// <summary>
    /// 更新磁带地图
    /// </summary>
    [System.Serializable]
    public class S4ReplyMapDataEntty
    {
        /// <summary>
        /// 更新磁带是否完美通关
        /// </summary>
        public bool mapFinish;
        /// <summary>
        /// 更新磁带数据
        /// </summary>
        public string mapData;
    }
}
