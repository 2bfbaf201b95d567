// Stand-in for Unity's SystemInfo, Handheld and Cursor: this machine's model, OS and a stable device id; vibration and cursors do nothing but keep what is set.
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine
{
    public static class SystemInfo
    {
        static string s_id;

        // Stable for this machine: a hash of its machine id (or host name), as Unity hashes hardware ids.
        public static string deviceUniqueIdentifier
        {
            get
            {
                if (s_id != null) return s_id;
                string seed = ReadFirstLine("/etc/machine-id") ?? ReadFirstLine("/var/lib/dbus/machine-id") ?? Environment.MachineName;
                return s_id = Convert.ToHexString(SHA1.HashData(Encoding.UTF8.GetBytes(seed))).ToLowerInvariant();
            }
        }

        public static string deviceModel => ReadFirstLine("/sys/devices/virtual/dmi/id/product_name") ?? Environment.MachineName;
        public static string operatingSystem => RuntimeInformation.OSDescription;

        static string ReadFirstLine(string path)
        {
            try
            {
                if (!File.Exists(path)) return null;
                var line = File.ReadAllText(path).Trim();
                return line.Length > 0 ? line : null;
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException) { return null; }
        }
    }

    public static class Handheld
    {
        public static void Vibrate() { }
    }

    public enum CursorMode { ForceSoftware = 1 }

    public static class Cursor
    {
        internal static Texture2D texture { get; private set; }
        internal static Vector2 hotspot { get; private set; }
        public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode) { Cursor.texture = texture; Cursor.hotspot = hotspot; }
    }
}
