using UnityEngine;

namespace DataNet
{
    /// <summary>
    /// 实名认证数据
    /// </summary>
    [System.Serializable]
    public class IdVerifyDataEntity
    {
        /// <summary>
        /// Limits and play-time totals for real-name verification. banTimes arrives as a string, so
        /// callers must parse it.
        /// </summary>
        public int id;
        /// <summary>
        /// 最大单次认证付费额度
        /// </summary>
        public int maxPayOnce;
        /// <summary>
        /// 最大每月认证付费额度
        /// </summary>
        public int maxPayMon;
        /// <summary>
        /// 总认证游戏时长
        /// </summary>
        public float totalPlayTime;
        /// <summary>
        /// 当天认证游戏时长
        /// </summary>
        public float dayPlayTime;
        /// <summary>
        ///  禁玩次数
        /// </summary>
        public string banTimes;
    }
}
