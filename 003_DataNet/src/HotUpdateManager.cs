/*
 * Drives the hot-update scene from start to finish. Awake sets landscape, never-sleep screen
 * settings and starts the Logo video; Start launches one coroutine that, after three frames,
 * builds the shared callbacks, ProgressUI, YooAsset initializer and force-update flow, then runs
 * YooAsset init, the force-update check, the package update and DLL loading in that order. The
 * m_isLogoFinished flag, set by the Logo callback, decides whether the progress UI fades out or is
 * removed, and gates every message box through WaitForLogoFinished.
 */
using System;
using System.Collections;
using UnityEngine;
using YooAsset;
using UnityEngine.Video;


// 热更主入口：组装流水线，逐步执行，不再包含任何业务逻辑或 UI 细节。
// 流水线步骤：YooAsset 初始化 → 强更检查 → 热更流程 → HybridCLR DLL 加载
// 对 UI 层完全隔离，通过 HotUpdateCallbacks 传递进度，UI 由 ProgressUI 类独立管理。
public class HotUpdateManager : MonoBehaviour
{
    [Header("Logo 设置")]
    [SerializeField] private VideoClip logoVideoClip;
    /// <summary>
    /// When false, or when no clip is set, the Logo counts as finished at once.
    /// </summary>
    [SerializeField] private bool playLogoOnStart = true;
    [SerializeField] private Color logoBackgroundColor = Color.black;

    [Header("弹窗预设")]
    [SerializeField] private GameObject beforePatchMessageBoxPrefab;

    [Header("热更背景图")]
    [SerializeField] private string hotUpdateBgLocation = "UI/HotUpdateBg";


    /// <summary>
    /// Written by OnLogoFinished and polled by the pipeline and by WaitForLogoFinished.
    /// </summary>
    private bool m_isLogoFinished = false;
    private HotUpdateCallbacks m_callbacks;
    private ProgressUI m_progressUI;
    private ForceUpdateFlow m_forceUpdateFlow;

    void Awake()
    {
        InitializeSettings();

        // 播放 Logo 视频
        if (playLogoOnStart && logoVideoClip != null)
        {
            // Logo 开始播放
            Debug.Log($"[HotUpdateManager] Logo 开始播放 @ {Time.realtimeSinceStartup}");
            // OnLogoFinished is called when playback ends; the two 0.3 values are passed straight
            // to LogoPlayer.
            LogoPlayer.PlayLogo(logoVideoClip, OnLogoFinished,
                0.3f, 0.3f, false, logoBackgroundColor);
        }
        else
        {
            m_isLogoFinished = true;
        }

        Debug.Log("[HotUpdateManager] 热更场景启动");
    }

    // ---- 流水线主协程 ----
    void Start()
    {
        StartCoroutine(DeferredInitAndUpdate());
    }

