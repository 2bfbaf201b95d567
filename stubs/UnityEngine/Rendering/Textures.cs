// Stand-in for Unity's textures, sprites, fonts and canvases: holders that keep what is set on them and draw nothing.
using System;

namespace UnityEngine
{
    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }
    public enum RenderTextureFormat { ARGB32, Depth, ARGBHalf, Shadowmap, RGB565, ARGB4444, ARGB1555, Default, ARGB2101010, DefaultHDR, ARGB64, ARGBFloat, RGFloat, RGHalf, RFloat, RHalf, R8 }
    public enum TextureFormat { Alpha8 = 1, ARGB4444, RGB24, RGBA32, ARGB32, RGB565 = 7, R16 = 9, DXT1, DXT5 = 12, RGBA4444, BGRA32, ETC_RGB4 = 34, ASTC_4x4 = 48, ETC2_RGBA8 = 47 }
    public enum FilterMode { Point, Bilinear, Trilinear }
    public enum TextureWrapMode { Repeat, Clamp, Mirror, MirrorOnce }
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public TextureWrapMode wrapMode { get; set; }
        public int anisoLevel { get; set; } = 1;
        public float mipMapBias { get; set; }
        public Vector2 texelSize => new Vector2(width > 0 ? 1f / width : 0, height > 0 ? 1f / height : 0);
    }

    public class Texture2D : Texture
    {
        Color32[] m_pixels;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            this.width = width;
            this.height = height;
            format = textureFormat;
            m_pixels = new Color32[Math.Max(0, width * height)];
        }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear) : this(width, height, textureFormat, mipChain) { }

        public TextureFormat format { get; private set; }
        public bool isReadable => true;
        public static Texture2D whiteTexture => new Texture2D(4, 4);
        public static Texture2D blackTexture => new Texture2D(4, 4);

        public Color GetPixel(int x, int y) => m_pixels.Length == 0 ? Color.clear : (Color)m_pixels[Mathf.Clamp(y, 0, height - 1) * width + Mathf.Clamp(x, 0, width - 1)];
        public void SetPixel(int x, int y, Color color) { if (x >= 0 && y >= 0 && x < width && y < height) m_pixels[y * width + x] = color; }
        public Color[] GetPixels() => Array.ConvertAll(m_pixels, c => (Color)c);
        public void SetPixels(Color[] colors) { for (int i = 0; i < m_pixels.Length && i < colors.Length; i++) m_pixels[i] = colors[i]; }
        public Color32[] GetPixels32() => (Color32[])m_pixels.Clone();
        public void SetPixels32(Color32[] colors) { for (int i = 0; i < m_pixels.Length && i < colors.Length; i++) m_pixels[i] = colors[i]; }
        public void Apply() { }
        public void Apply(bool updateMipmaps) { }
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { }
        public bool Reinitialize(int width, int height) { this.width = width; this.height = height; m_pixels = new Color32[width * height]; return true; }
        public bool Resize(int width, int height) => Reinitialize(width, height);
        public void ReadPixels(Rect source, int destX, int destY) { }
        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps) { }
    }

    public class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.Default) { }
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
        {
            this.width = width;
            this.height = height;
            this.depth = depth;
            this.format = format;
        }

        public int depth { get; set; }
        public RenderTextureFormat format { get; set; }
        public bool IsCreated() => m_created;
        bool m_created;
        public bool Create() => m_created = true;
        public void Release() => m_created = false;
        public static RenderTexture active { get; set; }
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer = 0) => new RenderTexture(width, height, depthBuffer);
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format) => new RenderTexture(width, height, depthBuffer, format);
        public static void ReleaseTemporary(RenderTexture temp) => temp?.Release();
    }

    public sealed class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Rect textureRect => rect;
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; } = 100f;
        public Vector4 border { get; private set; }
        public Bounds bounds => new Bounds(Vector3.zero, new Vector3(rect.width / pixelsPerUnit, rect.height / pixelsPerUnit, 0));
        public bool packed => false;

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => Create(texture, rect, pivot, 100f);
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
            => new Sprite { texture = texture, rect = rect, pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height), pixelsPerUnit = pixelsPerUnit };
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude, SpriteMeshType meshType, Vector4 border)
        {
            var s = Create(texture, rect, pivot, pixelsPerUnit);
            s.border = border;
            return s;
        }
    }

    public enum SpriteMeshType { FullRect, Tight }

    public sealed class Font : Object
    {
        public Font() { }
        public Font(string name) => this.name = name;
        public int fontSize { get; set; } = 16;
        public bool dynamic => true;
        public string[] fontNames { get; set; } = new string[0];
        public static Font CreateDynamicFontFromOSFont(string fontname, int size) => new Font(fontname) { fontSize = size };
        public static string[] GetOSInstalledFontNames() => new string[0];
        public bool HasCharacter(char c) => true;
        public void RequestCharactersInTexture(string characters, int size = 0, FontStyle style = FontStyle.Normal) { }
    }

    public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }

    [RequireComponent(typeof(RectTransform))]
    public sealed class Canvas : Behaviour
    {
        public RenderMode renderMode { get; set; }
        public int sortingOrder { get; set; }
        public int sortingLayerID { get; set; }
        public string sortingLayerName { get; set; } = "Default";
        public bool overrideSorting { get; set; }
        public bool pixelPerfect { get; set; }
        public float planeDistance { get; set; } = 100f;
        public float scaleFactor { get; set; } = 1f;
        public float referencePixelsPerUnit { get; set; } = 100f;
        public Camera worldCamera { get; set; }
        public AdditionalCanvasShaderChannels additionalShaderChannels { get; set; }
        public bool isRootCanvas => transform.parent == null || transform.parent.GetComponentInParent<Canvas>() == null;
        public Canvas rootCanvas { get { var c = this; for (var t = transform.parent; t != null; t = t.parent) { var p = t.GetComponent<Canvas>(); if (p != null) c = p; } return c; } }
        public Rect pixelRect => new Rect(0, 0, Screen.width, Screen.height);
        public int renderOrder => sortingOrder;
        public static void ForceUpdateCanvases() { }
        public static event WillRenderCanvases willRenderCanvases;
        public delegate void WillRenderCanvases();
    }

    [Flags]
    public enum AdditionalCanvasShaderChannels { None = 0, TexCoord1 = 1, TexCoord2 = 2, TexCoord3 = 4, Normal = 8, Tangent = 16 }

    public sealed class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;
        public bool ignoreParentGroups { get; set; }
    }
}
