// Stand-in for Unity's Time and Debug: a frame clock stepped by the driver, and logging to the console.
using System;

namespace UnityEngine
{
    public static class Time
    {
        static float s_timeScale = 1f;

        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        /// <summary>
        /// Returns the raw frame delta, where Unity smooths it over recent frames.
        /// </summary>
        public static float smoothDeltaTime => deltaTime;
        /// <summary>
        /// Follows the unscaled frame clock, where Unity gives the unscaled time of the last fixed
        /// step.
        /// </summary>
        public static float fixedUnscaledTime => unscaledTime;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float fixedUnscaledDeltaTime => fixedDeltaTime;
        public static int frameCount { get; private set; }
        // The device's real time: the wall clock's (it goes on while no frame runs, as a device's does while the player
        // looks), or the frame clock's where the frames run ahead of it (a test's, unthrottled); never taken back by a
        // reset, as the game's static stamps of it outlive one.
        public static float realtimeSinceStartup => (float)s_realtime;
        static double s_realtime;
        public static float timeScale
        {
            get => s_timeScale;
            set { if (value < 0) throw new ArgumentException("Time.timeScale is out of range."); s_timeScale = value; }
        }

        static float s_levelLoadTime;

        internal static void Advance(float dt, double wall)
        {
            frameCount++;
            unscaledDeltaTime = dt;
            unscaledTime += dt;
            s_realtime = Math.Max(s_realtime + dt, wall);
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
    }

    public class Logger : ILogger
    {
        internal Logger() { }
        public bool logEnabled { get; set; } = true;
        public LogType filterLogType { get; set; } = LogType.Log;
    }

    public static class Debug
    {
        public static ILogger unityLogger { get; } = new Logger();

        /// <summary>
        /// The context object is ignored, where Unity uses it to highlight that object in the
        /// Editor.
        /// </summary>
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
        public static void LogWarning(object message) => Write(LogType.Warning, message);
        public static void LogError(object message) => Write(LogType.Error, message);
        public static void LogError(object message, Object context) => Write(LogType.Error, message, context);
        public static void LogException(Exception exception) => Write(LogType.Exception, exception);

        public static void Assert(bool condition) { if (!condition) Write(LogType.Assert, "Assertion failed"); }

        /// <summary>
        /// Both overloads draw nothing, where Unity draws the line in the Scene view.
        /// </summary>
        public static void DrawLine(Vector3 start, Vector3 end) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration = 0f, bool depthTest = true) { }
    }

    public class UnityException : Exception
    {
        public UnityException() { }
        public UnityException(string message) : base(message) { }
    }

    public class MissingReferenceException : Exception
    {
        public MissingReferenceException() { }
        public MissingReferenceException(string message) : base(message) { }
    }
}
