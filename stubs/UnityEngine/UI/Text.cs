// Stand-in for Unity's UI Text and TextGenerator: no glyphs are drawn; text is measured and laid out in plain boxes (half the font size wide, CJK a full size, a line the font size high).
using System.Collections.Generic;
using System.Text;
using UnityEngine.UI;

namespace UnityEngine
{
    public struct TextGenerationSettings
    {
        public Color color;
        public int fontSize;
        public float lineSpacing;
        public bool richText;
        public float scaleFactor;
        public bool resizeTextForBestFit;
        public int resizeTextMinSize;
        public int resizeTextMaxSize;
        public HorizontalWrapMode horizontalOverflow;
        public Vector2 generationExtents;
        public Vector2 pivot;
    }

    public sealed class TextGenerator
    {
        readonly List<UIVertex> m_Verts = new List<UIVertex>();

        public IList<UIVertex> verts => m_Verts;

        internal static float CharWidth(char c, int fontSize) => c >= '\u2E80' ? fontSize : fontSize * 0.5f;

        // Strips <b>, <color=...> and the like when rich text is on.
        internal static string Visible(string text, bool richText)
        {
            if (string.IsNullOrEmpty(text) || !richText || text.IndexOf('<') < 0) return text ?? "";
            var sb = new StringBuilder(text.Length);
            for (int i = 0; i < text.Length; i++)
            {
                if (text[i] == '<')
                {
                    int end = text.IndexOf('>', i);
                    if (end > i)
                    {
                        var tag = text.Substring(i + 1, end - i - 1).TrimStart('/').ToLowerInvariant();
                        if (tag.StartsWith("b") || tag.StartsWith("i") || tag.StartsWith("color") || tag.StartsWith("size") || tag.StartsWith("material") || tag.StartsWith("quad"))
                        {
                            i = end;
                            continue;
                        }
                    }
                }
                sb.Append(text[i]);
            }
            return sb.ToString();
        }

        // Breaks the text into lines of at most maxWidth (when > 0), returning each line's characters.
        internal static List<string> Lines(string text, int fontSize, float maxWidth)
        {
            var lines = new List<string>();
            foreach (var para in (text ?? "").Split('\n'))
            {
                var sb = new StringBuilder();
                float w = 0;
                foreach (var c in para)
                {
                    float cw = CharWidth(c, fontSize);
                    if (maxWidth > 0 && w + cw > maxWidth && sb.Length > 0)
                    {
                        lines.Add(sb.ToString());
                        sb.Clear();
                        w = 0;
                    }
                    sb.Append(c);
                    w += cw;
                }
                lines.Add(sb.ToString());
            }
            return lines;
        }

        static float LineWidth(string line, int fontSize)
        {
            float w = 0;
            foreach (var c in line) w += CharWidth(c, fontSize);
            return w;
        }

        static float WrapWidth(TextGenerationSettings s) => s.horizontalOverflow == HorizontalWrapMode.Wrap ? s.generationExtents.x : 0;

        public float GetPreferredWidth(string str, TextGenerationSettings settings)
        {
            float w = 0;
            foreach (var line in Lines(Visible(str, settings.richText), settings.fontSize, 0)) w = Mathf.Max(w, LineWidth(line, settings.fontSize));
            return w * Mathf.Max(settings.scaleFactor, 1e-6f);
        }

        public float GetPreferredHeight(string str, TextGenerationSettings settings)
        {
            int n = Lines(Visible(str, settings.richText), settings.fontSize, WrapWidth(settings)).Count;
            return n * settings.fontSize * (settings.lineSpacing == 0 ? 1 : settings.lineSpacing) * Mathf.Max(settings.scaleFactor, 1e-6f);
        }

        public bool PopulateWithErrors(string str, TextGenerationSettings settings, GameObject context) => Populate(str, settings);

        // One quad (4 verts) per visible character, lines going down from the top-left of the extents.
        public bool Populate(string str, TextGenerationSettings settings)
        {
            m_Verts.Clear();
            // Best fit, alignment and vertical overflow are not applied: text always starts at the
            // top-left of the extents at the set font size. Unity moves the text by alignment and
            // can resize or cut it.
            var lines = Lines(Visible(str, settings.richText), settings.fontSize, WrapWidth(settings));
            float lineHeight = settings.fontSize * (settings.lineSpacing == 0 ? 1 : settings.lineSpacing);
            float left = -settings.pivot.x * settings.generationExtents.x;
            float top = (1 - settings.pivot.y) * settings.generationExtents.y;
            for (int l = 0; l < lines.Count; l++)
            {
                float x = left, y = top - l * lineHeight;
                foreach (var c in lines[l])
                {
                    float cw = CharWidth(c, settings.fontSize);
                    var v = UIVertex.simpleVert;
                    v.color = settings.color;
                    v.position = new Vector3(x, y - lineHeight); m_Verts.Add(v);
                    v.position = new Vector3(x, y); m_Verts.Add(v);
                    v.position = new Vector3(x + cw, y); m_Verts.Add(v);
                    v.position = new Vector3(x + cw, y - lineHeight); m_Verts.Add(v);
                    x += cw;
                }
            }
            return true;
        }

    }
}

