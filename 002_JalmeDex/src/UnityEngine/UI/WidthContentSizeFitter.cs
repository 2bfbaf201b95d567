using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>
    /// Resizes a RectTransform to fit the size of its content.
    /// </summary>
    [AddComponentMenu("Layout/Width Content Size Fitter", 141)]
    [ExecuteAlways]
    [RequireComponent(typeof(RectTransform))]
    public class WidthContentSizeFitter : UIBehaviour, ILayoutSelfController
    {
        /// <summary>
        /// x is the least width and y the most; 0 on either turns that bound off. The max is
        /// applied first, so with x &gt; y the min wins.
        /// </summary>
        public Vector2 widthRange = Vector2.zero;
        [System.NonSerialized]
        private RectTransform m_Rect;
        private RectTransform rectTransform
        {
            get
            {
                if (m_Rect == null)
                    m_Rect = GetComponent<RectTransform>();
                return m_Rect;
            }
        }

        private DrivenRectTransformTracker m_Tracker;

        protected WidthContentSizeFitter()
        {}

        protected override void OnEnable()
        {
            base.OnEnable();
            SetDirty();
        }

        protected override void OnDisable()
        {
            m_Tracker.Clear();
            LayoutRebuilder.MarkLayoutForRebuild(rectTransform);
            base.OnDisable();
        }

        protected override void OnRectTransformDimensionsChange()
        {
            SetDirty();
        }

        private void HandleSelfFittingAlongAxis(int axis)
        {
            // Marks the size on this axis as driven, so the inspector locks it and the layout
            // system owns it.
            m_Tracker.Add(this, rectTransform, axis == 0
                ? DrivenTransformProperties.SizeDeltaX
                : DrivenTransformProperties.SizeDeltaY);

            // Set size to preferred size
            float size = LayoutUtility.GetPreferredSize(m_Rect, axis);

            if (axis == 0)
            {
                if (widthRange.y > 0)
                {
                    size = Mathf.Min(widthRange.y, size);
                }

                if (widthRange.x > 0)
                {
                    size = Mathf.Max(widthRange.x, size);
                }
            }

            rectTransform.SetSizeWithCurrentAnchors((RectTransform.Axis)axis, size);
        }

        /// <summary>
        /// Calculate and apply the horizontal component of the size to the RectTransform
        /// </summary>
        public virtual void SetLayoutHorizontal()
        {
            // Clears only in the horizontal pass, which runs before the vertical one, so the
            // driven flags from both axes stay.
            m_Tracker.Clear();
            HandleSelfFittingAlongAxis(0);
        }

        /// <summary>
        /// Calculate and apply the vertical component of the size to the RectTransform
        /// </summary>
        public virtual void SetLayoutVertical()
        {
            // Height follows the preferred height with no limit; widthRange only bounds width.
            HandleSelfFittingAlongAxis(1);
        }

        /// <summary>
        /// Method that can be called by user scripts to trigger a recalculation of the fit.
        /// </summary>
        protected void SetDirty()
        {
            if (!IsActive())
                return;

            LayoutRebuilder.MarkLayoutForRebuild(rectTransform);
        }
    }
}
