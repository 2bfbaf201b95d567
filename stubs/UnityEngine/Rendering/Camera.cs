// Stand-in for Unity's Camera and Material: holders that keep what is set on them and render nothing.
namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public static Camera main => Object.FindObjectOfType<Camera>();
        public float orthographicSize { get; set; } = 5f;
        public bool orthographic { get; set; }
        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public float depth { get; set; }
        public int cullingMask { get; set; } = -1;
        public Color backgroundColor { get; set; }
        public RenderTexture targetTexture { get; set; }
        public float aspect => (float)Screen.width / Screen.height;
        public int pixelWidth => Screen.width;
        public int pixelHeight => Screen.height;
    }

    public class Material : Object
    {
        public Material(Shader shader) => this.shader = shader;
        public Material(Material source) { shader = source?.shader; color = source?.color ?? Color.white; }
        public Shader shader { get; set; }
        public Color color { get; set; } = Color.white;
    }

    public sealed class Shader : Object
    {
        public static Shader Find(string name) => new Shader { name = name };
    }
}

namespace UnityEngine
{
    public class Mesh : Object { }

    public sealed class MeshFilter : Component
    {
        public Mesh mesh { get; set; }
        public Mesh sharedMesh { get; set; }
    }

    public class Renderer : Component
    {
        public bool enabled { get; set; } = true;
        public Material material { get; set; }
        public Material sharedMaterial { get => material; set => material = value; }
        public int sortingOrder { get; set; }
        public string sortingLayerName { get; set; } = "Default";
    }

    public class MeshRenderer : Renderer { }
}
