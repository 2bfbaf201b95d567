// Stand-in for Unity's Time and Debug: a frame clock stepped by the driver, and logging to the console.
using System;
using System.Diagnostics;

namespace UnityEngine
{
    public static class Time
    {
        static readonly Stopwatch s_real = Stopwatch.StartNew();
        static float s_timeScale = 1f;

        public static float time { get; private set; }
        public static double timeAsDouble => time;
        public static float deltaTime { get; private set; }
        public static float unscaledTime { get; private set; }
        public static double unscaledTimeAsDouble => unscaledTime;
        public static float unscaledDeltaTime { get; private set; }
        public static float smoothDeltaTime => deltaTime;
        public static float fixedTime => time;
        public static float fixedUnscaledTime => unscaledTime;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float fixedUnscaledDeltaTime => fixedDeltaTime;
        public static float maximumDeltaTime { get; set; } = 0.3333333f;
        public static float timeSinceLevelLoad => time - s_levelLoadTime;
        public static int frameCount { get; private set; }
        public static int renderedFrameCount => frameCount;
        public static int captureFramerate { get; set; }
        public static float realtimeSinceStartup => (float)s_real.Elapsed.TotalSeconds;
        public static double realtimeSinceStartupAsDouble => s_real.Elapsed.TotalSeconds;
        public static float timeScale
        {
            get => s_timeScale;
            set { if (value < 0) throw new ArgumentException("Time.timeScale is out of range."); s_timeScale = value; }
        }

        static float s_levelLoadTime;

        internal static void Advance(float dt)
        {
            frameCount++;
            unscaledDeltaTime = dt;
            unscaledTime += dt;
            deltaTime = dt * s_timeScale;
            time += deltaTime;
        }

        internal static void LevelLoaded() => s_levelLoadTime = time;

        internal static void Reset()
        {
            time = deltaTime = unscaledTime = unscaledDeltaTime = s_levelLoadTime = 0;
            frameCount = 0;
            s_timeScale = 1f;
        }
    }

    public enum LogType { Error, Assert, Warning, Log, Exception }

    public interface ILogger
    {
        bool logEnabled { get; set; }
        LogType filterLogType { get; set; }
        void Log(object message);
    }

    public class Logger : ILogger
    {
        internal Logger() { }
        public bool logEnabled { get; set; } = true;
        public LogType filterLogType { get; set; } = LogType.Log;
        public void Log(object message) => Debug.Log(message);
    }

    public static class Debug
    {
        public static ILogger unityLogger { get; } = new Logger();
        public static bool isDebugBuild => true;
        public static bool developerConsoleVisible { get; set; }

        static void Write(LogType type, object message, Object context = null)
        {
            if (!unityLogger.logEnabled) return;
            var filter = unityLogger.filterLogType;
            if (type != LogType.Exception && filter != LogType.Exception && type > filter) return;
            string text = message is null ? "Null" : message.ToString();
            string prefix = type switch { LogType.Warning => "[Warning] ", LogType.Error => "[Error] ", LogType.Exception => "[Exception] ", LogType.Assert => "[Assert] ", _ => "" };
            Console.WriteLine(prefix + text);
            Application.RaiseLog(text, type == LogType.Exception ? (message as Exception)?.StackTrace ?? "" : "", type);
        }

        public static void Log(object message) => Write(LogType.Log, message);
        public static void Log(object message, Object context) => Write(LogType.Log, message, context);
        public static void LogFormat(string format, params object[] args) => Write(LogType.Log, string.Format(format, args));
        public static void LogFormat(Object context, string format, params object[] args) => Write(LogType.Log, string.Format(format, args));
        public static void LogWarning(object message) => Write(LogType.Warning, message);
        public static void LogWarning(object message, Object context) => Write(LogType.Warning, message, context);
        public static void LogWarningFormat(string format, params object[] args) => Write(LogType.Warning, string.Format(format, args));
        public static void LogWarningFormat(Object context, string format, params object[] args) => Write(LogType.Warning, string.Format(format, args));
        public static void LogError(object message) => Write(LogType.Error, message);
        public static void LogError(object message, Object context) => Write(LogType.Error, message, context);
        public static void LogErrorFormat(string format, params object[] args) => Write(LogType.Error, string.Format(format, args));
        public static void LogErrorFormat(Object context, string format, params object[] args) => Write(LogType.Error, string.Format(format, args));
        public static void LogException(Exception exception) => Write(LogType.Exception, exception);
        public static void LogException(Exception exception, Object context) => Write(LogType.Exception, exception, context);
        public static void LogAssertion(object message) => Write(LogType.Assert, message);

        public static void Assert(bool condition) { if (!condition) Write(LogType.Assert, "Assertion failed"); }
        public static void Assert(bool condition, object message) { if (!condition) Write(LogType.Assert, message); }
        public static void Assert(bool condition, string message) { if (!condition) Write(LogType.Assert, message); }
        public static void Assert(bool condition, object message, Object context) { if (!condition) Write(LogType.Assert, message); }
        public static void AssertFormat(bool condition, string format, params object[] args) { if (!condition) Write(LogType.Assert, string.Format(format, args)); }

        public static void DrawLine(Vector3 start, Vector3 end) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration = 0f, bool depthTest = true) { }
        public static void DrawRay(Vector3 start, Vector3 dir) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration = 0f, bool depthTest = true) { }
        public static void Break() { }
        public static void ClearDeveloperConsole() { }
    }

    public class UnityException : Exception
    {
        public UnityException() { }
        public UnityException(string message) : base(message) { }
        public UnityException(string message, Exception inner) : base(message, inner) { }
    }

    public class MissingReferenceException : Exception
    {
        public MissingReferenceException() { }
        public MissingReferenceException(string message) : base(message) { }
    }

    public class MissingComponentException : Exception
    {
        public MissingComponentException(string message) : base(message) { }
    }

    public class UnassignedReferenceException : Exception
    {
        public UnassignedReferenceException(string message) : base(message) { }
    }
}
