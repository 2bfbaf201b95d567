/*
 * Scales the screen resolution from the device's native size, which is captured once into static
 * fields so that every later call scales from the original size and not from an already reduced
 * one. SetResolution also sets a 60 fps frame-rate target and captures the size itself if nothing
 * did so earlier.
 */
using JalmeDex;

public class CommonData
{
    // 返回原生分辨率（在 SetResolution 把 Unity 缩放去除后的真实设备分辨率）
    public static float deviceResolutionW;
    public static float deviceResolutionH;

    public static float whScale = 0.75f;
    public static float whScaleLow = 0.5f;
    public static float whScaleHigh = 1.0f;

    private static bool _nativeResolutionCaptured = false;

    /// <summary>在初始化阶段调用，捕获原生分辨率（SetResolution 前/游戏启动时）</summary>
    public static void CaptureNativeResolution()
    {
        if (!_nativeResolutionCaptured)
        {
            deviceResolutionW = UnityEngine.Screen.width;
            deviceResolutionH = UnityEngine.Screen.height;
            _nativeResolutionCaptured = true;
        }
    }

    public static void SetResolution(float whScale)
    {
        UnityEngine.Application.targetFrameRate = 60;

        CaptureNativeResolution();

        // The parameter hides the static field, so CommonData.whScale here means the 0.75 default.
        // On small screens the scale is raised to at least that value. An 800x600 device asked for
        // 0.5 gets 0.75 and ends at 600x450, while 1920x1080 at 0.5 gives 960x540.
        if (deviceResolutionW <= 960 || deviceResolutionH <= 540)
        {
            if(whScale < CommonData.whScale)
            {
                whScale = CommonData.whScale;
            }
        }
        // 依据原生分辨率计算目标尺寸
        int targetW = (int)(deviceResolutionW * whScale);
        int targetH = (int)(deviceResolutionH * whScale);
        // 设置相同分辨率时，Unity 会忽略这次调用（不抛异常），直接返回原分辨率并 DisplayMode.FullScreen；
        // 再用更低分辨率可完成真实切换。
        UnityEngine.Screen.SetResolution(targetW, targetH, true, 60);
    }
}
