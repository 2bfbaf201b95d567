// Stand-in for Unity's event data (BaseEventData, PointerEventData): plain holders filled by whoever raises the event.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public abstract class AbstractEventData
    {
        protected bool m_Used;
        public virtual bool used => m_Used;
        public virtual void Use() => m_Used = true;
        public virtual void Reset() => m_Used = false;
    }

    public class BaseEventData : AbstractEventData
    {
        public BaseEventData(EventSystem eventSystem) => currentInputModule = eventSystem?.currentInputModule;
        public BaseInputModule currentInputModule { get; }
        public GameObject selectedObject { get; set; }
    }

    public class PointerEventData : BaseEventData
    {
        public enum InputButton { Left, Right, Middle }
        public enum FramePressState { Pressed, Released, PressedAndReleased, NotChanged }

        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }

        public GameObject pointerEnter { get; set; }
        public GameObject pointerPress { get; set; }
        public GameObject rawPointerPress { get; set; }
        public GameObject pointerDrag { get; set; }
        public GameObject pointerClick { get; set; }
        public GameObject lastPress { get; set; }
        public List<GameObject> hovered = new List<GameObject>();
        public bool eligibleForClick { get; set; }
        public int pointerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 delta { get; set; }
        public Vector2 pressPosition { get; set; }
        public Vector2 scrollDelta { get; set; }
        public float clickTime { get; set; }
        public int clickCount { get; set; }
        public bool useDragThreshold { get; set; }
        public bool dragging { get; set; }
        public InputButton button { get; set; }
        public Camera enterEventCamera => null;
        public Camera pressEventCamera => null;
    }
}
