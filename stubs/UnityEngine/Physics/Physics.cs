// Stand-in for Unity's 3D physics: no simulation runs; a box cast sweeps its box against the box colliders of the scene (their axis-aligned
// world bounds), a ray cast by RaycastAll hits box colliders by their shape and transform, other casts hit nothing; colliders
// and rigidbodies are holders of what is set on them.
namespace UnityEngine
{
    public enum QueryTriggerInteraction { UseGlobal }
    public enum ForceMode { Force, Impulse = 1 }

    public struct RaycastHit
    {
        Vector3 m_Point;
        Vector3 m_Normal;
        Collider m_Collider;
        float m_Distance;

        internal RaycastHit(Collider collider, Vector3 point, float distance) { m_Collider = collider; m_Point = point; m_Distance = distance; m_Normal = default; }
        public float distance { get => m_Distance; set => m_Distance = value; }
        public Vector3 point { get => m_Point; set => m_Point = value; }
        public Vector3 normal { get => m_Normal; set => m_Normal = value; }
        public Collider collider => m_Collider;
    }

    public static class Physics
    {
        public const int DefaultRaycastLayers = -5;

        static bool Miss(out RaycastHit hitInfo) { hitInfo = default; return false; }
        static readonly RaycastHit[] s_none = new RaycastHit[0];

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) => Miss(out hitInfo);
        // Every enabled box collider on an active object of a layer in the mask that the ray enters within maxDistance
        // (a ray starting inside a collider does not hit it), in no set order.
        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            var hits = new System.Collections.Generic.List<RaycastHit>();
            foreach (var col in Object.FindObjectsOfType<Collider>())
            {
                if (!col.enabled || !col.gameObject.activeInHierarchy || (layerMask & (1 << col.gameObject.layer)) == 0) continue;
                float d = col.Enter(ray);
                if (d > 0 && d <= maxDistance) hits.Add(new RaycastHit(col, ray.GetPoint(d), d));
            }
            return hits.ToArray();
        }

        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) => Miss(out hitInfo);
        public static RaycastHit[] SphereCastAll(Vector3 origin, float radius, Vector3 direction, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) => s_none;

        // The box swept along the direction hits an enabled box collider on an active object of a layer in the mask when the
        // ray from its centre meets the collider's world bounds grown by the box's half extents, within maxDistance.
        public static bool BoxCast(Vector3 center, Vector3 halfExtents, Vector3 direction, Quaternion orientation = default, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            var dir = direction.normalized;
            foreach (var col in Object.FindObjectsOfType<BoxCollider>())
            {
                if (!col.enabled || !col.gameObject.activeInHierarchy || (layerMask & (1 << col.gameObject.layer)) == 0) continue;
                var t = col.transform;
                var c = t.TransformPoint(col.center);
                var e = Vector3.Scale(col.size, t.lossyScale) * 0.5f;
                float near = 0, far = maxDistance;
                bool miss = false;
                for (int i = 0; i < 3 && !miss; i++)
                {
                    float lo = c[i] - Mathf.Abs(e[i]) - halfExtents[i], hi = c[i] + Mathf.Abs(e[i]) + halfExtents[i];
                    if (Mathf.Abs(dir[i]) < 1e-9f) { miss = center[i] < lo || center[i] > hi; continue; }
                    float t0 = (lo - center[i]) / dir[i], t1 = (hi - center[i]) / dir[i];
                    if (t0 > t1) (t0, t1) = (t1, t0);
                    near = Mathf.Max(near, t0); far = Mathf.Min(far, t1);
                    miss = near > far;
                }
                if (!miss) return true;
            }
            return false;
        }
        public static RaycastHit[] BoxCastAll(Vector3 center, Vector3 halfExtents, Vector3 direction, Quaternion orientation = default, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) => s_none;

    }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }
        // How far along the ray it enters this collider's shape; 0 for a miss.
        internal virtual float Enter(Ray ray) => 0;
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;

        // The ray in the box's own space (its transform's rotation and scale taken out), against the box's slabs.
        internal override float Enter(Ray ray)
        {
            var o = transform.InverseTransformPoint(ray.origin);
            var d = transform.InverseTransformPoint(ray.origin + ray.direction) - o;
            float near = 0, far = float.PositiveInfinity;
            for (int i = 0; i < 3; i++)
            {
                float lo = center[i] - Mathf.Abs(size[i]) / 2, hi = center[i] + Mathf.Abs(size[i]) / 2;
                if (Mathf.Abs(d[i]) < 1e-9f) { if (o[i] < lo || o[i] > hi) return 0; continue; }
                float t0 = (lo - o[i]) / d[i], t1 = (hi - o[i]) / d[i];
                if (t0 > t1) (t0, t1) = (t1, t0);
                near = Mathf.Max(near, t0); far = Mathf.Min(far, t1);
                if (near > far) return 0;
            }
            return near;
        }
    }

    public class SphereCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
    }

    public class MeshCollider : Collider
    {
        public Mesh sharedMesh { get; set; }
    }

    public class Rigidbody : Component
    {
        public Vector3 velocity { get; set; }
        public bool useGravity { get; set; } = true;
        public bool isKinematic { get; set; }
        public bool freezeRotation { get; set; }

        // No simulation runs: forces and torques change nothing.
        public void AddRelativeTorque(float x, float y, float z, ForceMode mode = ForceMode.Force) { }
    }
}
