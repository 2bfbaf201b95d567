/*
 * Ad play request: inherits the show, click, close, error and reward callbacks and adds the ad
 * type and scene name.
 */
using UnityEngine.Scripting;

namespace FENNERA.Executor
{
    public class PlayAdParam : AdListenerItem
    {
        /// <summary>
        /// 对应投放App广告位类型
        /// </summary>
        [Preserve] public AdType adType;

        /// <summary>
        /// 场景自定义名称(必填），如"复活""看广告得医药费",请按照游戏场景反馈
        /// </summary>
        [Preserve] public string adLocation;
    }
}
