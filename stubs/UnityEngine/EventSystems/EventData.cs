// Stand-in for Unity's event data (BaseEventData, PointerEventData, AxisEventData, RaycastResult): plain holders filled by whoever raises the event.
namespace UnityEngine.EventSystems
{
    public class BaseEventData
    {
        public BaseEventData(EventSystem eventSystem) { }
    }

    public class PointerEventData : BaseEventData
    {
        public enum InputButton { Left }

        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }

        public GameObject pointerEnter { get; set; }
        public GameObject pointerDrag { get; set; }
        public int pointerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 delta { get; set; }
        public Vector2 pressPosition { get; set; }
        public Vector2 scrollDelta { get; set; }
        public bool dragging { get; set; }
        public InputButton button { get; set; }
        public RaycastResult pointerCurrentRaycast { get; set; }
        /// <summary>
        /// Both cameras are always null here, while Unity takes them from the raycaster of the
        /// current or press raycast.
        /// </summary>
        public Camera enterEventCamera => null;
        public Camera pressEventCamera => null;
    }

    public class AxisEventData : BaseEventData
    {
        public AxisEventData(EventSystem eventSystem) : base(eventSystem) { }
    }

    public struct RaycastResult
    {
        public GameObject gameObject;
        public BaseRaycaster module;
        public int depth;
        public int sortingOrder;
        public float distance;
    }
}
