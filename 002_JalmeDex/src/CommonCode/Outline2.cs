/*
 * Draws an outline around UI graphics by enlarging each mesh triangle and passing outline settings
 * to a custom shader through spare vertex channels. Awake makes sure the graphic uses a material
 * with the "Custom/UI/Outline" shader and that its canvas sends the extra channels, then marks the
 * mesh dirty. ModifyMesh then rewrites the triangle list, moving each vertex outward by twice the
 * outline width and its UV by the matching amount. It stores the triangle's original UV bounds in
 * uv1 and uv2 and packs the outline color and width into uv3, tangent and normal.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace CommonCode {

public class Outline2 : BaseMeshEffect {
    private const string c_strShaderName = "Custom/UI/Outline";
    [SerializeField]
    private Color m_colorOutline = Color.white;
    [SerializeField]
    private Color m_colorShadow = new Color(0.0f, 0f, 0f, 0.3f);
    [SerializeField]
    private Vector2 m_vecShadowPos = Vector2.zero;
    /// <summary>
    /// Outline width in pixels; 0 leaves the mesh untouched, and each vertex moves by twice this
    /// value.
    /// </summary>
    [SerializeField][Range(0, 20)]
    private int m_nOutlineWidth = 0;
    [SerializeField]
    private bool m_bShadowWithOutline = false;
    /// <summary>
    /// Reused buffer for the triangle stream, created on first use to avoid allocating on every
    /// rebuild.
    /// </summary>
    private List<UIVertex> m_listVetex;

    public Color OutlineColor
    {
        get { return m_colorOutline; }
        // A new color takes effect only on the next mesh rebuild, e.g. after Refresh.
        set { m_colorOutline = value; }
    }

    private List<UIVertex> VetexList
    {
        get
        {
            if (m_listVetex == null) m_listVetex = new List<UIVertex>();
            return m_listVetex;
        }
    }

    protected override void Awake()
    {
        base.Awake();

        if (graphic != null)
        {
            //创建材质 Shader
            if (graphic.material == null || graphic.material.shader.name.Equals(c_strShaderName) == false)
            {
                // Runs when no material is set or its shader differs; Shader.Find returns null
                // when the shader is not included in the build.
                Shader sh = Shader.Find(c_strShaderName);
                graphic.material = new Material(sh);
            }

            // The canvas must pass TexCoord1-3, Normal and Tangent, or the values written in
            // ProcessVertices never reach the shader; each flag is added only if missing.
            if (graphic.canvas != null)
            {
                AdditionalCanvasShaderChannels channels = graphic.canvas.additionalShaderChannels;
                AdditionalCanvasShaderChannels check;

                check = AdditionalCanvasShaderChannels.TexCoord1;
                if ((channels & check) != check) graphic.canvas.additionalShaderChannels |= check;

                check = AdditionalCanvasShaderChannels.TexCoord2;
                if ((channels & check) != check) graphic.canvas.additionalShaderChannels |= check;

                check = AdditionalCanvasShaderChannels.TexCoord3;
                if ((channels & check) != check) graphic.canvas.additionalShaderChannels |= check;

                check = AdditionalCanvasShaderChannels.Tangent;
                if ((channels & check) != check) graphic.canvas.additionalShaderChannels |= check;

                check = AdditionalCanvasShaderChannels.Normal;
                if ((channels & check) != check) graphic.canvas.additionalShaderChannels |= check;
            }

            Refresh();
        }
    }

    /// <summary>
    /// 刷新Mesh
    /// </summary>
    public void Refresh()
    {
        // Marking the vertices dirty makes Unity rebuild the mesh, which calls ModifyMesh again.
        graphic.SetVerticesDirty();
    }

    public override void ModifyMesh(VertexHelper vh)
    {
        if (!IsActive() || m_nOutlineWidth == 0)
            return;

        // Reads the mesh as a flat triangle list, three vertices per triangle, which
        // ProcessVertices relies on.
        vh.GetUIVertexStream(VetexList);

        ProcessVertices();

        // The processed list replaces the original mesh entirely.
        vh.Clear();
        vh.AddUIVertexTriangleStream(VetexList);
    }

    private void ProcessVertices()
    {
        // Stops when fewer than three vertices remain; an empty list runs no iteration, since
        // count is -3.
        for (int i = 0, count = VetexList.Count - 3; i <= count; i += 3)
        {
            var v1 = VetexList[i];
            var v2 = VetexList[i + 1];
            var v3 = VetexList[i + 2];

            float minPosX = Min(v1.position.x, v2.position.x, v3.position.x);
            float minPosY = Min(v1.position.y, v2.position.y, v3.position.y);
            float maxPosX = Max(v1.position.x, v2.position.x, v3.position.x);
            float maxPosY = Max(v1.position.y, v2.position.y, v3.position.y);

            Vector2 posCenter = new Vector2(minPosX + maxPosX, minPosY + maxPosY) * 0.5f;
            Vector2 triangleX = Vector2.zero, triangleY = Vector2.zero, uvX = Vector2.zero, uvY = Vector2.zero;

            Vector2 pos0 = v1.position;
            Vector2 pos1 = v2.position;
            Vector2 pos2 = v3.position;

            // Chooses the triangle's horizontal axis: the edge more aligned with the x axis
            // becomes triangleX and the other becomes triangleY. Their UV differences give the UV
            // change along each axis.
            if (Mathf.Abs(Vector2.Dot((pos1 - pos0).normalized, Vector2.right)) >
                Mathf.Abs(Vector2.Dot((pos2 - pos1).normalized, Vector2.right)))
            {
                triangleX = pos1 - pos0;
                triangleY = pos2 - pos1;

                uvX = v2.uv0 - v1.uv0;
                uvY = v3.uv0 - v2.uv0;
            }
            else
            {
                triangleX = pos2 - pos1;
                triangleY = pos1 - pos0;

                uvX = v3.uv0 - v2.uv0;
                uvY = v2.uv0 - v1.uv0;
            }

            Vector2 vecOriginMinUV = Min(v1.uv0, v2.uv0, v3.uv0);
            Vector2 vecOriginMaxUV = Max(v1.uv0, v2.uv0, v3.uv0);

            // The outline color is split across channels, with r and g in uv3 and b and a in
            // tangent.z and tangent.w; the width goes in normal.z.
            Vector2 defaultVertixUV = new Vector2(m_colorOutline.r, m_colorOutline.g);
            Vector4 defaultVertixColor = new Vector4(0, 0, m_colorOutline.b, m_colorOutline.a);
            Vector3 defaultVertixEffectParam = new Vector3(0, 0, m_nOutlineWidth);

            v1 = CalcPosAndUV(v1, m_nOutlineWidth << 1, posCenter, triangleX, triangleY, uvX, uvY, vecOriginMinUV, vecOriginMaxUV);
            v1.uv3 = defaultVertixUV;
            v1.tangent = defaultVertixColor;
            v1.normal = defaultVertixEffectParam;

            v2 = CalcPosAndUV(v2, m_nOutlineWidth << 1, posCenter, triangleX, triangleY, uvX, uvY, vecOriginMinUV, vecOriginMaxUV);
            v2.uv3 = defaultVertixUV;
            v2.tangent = defaultVertixColor;
            v2.normal = defaultVertixEffectParam;

            v3 = CalcPosAndUV(v3, m_nOutlineWidth << 1, posCenter, triangleX, triangleY, uvX, uvY, vecOriginMinUV, vecOriginMaxUV);
            v3.uv3 = defaultVertixUV;
            v3.tangent = defaultVertixColor;
            v3.normal = defaultVertixEffectParam;

            VetexList[i] = v1;
            VetexList[i + 1] = v2;
            VetexList[i + 2] = v3;
        }
    }

    private static UIVertex CalcPosAndUV(UIVertex vertex, int nOutLineWidth, Vector2 vecPosCenter, Vector2 vecTriX, Vector2 vecTriY, Vector2 vecUVX, Vector2 vecUVY, Vector2 vecOriginMinUV, Vector2 vecOriginMaxUV)
    {
        Vector3 posNew = vertex.position;

        // Vertices right of or above the triangle's center move outward in the positive direction,
        // the others in the negative. With width 3 the argument is 6, so a vertex at x=10 with
        // center x=5 moves to 16.
        int xOffset = posNew.x > vecPosCenter.x ? nOutLineWidth : -nOutLineWidth;
        int yOffset = posNew.y > vecPosCenter.y ? nOutLineWidth : -nOutLineWidth;

        posNew.x += xOffset;
        posNew.y += yOffset;

        vertex.position = posNew;

        Vector2 vecUV = vertex.uv0;

        // The UV shifts by the UV change per pixel along the edge times the offset, flipped when
        // the edge points left or down. Example: an edge 20 pixels long spanning 0.1 in UV gives
        // 0.005 per pixel, so an offset of 6 moves the UV by 0.03 and the texture keeps its scale.
        vecUV += ((vecUVX / vecTriX.magnitude) * xOffset * (Vector2.Dot(vecTriX, Vector2.right) > 0 ? 1 : -1));
        vecUV += ((vecUVY / vecTriY.magnitude) * yOffset * (Vector2.Dot(vecTriY, Vector2.up) > 0 ? 1 : -1));
        vertex.uv0 = vecUV;

        // The triangle's original UV rectangle travels with each vertex, the minimum in uv1 and
        // the maximum in uv2.
        vertex.uv1 = vecOriginMinUV;
        vertex.uv2 = vecOriginMaxUV;

        return vertex;
    }

    /// <summary>
    /// Component-wise minimum and maximum helpers for three values.
    /// </summary>
    private static float Min(float fA, float fB, float fC) { return Mathf.Min(Mathf.Min(fA, fB), fC); }
    private static Vector2 Min(Vector2 vecA, Vector2 vecB, Vector2 vecC) { return new Vector2(Min(vecA.x, vecB.x, vecC.x), Min(vecA.y, vecB.y, vecC.y)); }
    private static float Max(float fA, float fB, float fC) { return Mathf.Max(Mathf.Max(fA, fB), fC); }
    private static Vector2 Max(Vector2 vecA, Vector2 vecB, Vector2 vecC) { return new Vector2(Max(vecA.x, vecB.x, vecC.x), Max(vecA.y, vecB.y, vecC.y)); }
}

}
