// Stand-in for Unity's renderers and meshes: holders that keep what is set (materials, sprite, colour, sorting, line points, mesh data) and draw nothing; a mesh works out its own bounds.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Rendering;

namespace UnityEngine
{
    /// <summary>
    /// Renderers and meshes here are plain data holders: setters store copies, reading .material or
    /// .mesh clones what is shared on first read, and mesh edits such as CombineMeshes and
    /// RecalculateNormals rewrite the held arrays.
    /// </summary>
    public enum MotionVectorGenerationMode { Object = 1, ForceNoMotion }
    public enum SpriteDrawMode { Simple }

    public class Renderer : Component
    {
        Material[] m_materials = new Material[0];
        bool m_instanced;
        MaterialPropertyBlock m_block;

        public bool enabled { get; set; } = true;
        public int sortingOrder { get; set; }
        public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;
        public bool receiveShadows { get; set; } = true;
        public MotionVectorGenerationMode motionVectorGenerationMode { get; set; } = MotionVectorGenerationMode.Object;

        public Material sharedMaterial
        {
            get => m_materials.Length > 0 ? m_materials[0] : null;
            set { if (m_materials.Length == 0) m_materials = new Material[1]; else m_materials = (Material[])m_materials.Clone(); m_materials[0] = value; m_instanced = false; }
        }
        public Material[] sharedMaterials
        {
            get => (Material[])m_materials.Clone();
            set { m_materials = (Material[])(value ?? new Material[0]).Clone(); m_instanced = false; }
        }

        // As in Unity, reading .material gives this renderer its own copies of the shared materials.
        public Material material
        {
            get { Instance(); return sharedMaterial; }
            set { sharedMaterial = value; m_instanced = true; }
        }
        public Material[] materials
        {
            get { Instance(); return sharedMaterials; }
            set { sharedMaterials = value; m_instanced = true; }
        }

        void Instance()
        {
            if (m_instanced) return;
            m_instanced = true;
            m_materials = m_materials.Select(m => m == null ? null : new Material(m) { name = m.name + " (Instance)" }).ToArray();
        }

