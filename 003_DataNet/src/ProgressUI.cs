/*
 * Builds and drives a scene-persistent overlay that shows hot-update progress and errors. Create
 * assembles the canvas, background and progress bar, then subscribes to HotUpdateCallbacks. Stage
 * changes set a localized stage label, and stage or download fractions are mapped through a
 * per-stage range into one overall target for the bar. Errors that arrive while the overlay is
 * still fading in are held and shown once FadeIn finishes, and the dialog's retry button forwards
 * to OnRetryRequested. FadeIn, FadeOut and DestroySilently share one fade coroutine, so each call
 * stops the fade already running.
 */
using System.Collections;
using JalmeDex;
using UnityEngine;
using UnityEngine.UI;
using YooAsset;

/// <summary>
/// 进度UI - 全局管理（独立于大厅UI）
/// </summary>
public class ProgressUI : MonoBehaviour
{
    /// <summary>
    /// Both are supplied by Create; m_messageBoxPrefab may be null, in which case errors are only
    /// logged.
    /// </summary>
    private HotUpdateCallbacks m_callbacks;
    private GameObject m_messageBoxPrefab;

    private CanvasGroup m_canvasGroup;
    private BackgroundImage m_backgroundImage;
    private ProgressBar m_progressBar;
    /// <summary>
    /// The last stage reported by OnStageChanged; every later stage or download fraction is mapped
    /// against this stage's range.
    /// </summary>
    private HotUpdateStage m_currentStage;
    /// <summary>
    /// Selects which of the two range tables GetStageRange uses; it stays false until
    /// SetHasDownload(true) is called.
    /// </summary>
    private bool m_hasDownload;
    private float m_fadeInCompletedTime = -1f; // FadeIn 完成时间, -1 表示未完成
    /// <summary>
    /// Shared by FadeIn and FadeOut, so starting one stops whichever fade is running.
    /// </summary>
    private Coroutine m_fadeCoroutine;
    /// <summary>
    /// Only the latest error is kept; a second error during the fade overwrites the first.
    /// </summary>
    private string m_pendingError; // 弹窗前缓存的错误, FadeIn 完成后弹出

    public void SetHasDownload(bool hasDownload)
    {
        m_hasDownload = hasDownload;
    }

    /// <summary>
    /// Builds the whole overlay on one new GameObject and returns the component. The fields are
    /// assigned before BindCallbacks so the handlers never run against a null bar or canvas group.
    /// </summary>
    public static ProgressUI Create(HotUpdateCallbacks callbacks, GameObject messageBoxPrefab)
    {
        GameObject uiObj = new GameObject("ProgressUI");
        // The overlay survives scene loads; FadeOut or DestroySilently removes it.
        DontDestroyOnLoad(uiObj);
        
        // Canvas
        Canvas canvas = uiObj.AddComponent<Canvas>();
        canvas.renderMode = RenderMode.ScreenSpaceOverlay;
        canvas.sortingOrder = 32000; // 全局最高层级
        uiObj.layer = LayerMask.NameToLayer("UI");
        
        // CanvasScaler
        CanvasScaler scaler = uiObj.AddComponent<CanvasScaler>();
        scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
        scaler.referenceResolution = new Vector2(1920, 1080);
        // A value of 0.5 weights width and height equally when scaling from the 1920x1080
        // reference.
        scaler.matchWidthOrHeight = 0.5f;
        
        // CanvasGroup
        CanvasGroup canvasGroup = uiObj.AddComponent<CanvasGroup>();
        // Starts invisible; FadeIn raises it, and OnError treats any alpha below 1 as still fading
        // in.
        canvasGroup.alpha = 0;
        
        // EventSystem - 全局管理
        if (FindObjectOfType<UnityEngine.EventSystems.EventSystem>() == null)
        {
            // This is created only when no EventSystem exists, so the retry button can receive
            // clicks without adding a second one.
            GameObject esObj = new GameObject("EventSystem");
            DontDestroyOnLoad(esObj);
            esObj.AddComponent<UnityEngine.EventSystems.EventSystem>();
            esObj.AddComponent<UnityEngine.EventSystems.StandaloneInputModule>();
        }
        
        // 添加ProgressUI组件
        ProgressUI ui = uiObj.AddComponent<ProgressUI>();
        ui.m_canvasGroup = canvasGroup;
        ui.m_callbacks = callbacks;
        ui.m_messageBoxPrefab = messageBoxPrefab;
        
        // 背景图
        RectTransform parentRT = uiObj.GetComponent<RectTransform>();
        // Adding the Canvas gave the object a RectTransform; the background and bar lay themselves
        // out against it.
        BackgroundImage bg = uiObj.AddComponent<BackgroundImage>();
        bg.Initialize(parentRT);
        ui.m_backgroundImage = bg;
        
        // 进度条组件
        ProgressBar progressBar = uiObj.AddComponent<ProgressBar>();
        progressBar.Initialize(parentRT);
        ui.m_progressBar = progressBar;
        
        // 绑定回调
        ui.BindCallbacks();
        
        return ui;
    }
    
