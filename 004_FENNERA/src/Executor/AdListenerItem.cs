using System;
using UnityEngine.Scripting;

namespace FENNERA.Executor
{
    /// <summary>
    /// 广告监听回调
    /// </summary>
    public class AdListenerItem
    {
        /// <summary>
        /// 广告展示回调
        /// </summary>
        [Preserve] public Action<AdData> onShow;

        /// <summary>
        /// 广告点击回调
        /// </summary>
        [Preserve] public Action<AdData> onClick;

        /// <summary>
        /// 广告关闭回调
        /// </summary>
        [Preserve] public Action<AdData> onClose;

        /// <summary>
        /// 广告播放失败-回调
        /// </summary>
        [Preserve] public Action<AdData, SGError> onError;

        /// <summary>
        /// 激励广告奖励-回调
        /// </summary>
        [Preserve] public Action<AdData> onReward;
    }
}
