/*
 * Holds the build's distribution channel and per-store update links as a ScriptableObject asset,
 * loaded on first use from Resources. GetURL picks the store link for the running platform and
 * channel.
 */
using UnityEngine;
using UnityEngine.Events;

[CreateAssetMenu(fileName = "VersionConfigs", menuName = "Config/VersionConfigs")]
public class VersionConfigs : ScriptableObject
{
    [Header("--当前版本--")]
    public versionType curVersion;

    [Header("---强更检测地址---")]
    [Tooltip("强更检查用的 AccountServer 基础 URL，为空时跳过强更检查")]
    public string accountServerUrl;

    [Header("---各版本更新下载地址---")]
    public string URL_Android;
    public string URL_IOS;
    public string URL_IOS_CN;
    public string URL_TapTap;
    /// <summary>
    /// 游戏内 TDS SDK 下载地址
    /// </summary>
    public string URL_TapTapSDK_Update;
    public string URL_GB_TapTap;
    public string URL_OneStore;
    /// <summary>
    /// Cached after the first successful load. While the asset is missing, each access retries
    /// Resources.Load, logs an error and returns null.
    /// </summary>
    private static VersionConfigs _instance;

    public static VersionConfigs Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = Resources.Load<VersionConfigs>("VersionConfigs");
                if (_instance == null)
                {
                    Debug.LogError("[VersionConfigs] Resources/VersionConfigs 未找到，请创建并放入 Resources 目录");
                }
            }
            return _instance;
        }
    }

    /// <summary>
    /// iOS, macOS and tvOS players choose only between the CN iOS and global iOS links; other
    /// platforms go by curVersion. Example: CN_TapTap returns URL_TapTapSDK_Update when it is
    /// non-empty and otherwise URL_TapTap. Any unlisted channel also falls back to URL_TapTap.
    /// </summary>
    public string GetURL()
    {
        // iOS / macOS / tvOS 逻辑
        if (Application.platform == RuntimePlatform.IPhonePlayer ||
            Application.platform == RuntimePlatform.OSXPlayer ||
            Application.platform == RuntimePlatform.tvOS)
        {
            if (curVersion == versionType.CN_IOS)
                return URL_IOS_CN;
            return URL_IOS;
        }

        // Android 等逻辑
        switch (curVersion)
        {
            case versionType.GooglePlay:
                return URL_Android;
            case versionType.CN_TapTap:
                return !string.IsNullOrEmpty(URL_TapTapSDK_Update) ? URL_TapTapSDK_Update : URL_TapTap;
            case versionType.GB_TapTap:
                return URL_GB_TapTap;
            case versionType.OneStoreKR:
                return URL_OneStore;
            default:
                return URL_TapTap;
        }
    }
}