    private void BindCallbacks()
    {
        m_callbacks.OnStageChanged += OnStageChanged;
        m_callbacks.OnStageProgress += OnStageProgress;
        m_callbacks.OnDownloadProgress += OnDownloadProgress;
        m_callbacks.OnError += OnError;
    }
    
    /// <summary>
    /// Removes the same four handlers so later hot-update events do not reach a destroyed overlay.
    /// </summary>
    private void OnDestroy()
    {
        if (m_callbacks != null)
        {
            m_callbacks.OnStageChanged -= OnStageChanged;
            m_callbacks.OnStageProgress -= OnStageProgress;
            m_callbacks.OnDownloadProgress -= OnDownloadProgress;
            m_callbacks.OnError -= OnError;
        }
    }
    
    private void OnStageChanged(HotUpdateStage stage)
    {
        m_currentStage = stage;
        // Resets the text to the plain stage label, replacing any download-size text left from the
        // previous stage.
        UpdateStageText(stage, 0, 0, 0, 0);
        
        if (stage == HotUpdateStage.Complete)
        {
            // Complete maps to (0, 0) in both range tables, so the bar is pushed to full directly
            // instead of through UpdateTotalProgress.
            m_progressBar.SetTargetProgress(1);
        }
    }
    
    private void OnStageProgress(float stageProgress)
    {
        UpdateTotalProgress(stageProgress);
    }
    
    private void OnDownloadProgress(long downloadedBytes, long totalBytes, int downloadedCount, int totalCount)
    {
        // Example: 5,242,880 of 10,485,760 bytes gives 0.5 and the size strings 5.0 and 10.0 (MB).
        // A zero total yields 0 instead of dividing by zero.
        float stageProgress = totalBytes > 0 ? (float)downloadedBytes / totalBytes : 0;
        
        // 更新下载百分比文本
        float downloadedMB = downloadedBytes / (1024f * 1024f);
        float totalMB = totalBytes / (1024f * 1024f);
        m_progressBar.SetStageText(string.Format(PatchLocale.Get("DownloadFmt"), downloadedMB.ToString("F1"), totalMB.ToString("F1")));
        
        UpdateTotalProgress(stageProgress);
    }
    
    private void OnError(HotUpdateStage stage, string errorMessage)
    {
        // 如果 FadeIn 还没完成（alpha < 1），缓存错误，等 FadeIn 完成后弹窗
        if (m_canvasGroup != null && m_canvasGroup.alpha < 1f)
        {
            // The error is held until FadeInCoroutine finishes. When there is no canvas group, the
            // dialog is shown at once instead.
            m_pendingError = errorMessage;
            Debug.Log($"[ProgressUI] OnError 缓存错误(alpha={m_canvasGroup.alpha}): {errorMessage}");
            return;
        }
        
        Debug.Log($"[ProgressUI] OnError 直接弹窗(alpha={m_canvasGroup?.alpha}): {errorMessage}");
        ShowErrorMessageBox(errorMessage);
    }
    
    private void ShowErrorMessageBox(string errorMessage)
    {
        // Without a prefab the error is only logged and the bar is never paused.
        if (m_messageBoxPrefab == null)
        {
            Debug.LogError("[ProgressUI] BeforePatchMessageBox 预设未配置，无法弹出错误弹窗");
            return;
        }
        
        // The bar stays paused while the dialog is up. The retry action unpauses it before raising
        // OnRetryRequested, which releases the waiting retry loop.
        m_progressBar.IsPaused = true;
        BeforePatchMessageBox.ShowRaw(
            m_messageBoxPrefab,
            PatchLocale.Get("ErrorTitle"),
            errorMessage,
            PatchLocale.Get("Retry"),
            () =>
            {
                m_progressBar.IsPaused = false;
                m_callbacks?.OnRetryRequested?.Invoke();
            });
    }


