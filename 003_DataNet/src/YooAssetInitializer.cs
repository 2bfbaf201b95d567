/*
 * Runs YooAsset start-up as coroutines. Initialize prepares the resource package; UpdatePackage
 * then fetches the remote version and manifest, loads localized text and an optional font and
 * background from it, and downloads missing files. Each step reports stages and fractions through
 * the shared HotUpdateCallbacks, which ProgressUI listens to. A failing operation gets one silent
 * retry after a one-second wait, then loops on an error prompt until the user presses retry, so
 * onComplete only ever receives true. UpdatePackage depends on Package, which is set only when
 * Initialize succeeds.
 */
using System;
using System.Collections;
using JalmeDex;
using UnityEngine;
using YooAsset;

/// <summary>
/// YooAsset 初始化器 - 处理资源包初始化和资源更新
/// </summary>
public class YooAssetInitializer
{
    private readonly HotUpdateCallbacks m_callbacks;
    private readonly ProgressUI m_progressUI;
    /// <summary>
    /// The asset location of the hot-update background sprite, passed to
    /// ProgressUI.TryReplaceBackground after the manifest updates.
    /// </summary>
    private readonly string m_hotUpdateBgLocation;

    private const float SILENT_RETRY_DELAY = 1f; // 静默重试间隔(秒)

    public ResourcePackage Package { get; private set; }
    /// <summary>
    /// True when the updated manifest leaves files to download; it stays false until UpdatePackage
    /// reaches the download check.
    /// </summary>
    public bool HasDownload { get; private set; }

    private bool m_waitingForRetry;
    /// <summary>
    /// Set by the OnRetryRequested callback and polled each frame by WaitForRetry.
    /// </summary>
    private bool m_retryRequested;

    public YooAssetInitializer(HotUpdateCallbacks callbacks, ProgressUI progressUI, string hotUpdateBgLocation)
    {
        m_callbacks = callbacks;
        m_progressUI = progressUI;
        m_hotUpdateBgLocation = hotUpdateBgLocation;
        // This assigns the handler instead of adding one, so this instance replaces any earlier
        // retry handler. ProgressUI's retry button ends up setting this flag.
        m_callbacks.OnRetryRequested = () => { m_retryRequested = true; };
    }

    /// <summary>
    /// 失败时：1秒后静默重试1次，仍失败则弹窗等待用户重试，无限重试直到成功，状态全程不变
    /// </summary>
    private IEnumerator SilentRetryThenPrompt(HotUpdateStage stage, string error)
    {
        // 第一步：1秒后静默重试1次，不修改进度条
        Debug.LogWarning($"[YooAssetInitializer] {stage} 失败，{SILENT_RETRY_DELAY}s 后静默重试: {error}");
        // Waits in scaled game time; the caller issues the retry after this returns.
        yield return new WaitForSeconds(SILENT_RETRY_DELAY);
        // 调用方Invoke静默重试代码
    }

    private IEnumerator PromptRetry(HotUpdateStage stage, string error)
    {
        Debug.LogError($"[YooAssetInitializer] {stage} 静默重试仍失败，弹窗等待用户重试: {error}");
        // ProgressUI turns this into the retry dialog, or holds it until its fade-in ends.
        m_callbacks.OnError?.Invoke(stage, error);
        // 第二步：弹窗等待用户点击重试按钮，进度条保持不变
        yield return WaitForRetry();
        // 调用方Invoke弹窗重试代码
    }

    /// <summary>
    /// 执行初始化流程
    /// </summary>
    public IEnumerator Initialize()
    {
        EYooPlayMode mode = YooAssetConfig.Instance.GetRuntimePlayMode();
        string packageName = YooAssetConfig.Instance.packageName;

        Debug.Log($"[YooAsset] 开始初始化 PlayMode={mode}, Package={packageName}");
        m_callbacks.OnStageChanged?.Invoke(HotUpdateStage.Initializing);

        YooAssets.Initialize();

        // Reuses a package of the same name if one exists, and makes it the default for YooAssets'
        // global load calls.
        var package = YooAssets.TryGetPackage(packageName) ?? YooAssets.CreatePackage(packageName);
        YooAssets.SetDefaultPackage(package);

        // 创建初始化操作的工厂方法
        InitializationOperation initOp = CreateInitOperation(package, packageName, mode);
        // An unsupported play mode ends the coroutine with Package still null.
        if (initOp == null)
        {
            Debug.LogError($"[YooAsset] 不支持的 PlayMode: {mode}");
            yield break;
        }

        yield return initOp;

        // 第一次失败：1 秒后静默重试
        if (initOp.Status != EOperationStatus.Succeed)
        {
            Debug.LogWarning($"[YooAsset] 初始化失败(第1次): {initOp.Error}");
            yield return SilentRetryThenPrompt(HotUpdateStage.Initializing, initOp.Error);

            // 静默重试代码
            m_callbacks.OnStageChanged?.Invoke(HotUpdateStage.Initializing);
            // Each retry builds a fresh operation. Raising the stage again just before resets the
            // overlay's stage label.
            initOp = CreateInitOperation(package, packageName, mode);
            if (initOp == null) yield break;
            yield return initOp;
        }

        // 静默重试也失败后开始弹窗重试
        while (initOp.Status != EOperationStatus.Succeed)
        {
            // Repeats with no attempt limit; each pass shows the error and waits for a retry
            // click.
            yield return PromptRetry(HotUpdateStage.Initializing, initOp.Error);

            // 弹窗重试代码
            m_callbacks.OnStageChanged?.Invoke(HotUpdateStage.Initializing);
            initOp = CreateInitOperation(package, packageName, mode);
            if (initOp == null) yield break;
            yield return initOp;
        }

        // 全部重试成功
        m_callbacks.OnStageProgress?.Invoke(1f);
        Debug.Log($"[YooAsset] 初始化成功");
        // UpdatePackage reads this, so it must run only after Initialize has succeeded.
        Package = package;
    }