    // 延迟初始化协程：等待多帧让 Unity 引擎子系统就绪后再执行初始化
    private IEnumerator DeferredInitAndUpdate()
    {
        // 等待多帧，确保 Unity 渲染管线和资源子系统已初始化完毕
        for (int i = 0; i < 3; i++)
        {
            // Three empty frames pass before any initialisation runs.
            yield return null;
        }

        // Runs before ProgressUI and message boxes are created, since they read texts and fonts
        // from PatchLocale.
        PatchLocale.Initialize();

        // ---- 创建回调聚合（通过 Action 回调传递进度数据，主 DLL 不持有任何 UI 引用）----
        m_callbacks = new HotUpdateCallbacks();

        // ---- 创建 UI 控制器（所有 UI 元素的设计师交互点被封装在此）----
        m_progressUI = ProgressUI.Create(m_callbacks, beforePatchMessageBoxPrefab);

        // ---- 创建模块实例（不负责 UI，通过回调传递进度）----
        YooAssetInitializer yooAsset = new YooAssetInitializer(
            m_callbacks, m_progressUI, hotUpdateBgLocation);
        // Passes the Logo wait as a delegate, so the flow's dialogs appear only after the Logo.
        m_forceUpdateFlow = new ForceUpdateFlow(beforePatchMessageBoxPrefab, WaitForLogoFinished);

        yield return null;

        // ---- 第一步：YooAsset 初始化 ----
        yield return yooAsset.Initialize();
        // A missing package stops the pipeline here; nothing later runs and the scene is not
        // changed.
        if (yooAsset.Package == null)
        {
            Debug.LogError("[HotUpdateManager] YooAsset 初始化失败，流程终止");
            yield break;
        }
        Debug.Log("[YooAsset] 初始化成功，开始热更流程");

        // ---- 第二步：强更检查 ----
        yield return m_forceUpdateFlow.Run();

        // ---- 第三步：热更流程 ----
        bool updateOk = false;
        // A failed update is logged but not fatal; DLLs and scenes are then loaded from local
        // resources.
        yield return yooAsset.UpdatePackage(result => updateOk = result);
        if (!updateOk)
        {
            // 热更有异常，但错误已在 YooAsset 初始化器内部处理
            // 继续后续流程，使用本地资源运行
            Debug.LogWarning("[YooAsset] 热更流程存在错误，将使用本地资源继续");
        }

        var package = yooAsset.Package;

        // ---- 第四步：HybridCLR DLL 加载 ----
        m_callbacks.OnStageChanged?.Invoke(HotUpdateStage.DllLoading);
        Debug.Log("[HotUpdateManager] 开始加载热更 DLL");
        // DLL loading follows the update so that updated DLL assets are the ones loaded.
        yield return HybridCLR_Loader.LoadAllDlls(package);
        m_callbacks.OnStageProgress?.Invoke(1f);
        Debug.Log("[HotUpdateManager] 热更 DLL 加载完成");
        m_callbacks.OnStageChanged?.Invoke(HotUpdateStage.Complete);

        // ---- 第五步：通知完成 ----
        HotUpdateContext.Package = package;
        // When the Logo finished first the UI was already faded in, so it fades out; otherwise it
        // is removed without showing.
        if (m_isLogoFinished)
        {
            // Logo 已播放完，立即淡出进度界面
            m_progressUI.FadeOut(0.3f, 1f);
        }
        else
        {
            // Logo 尚未播放完，跳过显示进度界面，等待 Logo 播完
            Debug.Log("[HotUpdateManager] 加载在 Logo 播放期间完成，跳过进度界面显示");
            // When loading finishes during the Logo, the progress UI is removed silently and the
            // pipeline waits for the Logo to end.
            m_progressUI.DestroySilently();
            while (!m_isLogoFinished)
            {
                yield return null;
            }
        }
        // Sets Package again and flips IsReady, only after the Logo has ended.
        HotUpdateContext.MarkReady(package);

        Debug.Log("[HotUpdateManager] 热更流程全部完成，跳转至 loadingScene");
        // The next scene comes from the hot-update package rather than the build's scene list.
        var handle = package.LoadSceneAsync("loadingScene");
        yield return handle;
    }

    // ---- 生命周期管理 ----

    // Logo 播放完成回调
    private void OnLogoFinished()
    {
        // Setting the flag releases both the pipeline wait and any pending message box.
        m_isLogoFinished = true;
        // Logo 播放完成
        Debug.Log($"[HotUpdateManager] Logo 播放完成 @ {Time.realtimeSinceStartup}");
        // 委托 ProgressUI 处理 Logo 结束后的可见性（淡入背景等）
        if (m_progressUI != null)
        {
            // m_progressUI can still be null if the Logo ends before the deferred coroutine
            // creates it.
            m_progressUI.FadeIn(0.3f);
        }
    }


    // ---- 等待 Logo 播放协程 ----
    private IEnumerator WaitForLogoFinished()
    {
        // Returns at once when the Logo is already finished, otherwise checks the flag once per
        // frame.
        while (!m_isLogoFinished)
        {
            yield return null;
        }
    }

    // 游戏界面设置
    private static void InitializeSettings()
    {
        //设置屏幕为横屏
        Screen.orientation = ScreenOrientation.AutoRotation;
        // Autorotation is limited to the two landscape directions, so the screen can flip but
        // never turn portrait.
        Screen.autorotateToLandscapeLeft = true;
        Screen.autorotateToLandscapeRight = true;
        Screen.autorotateToPortrait = false;
        Screen.autorotateToPortraitUpsideDown = false;
        Screen.sleepTimeout = SleepTimeout.NeverSleep; //置屏幕不休眠
    }
}
