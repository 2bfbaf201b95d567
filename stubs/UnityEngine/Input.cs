// Stand-in for Unity's Input and the clipboard: no device is attached, so no key, button or touch is ever down; tests may feed touches and clicks.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }
    public enum TouchType { Direct, Indirect, Stylus }

    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 rawPosition { get; set; }
        public Vector2 deltaPosition { get; set; }
        public float deltaTime { get; set; }
        public int tapCount { get; set; }
        public TouchPhase phase { get; set; }
        public TouchType type { get; set; }
        public float pressure { get; set; }
        public float radius { get; set; }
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
        public static bool anyKey => false;
        public static bool anyKeyDown => false;
        public static bool mousePresent => false;
        public static bool touchSupported => true;
        public static bool multiTouchEnabled { get; set; } = true;
        public static bool simulateMouseWithTouches { get; set; } = true;
        public static int touchCount => s_touches.Count;
        public static Touch[] touches => s_touches.ToArray();
        public static DeviceOrientation deviceOrientation { get; set; } = DeviceOrientation.LandscapeLeft;
        public static Vector3 acceleration => Vector3.zero;
        public static string inputString => "";

        public static Touch GetTouch(int index) => s_touches[index];
        public static bool GetMouseButton(int button) => false;
        public static bool GetMouseButtonDown(int button) => false;
        public static bool GetMouseButtonUp(int button) => false;
        public static bool GetKey(KeyCode key) => false;
        public static bool GetKey(string name) => false;
        public static bool GetKeyDown(KeyCode key) => false;
        public static bool GetKeyDown(string name) => false;
        public static bool GetKeyUp(KeyCode key) => false;
        public static bool GetKeyUp(string name) => false;
        public static bool GetButton(string buttonName) => false;
        public static bool GetButtonDown(string buttonName) => false;
        public static bool GetButtonUp(string buttonName) => false;
        public static float GetAxis(string axisName) => 0f;
        public static float GetAxisRaw(string axisName) => 0f;
        public static void ResetInputAxes() { }
    }
}
