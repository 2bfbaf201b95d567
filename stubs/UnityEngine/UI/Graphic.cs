// Stand-in for Unity's UI graphics (Graphic, Image, RawImage, Text): they keep what is set on them and draw nothing.
using UnityEngine.EventSystems;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public abstract class Graphic : UIBehaviour
    {
        [SerializeField] protected Color m_Color = Color.white;
        [SerializeField] protected bool m_RaycastTarget = true;
        [SerializeField] protected Material m_Material;

        public virtual Color color { get => m_Color; set => m_Color = value; }
        public virtual bool raycastTarget { get => m_RaycastTarget; set => m_RaycastTarget = value; }
        public virtual Material material { get => m_Material; set => m_Material = value; }
        public RectTransform rectTransform => transform as RectTransform;
        public Canvas canvas => GetComponentInParent<Canvas>();
        public int depth => transform.GetSiblingIndex();

        public virtual void SetAllDirty() { }
        public virtual void SetLayoutDirty() { }
        public virtual void SetVerticesDirty() { }
        public virtual void SetMaterialDirty() { }
        public virtual void SetNativeSize() { }
        public virtual void Rebuild(CanvasUpdate update) { }
        public virtual void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha) => color = targetColor;
        public virtual void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale) { var c = color; c.a = alpha; color = c; }
    }

    public enum CanvasUpdate { Prelayout, Layout, PostLayout, PreRender, LatePreRender, MaxUpdateValue }

    public abstract class MaskableGraphic : Graphic
    {
        public bool maskable { get; set; } = true;
        public bool isMaskingGraphic { get; set; }
    }

    public class Image : MaskableGraphic
    {
        public enum Type { Simple, Sliced, Tiled, Filled }
        public enum FillMethod { Horizontal, Vertical, Radial90, Radial180, Radial360 }
        public enum OriginHorizontal { Left, Right }
        public enum OriginVertical { Bottom, Top }

        [SerializeField] Sprite m_Sprite;
        Sprite m_OverrideSprite;
        [SerializeField] float m_FillAmount = 1f;

        public Sprite sprite { get => m_Sprite; set => m_Sprite = value; }
        public Sprite overrideSprite { get => m_OverrideSprite ?? m_Sprite; set => m_OverrideSprite = value; }
        public Type type { get; set; }
        public bool preserveAspect { get; set; }
        public bool fillCenter { get; set; } = true;
        public FillMethod fillMethod { get; set; } = FillMethod.Radial360;
        public float fillAmount { get => m_FillAmount; set => m_FillAmount = Mathf.Clamp01(value); }
        public bool fillClockwise { get; set; } = true;
        public int fillOrigin { get; set; }
        public float alphaHitTestMinimumThreshold { get; set; }
        public bool useSpriteMesh { get; set; }
        public float pixelsPerUnitMultiplier { get; set; } = 1f;
        public Texture mainTexture => overrideSprite?.texture;
        public bool hasBorder => overrideSprite != null && overrideSprite.border.sqrMagnitude > 0;

        public override void SetNativeSize()
        {
            if (overrideSprite == null) return;
            rectTransform.anchorMax = rectTransform.anchorMin;
            rectTransform.sizeDelta = overrideSprite.rect.size;
        }
    }

    public class RawImage : MaskableGraphic
    {
        [SerializeField] Texture m_Texture;
        public Texture texture { get => m_Texture; set => m_Texture = value; }
        public Rect uvRect { get; set; } = new Rect(0, 0, 1, 1);
        public Texture mainTexture => m_Texture;

        public override void SetNativeSize()
        {
            if (m_Texture == null) return;
            rectTransform.anchorMax = rectTransform.anchorMin;
            rectTransform.sizeDelta = new Vector2(m_Texture.width * uvRect.width, m_Texture.height * uvRect.height);
        }
    }

    public enum HorizontalWrapMode { Wrap, Overflow }
    public enum VerticalWrapMode { Truncate, Overflow }

    public class Text : MaskableGraphic
    {
        [SerializeField] protected string m_Text = "";
        [SerializeField] Font m_Font;
        [SerializeField] int m_FontSize = 14;

        public virtual string text { get => m_Text; set => m_Text = value ?? ""; }
        public Font font { get => m_Font; set => m_Font = value; }
        public int fontSize { get => m_FontSize; set => m_FontSize = value; }
        public FontStyle fontStyle { get; set; }
        public TextAnchor alignment { get; set; }
        public bool alignByGeometry { get; set; }
        public bool supportRichText { get; set; } = true;
        public bool resizeTextForBestFit { get; set; }
        public int resizeTextMinSize { get; set; } = 10;
        public int resizeTextMaxSize { get; set; } = 40;
        public HorizontalWrapMode horizontalOverflow { get; set; }
        public VerticalWrapMode verticalOverflow { get; set; }
        public float lineSpacing { get; set; } = 1f;
        public Texture mainTexture => null;

        // No glyphs are laid out here: a character is taken as half the font size wide, a line as the font size high.
        public virtual float preferredWidth => (m_Text?.Length ?? 0) * m_FontSize * 0.5f;
        public virtual float preferredHeight => m_FontSize * lineSpacing * (1 + (m_Text?.Split('\n').Length - 1 ?? 0));
    }
}