    /// <summary>
    /// 执行包更新流程
    /// </summary>
    public IEnumerator UpdatePackage(Action<bool> onComplete)
    {
        // Null unless Initialize has succeeded.
        var package = Package;

        // 更新包版本
        m_callbacks.OnStageChanged?.Invoke(HotUpdateStage.VersionCheck);
        Debug.Log($"[YooAsset] 请求远端版本");

        // True asks YooAsset to append a timestamp to the request so cached responses are
        // bypassed; 60 is the timeout in seconds.
        var versionOp = package.RequestPackageVersionAsync(true, 60);
        yield return versionOp;

        // 第一次失败：1 秒后静默重试
        if (versionOp.Status != EOperationStatus.Succeed)
        {
            Debug.LogWarning($"[YooAsset] 请求版本失败(第1次): {versionOp.Error}");
            yield return SilentRetryThenPrompt(HotUpdateStage.VersionCheck, versionOp.Error);

            // 静默重试代码
            m_callbacks.OnStageChanged?.Invoke(HotUpdateStage.VersionCheck);
            versionOp = package.RequestPackageVersionAsync(true, 60);
            yield return versionOp;
        }

        // 静默重试也失败后开始弹窗重试
        while (versionOp.Status != EOperationStatus.Succeed)
        {
            yield return PromptRetry(HotUpdateStage.VersionCheck, versionOp.Error);

            // 弹窗重试代码
            m_callbacks.OnStageChanged?.Invoke(HotUpdateStage.VersionCheck);
            versionOp = package.RequestPackageVersionAsync(true, 60);
            yield return versionOp;
        }

        // 全部重试成功
        m_callbacks.OnStageProgress?.Invoke(1f);
        Debug.Log($"[YooAsset] 远端版本: {versionOp.PackageVersion}");

        // 更新资源清单
        m_callbacks.OnStageChanged?.Invoke(HotUpdateStage.ManifestUpdate);
        // Uses the version just fetched; the retries below request the same version again.
        var manifestOp = package.UpdatePackageManifestAsync(versionOp.PackageVersion, 60);
        yield return manifestOp;

        // 第一次失败：1 秒后静默重试
        if (manifestOp.Status != EOperationStatus.Succeed)
        {
            Debug.LogWarning($"[YooAsset] 清单更新失败(第1次): {manifestOp.Error}");
            yield return SilentRetryThenPrompt(HotUpdateStage.ManifestUpdate, manifestOp.Error);

            // 静默重试代码
            m_callbacks.OnStageChanged?.Invoke(HotUpdateStage.ManifestUpdate);
            manifestOp = package.UpdatePackageManifestAsync(versionOp.PackageVersion, 60);
            yield return manifestOp;
        }

        // 静默重试也失败后开始弹窗重试
        while (manifestOp.Status != EOperationStatus.Succeed)
        {
            yield return PromptRetry(HotUpdateStage.ManifestUpdate, manifestOp.Error);

            // 弹窗重试代码
            m_callbacks.OnStageChanged?.Invoke(HotUpdateStage.ManifestUpdate);
            manifestOp = package.UpdatePackageManifestAsync(versionOp.PackageVersion, 60);
            yield return manifestOp;
        }

        // 全部重试成功
        m_callbacks.OnStageProgress?.Invoke(1f);
        // The updated manifest is now in place. The background and font loads start as separate
        // coroutines on ProgressUI and are not awaited, while the locale CSV load is awaited.
        Debug.Log($"[YooAsset] 清单更新成功，检查需下载资源");

        // 从已加载的清单直接读取热更背景图 Location，加载新背景图
        m_progressUI.TryReplaceBackground(package, m_hotUpdateBgLocation);

        // 尝试替换字体（从已更新的包中加载字体）
        m_progressUI.TryReplaceFont(package);

        // 尝试加载翻译 CSV
        yield return PatchLocale.LoadAndCacheFromPackage(package);

        // 检查下载（也请求 3 次重试）
        var downloader = package.CreateResourceDownloader(10, 3);
        // The downloader allows up to 10 files at once. A count of zero means nothing needs
        // fetching, so the download stage is skipped and onComplete gets true at once.
        if (downloader.TotalDownloadCount == 0)
        {
            Debug.Log($"[YooAsset] 本地资源已是最新，无需下载");
            HasDownload = false;
            m_progressUI.SetHasDownload(false);
            onComplete?.Invoke(true);
            yield break;
        }

        // HasDownload and ProgressUI switch to the download table before the ResourceDownload
        // stage is raised. Its progress then maps to a real range instead of (0, 0).
        HasDownload = true;
        m_progressUI.SetHasDownload(true);
        m_callbacks.OnStageChanged?.Invoke(HotUpdateStage.ResourceDownload);
        Debug.Log($"[YooAsset] 下载 {downloader.TotalDownloadCount} 个文件，共 {downloader.TotalDownloadBytes / (1024f * 1024f):F2} MB");

        // 执行下载（带每次重试逻辑）
        yield return RunDownloader(downloader);

        // 第一次失败：1 秒后静默重试
        if (downloader.Status != EOperationStatus.Succeed)
        {
            Debug.LogWarning($"[YooAsset] 资源下载失败(第1次): {downloader.Error}");
            yield return SilentRetryThenPrompt(HotUpdateStage.ResourceDownload, downloader.Error);

            // 静默重试代码
            m_callbacks.OnStageChanged?.Invoke(HotUpdateStage.ResourceDownload);
            // A new downloader is created for each retry; the failed one is not reused.
            downloader = package.CreateResourceDownloader(10, 3);
            yield return RunDownloader(downloader);
        }

        // 静默重试也失败后开始弹窗重试
        while (downloader.Status != EOperationStatus.Succeed)
        {
            yield return PromptRetry(HotUpdateStage.ResourceDownload, downloader.Error);

            // 弹窗重试代码
            m_callbacks.OnStageChanged?.Invoke(HotUpdateStage.ResourceDownload);
            downloader = package.CreateResourceDownloader(10, 3);
            yield return RunDownloader(downloader);
        }

        // 全部重试成功
        m_callbacks.OnStageProgress?.Invoke(1f);
        // A final report of total over total makes the text show the full size. RunDownloader's
        // last poll can happen before the operation completes.
        m_callbacks.OnDownloadProgress?.Invoke(
            downloader.TotalDownloadBytes,
            downloader.TotalDownloadBytes,
            downloader.TotalDownloadCount,
            downloader.TotalDownloadCount);
        Debug.Log($"[YooAsset] 资源下载完成");
        onComplete?.Invoke(true);
    }

