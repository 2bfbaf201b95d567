// Stand-in for Unity's textures, sprites and fonts: textures hold their texels (Blit and ReadPixels copy them), sprites and fonts keep what is set; nothing is drawn.
using System;

namespace UnityEngine
{
    /// <summary>
    /// Textures keep a Color32 array of width times height, rows from the bottom, indexed as y *
    /// width + x by GetPixel, SetPixel, ReadPixels and Sample; sprites, fonts and render textures
    /// only keep what they are given.
    /// </summary>
    public enum RenderTextureFormat { ARGB32 }
    public enum TextureFormat { RGBA32 = 4 }
    public enum TextAnchor { UpperLeft, UpperCenter, MiddleLeft = 3, MiddleCenter }

    public enum RenderTextureReadWrite { sRGB = 2 }

    public class Texture : Object
    {
        Color32[] m_pixels = new Color32[0];
        object m_owner;

        public virtual int width { get; set; }
        public virtual int height { get; set; }

        // The texel store, rows from the bottom as in Unity; an instantiated copy takes its own store on first use.
        internal Color32[] Pixels
        {
            get
            {
                if (!ReferenceEquals(m_owner, this)) { m_owner = this; m_pixels = (Color32[])m_pixels.Clone(); }
                if (m_pixels.Length != Math.Max(0, width * height)) m_pixels = new Color32[Math.Max(0, width * height)];
                return m_pixels;
            }
            set { m_owner = this; m_pixels = value; }
        }

        internal Color32 Sample(float u, float v)
        {
            var px = Pixels;
            if (px.Length == 0) return default;
            int x = Mathf.Clamp((int)(u * width), 0, width - 1), y = Mathf.Clamp((int)(v * height), 0, height - 1);
            return px[y * width + x];
        }
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            this.width = width;
            this.height = height;
            format = textureFormat;
        }

        public TextureFormat format { get; private set; }

        public Color GetPixel(int x, int y) => Pixels.Length == 0 ? Color.clear : (Color)Pixels[Mathf.Clamp(y, 0, height - 1) * width + Mathf.Clamp(x, 0, width - 1)];
        public void SetPixel(int x, int y, Color color) { if (x >= 0 && y >= 0 && x < width && y < height) Pixels[y * width + x] = color; }
        public Color32[] GetPixels32() => (Color32[])Pixels.Clone();
        /// <summary>
        /// This uploads nothing, since the texels stay in the array; in Unity, Apply is what sends
        /// SetPixel changes to the GPU.
        /// </summary>
        public void Apply() { }
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { }
        public bool Reinitialize(int width, int height) { this.width = width; this.height = height; Pixels = new Color32[width * height]; return true; }

        // Copies from the active render texture (the screen, when none is active, draws nothing: black).
        public void ReadPixels(Rect source, int destX, int destY) => ReadPixels(source, destX, destY, true);
        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps)
        {
            var from = RenderTexture.active;
            var px = Pixels;
            for (int y = 0; y < (int)source.height; y++)
                for (int x = 0; x < (int)source.width; x++)
                {
                    int sx = (int)source.x + x, sy = (int)source.y + y, dx = destX + x, dy = destY + y;
                    if (dx < 0 || dy < 0 || dx >= width || dy >= height) continue;
                    px[dy * width + dx] = from != null && sx >= 0 && sy >= 0 && sx < from.width && sy < from.height ? from.Pixels[sy * from.width + sx] : new Color32(0, 0, 0, 255);
                }
        }
    }

    public class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
        {
            this.width = width;
            this.height = height;
            this.depth = depth;
            this.format = format;
        }

        public int depth { get; set; }
        public RenderTextureFormat format { get; set; }
        public bool Create() => true;
        public void Release() { }
        public static RenderTexture active { get; set; }
        /// <summary>
        /// This always makes a fresh texture, where Unity hands back a pooled one when a matching
        /// texture is free.
        /// </summary>
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format, RenderTextureReadWrite readWrite) => new RenderTexture(width, height, depthBuffer, format);
        public static void ReleaseTemporary(RenderTexture temp) => temp?.Release();
    }

    public sealed class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Rect textureRect => rect;
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; } = 100f;
        // Around the pivot, in world units.
        public Bounds bounds => new Bounds(new Vector3((rect.width * 0.5f - pivot.x) / pixelsPerUnit, (rect.height * 0.5f - pivot.y) / pixelsPerUnit, 0), new Vector3(rect.width / pixelsPerUnit, rect.height / pixelsPerUnit, 0));

        // The full-rect mesh's texture coordinates: top-left, top-right, bottom-left, bottom-right.
        public Vector2[] uv
        {
            get
            {
                float w = texture != null && texture.width > 0 ? texture.width : Mathf.Max(1, rect.width);
                float h = texture != null && texture.height > 0 ? texture.height : Mathf.Max(1, rect.height);
                var r = textureRect;
                return new[] { new Vector2(r.xMin / w, r.yMax / h), new Vector2(r.xMax / w, r.yMax / h), new Vector2(r.xMin / w, r.yMin / h), new Vector2(r.xMax / w, r.yMin / h) };
            }
        }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => Create(texture, rect, pivot, 100f);
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
            => new Sprite { texture = texture, rect = rect, pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height), pixelsPerUnit = pixelsPerUnit };
    }

    public sealed class Font : Object
    {
        public Font() { }
        public Font(string name) => this.name = name;
        public int fontSize { get; set; } = 16;
        public static Font CreateDynamicFontFromOSFont(string fontname, int size) => new Font(fontname) { fontSize = size };
        public void RequestCharactersInTexture(string characters, int size = 0, FontStyle style = FontStyle.Normal) { }

        // No glyphs are rasterized: a wide (CJK, full-width) character advances by the size, others by a little over half of it.
        public bool GetCharacterInfo(char ch, out CharacterInfo info, int size) => GetCharacterInfo(ch, out info, size, FontStyle.Normal);
        /// <summary>
        /// This always returns true, whereas Unity returns false for a character that is not yet in
        /// the font texture.
        /// </summary>
        public bool GetCharacterInfo(char ch, out CharacterInfo info, int size, FontStyle style)
        {
            int s = size > 0 ? size : fontSize;
            bool wide = ch >= 0x1100 && (ch <= 0x115F || (ch >= 0x2E80 && ch <= 0xA4CF) || (ch >= 0xAC00 && ch <= 0xD7A3) || (ch >= 0xF900 && ch <= 0xFAFF) || (ch >= 0xFE30 && ch <= 0xFE4F) || (ch >= 0xFF00 && ch <= 0xFF60) || (ch >= 0xFFE0 && ch <= 0xFFE6));
            int advance = ch == '\n' ? 0 : wide ? s : (int)Math.Round(s * (style == FontStyle.Bold || style == FontStyle.BoldAndItalic ? 0.6 : 0.55));
            info = new CharacterInfo { index = ch, size = s, style = style, advance = advance, glyphHeight = s };
            return true;
        }
    }

    public struct CharacterInfo
    {
        public int index;
        public int size;
        public FontStyle style;
        public int advance { get; set; }
        public int glyphHeight { get; set; }
    }

    public enum FontStyle { Normal, Bold, BoldAndItalic = 3 }
}
