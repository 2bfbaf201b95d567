// Stand-in for Unity's UnityEngine.EventSystems base classes: UIBehaviour, EventSystem and input modules (no device feeds them).
namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour
    {
        protected virtual void Awake() { }
        protected virtual void OnEnable() { }
        protected virtual void Start() { }
        protected virtual void OnDisable() { }
        protected virtual void OnDestroy() { }
        public virtual bool IsActive() => isActiveAndEnabled;
        public bool IsDestroyed() => this == null;
        protected virtual void OnRectTransformDimensionsChange() { }
        protected virtual void OnBeforeTransformParentChanged() { }
        protected virtual void OnTransformParentChanged() { }
        protected virtual void OnDidApplyAnimationProperties() { }
        protected virtual void OnCanvasGroupChanged() { }
        protected virtual void OnCanvasHierarchyChanged() { }
        protected virtual void OnValidate() { }
        protected virtual void Reset() { }
    }

    public class EventSystem : UIBehaviour
    {
        public static EventSystem current { get; set; }
        public GameObject currentSelectedGameObject { get; private set; }
        public GameObject firstSelectedGameObject { get; set; }
        public bool sendNavigationEvents { get; set; } = true;
        public int pixelDragThreshold { get; set; } = 10;
        public bool alreadySelecting => false;
        public BaseInputModule currentInputModule => GetComponent<BaseInputModule>();

        protected override void OnEnable() { if (current == null) current = this; }
        protected override void OnDisable() { if (current == this) current = null; }

        public void SetSelectedGameObject(GameObject selected) => currentSelectedGameObject = selected;
        public void SetSelectedGameObject(GameObject selected, BaseEventData pointer) => currentSelectedGameObject = selected;
        public bool IsPointerOverGameObject() => false;
        public bool IsPointerOverGameObject(int pointerId) => false;
    }

    public abstract class BaseInputModule : UIBehaviour
    {
        public virtual void Process() { }
    }

    public abstract class PointerInputModule : BaseInputModule
    {
        public const int kMouseLeftId = -1;
        public const int kMouseRightId = -2;
        public const int kMouseMiddleId = -3;
        public const int kFakeTouchesId = -4;
    }

    public class StandaloneInputModule : PointerInputModule { }
}
