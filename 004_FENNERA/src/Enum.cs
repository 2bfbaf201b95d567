/*
 * Shared enums for analytics environment and tracking state, ad event codes, debug modes and ad
 * types.
 */
using System;

namespace FENNERA
{
    public enum BIEnvironment
    {
        Sandbox = 0,
        Production = 1
    }
    
    public enum BITrackStatus
    {
        Normal = 0, //开启（正常开启状态，会往客户端缓存，并上报服务器）
        SaveOnly = 1, //只允许缓存不允许上报飞书数据
        Pause = 2, //暂停（停止状态，不会缓存日志，也不会上报）
        Stop = 3 //强制停止（只会上报已缓存的日志，避免出现丢失日志的情况）
    }

    public interface DebuggerListener
    {
        DebuggerBlock GetDebuggerBlock();
    }

    public enum AdEventType
    {
        Ads_RewardReqToServer = 5, // 广告奖励请求发送给服务器
        Ads_RewardGetFromServer = 6, // 广告请求成功到获取，如有超时上报已获得
    }

    public enum DebugType
    {
        Simulate = 0,
        Random = 1,
        DirectSuccess = 2,
        DirectFailure = 3,
    }

    /// <summary>
    /// The key for grouping ad objects in ChainAdExecutor. Video is the only type shown with
    /// RewardType.closeNotSkip.
    /// </summary>
    public enum AdType
    {
        Video = 0, //视频
        Inter = 1, //广插
        Banner = 2, //banner
    }
}