    public void FadeIn(float duration = 0.3f)
    {
        // The this == null test uses Unity's overloaded comparison, so calls on a destroyed
        // overlay do nothing.
        if (this == null || m_canvasGroup == null)
        {
            return;
        }
        Debug.Log($"[ProgressUI] FadeIn 调用, pendingError={m_pendingError != null}, alpha={m_canvasGroup?.alpha}");
        if (m_fadeCoroutine != null)
        {
            StopCoroutine(m_fadeCoroutine);
        }
        m_fadeCoroutine = StartCoroutine(FadeInCoroutine(duration));
    }
    
    private IEnumerator FadeInCoroutine(float duration)
    {
        // If FadeOut or DestroySilently stops this coroutine first, the completion time and the
        // held error below are never processed.
        yield return FadeCanvasGroup(0, 1, duration);
        
        // 记录 FadeIn 完成时间，用于 FadeOut 时检查最少显示时长
        m_fadeInCompletedTime = Time.realtimeSinceStartup;
        Debug.Log($"[ProgressUI] FadeIn 完成, alpha={m_canvasGroup?.alpha}, pendingError={m_pendingError != null}");
        
        // FadeIn 完成后弹出 FadeIn 期间缓存的错误
        if (!string.IsNullOrEmpty(m_pendingError))
        {
            Debug.Log($"[ProgressUI] 弹出缓存的错误: {m_pendingError}");
            // The held error is cleared after it is shown, so a later fade-in does not show it
            // again.
            ShowErrorMessageBox(m_pendingError);
            m_pendingError = null;
        }
    }
    
    // ==================== 私有方法 ====================
    
    private void UpdateTotalProgress(float stageProgress)
    {
        // Example: a stage fraction of 0.5 is passed with the current stage's range to
        // ProgressMapping.MapToTotal, and the result becomes the bar's target.
        var range = GetStageRange(m_currentStage);
        float total = ProgressMapping.MapToTotal(stageProgress, range.Item1, range.Item2);
        m_progressBar.SetTargetProgress(total);
    }
    
    /// <summary>
    /// Returns a stage's slice of overall progress. The no-download table has no ResourceDownload
    /// entry and neither table lists Complete, so those stages map to (0, 0).
    /// </summary>
    private (float, float) GetStageRange(HotUpdateStage stage)
    {
        if (m_hasDownload)
        {
            switch (stage)
            {
                case HotUpdateStage.Initializing: return ProgressMapping.Initializing;
                case HotUpdateStage.VersionCheck: return ProgressMapping.VersionCheck;
                case HotUpdateStage.ManifestUpdate: return ProgressMapping.ManifestUpdate;
                case HotUpdateStage.ResourceDownload: return ProgressMapping.ResourceDownload;
                case HotUpdateStage.DllLoading: return ProgressMapping.DllLoading;
                default: return (0, 0);
            }
        }
        else
        {
            switch (stage)
            {
                case HotUpdateStage.Initializing: return ProgressMapping.Initializing;
                case HotUpdateStage.VersionCheck: return ProgressMapping.NoDownload_VersionCheck;
                case HotUpdateStage.ManifestUpdate: return ProgressMapping.NoDownload_ManifestUpdate;
                case HotUpdateStage.DllLoading: return ProgressMapping.NoDownload_DllLoading;
                default: return (0, 0);
            }
        }
    }
    
    /// <summary>
    /// Only the stage selects a localized label; an unlisted stage leaves the text unchanged.
    /// </summary>
    private void UpdateStageText(HotUpdateStage stage, long dlBytes, long totalBytes, int dlCount, int totalCount)
    {
        switch (stage)
        {
            case HotUpdateStage.Initializing:
                m_progressBar.SetStageText(PatchLocale.Get("Initializing"));
                break;
            case HotUpdateStage.VersionCheck:
                m_progressBar.SetStageText(PatchLocale.Get("VersionCheck"));
                break;
            case HotUpdateStage.ManifestUpdate:
                m_progressBar.SetStageText(PatchLocale.Get("ManifestUpdate"));
                break;
            case HotUpdateStage.ResourceDownload:
                m_progressBar.SetStageText(PatchLocale.Get("ResourceDownload"));
                break;
            case HotUpdateStage.DllLoading:
                m_progressBar.SetStageText(PatchLocale.Get("DllLoading"));
                break;
            case HotUpdateStage.Complete:
                m_progressBar.SetStageText(PatchLocale.Get("Complete"));
                break;
        }
    }
   
    /// <summary>
    /// Replaces any running fade with one that waits out the minimum display time, fades to 0 and
    /// then destroys the overlay.
    /// </summary>
    public void FadeOut(float duration = 0.3f, float minShowDuration = 1f)
    {
        if (this == null || m_canvasGroup == null)
        {
            return;
        }
        if (m_fadeCoroutine != null)
        {
            StopCoroutine(m_fadeCoroutine);
        }
        m_fadeCoroutine = StartCoroutine(FadeOutAndDestroy(duration, minShowDuration));
    }
    