namespace UnityEngine.UI
{
    public enum HorizontalWrapMode { Wrap, Overflow }
    public enum VerticalWrapMode { Overflow = 1 }

    public class Text : MaskableGraphic, ILayoutElement
    {
        [SerializeField] protected string m_Text = "";
        [SerializeField] Font m_Font;
        [SerializeField] int m_FontSize = 14;
        protected bool m_DisableFontTextureRebuiltCallback;
        TextGenerator m_TextCache, m_TextCacheForLayout;

        /// <summary>
        /// Only the mesh is marked dirty. Unity also marks layout dirty when the new text is not
        /// empty.
        /// </summary>
        public virtual string text { get => m_Text; set { if (m_Text == (value ?? "")) return; m_Text = value ?? ""; SetVerticesDirty(); } }
        /// <summary>
        /// These setters only store the value. Unity's mark the graphic for redraw and layout.
        /// </summary>
        public Font font { get => m_Font; set => m_Font = value; }
        public int fontSize { get => m_FontSize; set => m_FontSize = value; }
        public FontStyle fontStyle { get; set; }
        public TextAnchor alignment { get; set; }
        public bool supportRichText { get; set; } = true;
        public bool resizeTextForBestFit { get; set; }
        public int resizeTextMinSize { get; set; } = 10;
        public int resizeTextMaxSize { get; set; } = 40;
        public HorizontalWrapMode horizontalOverflow { get; set; }
        public VerticalWrapMode verticalOverflow { get; set; }
        public float lineSpacing { get; set; } = 1f;
        public override Texture mainTexture => null;
        public float pixelsPerUnit => canvas != null ? canvas.scaleFactor : 1f;

        public TextGenerator cachedTextGenerator => m_TextCache ??= new TextGenerator();
        public TextGenerator cachedTextGeneratorForLayout => m_TextCacheForLayout ??= new TextGenerator();

        public TextGenerationSettings GetGenerationSettings(Vector2 extents) => new TextGenerationSettings
        {
            color = color,
            fontSize = m_FontSize,
            lineSpacing = lineSpacing,
            richText = supportRichText,
            scaleFactor = pixelsPerUnit,
            resizeTextForBestFit = resizeTextForBestFit,
            resizeTextMinSize = resizeTextMinSize,
            resizeTextMaxSize = resizeTextMaxSize,
            horizontalOverflow = horizontalOverflow,
            generationExtents = extents,
            pivot = rectTransform != null ? rectTransform.pivot : new Vector2(0.5f, 0.5f),
        };

        /// <summary>
        /// Boxes are drawn even when no font is set. Unity's Text returns at once when font is null
        /// and leaves the mesh as it was.
        /// </summary>
        protected override void OnPopulateMesh(VertexHelper toFill)
        {
            toFill.Clear();
            var extents = rectTransform != null ? rectTransform.rect.size : Vector2.zero;
            cachedTextGenerator.PopulateWithErrors(m_Text, GetGenerationSettings(extents), gameObject);
            var verts = cachedTextGenerator.verts;
            var quad = new UIVertex[4];
            for (int i = 0; i + 3 < verts.Count; i += 4)
            {
                for (int k = 0; k < 4; k++) quad[k] = verts[i + k];
                toFill.AddUIVertexQuad(quad);
            }
        }

        public virtual float minWidth => 0;
        public virtual float preferredWidth => cachedTextGeneratorForLayout.GetPreferredWidth(m_Text, GetGenerationSettings(Vector2.zero)) / pixelsPerUnit;
        public virtual float minHeight => 0;
        public virtual float preferredHeight
        {
            get
            {
                float width = rectTransform != null ? rectTransform.rect.width : 0;
                return cachedTextGeneratorForLayout.GetPreferredHeight(m_Text, GetGenerationSettings(new Vector2(width, 0))) / pixelsPerUnit;
            }
        }
        public virtual int layoutPriority => 0;
    }
}