        public void SetPropertyBlock(MaterialPropertyBlock properties)
        {
            if (properties == null || properties.isEmpty) { m_block = null; return; }
            m_block = new MaterialPropertyBlock();
            properties.m_values.CopyTo(m_block.m_values);
        }
        public void GetPropertyBlock(MaterialPropertyBlock dest)
        {
            dest.Clear();
            m_block?.m_values.CopyTo(dest.m_values);
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public sealed class SpriteRenderer : Renderer
    {
        Vector2 m_size;

        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
        public SpriteDrawMode drawMode { get; set; }
        // The sliced/tiled size; in simple mode it is the sprite's own size.
        public Vector2 size
        {
            get => drawMode == SpriteDrawMode.Simple && sprite != null ? (Vector2)sprite.bounds.size : m_size;
            set => m_size = value;
        }
    }

    public sealed class LineRenderer : Renderer
    {
        Vector3[] m_positions = new Vector3[2];

        public int positionCount
        {
            get => m_positions.Length;
            set { var p = m_positions; Array.Resize(ref p, Math.Max(0, value)); m_positions = p; }
        }
        public void SetPosition(int index, Vector3 position)
        {
            if (index < 0 || index >= m_positions.Length) throw new ArgumentOutOfRangeException(nameof(index), $"Index out of bounds (index {index}, positionCount {m_positions.Length})");
            m_positions[index] = position;
        }
        public void SetPositions(Vector3[] positions) { positionCount = positions.Length; positions.CopyTo(m_positions, 0); }

        public float startWidth { get; set; } = 1f;
        public float endWidth { get; set; } = 1f;
        public float widthMultiplier { get; set; } = 1f;
    }

    public sealed class TrailRenderer : Renderer
    {
        public float time { get; set; } = 5f;
        /// <summary>
        /// This clears nothing, since no trail points are kept; Unity's Clear removes every point
        /// the trail has laid down.
        /// </summary>
        public void Clear() { }
    }

    public class Mesh : Object
    {
        Vector3[] m_vertices = new Vector3[0];
        Vector3[] m_normals = new Vector3[0];
        Vector2[] m_uv = new Vector2[0];
        Color[] m_colors = new Color[0];
        int[] m_triangles = new int[0];

        public Mesh() { }

        public Bounds bounds { get; set; }
        public Vector3[] vertices { get => (Vector3[])m_vertices.Clone(); set => m_vertices = (Vector3[])(value ?? new Vector3[0]).Clone(); }
        public Vector3[] normals { get => (Vector3[])m_normals.Clone(); set => m_normals = (Vector3[])(value ?? new Vector3[0]).Clone(); }
        public Vector2[] uv { get => (Vector2[])m_uv.Clone(); set => m_uv = (Vector2[])(value ?? new Vector2[0]).Clone(); }
        public Color[] colors { get => (Color[])m_colors.Clone(); set => m_colors = (Color[])(value ?? new Color[0]).Clone(); }
        public int[] triangles { get => (int[])m_triangles.Clone(); set => m_triangles = (int[])(value ?? new int[0]).Clone(); }

        /// <summary>
        /// This does nothing here, while Unity marks the mesh to be stored for frequent updates.
        /// </summary>
        public void MarkDynamic() { }

        // Joins the meshes into this one, each placed by its matrix; all triangles go into the one list kept here.
        public void CombineMeshes(CombineInstance[] combine, bool mergeSubMeshes = true, bool useMatrices = true)
        {
            // mergeSubMeshes is never read: every source's triangles go into one list, unlike
            // Unity, which keeps one submesh per source when it is false.
            var verts = new List<Vector3>(); var norms = new List<Vector3>(); var uvs = new List<Vector2>(); var tris = new List<int>();
            foreach (var ci in combine)
            {
                if (ci.mesh == null) continue;
                var m = useMatrices ? ci.transform : Matrix4x4.identity;
                int offset = verts.Count;
                verts.AddRange(ci.mesh.m_vertices.Select(v => m.MultiplyPoint3x4(v)));
                norms.AddRange(ci.mesh.m_normals.Select(n => m.MultiplyVector(n).normalized));
                uvs.AddRange(ci.mesh.m_uv);
                tris.AddRange(ci.mesh.m_triangles.Select(t => t + offset));
            }
            m_vertices = verts.ToArray();
            m_normals = norms.Count == verts.Count ? norms.ToArray() : new Vector3[0];
            m_uv = uvs.Count == verts.Count ? uvs.ToArray() : new Vector2[0];
            m_colors = new Color[0];
            m_triangles = tris.ToArray();
            RecalculateBounds();
        }

        public void RecalculateBounds()
        {
            if (m_vertices.Length == 0) { bounds = default; return; }
            var b = new Bounds(m_vertices[0], Vector3.zero);
            foreach (var v in m_vertices) b.Encapsulate(v);
            bounds = b;
        }

        // Per-vertex normals: the sum of the face normals around each vertex, normalized.
        public void RecalculateNormals()
        {
            var n = new Vector3[m_vertices.Length];
            for (int i = 0; i + 2 < m_triangles.Length; i += 3)
            {
                int a = m_triangles[i], b = m_triangles[i + 1], c = m_triangles[i + 2];
                var face = Vector3.Cross(m_vertices[b] - m_vertices[a], m_vertices[c] - m_vertices[a]);
                n[a] += face; n[b] += face; n[c] += face;
            }
            for (int i = 0; i < n.Length; i++) n[i] = n[i].normalized;
            m_normals = n;
        }
    }

    // The tile grid's layout component: nothing reads its cells here.
    public class GridLayout : Behaviour { }

    public struct CombineInstance
    {
        public Mesh mesh { get; set; }
        public Matrix4x4 transform { get; set; }
    }

    public sealed class MeshFilter : Component
    {
        Mesh m_mesh;
        bool m_instanced;

        public Mesh sharedMesh { get => m_mesh; set { m_mesh = value; m_instanced = false; } }
        // As in Unity, reading .mesh gives this filter its own copy of the shared mesh.
        public Mesh mesh
        {
            get
            {
                if (!m_instanced && m_mesh != null)
                {
                    var copy = new Mesh { name = m_mesh.name + " Instance", vertices = m_mesh.vertices, normals = m_mesh.normals, uv = m_mesh.uv, colors = m_mesh.colors, triangles = m_mesh.triangles, bounds = m_mesh.bounds };
                    m_mesh = copy;
                }
                m_instanced = true;
                return m_mesh ??= new Mesh();
            }
            set { m_mesh = value; m_instanced = true; }
        }
    }
}
