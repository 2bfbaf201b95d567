// Stand-in for Unity's Camera: keeps what is set on it, renders nothing, and maps points between world, viewport and screen from its transform, projection and the Screen size.
using System.Linq;

namespace UnityEngine
{
    [RequireComponent(typeof(Transform))]
    public class Camera : Behaviour
    {
        // Unity's Camera.main: the first enabled camera tagged "MainCamera"; with none tagged, the first enabled camera.
        public static Camera main
        {
            get
            {
                var cams = allCameras;
                return cams.FirstOrDefault(c => c.CompareTag("MainCamera")) ?? cams.FirstOrDefault();
            }
        }

        public static Camera[] allCameras => Object.FindObjectsOfType<Camera>().Where(c => c.isActiveAndEnabled).OrderBy(c => c.depth).ToArray();

        public float orthographicSize { get; set; } = 5f;
        public bool orthographic { get; set; }
        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public float depth { get; set; }
        public int cullingMask { get; set; } = -1;
        public Color backgroundColor { get; set; } = new Color(0.19f, 0.3f, 0.47f, 0f);
        public RenderTexture targetTexture { get; set; }

        // Viewport rect in 0..1 of the target; pixel sizes follow the render texture or the screen.
        public Rect rect { get; set; } = new Rect(0, 0, 1, 1);
        int TargetWidth => targetTexture != null ? targetTexture.width : Screen.width;
        int TargetHeight => targetTexture != null ? targetTexture.height : Screen.height;
        public Rect pixelRect
        {
            get => new Rect(rect.x * TargetWidth, rect.y * TargetHeight, rect.width * TargetWidth, rect.height * TargetHeight);
            set => rect = new Rect(value.x / TargetWidth, value.y / TargetHeight, value.width / TargetWidth, value.height / TargetHeight);
        }
        public int pixelWidth => Mathf.RoundToInt(pixelRect.width);
        public int pixelHeight => Mathf.RoundToInt(pixelRect.height);

        float? m_aspect;
        public float aspect
        {
            get => m_aspect ?? (pixelHeight > 0 ? (float)pixelWidth / pixelHeight : 1f);
            set => m_aspect = value;
        }

        // Half extents of the view at distance 1 (perspective) or at any distance (orthographic).
        Vector2 HalfExtents(float distance)
        {
            if (orthographic) return new Vector2(orthographicSize * aspect, orthographicSize);
            float h = Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad) * distance;
            return new Vector2(h * aspect, h);
        }

        // Viewport point: x, y in 0..1 across the camera's rect, z the distance in front of the camera.
        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float depthAlong = local.z;
            Vector2 half = HalfExtents(orthographic ? 1f : Mathf.Abs(depthAlong));
            if (half.x == 0 || half.y == 0) return new Vector3(0.5f, 0.5f, depthAlong);
            float nx = local.x / half.x, ny = local.y / half.y;
            if (!orthographic && depthAlong < 0) { nx = -nx; ny = -ny; }
            return new Vector3((nx + 1f) * 0.5f, (ny + 1f) * 0.5f, depthAlong);
        }

        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            Vector2 half = HalfExtents(position.z);
            var local = new Vector3((position.x * 2f - 1f) * half.x, (position.y * 2f - 1f) * half.y, position.z);
            return transform.position + transform.rotation * local;
        }

        public Vector3 ViewportToScreenPoint(Vector3 position)
        {
            var r = pixelRect;
            return new Vector3(r.x + position.x * r.width, r.y + position.y * r.height, position.z);
        }

        public Vector3 ScreenToViewportPoint(Vector3 position)
        {
            var r = pixelRect;
            return new Vector3(r.width != 0 ? (position.x - r.x) / r.width : 0, r.height != 0 ? (position.y - r.y) / r.height : 0, position.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 position) => ViewportToScreenPoint(WorldToViewportPoint(position));
        public Vector3 ScreenToWorldPoint(Vector3 position) => ViewportToWorldPoint(ScreenToViewportPoint(position));

        // A ray from the near plane through the point, as Unity casts it.
        public Ray ViewportPointToRay(Vector3 position)
        {
            Vector3 near = ViewportToWorldPoint(new Vector3(position.x, position.y, nearClipPlane));
            if (orthographic) return new Ray(near, transform.forward);
            return new Ray(near, near - transform.position);
        }

        public Ray ScreenPointToRay(Vector3 position) => ViewportPointToRay(ScreenToViewportPoint(position));
    }

    public static class RenderSettings
    {
        public static Color ambientLight { get; set; } = new Color(0.2f, 0.2f, 0.2f, 1f);
    }
}
