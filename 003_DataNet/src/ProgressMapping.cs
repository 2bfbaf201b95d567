/*
 * Splits overall loading progress into fixed ranges for each startup stage, with one table for
 * runs that download and one for runs that do not. MapToTotal converts a stage's own 0–1 progress
 * into its range.
 */
using UnityEngine;

/// <summary>
/// 进度映射工具
/// </summary>
public static class ProgressMapping
{
    /// <summary>将阶段内的 0~1 进度映射到总进度区间</summary>
    public static float MapToTotal(float stageProgress, float rangeStart, float rangeEnd)
    {
        // Example: halfway through ResourceDownload (0.15, 0.85) gives 0.5. Input outside 0–1 is
        // clamped first.
        return Mathf.Lerp(rangeStart, rangeEnd, Mathf.Clamp01(stageProgress));
    }

    // 有下载：Initializing→VersionCheck→ManifestUpdate→ResourceDownload→DllLoading
    public static readonly (float start, float end) Initializing = (0f, 0f);
    public static readonly (float start, float end) VersionCheck = (0f, 0.05f);
    public static readonly (float start, float end) ManifestUpdate = (0.05f, 0.15f);
    public static readonly (float start, float end) ResourceDownload = (0.15f, 0.85f);
    public static readonly (float start, float end) DllLoading = (0.85f, 1f);

    // 无下载：Initializing→VersionCheck→ManifestUpdate→DllLoading（跳过下载）
    public static readonly (float start, float end) NoDownload_VersionCheck = (0f, 0.05f);
    public static readonly (float start, float end) NoDownload_ManifestUpdate = (0.05f, 0.15f);
    /// <summary>
    /// Without a download, DLL loading takes the remaining 0.15–1.
    /// </summary>
    public static readonly (float start, float end) NoDownload_DllLoading = (0.15f, 1f);
}
