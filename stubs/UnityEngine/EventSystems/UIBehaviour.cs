// Stand-in for Unity's UnityEngine.EventSystems base classes: UIBehaviour, EventSystem (selection, and raycasts through the scene's raycasters), raycasters (the physics one casts into the colliders its camera sees) and input modules (no device feeds them).
using System.Collections.Generic;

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
        protected virtual void OnRectTransformDimensionsChange() { }
        protected virtual void OnTransformParentChanged() { }
        protected virtual void OnCanvasHierarchyChanged() { }
    }

    public class EventSystem : UIBehaviour
    {
        bool m_SelectionGuard;

        public static EventSystem current { get; set; }
        public GameObject currentSelectedGameObject { get; private set; }
        public bool alreadySelecting => m_SelectionGuard;

        protected override void OnEnable() { if (current == null) current = this; }
        protected override void OnDisable() { if (current == this) current = null; }

        public void SetSelectedGameObject(GameObject selected) => SetSelectedGameObject(selected, new BaseEventData(this));

        // The old selection gets OnDeselect and the new one OnSelect.
        public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
        {
            if (m_SelectionGuard || selected == currentSelectedGameObject) return;
            m_SelectionGuard = true;
            try
            {
                ExecuteEvents.Execute<IDeselectHandler>(currentSelectedGameObject, pointer, (h, d) => h.OnDeselect(d));
                currentSelectedGameObject = selected;
                ExecuteEvents.Execute<ISelectHandler>(currentSelectedGameObject, pointer, (h, d) => h.OnSelect(d));
            }
            finally { m_SelectionGuard = false; }
        }

        // No pointer device is read, so no pointer is ever over the UI.
        public bool IsPointerOverGameObject(int pointerId) => false;

        // Asks every active raycaster; the top-most hit (higher sorting order, then drawn later, then nearer) comes first.
        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            raycastResults.Clear();
            foreach (var module in FindObjectsOfType<BaseRaycaster>())
                if (module.IsActive()) module.Raycast(eventData, raycastResults);
            raycastResults.Sort((a, b) => a.sortingOrder != b.sortingOrder ? b.sortingOrder.CompareTo(a.sortingOrder) : a.depth != b.depth ? b.depth.CompareTo(a.depth) : a.distance.CompareTo(b.distance));
        }
    }

    public abstract class BaseRaycaster : UIBehaviour
    {
        public abstract void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList);
        public abstract Camera eventCamera { get; }
    }

    // The colliders under the pointer, cast from its camera through the screen point as far as the far clip plane, nearest first.
    [RequireComponent(typeof(Camera))]
    public class PhysicsRaycaster : BaseRaycaster
    {
        [SerializeField] LayerMask m_EventMask = -1;
        public override Camera eventCamera => GetComponent<Camera>();

        public override void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList)
        {
            var cam = eventCamera;
            if (cam == null || !cam.pixelRect.Contains(eventData.position)) return;
            var ray = cam.ScreenPointToRay(eventData.position);
            float dist = (cam.farClipPlane - cam.nearClipPlane) / Vector3.Dot(ray.direction, cam.transform.forward);
            var hits = Physics.RaycastAll(ray, dist, cam.cullingMask & m_EventMask);
            System.Array.Sort(hits, (a, b) => a.distance.CompareTo(b.distance));
            foreach (var hit in hits)
                resultAppendList.Add(new RaycastResult { gameObject = hit.collider.gameObject, module = this, distance = hit.distance });
        }
    }

    public abstract class BaseInputModule : UIBehaviour { }

    public class StandaloneInputModule : BaseInputModule { }
}
