// Stand-in for Unity's UI mesh data (UIVertex, VertexHelper): vertex and index lists that graphics fill and mesh effects rewrite.
using System.Collections.Generic;

namespace UnityEngine
{
    public struct UIVertex
    {
        public Vector3 position;
        public Vector3 normal;
        public Vector4 tangent;
        public Color32 color;
        public Vector4 uv0;
        public Vector4 uv1;
        public Vector4 uv2;
        public Vector4 uv3;

        public static UIVertex simpleVert = new UIVertex
        {
            position = Vector3.zero,
            normal = Vector3.back,
            tangent = new Vector4(1f, 0f, 0f, -1f),
            color = new Color32(255, 255, 255, 255),
        };
    }
}

namespace UnityEngine.UI
{
    public class VertexHelper
    {
        readonly List<UIVertex> m_Verts = new List<UIVertex>();
        readonly List<int> m_Indices = new List<int>();

        public VertexHelper() { }

        public int currentVertCount => m_Verts.Count;

        public void Clear() { m_Verts.Clear(); m_Indices.Clear(); }
        void AddVert(UIVertex v) => m_Verts.Add(v);
        public void AddVert(Vector3 position, Color32 color, Vector4 uv0)
        {
            var v = UIVertex.simpleVert;
            v.position = position; v.color = color; v.uv0 = uv0;
            m_Verts.Add(v);
        }

        public void AddTriangle(int idx0, int idx1, int idx2) { m_Indices.Add(idx0); m_Indices.Add(idx1); m_Indices.Add(idx2); }

        public void AddUIVertexQuad(UIVertex[] verts)
        {
            int start = currentVertCount;
            for (int i = 0; i < 4; i++) AddVert(verts[i]);
            AddTriangle(start, start + 1, start + 2);
            AddTriangle(start + 2, start + 3, start);
        }

        // The triangle list: three vertices per triangle, in index order.
        public void GetUIVertexStream(List<UIVertex> stream)
        {
            // A null list throws here at Clear. Unity's VertexHelper returns without doing
            // anything.
            stream.Clear();
            foreach (var i in m_Indices) stream.Add(m_Verts[i]);
        }

        public void AddUIVertexTriangleStream(List<UIVertex> verts)
        {
            if (verts == null) return;
            for (int i = 0; i + 2 < verts.Count; i += 3)
            {
                int start = currentVertCount;
                AddVert(verts[i]); AddVert(verts[i + 1]); AddVert(verts[i + 2]);
                AddTriangle(start, start + 1, start + 2);
            }
        }
    }
}
