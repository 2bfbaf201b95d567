// Stand-in for Unity's Application, Screen and PlayerPrefs: paths under the run's folder, a fixed screen, prefs kept in a file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXPlayer = 1, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13, tvOS = 31
    }

    public enum NetworkReachability { NotReachable, ReachableViaLocalAreaNetwork = 2 }
    public enum SystemLanguage
    {
        Chinese = 6, English = 10, Japanese = 22, Korean, ChineseSimplified = 40, ChineseTraditional, Unknown
    }

    public static class Application
    {
        internal static bool m_quitRequested;
        static string s_root;

        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived;
        public static event LogCallback logMessageReceivedThreaded;
        public static event Action quitting;
        public static event Func<bool> wantsToQuit;
        public static event Action<bool> focusChanged;

        internal static void RaiseLog(string condition, string stack, LogType type)
        {
            logMessageReceived?.Invoke(condition, stack, type);
            logMessageReceivedThreaded?.Invoke(condition, stack, type);
        }

        // The run's own folder: the project's Assets/ is found above the program, else (a program built into
        // another folder) above the working folder or above this file's own source; persistent data lives beside the program.
        static string Root
        {
            get
            {
                if (s_root != null) return s_root;
                var dir = FindAssetsAbove(AppContext.BaseDirectory) ?? FindAssetsAbove(Environment.CurrentDirectory) ?? FindAssetsAbove(SourceFolder());
                return s_root = dir?.FullName ?? AppContext.BaseDirectory;
            }
        }

        static string SourceFolder([System.Runtime.CompilerServices.CallerFilePath] string file = "") => Path.GetDirectoryName(file) ?? "";

        static DirectoryInfo FindAssetsAbove(string start)
        {
            if (string.IsNullOrEmpty(start)) return null;
            var dir = new DirectoryInfo(start);
            while (dir != null && !Directory.Exists(Path.Combine(dir.FullName, "Assets"))) dir = dir.Parent;
            return dir;
        }

        public static string dataPath => Path.Combine(Root, "Assets").Replace('\\', '/');
        public static string streamingAssetsPath => Path.Combine(dataPath, "StreamingAssets").Replace('\\', '/');
        public static string persistentDataPath
        {
            get
            {
                var p = Path.Combine(AppContext.BaseDirectory, "PersistentData");
                Directory.CreateDirectory(p);
                return p.Replace('\\', '/');
            }
        }

        public static RuntimePlatform platform { get; set; } = RuntimePlatform.LinuxPlayer;
        public static bool isEditor => false;
        public static bool isMobilePlatform => platform == RuntimePlatform.Android || platform == RuntimePlatform.IPhonePlayer;
        public static bool isPlaying => true;
        public static string version { get; set; } = "1.0.0";
        public static string identifier { get; set; } = "com.jalmedex.game";
        public static SystemLanguage systemLanguage { get; set; } = SystemLanguage.English;
        public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;
        public static int targetFrameRate { get; set; } = -1;
        public static string lastOpenedURL { get; private set; }

        /// <summary>
        /// Unlike Unity, which opens the URL in the system browser or handler, this stub only
        /// stores it in lastOpenedURL and logs it.
        /// </summary>
        public static void OpenURL(string url)
        {
            lastOpenedURL = url;
            Debug.Log($"[Application] OpenURL {url}");
        }

        public static void Quit() => Quit(0);

        /// <summary>
        /// Unlike Unity, whose player process ends, this stub only sets the flag that HasQuit
        /// reads, sends OnApplicationQuit, raises quitting and saves the prefs; the program goes on
        /// running afterwards.
        /// </summary>
        public static void Quit(int exitCode)
        {
            if (wantsToQuit != null && wantsToQuit.GetInvocationList().Cast<Func<bool>>().Any(f => !f())) return;
            m_quitRequested = true;
            Lifecycle.BroadcastAll("OnApplicationQuit", null);
            quitting?.Invoke();
            PlayerPrefs.Save();
            Debug.Log($"[Application] Quit({exitCode})");
        }

        public static bool HasQuit => m_quitRequested;
    }

    public enum ScreenOrientation { LandscapeLeft = 3, AutoRotation = 5 }
    public enum DeviceOrientation { LandscapeLeft = 3, LandscapeRight }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }

    public struct Resolution
    {
        public int width;
        public int height;
        public int refreshRate;
        public override string ToString() => $"{width} x {height} @ {refreshRate}Hz";
    }

    public static class Screen
    {
        public static int width { get; private set; } = 1920;
        public static int height { get; private set; } = 1080;
        /// <summary>
        /// A fixed value here, while Unity reports the real display's density.
        /// </summary>
        public static float dpi => 326f;
        public static ScreenOrientation orientation { get; set; } = ScreenOrientation.LandscapeLeft;
        public static bool autorotateToLandscapeLeft { get; set; } = true;
        public static bool autorotateToLandscapeRight { get; set; } = true;
        public static bool autorotateToPortrait { get; set; }
        public static bool autorotateToPortraitUpsideDown { get; set; }
        public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
        public static bool fullScreen { get; set; } = true;
        /// <summary>
        /// Always the whole screen here, while Unity gives a smaller rectangle on displays with
        /// notches or rounded corners.
        /// </summary>
        public static Rect safeArea => new Rect(0, 0, width, height);
        public static Resolution currentResolution => new Resolution { width = width, height = height, refreshRate = 60 };

        public static void SetResolution(int w, int h, bool fullscreen) { width = w; height = h; fullScreen = fullscreen; }
        /// <summary>
        /// The preferred refresh rate is ignored here, and currentResolution stays at 60, while
        /// Unity asks the display for that rate.
        /// </summary>
        public static void SetResolution(int w, int h, bool fullscreen, int preferredRefreshRate) => SetResolution(w, h, fullscreen);
    }

    public static class PlayerPrefs
    {
        static Dictionary<string, object> s_prefs;

        static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt");

        static Dictionary<string, object> Prefs
        {
            get
            {
                if (s_prefs != null) return s_prefs;
                s_prefs = new Dictionary<string, object>();
                if (File.Exists(FilePath))
                    foreach (var line in File.ReadAllLines(FilePath))
                    {
                        var parts = line.Split('\t');
                        if (parts.Length != 3) continue;
                        string value = Uri.UnescapeDataString(parts[2]);
                        s_prefs[Uri.UnescapeDataString(parts[0])] = parts[1] switch
                        {
                            "i" => int.Parse(value),
                            "f" => float.Parse(value, System.Globalization.CultureInfo.InvariantCulture),
                            _ => (object)value
                        };
                    }
                return s_prefs;
            }
        }

        public static void SetInt(string key, int value) => Prefs[key] = value;
        public static void SetFloat(string key, float value) => Prefs[key] = value;
        public static void SetString(string key, string value) => Prefs[key] = value ?? "";
        public static int GetInt(string key) => GetInt(key, 0);
        public static int GetInt(string key, int defaultValue) => Prefs.TryGetValue(key, out var v) && v is int i ? i : defaultValue;
        public static float GetFloat(string key, float defaultValue) => Prefs.TryGetValue(key, out var v) && v is float f ? f : defaultValue;
        public static string GetString(string key) => GetString(key, "");
        public static string GetString(string key, string defaultValue) => Prefs.TryGetValue(key, out var v) && v is string s ? s : defaultValue;
        public static bool HasKey(string key) => Prefs.ContainsKey(key);
        public static void DeleteKey(string key) => Prefs.Remove(key);
        public static void DeleteAll() => Prefs.Clear();

        public static void Save()
        {
            var lines = Prefs.Select(kv => string.Join("\t", Uri.EscapeDataString(kv.Key),
                kv.Value is int ? "i" : kv.Value is float ? "f" : "s",
                Uri.EscapeDataString(Convert.ToString(kv.Value, System.Globalization.CultureInfo.InvariantCulture))));
            File.WriteAllLines(FilePath, lines);
        }
    }
}
