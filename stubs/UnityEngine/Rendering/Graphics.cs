// Stand-in for Unity's Graphics, Gizmos and Light: Blit copies texels between textures (no shader runs), gizmos draw nothing and lights keep what is set.
namespace UnityEngine
{
    public static class Graphics
    {
        public static void Blit(Texture source, RenderTexture dest) => Copy(source, dest);
        public static void Blit(Texture source, RenderTexture dest, Material mat) => Copy(source, dest);

        // A null destination is the screen, which shows nothing here.
        static void Copy(Texture source, RenderTexture dest)
        {
            if (source == null || dest == null || dest.width <= 0 || dest.height <= 0) return;
            var px = dest.Pixels;
            for (int y = 0; y < dest.height; y++)
                for (int x = 0; x < dest.width; x++)
                    px[y * dest.width + x] = source.Sample((x + 0.5f) / dest.width, (y + 0.5f) / dest.height);
        }
    }

    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;
        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawSphere(Vector3 center, float radius) { }
        public static void DrawWireSphere(Vector3 center, float radius) { }
        public static void DrawWireCube(Vector3 center, Vector3 size) { }
    }

    public sealed class Light : Behaviour
    {
        public Color color { get; set; } = Color.white;
        public float intensity { get; set; } = 1f;
        public float range { get; set; } = 10f;
    }
}
