/// <summary>
/// 强制更新判断结果
/// </summary>
public enum ForceUpdateResult
{
    /// <summary>
    /// 无需热更，正常进入游戏
    /// </summary>
    Pass,

    /// <summary>
    /// 需要强制更新（必须重启）
    /// </summary>
    ForceUpdate,

    /// <summary>
    /// 校验失败（KV校验不匹配）
    /// </summary>
    VerifyFailed,

    /// <summary>
    /// 网络异常
    /// </summary>
    NetworkError
}
