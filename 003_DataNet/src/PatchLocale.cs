/*
 * Supplies localized strings and a font for the screens shown before hot-update content loads.
 * Initialize reads the language preference and loads a cached JSON text table from
 * persistentDataPath, falling back to built-in Chinese defaults. LoadAndCacheFromPackage writes
 * the matching TextAsset from a YooAsset package into that cache; it does not change the texts in
 * use, so the new texts apply at the next Initialize. LoadFontFromPackage sets LoadedFont.
 * Initialize must run first, because the loaders and GetFontAssetLocation all use the language it
 * stores.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using YooAsset;

/// <summary>
/// 热前资源语言管理器
/// 支持从热更包加载语言文本（TextAsset），本地缓存到 persistentDataPath
/// </summary>
public static class PatchLocale
{
    /// <summary>
    /// YooAsset 资源定位前缀（与热更包中的 TextAsset 资源路径对应）
    /// </summary>
    public const string AssetLocationPrefix = "PatchLocale/";

    private static string s_lang;
    /// <summary>
    /// Holds either the cached table or a copy of the defaults. Get still falls back to the
    /// defaults for keys the cache lacks.
    /// </summary>
    private static Dictionary<string, string> s_texts;

    // ========== 字体管理 ==========

    /// <summary>
    /// YooAsset 资源定位前缀（字体资源）
    /// </summary>
    public const string FontAssetPrefix = "Fonts/";

    /// <summary>
    /// 语言 → 字体资源名映射（Japanese/Korean 有专属字体，其余使用默认字体）
    /// </summary>
    private static Dictionary<string, string> s_fontMapping = new Dictionary<string, string>
    {
        { "Japanese", "font_jp_L" },
        { "Korean", "font_kr_L" },
    };

    /// <summary>默认字体资源名</summary>
    private const string DefaultFontName = "font_cnS_L";

    /// <summary>已从热更包加载的字体引用（null 表示使用内置字体）</summary>
    public static Font LoadedFont { get; private set; }

    /// <summary>
    /// The DownloadFmt entry carries two format placeholders for string.Format.
    /// </summary>
    private static readonly Dictionary<string, string> s_defaultTexts = new Dictionary<string, string>
    {
        { "Initializing",         "正在初始化..." },
        { "VersionCheck",         "正在检查版本..." },
        { "ManifestUpdate",       "正在更新资源清单..." },
        { "ResourceDownload",     "正在下载资源..." },
        { "DownloadFmt",          "正在下载资源 ({0}/{1} MB)" },
        { "DllLoading",           "正在加载游戏模块..." },
        { "Complete",             "加载完成..." },
        { "Retry",                "重试" },
        { "ForceUpdateTitle",     "版本更新" },
        { "ForceUpdateMessage",   "检测到新版本，请前往商店下载最新版本。" },
        { "OK",                   "确定" },
        { "ErrorTitle",           "错误" },
        { "NetworkErrorMessage",  "网络连接失败，请检查网络后重试。" },
    };

    public static void Initialize()
    {
        s_lang = ReadLanguagePreference();
        s_texts = TryLoadCachedTexts(s_lang);

        if (s_texts == null)
        {
            // A copy is taken so the built-in table itself is never modified.
            s_texts = new Dictionary<string, string>(s_defaultTexts);
            Debug.Log("[PatchLocale] 使用内置默认文本, lang=" + s_lang);
        }
        else
        {
            Debug.Log("[PatchLocale] 从本地缓存加载文本, lang=" + s_lang);
        }
    }

    /// <summary>
    /// 设置字体映射
    /// </summary>
    public static void SetFontMapping(Dictionary<string, string> mapping)
    {
        // Null is ignored and the previous mapping is kept. A non-null dictionary is stored as
        // given, keyed by language name.
        if (mapping != null)
            s_fontMapping = mapping;
    }

    public static string Get(string key)
    {
        // Lookup order is the loaded table, then the built-in defaults, then the key itself. A
        // cache missing "Retry" still yields the built-in text, and an unknown key such as "Foo"
        // returns "Foo".
        if (s_texts != null && s_texts.TryGetValue(key, out var value))
            return value;
        if (s_defaultTexts.TryGetValue(key, out var defaultValue))
            return defaultValue;
        return key;
    }

    /// <summary>
    /// 尝试从热更包加载最新的语言文件并更新本地缓存
    /// </summary>
    public static IEnumerator LoadAndCacheFromPackage(ResourcePackage package)
    {
        if (package == null) yield break;

        // Example: the language ChineseSimplified gives "PatchLocale/ChineseSimplified".
        string assetLocation = AssetLocationPrefix + s_lang;

        // 检查热更包中是否存在该语言文件（本地无资源时跳过）
        if (package.GetAssetInfo(assetLocation) == null)
        {
            Debug.Log("[PatchLocale] 热更包中未找到 " + assetLocation + "，跳过缓存");
            yield break;
        }

        var handle = package.LoadAssetAsync<TextAsset>(assetLocation);
        yield return handle;

        if (handle.Status == EOperationStatus.Succeed)
        {
            var textAsset = handle.AssetObject as TextAsset;
            if (textAsset != null)
            {
                // The raw text is written unchanged; ParseJson reads it on a later Initialize.
                SaveToCache(s_lang, textAsset.text);
                Debug.Log("[PatchLocale] 已缓存热更语言文件, lang=" + s_lang);
                yield break;
            }
        }

        // Reached when the load fails or the asset is not a TextAsset.
        Debug.LogWarning("[PatchLocale] 加载热更语言文件失败: " + assetLocation);
    }

    /// <summary>
    /// 获取当前语言对应的字体资源定位（用于从热更包加载）
    /// </summary>
    public static string GetFontAssetLocation()
    {
        // A language with no mapping, such as English, uses "Fonts/font_cnS_L"; Japanese gives
        // "Fonts/font_jp_L".
        string fontName = s_fontMapping.TryGetValue(s_lang, out var name) ? name : DefaultFontName;
        return FontAssetPrefix + fontName;
    }

    /// <summary>
    /// 从热更包加载当前语言对应的字体资源
    /// </summary>
    public static IEnumerator LoadFontFromPackage(ResourcePackage package)
    {
        if (package == null) yield break;

        string location = GetFontAssetLocation();

        // 检查热更包中是否存在该字体
        if (package.GetAssetInfo(location) == null)
        {
            Debug.LogWarning("[PatchLocale] 热更包中未找到字体 " + location + "，使用内置字体");
            yield break;
        }

        var handle = package.LoadAssetAsync<Font>(location);
        yield return handle;

        if (handle.Status == EOperationStatus.Succeed)
        {
            var font = handle.AssetObject as Font;
            if (font != null)
            {
                // LoadedFont is set only on success, so every failure path leaves it as it was.
                LoadedFont = font;
                Debug.Log("[PatchLocale] 已从热更包加载字体: " + location);
                yield break;
            }
        }

        Debug.LogWarning("[PatchLocale] 加载字体失败: " + location + "，使用内置字体");
    }

    // ========== 缓存读写 ==========

    private static string GetCacheDir()
    {
        return Path.Combine(Application.persistentDataPath, "PatchLocale");
    }

    private static string GetCachePath(string lang)
    {
        // Example: <persistentDataPath>/PatchLocale/English.json.
        return Path.Combine(GetCacheDir(), lang + ".json");
    }

    private static Dictionary<string, string> TryLoadCachedTexts(string lang)
    {
        string path = GetCachePath(lang);
        if (!File.Exists(path))
            return null;

        // Any read or parse exception returns null, so Initialize falls back to the defaults.
        try
        {
            string json = File.ReadAllText(path);
            return ParseJson(json);
        }
        catch (System.Exception e)
        {
            Debug.LogWarning("[PatchLocale] 读取缓存失败: " + e.Message);
            return null;
        }
    }

    private static void SaveToCache(string lang, string json)
    {
        try
        {
            string dir = GetCacheDir();
            // The directory is created on the first write. I/O failures are only logged.
            if (!Directory.Exists(dir))
                Directory.CreateDirectory(dir);

            string path = GetCachePath(lang);
            File.WriteAllText(path, json);
        }
        catch (System.Exception e)
        {
            Debug.LogWarning("[PatchLocale] 写入缓存失败: " + e.Message);
        }
    }

    // ========== 语言检测 ==========

    private static string ReadLanguagePreference()
    {
        // A stored "langRegion" value overrides the system language. Values are SystemLanguage
        // names, and the two normalizations below also decide the cache file name and the font
        // mapping key.
        string lang = PlayerPrefs.GetString("langRegion", Application.systemLanguage.ToString());

        if (lang == SystemLanguage.Chinese.ToString())
            lang = SystemLanguage.ChineseSimplified.ToString();
        else if (lang == "Unknown")
            lang = SystemLanguage.English.ToString();

        return lang;
    }

    // ========== JSON 解析（轻量版） ==========

    private static Dictionary<string, string> ParseJson(string json)
    {
        // Reads only a flat object whose values are strings. Empty input gives an empty table.
        var result = new Dictionary<string, string>();
        if (string.IsNullOrEmpty(json)) return result;

        json = json.Trim();
        // The text must start with '{'. The first and last characters are then dropped as the
        // braces.
        if (json.Length < 2 || json[0] != '{') return result;
        json = json.Substring(1, json.Length - 2);

        int i = 0;
        while (i < json.Length)
        {
            // Each pass finds a quoted key, the next colon and the next quoted value, then resumes
            // after the value. For example, {"OK":"Yes"} gives OK → Yes. A missing piece stops
            // parsing but keeps the pairs read so far, and a repeated key keeps its last value.
            int quoteStart = json.IndexOf('"', i);
            if (quoteStart < 0) break;
            int quoteEnd = FindClosingQuote(json, quoteStart + 1);
            if (quoteEnd < 0) break;
            string key = UnescapeJsonString(json.Substring(quoteStart + 1, quoteEnd - quoteStart - 1));

            int colon = json.IndexOf(':', quoteEnd + 1);
            if (colon < 0) break;
            int valStart = json.IndexOf('"', colon + 1);
            if (valStart < 0) break;
            int valEnd = FindClosingQuote(json, valStart + 1);
            if (valEnd < 0) break;
            string val = UnescapeJsonString(json.Substring(valStart + 1, valEnd - valStart - 1));

            result[key] = val;
            i = valEnd + 1;
        }
        return result;
    }

    private static int FindClosingQuote(string s, int start)
    {
        for (int i = start; i < s.Length; i++)
        {
            // A backslash skips the next character, so an escaped quote does not end the string.
            if (s[i] == '\\') i++;
            else if (s[i] == '"') return i;
        }
        return -1;
    }

    private static string UnescapeJsonString(string s)
    {
        // Strings without a backslash are returned unchanged. Only these four escape forms are
        // converted.
        if (s.IndexOf('\\') < 0) return s;
        return s.Replace("\\\"", "\"")
                .Replace("\\\\", "\\")
                .Replace("\\n", "\n")
                .Replace("\\t", "\t");
    }
}