    // ==================== 私有方法 ====================

    private IEnumerator RunDownloader(ResourceDownloaderOperation downloader)
    {
        // Polls once per frame until the operation is done, reporting the byte and file counters
        // and the byte fraction. Example: 3 MB of 12 MB gives 0.25. The caller reads success or
        // failure from Status.
        downloader.BeginDownload();

        while (!downloader.IsDone)
        {
            m_callbacks.OnDownloadProgress?.Invoke(
                downloader.CurrentDownloadBytes,
                downloader.TotalDownloadBytes,
                downloader.CurrentDownloadCount,
                downloader.TotalDownloadCount);

            float stageProgress = downloader.TotalDownloadBytes > 0
                ? (float)downloader.CurrentDownloadBytes / downloader.TotalDownloadBytes
                : 0;
            m_callbacks.OnStageProgress?.Invoke(stageProgress);

            yield return null;
        }
    }

    private IEnumerator WaitForRetry()
    {
        // Clearing the flag first means only a click made after this prompt opens ends the wait.
        m_waitingForRetry = true;
        m_retryRequested = false;

        while (!m_retryRequested)
        {
            yield return null;
        }

        m_waitingForRetry = false;
        m_retryRequested = false;
    }

    /// <summary>
    /// Offline mode reads only the built-in files. HostPlay also adds a cache file system backed by
    /// the remote services and logs the main and fallback CDN addresses. Any other mode returns
    /// null, which callers treat as a stop.
    /// </summary>
    private static InitializationOperation CreateInitOperation(ResourcePackage package, string packageName, EYooPlayMode mode)
    {
        switch (mode)
        {
            case EYooPlayMode.OfflinePlay:
            {
                var p = new OfflinePlayModeParameters();
                p.BuildinFileSystemParameters = FileSystemParameters.CreateDefaultBuildinFileSystemParameters();
                return package.InitializeAsync(p);
            }
            case EYooPlayMode.HostPlay:
            {
                var remoteServices = GameQueryServices.CreateRemoteServices();
                var config = YooAssetConfig.Instance;
                Debug.Log($"[YooAsset] CDN Main={config.GetHostServerURL()}, Fallback={config.GetFallbackHostServerURL()}");
                var p = new HostPlayModeParameters();
                p.BuildinFileSystemParameters = FileSystemParameters.CreateDefaultBuildinFileSystemParameters();
                p.CacheFileSystemParameters = FileSystemParameters.CreateDefaultCacheFileSystemParameters(remoteServices);
                return package.InitializeAsync(p);
            }

            default:
                return null;
        }
    }
}
