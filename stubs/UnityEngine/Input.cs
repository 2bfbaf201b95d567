// Stand-in for Unity's Input and the clipboard: no device is attached, so no key, button or touch is ever down; tests may feed touches and clicks.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum TouchPhase { Began, Moved, Stationary, Ended }

    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
        public TouchPhase phase { get; set; }
    }

    public static class GUIUtility
    {
        // The clipboard: kept in memory for this run.
        public static string systemCopyBuffer { get; set; } = "";
    }

    public static class Input
    {
        internal static readonly List<Touch> s_touches = new List<Touch>();

        public static Vector3 mousePosition { get; set; }
        public static Vector2 mouseScrollDelta => Vector2.zero;
        public static int touchCount => s_touches.Count;
        public static Touch[] touches => s_touches.ToArray();
        public static DeviceOrientation deviceOrientation { get; set; } = DeviceOrientation.LandscapeLeft;
        public static string inputString => "";

        public static Touch GetTouch(int index) => s_touches[index];
        public static bool GetMouseButtonDown(int button) => false;
        public static bool GetMouseButtonUp(int button) => false;
        public static bool GetKey(KeyCode key) => false;
        public static bool GetKeyDown(KeyCode key) => false;
        public static float GetAxis(string axisName) => 0f;
    }
}
