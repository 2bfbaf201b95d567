/*
 * Plays a logo video full-screen above other UI, then fades it out and destroys itself. PlayLogo
 * creates a GameObject with this component and runs PlayWithCallback on it. That coroutine awaits
 * Play, invokes the caller's callback, then starts FadeOutAndDestroy. Play builds an overlay
 * canvas, prepares a VideoPlayer that renders into a size-capped RenderTexture, fades the canvas
 * in, starts playback, and waits until the clip ends or Update flags a skip. The isPlaying flag
 * and the component's enabled state pass control between the coroutine and Update. Cleanup unhooks
 * the end event and frees the texture, and OnDestroy runs it again.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;

/// <summary>
/// Logo 视频播放器
/// 职责：UI 构建 + 生命周期管理
/// </summary>
public class LogoPlayer : MonoBehaviour
{
    // ========== 视频设置 ==========
    [Header("视频设置")]
    [SerializeField] private VideoClip videoClip;

    // ========== 背景设置 ==========
    [Header("背景设置")]
    [SerializeField] private Color backgroundColor = Color.black;

    // ========== 淡入淡出 ==========
    [Header("淡入淡出")]
    [SerializeField] private float fadeInDuration = 0.3f;
    [SerializeField] private float fadeOutDuration = 0.3f;

    // ========== 跳过设置 ==========
    [Header("跳过设置")]
    [SerializeField] private bool allowSkip = true;

    // ========== 性能设置 ==========
    [Header("性能设置")]
    [SerializeField] private int maxRenderTextureSize = 1920;

    // ========== UI 引用（运行时创建） ==========
    private GameObject canvasObj;
    private CanvasGroup canvasGroup;
    private RawImage videoRawImage;
    private VideoPlayer videoPlayer;
    private RenderTexture renderTexture;

    // ========== 状态 ==========
    private bool isSkipped;
    /// <summary>
    /// isSkipped is set by Update and isVideoFinished by loopPointReached; either one ends Play's
    /// wait loop.
    /// </summary>
    private bool isVideoFinished;
    private bool isPlaying;
    private float playElapsed;
    private bool videoStarted;
    /// <summary>
    /// Seconds the video must run before a click or touch counts as a skip, so input already in
    /// progress when the logo appears does not end it at once.
    /// </summary>
    private const float MIN_PLAY_BEFORE_SKIP = 0.5f;

    /// <summary>
    /// Holds the newest instance. FadeOutAndDestroy clears it only if it still points at that
    /// instance, so an earlier player finishing does not unset a later one.
    /// </summary>
    public static LogoPlayer Current { get; private set; }

    private void Awake()
    {
        // Update stays off until Play has started the video, so skip input is ignored during
        // preparation and the fade-in.
        enabled = false;
    }

    /// <summary>
    /// 静态便捷方法：播放 Logo，完成后回调并淡出销毁
    /// </summary>
    public static void PlayLogo(VideoClip clip, Action onComplete = null,
        float fadeIn = 0.3f, float fadeOut = 0.3f, bool canSkip = true, Color? bgColor = null)
    {
        // A null clip completes at once without creating an object, so the caller still gets its
        // callback.
        if (clip == null) { onComplete?.Invoke(); return; }

        var go = new GameObject("LogoPlayer");
        var player = go.AddComponent<LogoPlayer>();
        Current = player;
        player.videoClip = clip;
        player.fadeInDuration = fadeIn;
        player.fadeOutDuration = fadeOut;
        player.allowSkip = canSkip;
        player.backgroundColor = bgColor ?? Color.black;
        // The coroutine runs on the new component, so destroying its GameObject also stops the
        // coroutine.
        player.StartCoroutine(player.PlayAndKeep(onComplete));
    }

    private IEnumerator PlayAndKeep(Action onComplete)
    {
        yield return PlayWithCallback(onComplete);
    }

    /// <summary>淡出并销毁</summary>
    public void FadeOut()
    {
        StartCoroutine(FadeOutAndDestroy());
    }

    private IEnumerator FadeOutAndDestroy()
    {
        while (isPlaying) yield return null;
        enabled = false;
        // Starts from the current alpha, so a fade-out that interrupts a partial fade-in does not
        // jump to full opacity.
        float from = canvasGroup != null ? canvasGroup.alpha : 1f;
        yield return FadeCanvasGroup(from, 0f, fadeOutDuration);
        Cleanup();
        if (Current == this) Current = null;
        Destroy(gameObject);
    }

    /// <summary>
    /// 播放视频（核心方法）
    /// </summary>
    public IEnumerator Play()
    {
        isSkipped = false;
        isVideoFinished = false;
        videoStarted = false;
        playElapsed = 0f;

        // With no clip nothing is built. PlayWithCallback still invokes the callback and fades
        // out, and that fade ends at once because canvasGroup is null.
        if (videoClip == null) yield break;

        CreateUIStructure();

        // The canvas stays transparent until preparation has succeeded.
        canvasGroup.alpha = 0f;

        // 创建 VideoPlayer
        videoPlayer = gameObject.AddComponent<VideoPlayer>();
        videoPlayer.playOnAwake = false;
        videoPlayer.clip = videoClip;
        videoPlayer.renderMode = VideoRenderMode.RenderTexture;
        videoPlayer.isLooping = false;
        videoPlayer.loopPointReached += OnVideoFinished;

        // 音频配置
        videoPlayer.audioOutputMode = VideoAudioOutputMode.Direct;
        // Audio track 0 is sent directly to the output at the level LogoAudioSettings reports.
        videoPlayer.SetDirectAudioVolume(0, LogoAudioSettings.GetEffectiveVolume());

        // 计算分辨率
        int targetWidth = (int)videoClip.width;
        int targetHeight = (int)videoClip.height;

        // A reported size of zero falls back to the screen size.
        if (targetWidth <= 0) targetWidth = Screen.width;
        if (targetHeight <= 0) targetHeight = Screen.height;

        // Example: a 3840×2160 clip with a limit of 1920 gives scale = min(0.5, 0.889) = 0.5, so
        // the texture is 1920×1080. Clips within the limit keep scale 1.
        float scale = 1f;
        if (targetWidth > maxRenderTextureSize || targetHeight > maxRenderTextureSize)
        {
            scale = Mathf.Min(maxRenderTextureSize / (float)targetWidth, maxRenderTextureSize / (float)targetHeight);
        }

        int finalWidth = Mathf.RoundToInt(targetWidth * scale);
        int finalHeight = Mathf.RoundToInt(targetHeight * scale);

        // 创建 RenderTexture
        renderTexture = new RenderTexture(finalWidth, finalHeight, 0, RenderTextureFormat.ARGB32);
        renderTexture.Create();
        videoPlayer.targetTexture = renderTexture;
        videoRawImage.texture = renderTexture;

        // 等待 prepareCompleted
        bool isPrepared = false;
        // The lambda captures the local flag. The handler is removed after the wait so it cannot
        // fire later.
        VideoPlayer.EventHandler onPrepared = (vp) => isPrepared = true;
        videoPlayer.prepareCompleted += onPrepared;
        videoPlayer.enabled = true;
        videoPlayer.Prepare();

        // The timeout is counted in scaled frame time through Time.deltaTime.
        float prepareTimeout = 10f;
        float elapsed = 0f;
        while (!isPrepared && elapsed < prepareTimeout)
        {
            elapsed += Time.deltaTime;
            yield return null;
        }

        videoPlayer.prepareCompleted -= onPrepared;

        // Both early exits free the texture and return; PlayWithCallback still runs the callback
        // and the fade-out afterwards.
        if (!isPrepared) { Cleanup(); yield break; }
        if (isSkipped) { Cleanup(); yield break; }

        // 淡入后播放
        isPlaying = true;
        yield return FadeCanvasGroup(0f, 1f, fadeInDuration);

        if (!videoPlayer.enabled) videoPlayer.enabled = true;
        // A VideoPlayer on an inactive object cannot play, so Play gives up if the object was
        // deactivated during the fade-in.
        if (!videoPlayer.gameObject.activeInHierarchy) { Cleanup(); yield break; }

        videoPlayer.Play();
        videoStarted = true;
        // Reset here so the skip delay counts from the real start of playback.
        playElapsed = 0f;

        // 激活 Update() 做跳过检测（只在视频开始后启用）
        this.enabled = true;

        // 等待视频播完（Update 中检测跳过）
        while (!isVideoFinished && !isSkipped && videoPlayer != null)
            yield return null;

        // The wait loop also ends if the VideoPlayer is destroyed. Only a skip needs an explicit
        // Stop; a clip that ended on its own is already stopped.
        if (isSkipped && videoPlayer != null)
            videoPlayer.Stop();

        // Clearing isPlaying releases FadeOutAndDestroy's wait. Disabling the component stops skip
        // checks.
        isPlaying = false;
        this.enabled = false;
    }

    private IEnumerator PlayWithCallback(Action onComplete)
    {
        yield return Play();
        // The callback runs before the fade-out starts, while the logo still covers the screen, so
        // the caller can prepare what lies beneath it.
        onComplete?.Invoke();
        FadeOut();
    }

    private void OnVideoFinished(VideoPlayer vp)
    {
        isVideoFinished = true;
    }

    private void CreateUIStructure()
    {
        // Canvas
        canvasObj = new GameObject("LogoCanvas");
        // Layer 5 is Unity's built-in UI layer.
        canvasObj.layer = 5;
        canvasObj.transform.SetParent(transform);
        var canvas = canvasObj.AddComponent<Canvas>();
        canvas.renderMode = RenderMode.ScreenSpaceOverlay;
        // 32767 is the highest sorting order a canvas accepts, so the logo draws above other
        // overlay canvases.
        canvas.sortingOrder = 32767;

        var scaler = canvasObj.AddComponent<CanvasScaler>();
        scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
        bool isPortrait = videoClip != null && videoClip.height > videoClip.width;
        // Clips taller than wide use a portrait reference resolution; all others use a landscape
        // one. A match value of 0 scales by width only.
        scaler.referenceResolution = isPortrait ? new Vector2(1080, 2340) : new Vector2(2048, 1536);
        scaler.matchWidthOrHeight = 0f;

        canvasGroup = canvasObj.AddComponent<CanvasGroup>();
        // Clicks pass through the canvas; skipping reads Input directly in Update rather than
        // using UI events.
        canvasGroup.blocksRaycasts = false;
        canvasGroup.interactable = false;

        // Background
        var bgObj = new GameObject("Background") { layer = 5 };
        bgObj.transform.SetParent(canvasObj.transform, false);
        var bgImage = bgObj.AddComponent<Image>();
        bgImage.color = backgroundColor;
        bgImage.raycastTarget = false;
        var bgRect = bgObj.GetComponent<RectTransform>();
        bgRect.anchorMin = Vector2.zero;
        bgRect.anchorMax = Vector2.one;
        bgRect.offsetMin = Vector2.zero;
        bgRect.offsetMax = Vector2.zero;

        // VideoImage
        var videoImageObj = new GameObject("VideoImage");
        videoImageObj.layer = 5;
        videoImageObj.transform.SetParent(canvasObj.transform, false);
        videoRawImage = videoImageObj.AddComponent<RawImage>();
        videoRawImage.color = Color.white;
        videoRawImage.raycastTarget = false;
        var videoRect = videoImageObj.GetComponent<RectTransform>();
        // The image spans the full width and is centred vertically. The AspectRatioFitter derives
        // its height from its width: a 1920×1080 clip gives 1.778, so a 1080-unit-wide image is
        // about 607 units tall. When the height is unknown it falls back to 16:9.
        videoRect.anchorMin = new Vector2(0f, 0.5f);
        videoRect.anchorMax = new Vector2(1f, 0.5f);
        videoRect.pivot = new Vector2(0.5f, 0.5f);
        videoRect.anchoredPosition = Vector2.zero;
        videoRect.offsetMin = new Vector2(0f, videoRect.offsetMin.y);
        videoRect.offsetMax = new Vector2(0f, videoRect.offsetMax.y);

        var aspectFitter = videoImageObj.AddComponent<AspectRatioFitter>();
        aspectFitter.aspectMode = AspectRatioFitter.AspectMode.WidthControlsHeight;
        aspectFitter.aspectRatio = (videoClip != null && videoClip.height > 0)
            ? (float)videoClip.width / videoClip.height
            : 16f / 9f;
    }

    private void Update()
    {
        // Skip checks run only after playback has begun and only if skipping is allowed.
        if (!isPlaying || !allowSkip || !videoStarted) return;

        playElapsed += Time.deltaTime;
        if (playElapsed < MIN_PLAY_BEFORE_SKIP) return;

        bool isClick = Input.GetMouseButtonDown(0);
        // Only a touch in its Began phase counts, so a finger already resting on the screen does
        // not skip.
        bool isTouch = Input.touchCount > 0 && Input.GetTouch(0).phase == TouchPhase.Began;
        if (isClick || isTouch)
        {
            isSkipped = true;
        }
    }

    private IEnumerator FadeCanvasGroup(float from, float to, float duration)
    {
        // A missing group or a zero or negative duration snaps straight to the target alpha.
        if (canvasGroup == null || duration <= 0)
        {
            if (canvasGroup != null) canvasGroup.alpha = to;
            yield break;
        }

        float elapsed = 0;
        while (elapsed < duration)
        {
            // A destroyed canvas compares equal to null, so the fade ends quietly if the canvas
            // disappears mid-fade.
            if (canvasGroup == null) yield break;
            elapsed += Time.deltaTime;
            canvasGroup.alpha = Mathf.Lerp(from, to, elapsed / duration);
            yield return null;
        }
        if (canvasGroup != null) canvasGroup.alpha = to;
    }

    private void Cleanup()
    {
        if (videoPlayer != null)
            videoPlayer.loopPointReached -= OnVideoFinished;

        if (renderTexture != null)
        {
            // Release frees the texture's GPU memory before Destroy removes the asset object.
            renderTexture.Release();
            Destroy(renderTexture);
        }
    }

    private void OnDestroy()
    {
        // Frees resources even when the GameObject is destroyed by something other than
        // FadeOutAndDestroy.
        Cleanup();
    }

    /// <summary>
    /// Because of these attributes, calls to these helpers compile away outside the editor and
    /// development builds.
    /// </summary>
    [System.Diagnostics.Conditional("UNITY_EDITOR")]
    [System.Diagnostics.Conditional("DEVELOPMENT_BUILD")]
    private static void LogWarning(string msg)
    {
        Debug.LogWarning($"[LogoPlayer] {msg}");
    }

    [System.Diagnostics.Conditional("UNITY_EDITOR")]
    [System.Diagnostics.Conditional("DEVELOPMENT_BUILD")]
    private static void LogError(string msg)
    {
        Debug.LogError($"[LogoPlayer] {msg}");
    }
}
