using System;

// 热更进度回调聚合，封装进度更新相关的事件。
// 主 DLL 的 HotUpdateManager 创建此对象并分发给热更 DLL 各模块和 ProgressUI。
public class HotUpdateCallbacks
{
    // 当前阶段变更（热更 DLL 中各流程传入 HotUpdateStage 枚举）
    public Action<HotUpdateStage> OnStageChanged;

    // 进度更新（驱动进度条显示）
    public Action<float> OnStageProgress;

    // 下载进度数据（已下载字节数、已下载文件数、总字节数、总文件数）
    // 用于刷新设置面板中的实时下载信息显示
    public Action<long, long, int, int> OnDownloadProgress;

    // 错误信息（热更 DLL 错误时调用，主 DLL 可据此弹窗或处理）
    public Action<HotUpdateStage, string> OnError;

    // 重试请求（UI 重试按钮触发，主 DLL 重新执行对应流程）
    public Action OnRetryRequested;
}
