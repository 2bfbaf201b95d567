/// <summary>
/// 热更流程阶段
/// </summary>
public enum HotUpdateStage
{
    /// <summary>
    /// None is 0 and Complete is 6, so reordering these members changes every stored or compared
    /// value.
    /// </summary>
    None,               // 空闲
    Initializing,       // 初始化资源系统
    VersionCheck,       // 获取版本号 + 检查GameServer
    ManifestUpdate,     // 更新manifest
    ResourceDownload,   // 下载资源
    DllLoading,         // 加载dll
    Complete            // 完成
}
