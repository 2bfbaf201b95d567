// Stand-in for Unity's UI canvas plumbing (CanvasRenderer, CanvasUpdateRegistry, masks, clipping, GraphicRaycaster): holders of state; the raycaster hit-tests graphics' rects against a pointer position.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public sealed class CanvasRenderer : Component
    {
        Color m_Color = Color.white;
        public void SetColor(Color color) => m_Color = color;
        public Color GetColor() => m_Color;
        public void SetAlpha(float alpha) => m_Color.a = alpha;
    }
}

namespace UnityEngine.UI
{
    public interface ICanvasElement
    {
        void Rebuild(CanvasUpdate executing);
        Transform transform { get; }
        void LayoutComplete();
        void GraphicUpdateComplete();
    }

    public interface IClippable
    {
        GameObject gameObject { get; }
        void RecalculateClipping();
        RectTransform rectTransform { get; }
        void Cull(Rect clipRect, bool validRect);
        void SetClipRect(Rect value, bool validRect);
        void SetClipSoftness(Vector2 clipSoftness);
    }

    public interface ICanvasRaycastFilter { bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera); }

    // Elements waiting for a graphic rebuild; nothing renders, so they only wait.
    public class CanvasUpdateRegistry
    {
        static readonly List<ICanvasElement> s_GraphicQueue = new List<ICanvasElement>();

        public static void RegisterCanvasElementForGraphicRebuild(ICanvasElement element)
        {
            if (element != null && !s_GraphicQueue.Contains(element)) s_GraphicQueue.Add(element);
        }

        public static void UnRegisterCanvasElementForRebuild(ICanvasElement element) => s_GraphicQueue.Remove(element);
    }

    [RequireComponent(typeof(RectTransform))]
    public class Mask : UIBehaviour
    {
        [SerializeField] bool m_ShowMaskGraphic = true;
        public bool showMaskGraphic { get => m_ShowMaskGraphic; set => m_ShowMaskGraphic = value; }
    }

    // Tells its clippables the rect to clip to (its own rect); nothing is cut.
    [RequireComponent(typeof(RectTransform))]
    public class RectMask2D : UIBehaviour
    {
        readonly HashSet<IClippable> m_Clippables = new HashSet<IClippable>();
        Rect ClipRect => transform is RectTransform rt ? rt.rect : default;

        public void AddClippable(IClippable clippable)
        {
            if (clippable == null || !m_Clippables.Add(clippable)) return;
            // Clipping is applied at once with the mask's own local rect, neither merged with
            // parent masks nor moved into canvas space. Unity instead sets clip rects from the
            // canvas-space intersection of all masks during its clipping pass.
            clippable.SetClipRect(ClipRect, true);
            clippable.Cull(ClipRect, true);
        }

        public void RemoveClippable(IClippable clippable)
        {
            if (clippable == null || !m_Clippables.Remove(clippable)) return;
            clippable.SetClipRect(default, false);
        }
    }

    public class MaskUtilities
    {
        // The nearest active RectMask2D above the clippable (itself excluded), stopping at a canvas that overrides sorting.
        public static RectMask2D GetRectMaskForClippable(IClippable clippable)
        {
            var go = clippable?.gameObject;
            if (go == null) return null;
            for (var t = go.transform; t != null; t = t.parent)
            {
                var mask = t.GetComponent<RectMask2D>();
                if (mask != null && mask.gameObject != go && mask.IsActive()) return mask;
                var canvas = t.GetComponent<Canvas>();
                if (canvas != null && canvas.overrideSorting) break;
            }
            return null;
        }
    }

    [RequireComponent(typeof(Canvas))]
    public class GraphicRaycaster : BaseRaycaster
    {
        public override Camera eventCamera
        {
            get
            {
                var canvas = GetComponent<Canvas>();
                // A world-space canvas without a worldCamera gives null here, while Unity falls
                // back to Camera.main.
                return canvas == null || canvas.renderMode == RenderMode.ScreenSpaceOverlay ? null : canvas.worldCamera;
            }
        }

        static readonly Vector3[] s_Corners = new Vector3[4];

        // A graphic is hit when the point (screen pixels, (0,0) bottom-left) is inside its rect on the root canvas,
        // its raycast filters and CanvasGroups let it through, and it is active with raycastTarget on.
        public override void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList)
        {
            var canvas = GetComponent<Canvas>();
            if (canvas == null) return;
            var root = canvas.rootCanvas.transform as RectTransform;
            var rootRect = root != null ? root.rect : new Rect(0, 0, Screen.width, Screen.height);
            var graphics = canvas.GetComponentsInChildren<Graphic>();
            int order = 0;
            foreach (var g in graphics)
            {
                order++;
                if (!g.raycastTarget || !g.isActiveAndEnabled || g.rectTransform == null) continue;
                if (g.GetComponentInParent<Canvas>() != canvas && g.GetComponentInParent<GraphicRaycaster>() != this) continue;
                g.rectTransform.GetWorldCorners(s_Corners);
                Vector2 min = new Vector2(float.MaxValue, float.MaxValue), max = new Vector2(float.MinValue, float.MinValue);
                for (int i = 0; i < 4; i++)
                {
                    Vector2 p = root != null ? (Vector2)root.InverseTransformPoint(s_Corners[i]) - rootRect.min : (Vector2)s_Corners[i];
                    min = Vector2.Min(min, p);
                    max = Vector2.Max(max, p);
                }
                var sp = eventData.position;
                if (sp.x < min.x || sp.x > max.x || sp.y < min.y || sp.y > max.y) continue;
                if (!PassesGroups(g.transform) || !g.Raycast(sp, eventCamera)) continue;
                // Depth is just the graphic's place in the GetComponentsInChildren order, and hits
                // are appended unsorted, with no distance or screen position. Unity takes depth
                // from the renderer's drawing order and sorts the hits front-most first.
                resultAppendList.Add(new RaycastResult
                {
                    gameObject = g.gameObject,
                    module = this,
                    depth = order,
                    sortingOrder = canvas.sortingOrder,
                });
            }
        }

        static bool PassesGroups(Transform t)
        {
            for (; t != null; t = t.parent)
            {
                var group = t.GetComponent<CanvasGroup>();
                if (group != null && group.enabled)
                {
                    if (!group.blocksRaycasts) return false;
                    if (group.ignoreParentGroups) return true;
                }
            }
            return true;
        }
    }
}
