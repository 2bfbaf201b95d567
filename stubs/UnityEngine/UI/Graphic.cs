// Stand-in for Unity's UI graphics (Graphic, MaskableGraphic, Image, RawImage): they keep what is set on them and draw nothing; a rebuild fills a VertexHelper and runs the mesh modifiers.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public abstract class Graphic : UIBehaviour, ICanvasElement
    {
        static Material s_DefaultUI;

        [SerializeField] protected Color m_Color = Color.white;
        [SerializeField] protected bool m_RaycastTarget = true;
        [SerializeField] protected Material m_Material;

        public virtual Color color { get => m_Color; set { if (m_Color == value) return; m_Color = value; SetVerticesDirty(); } }
        public virtual bool raycastTarget { get => m_RaycastTarget; set => m_RaycastTarget = value; }
        public virtual Material defaultMaterial => s_DefaultUI ??= new Material(Shader.Find("UI/Default"));
        public virtual Material material { get => m_Material != null ? m_Material : defaultMaterial; set => m_Material = value; }
        public virtual Texture mainTexture => null;
        public RectTransform rectTransform => transform as RectTransform;
        public Canvas canvas => GetComponentInParent<Canvas>();
        public CanvasRenderer canvasRenderer => GetComponent<CanvasRenderer>() ?? gameObject.AddComponent<CanvasRenderer>();
        protected bool useLegacyMeshGeneration { get; set; } = true;

        // What the last rebuild produced (nothing draws it).
        public VertexHelper lastMesh { get; private set; }

        /// <summary>
        /// SetVerticesDirty does nothing here, unlike Unity, where it queues the graphic with
        /// CanvasUpdateRegistry for a rebuild. Here Rebuild runs, and lastMesh changes, only when
        /// Rebuild is called directly.
        /// </summary>
        public virtual void SetVerticesDirty() { }
        public virtual void SetNativeSize() { }

        // A graphic rebuild: the graphic's own vertices, then each enabled mesh modifier on the object.
        public virtual void Rebuild(CanvasUpdate update)
        {
            if (update != CanvasUpdate.PreRender) return;
            var vh = new VertexHelper();
            OnPopulateMesh(vh);
            foreach (var mod in GetComponents<IMeshModifier>())
                if (!(mod is Behaviour b) || b.isActiveAndEnabled) mod.ModifyMesh(vh);
            lastMesh = vh;
        }

        public virtual void LayoutComplete() { }
        public virtual void GraphicUpdateComplete() { }

        // One quad over the rect in the graphic's color.
        protected virtual void OnPopulateMesh(VertexHelper vh)
        {
            var r = GetPixelAdjustedRect();
            Color32 c = color;
            vh.Clear();
            vh.AddVert(new Vector3(r.xMin, r.yMin), c, new Vector2(0f, 0f));
            vh.AddVert(new Vector3(r.xMin, r.yMax), c, new Vector2(0f, 1f));
            vh.AddVert(new Vector3(r.xMax, r.yMax), c, new Vector2(1f, 1f));
            vh.AddVert(new Vector3(r.xMax, r.yMin), c, new Vector2(1f, 0f));
            vh.AddTriangle(0, 1, 2);
            vh.AddTriangle(2, 3, 0);
        }

        /// <summary>
        /// Both return their input unchanged, while Unity snaps to whole pixels when the canvas is
        /// pixel perfect.
        /// </summary>
        public Vector2 PixelAdjustPoint(Vector2 point) => point;
        public Rect GetPixelAdjustedRect() => rectTransform != null ? rectTransform.rect : default;

        // Inside the rect already; the object's raycast filters may still refuse.
        public virtual bool Raycast(Vector2 sp, Camera eventCamera)
        {
            if (!isActiveAndEnabled) return false;
            foreach (var filter in GetComponents<ICanvasRaycastFilter>())
            {
                if (filter is Behaviour b && !b.isActiveAndEnabled) continue;
                if (!filter.IsRaycastLocationValid(sp, eventCamera)) return false;
            }
            return true;
        }

        // The tint lands on the renderer at once (no tween); the graphic's own color is left as set.
        public virtual void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha, bool useRGB)
        {
            var c = canvasRenderer.GetColor();
            canvasRenderer.SetColor(new Color(useRGB ? targetColor.r : c.r, useRGB ? targetColor.g : c.g, useRGB ? targetColor.b : c.b, useAlpha ? targetColor.a : c.a));
        }
        public virtual void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale) => canvasRenderer.SetAlpha(alpha);
    }

    public enum CanvasUpdate { PreRender = 3 }

    public abstract class MaskableGraphic : Graphic, IClippable
    {
        public virtual void RecalculateClipping() { }
        /// <summary>
        /// These are empty here. Unity's versions set the renderer's culling and rect clipping, so
        /// nothing here is hidden or clipped.
        /// </summary>
        public virtual void Cull(Rect clipRect, bool validRect) { }
        public virtual void SetClipRect(Rect clipRect, bool validRect) { }
        public virtual void SetClipSoftness(Vector2 clipSoftness) { }
    }

    public class Image : MaskableGraphic, ILayoutElement
    {
        public enum Type { Simple }

        [SerializeField] Sprite m_Sprite;
        [SerializeField] float m_FillAmount = 1f;

        public Sprite sprite { get => m_Sprite; set { m_Sprite = value; SetVerticesDirty(); } }
        public Type type { get; set; }
        public bool preserveAspect { get; set; }
        public float fillAmount { get => m_FillAmount; set => m_FillAmount = Mathf.Clamp01(value); }
        public bool fillClockwise { get; set; } = true;
        public bool useSpriteMesh { get; set; }
        public override Texture mainTexture => m_Sprite?.texture;

        public virtual float minWidth => 0;
        /// <summary>
        /// The sprite's pixel size is taken as is, while Unity divides it by the image's
        /// pixelsPerUnit (the sprite's against the canvas's reference). SetNativeSize below does
        /// the same.
        /// </summary>
        public virtual float preferredWidth => m_Sprite != null ? m_Sprite.rect.width : 0;
        public virtual float minHeight => 0;
        public virtual float preferredHeight => m_Sprite != null ? m_Sprite.rect.height : 0;
        public virtual int layoutPriority => 0;

        public override void SetNativeSize()
        {
            if (m_Sprite == null) return;
            rectTransform.anchorMax = rectTransform.anchorMin;
            rectTransform.sizeDelta = m_Sprite.rect.size;
        }
    }

    public class RawImage : MaskableGraphic
    {
        [SerializeField] Texture m_Texture;
        public Texture texture { get => m_Texture; set => m_Texture = value; }
        public Rect uvRect { get; set; } = new Rect(0, 0, 1, 1);
        public override Texture mainTexture => m_Texture;

        public override void SetNativeSize()
        {
            if (m_Texture == null) return;
            rectTransform.anchorMax = rectTransform.anchorMin;
            rectTransform.sizeDelta = new Vector2(m_Texture.width * uvRect.width, m_Texture.height * uvRect.height);
        }
    }
}
