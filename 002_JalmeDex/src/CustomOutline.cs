using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Text outline drawn in eight directions (the sides as well as the corners), so thick outlines
/// stay closed around the glyphs.
/// </summary>
public class CustomOutline : Outline
{
    private static readonly Vector2[] _dirs =
    {
        new Vector2(1, 1), new Vector2(1, -1), new Vector2(-1, 1), new Vector2(-1, -1),
        new Vector2(1, 0), new Vector2(-1, 0), new Vector2(0, 1), new Vector2(0, -1),
    };

    public override void ModifyMesh(VertexHelper vh)
    {
        if (!IsActive())
        {
            return;
        }
        var verts = new List<UIVertex>();
        vh.GetUIVertexStream(verts);
        int count = verts.Count;
        int start = 0;
        foreach (var dir in _dirs)
        {
            ApplyShadow(verts, effectColor, start, verts.Count, effectDistance.x * dir.x, effectDistance.y * dir.y);
            start += count;
        }
        vh.Clear();
        vh.AddUIVertexTriangleStream(verts);
    }
}
