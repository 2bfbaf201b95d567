/*
 * Lets a UI component take part in RectMask2D clipping without being a Graphic. It keeps itself
 * registered with its nearest active RectMask2D as its own state or the mask changes, and
 * subclasses decide what to do with the clip rectangle the mask passes to SetClipRect. OnEnable,
 * OnDisable, parent changes and canvas hierarchy changes all lead into UpdateClipParent, which
 * keeps m_ParentMask in step with the mask it is registered with.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;
 
namespace Core
{
  [RequireComponent(typeof(RectTransform))]
    public abstract class UIClip3D : UIBehaviour, IClippable, ICanvasElement
    {
        /// <summary>
        /// Mask this component is currently registered with, or null; UpdateClipParent uses it to
        /// unregister from the old mask before moving to a new one.
        /// </summary>
        private RectMask2D m_ParentMask;
        private RectTransform m_RectTransform;
        public RectTransform rectTransform
        {
            get
            {
                // Cached on first access; the RequireComponent attribute makes sure a
                // RectTransform is present for the cast.
                if (m_RectTransform == null)
                {
                    m_RectTransform = transform as RectTransform;
                }
 
                return m_RectTransform;
            }
        }
 
        public void Cull(Rect clipRect, bool validRect)
        {
        }
        public void RecalculateClipping()
        {
            UpdateClipParent();
        }
        public abstract void SetClipRect(Rect value, bool validRect);
 
        public void SetClipSoftness(Vector2 clipSoftness)
        {
        }
 
        protected override void OnEnable()
        {
            base.OnEnable();
            UpdateClipParent();
            // Pairs with the unregister call in OnDisable; Rebuild itself does nothing here.
            CanvasUpdateRegistry.RegisterCanvasElementForGraphicRebuild(this);
        }
 
        protected override void OnDisable()
        {
            CanvasUpdateRegistry.UnRegisterCanvasElementForRebuild(this);
            base.OnDisable();
            // Runs after base.OnDisable so that, with the component disabled, IsActive is false,
            // newParent comes out null and the old mask drops this clippable.
            UpdateClipParent();
        }
 
        protected override void OnTransformParentChanged()
        {
            base.OnTransformParentChanged();
            UpdateClipParent();
        }
 
        protected override void OnCanvasHierarchyChanged()
        {
            base.OnCanvasHierarchyChanged();
            UpdateClipParent();
        }
 
        GameObject IClippable.gameObject {
            get {return this.gameObject; }
        }
 
        Transform ICanvasElement.transform
        {
            get { return this.transform; }
        }
 
        void UpdateClipParent()
        {
            var newParent = IsActive() ? MaskUtilities.GetRectMaskForClippable(this) : null;
 
            // Unregisters when the nearest mask changed or is inactive; moving under a different
            // RectMask2D removes this from the first mask here and adds it to the second below.
            if (m_ParentMask != null && (newParent != m_ParentMask || !newParent.IsActive()))
            {
                m_ParentMask.RemoveClippable(this);
            }
 
            if (newParent != null && newParent.IsActive())
                newParent.AddClippable(this);
 
            // Stored even when it is null or inactive, so a later call can still unregister from
            // it.
            m_ParentMask = newParent;
        }
 
        public void Rebuild(CanvasUpdate executing)
        {
            
        }
 
        public void LayoutComplete()
        {
        }
 
        public void GraphicUpdateComplete()
        {
        }
    }
}
