/*
 * Draws an outline around UI graphics by copying their triangles twenty times. Each copy is
 * shifted in a different direction by OutlineWidth units and tinted OutlineColor. The original
 * triangles are then appended again at the end, so they are drawn over the outline copies.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using CommonCode;

public class OutlineWx : BaseMeshEffect
{
    [Range(0, 15)]
    public int OutlineWidth;
    public Color OutlineColor = Color.white;

    protected override void Awake()
    {
    }

    public void _Refresh()
    {
    }

    public override void ModifyMesh(VertexHelper vh)
    {
        if (!IsActive() || vh.currentVertCount == 0)
            return;

        var verts = new List<UIVertex>();
        vh.GetUIVertexStream(verts);

        AddSmoothOutline(vh, verts, OutlineColor, OutlineWidth);
    }


    private void AddSmoothOutline(VertexHelper vh, List<UIVertex> verts, Color color, float thickness)
    {
        // The copy is the source for the offsets. verts still begins with the original triangles
        // and grows with every copy added below.
        List<UIVertex> tempVerts = new List<UIVertex>(verts);
        vh.Clear();

        // 更密集的方向偏移（20个方向）
        Vector3[] offsets =
        {
        new Vector3(1, 1), new Vector3(1, 0), new Vector3(1, -1),
        new Vector3(0, 1), new Vector3(-1, 1), new Vector3(-1, 0), new Vector3(0, -1), new Vector3(-1, -1),
        new Vector3(0.5f, 1), new Vector3(-0.5f, 1),
        new Vector3(1, 0.5f), new Vector3(-1, 0.5f),
        new Vector3(1, -0.5f), new Vector3(-1, -0.5f),
        new Vector3(0.5f, -1), new Vector3(-0.5f, -1),
        new Vector3(0.75f, 0.75f), new Vector3(-0.75f, 0.75f),
        new Vector3(0.75f, -0.75f), new Vector3(-0.75f, -0.75f)
    };

        foreach (var offset in offsets)
        {
            for (int i = 0; i < tempVerts.Count; i++)
            {
                var vert = tempVerts[i];
                // Offsets are in local units. With a width of 3, the (1, 0.5) direction moves a
                // copy 3 right and 1.5 up. A width of 0 stacks every copy on the original.
                vert.position += offset * (thickness / 1.0f); // 轻微缩放控制边缘柔和度
                vert.color = color;
                verts.Add(vert);
            }
        }

        verts.AddRange(tempVerts);
        vh.AddUIVertexTriangleStream(verts);
    }

}