    /// <summary>
    /// 强制关闭 ProgressUI（不 FadeOut，直接 Destroy）
    /// 用于：错误弹窗处理完毕后彻底关闭进度 UI
    /// </summary>
    public void DestroySilently()
    {
        // Unlike FadeOut, this skips the minimum display time and the fade; an error still held is
        // never shown.
        if (this == null)
        {
            return;
        }
        if (m_fadeCoroutine != null)
        {
            StopCoroutine(m_fadeCoroutine);
        }
        Destroy(gameObject);
    }
    
    /// <summary>
    /// FadeOut + 等最少显示时长 + Destroy（一气呵成）
    /// </summary>
    private IEnumerator FadeOutAndDestroy(float duration, float minShowDuration)
    {
        // 如果从 FadeIn 开始到现在不足 minShowDuration，先等够
        if (m_fadeInCompletedTime > 0f)
        {
            // The wait applies only once a fade-in has completed. Example: if the fade-in ended at
            // 10.2 s real time and FadeOut runs at 10.6 s with minShowDuration 1, it waits 0.6 s
            // before fading.
            float elapsed = Time.realtimeSinceStartup - m_fadeInCompletedTime;
            if (elapsed < minShowDuration)
            {
                Debug.Log($"[ProgressUI] 等待最少显示时长，还需 {minShowDuration - elapsed:F2}s");
                // Real time is used so the wait matches realtimeSinceStartup and ignores
                // Time.timeScale.
                yield return new WaitForSecondsRealtime(minShowDuration - elapsed);
            }
        }
        
        // Fades from full opacity whatever the current alpha, because FadeCanvasGroup first sets
        // alpha to the start value.
        yield return FadeCanvasGroup(1, 0, duration);
        Destroy(gameObject);
    }
    
    private IEnumerator FadeCanvasGroup(float from, float to, float duration)
    {
        // A zero or negative duration jumps straight to the target alpha.
        if (m_canvasGroup == null || duration <= 0)
        {
            if (m_canvasGroup != null) m_canvasGroup.alpha = to;
            yield break;
        }
        
        float elapsed = 0f;
        m_canvasGroup.alpha = from;
        
        while (elapsed < duration)
        {
            // Example: a 0.3 s fade with 0.1 s frames steps to about 0.33, 0.67 and then 1; scaled
            // deltaTime drives the steps.
            elapsed += Time.deltaTime;
            m_canvasGroup.alpha = Mathf.Lerp(from, to, Mathf.Clamp01(elapsed / duration));
            yield return null;
        }
        
        m_canvasGroup.alpha = to;
    }
    
    // ==================== 资源加载 ====================

    /// <summary>
    /// 尝试从资源包替换字体
    /// </summary>
    public void TryReplaceFont(ResourcePackage package)
    {
        // Runs on this component, so destroying the overlay stops a load that is still in
        // progress.
        StartCoroutine(LoadAndReplaceFont(package));
    }

    private IEnumerator LoadAndReplaceFont(ResourcePackage package)
    {
        yield return PatchLocale.LoadFontFromPackage(package);
        var loadedFont = PatchLocale.LoadedFont;
        // A null font leaves the current font in place.
        if (loadedFont == null) yield break;
        m_progressBar.ReplaceFont(loadedFont);
        Debug.Log("[ProgressUI] 已替换 UI 字体");
    }

    /// <summary>
    /// 尝试从 YooAsset 包替换背景图 Sprite（由调用方从 YooAssetConfig 传入资产路径）
    /// </summary>
    public void TryReplaceBackground(ResourcePackage package, string assetLocation)
    {
        StartCoroutine(LoadAndReplaceBackground(package, assetLocation));
    }

    private IEnumerator LoadAndReplaceBackground(ResourcePackage package, string assetLocation)
    {
        // A missing package or location leaves the default background.
        if (package == null || string.IsNullOrEmpty(assetLocation)) yield break;

        var handle = package.LoadAssetAsync<Sprite>(assetLocation);
        yield return handle;

        // The image is replaced only when the load succeeds and yields a Sprite; any other outcome
        // is ignored without logging.
        if (handle.Status == EOperationStatus.Succeed)
        {
            var newSprite = handle.AssetObject as Sprite;
            if (newSprite != null)
            {
                m_backgroundImage.ReplaceImage(newSprite);
            }
        }
    }
}
