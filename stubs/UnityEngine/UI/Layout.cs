// Stand-in for Unity's UI layout (layout groups, ContentSizeFitter, CanvasScaler, AspectRatioFitter, LayoutRebuilder, LayoutUtility): settings are kept and layout properties read; nothing is laid out on a screen.
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public interface ILayoutElement
    {
        float minWidth { get; }
        float preferredWidth { get; }
        float minHeight { get; }
        float preferredHeight { get; }
        int layoutPriority { get; }
    }

    public interface ILayoutController
    {
        void SetLayoutHorizontal();
        void SetLayoutVertical();
    }

    public interface ILayoutSelfController : ILayoutController { }

    [RequireComponent(typeof(RectTransform))]
    public abstract class LayoutGroup : UIBehaviour, ILayoutElement, ILayoutController
    {
        [SerializeField] protected RectOffset m_Padding = new RectOffset();
        [SerializeField] protected TextAnchor m_ChildAlignment = TextAnchor.UpperLeft;
        readonly List<RectTransform> m_RectChildren = new List<RectTransform>();

        public RectOffset padding { get => m_Padding; set => m_Padding = value; }
        public TextAnchor childAlignment { get => m_ChildAlignment; set => m_ChildAlignment = value; }
        protected List<RectTransform> rectChildren => m_RectChildren;

        // The active child rects that take part in layout.
        public virtual void CalculateLayoutInputHorizontal()
        {
            // Every active child rect is collected here, including those whose layout element is
            // set to ignore layout. Unity's layout group skips a child when all its ILayoutIgnorer
            // components ask to be ignored.
            m_RectChildren.Clear();
            for (int i = 0; i < transform.childCount; i++)
            {
                var rect = transform.GetChild(i) as RectTransform;
                if (rect != null && rect.gameObject.activeInHierarchy) m_RectChildren.Add(rect);
            }
        }

        /// <summary>
        /// These do nothing in this stub, so children are never sized or placed. Unity's
        /// horizontal, vertical and grid groups position their children in these calls.
        /// </summary>
        public virtual void CalculateLayoutInputVertical() { }
        public virtual void SetLayoutHorizontal() { }
        public virtual void SetLayoutVertical() { }

        /// <summary>
        /// Here each size is only the padding, whatever the children. Unity's horizontal, vertical
        /// and grid groups add their children's sizes and spacing to it.
        /// </summary>
        public virtual float minWidth => padding.horizontal;
        public virtual float preferredWidth => padding.horizontal;
        public virtual float minHeight => padding.vertical;
        public virtual float preferredHeight => padding.vertical;
        public virtual int layoutPriority => 0;
    }

    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        public float spacing { get; set; }
        public bool childForceExpandHeight { get; set; } = true;
    }

    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup { }
    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup { }

    public class GridLayoutGroup : LayoutGroup
    {
        public enum Corner { }
        public enum Axis { }
        public enum Constraint { Flexible, FixedRowCount = 2 }

        public Corner startCorner { get; set; }
        public Axis startAxis { get; set; }
        public Vector2 cellSize { get; set; } = new Vector2(100, 100);
        public Vector2 spacing { get; set; }
        public Constraint constraint { get; set; }
        public int constraintCount { get; set; } = 2;
    }

    [RequireComponent(typeof(RectTransform))]
    public class ContentSizeFitter : UIBehaviour, ILayoutSelfController
    {
        public enum FitMode { Unconstrained, PreferredSize = 2 }
        public FitMode horizontalFit { get; set; }
        /// <summary>
        /// Both do nothing here, so the rect is never resized to its preferred size. Unity's fitter
        /// resizes it when a fit mode is set.
        /// </summary>
        public virtual void SetLayoutHorizontal() { }
        public virtual void SetLayoutVertical() { }
    }

    [RequireComponent(typeof(Canvas))]
    public class CanvasScaler : UIBehaviour
    {
        public enum ScaleMode { ScaleWithScreenSize = 1 }
        public enum ScreenMatchMode { Expand = 1 }

        /// <summary>
        /// These settings are only stored: nothing here sets the canvas scale factor from them, as
        /// Unity's scaler does each update.
        /// </summary>
        public ScaleMode uiScaleMode { get; set; }
        public Vector2 referenceResolution { get; set; } = new Vector2(800, 600);
        public ScreenMatchMode screenMatchMode { get; set; }
        public float matchWidthOrHeight { get; set; }
    }

    [RequireComponent(typeof(RectTransform))]
    public class AspectRatioFitter : UIBehaviour
    {
        public enum AspectMode { WidthControlsHeight = 1, EnvelopeParent = 4 }
        /// <summary>
        /// Mode and ratio are only stored here. Unity's fitter resizes the rect from them.
        /// </summary>
        public AspectMode aspectMode { get; set; }
        public float aspectRatio { get; set; } = 1f;
    }

    // Nothing is laid out here, so a rebuild request has nothing to do.
    public class LayoutRebuilder
    {
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot) { }
        public static void MarkLayoutForRebuild(RectTransform rect) { }
    }

    // Reads the layout elements on a rect as Unity does: the highest-priority element that gives a value (>= 0) wins.
    public static class LayoutUtility
    {
        public static float GetPreferredSize(RectTransform rect, int axis) => axis == 0
            ? Mathf.Max(GetLayoutProperty(rect, e => e.minWidth), GetLayoutProperty(rect, e => e.preferredWidth))
            : Mathf.Max(GetLayoutProperty(rect, e => e.minHeight), GetLayoutProperty(rect, e => e.preferredHeight));

        static float GetLayoutProperty(RectTransform rect, Func<ILayoutElement, float> property)
        {
            if (rect == null) return 0;
            float value = 0;
            int priority = int.MinValue;
            foreach (var e in rect.GetComponents<ILayoutElement>())
            {
                if (e is Behaviour b && !b.isActiveAndEnabled) continue;
                int p = e.layoutPriority;
                if (p < priority) continue;
                float v = property(e);
                if (v < 0) continue;
                if (p > priority) { value = v; priority = p; }
                else if (v > value) value = v;
            }
            return value;
        }
    }
}
