// Stand-in for Unity's UI mesh effects (BaseMeshEffect, Shadow, Outline): they rewrite a VertexHelper when a graphic is rebuilt.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public interface IMeshModifier
    {
        void ModifyMesh(VertexHelper verts);
    }

    [ExecuteAlways]
    public abstract class BaseMeshEffect : UIBehaviour, IMeshModifier
    {
        Graphic m_Graphic;
        protected Graphic graphic => m_Graphic ??= GetComponent<Graphic>();

        protected override void OnEnable() { base.OnEnable(); graphic?.SetVerticesDirty(); }
        protected override void OnDisable() { graphic?.SetVerticesDirty(); base.OnDisable(); }

        public abstract void ModifyMesh(VertexHelper vh);
    }

    public class Shadow : BaseMeshEffect
    {
        [SerializeField] Color m_EffectColor = new Color(0f, 0f, 0f, 0.5f);
        [SerializeField] Vector2 m_EffectDistance = new Vector2(1f, -1f);

        public Color effectColor { get => m_EffectColor; set { m_EffectColor = value; graphic?.SetVerticesDirty(); } }
        /// <summary>
        /// The value is stored as given. Unity clamps each axis to ±600 first.
        /// </summary>
        public Vector2 effectDistance { get => m_EffectDistance; set { m_EffectDistance = value; graphic?.SetVerticesDirty(); } }

        // Adds a tinted, moved copy of verts [start, end) in front of the list (drawn first, so behind).
        protected void ApplyShadow(List<UIVertex> verts, Color32 color, int start, int end, float x, float y)
        {
            for (int i = start; i < end; i++)
            {
                var v = verts[i];
                verts.Add(v);
                v.position += new Vector3(x, y);
                var c = color;
                c.a = (byte)(c.a * verts[i].color.a / 255);
                v.color = c;
                verts[i] = v;
            }
        }

        public override void ModifyMesh(VertexHelper vh)
        {
            if (!IsActive()) return;
            var output = new List<UIVertex>();
            vh.GetUIVertexStream(output);
            ApplyShadow(output, effectColor, 0, output.Count, effectDistance.x, effectDistance.y);
            vh.Clear();
            vh.AddUIVertexTriangleStream(output);
        }
    }

    public class Outline : Shadow
    {
        public override void ModifyMesh(VertexHelper vh)
        {
            if (!IsActive()) return;
            var verts = new List<UIVertex>();
            vh.GetUIVertexStream(verts);
            int n = verts.Count, start = 0;
            foreach (var (x, y) in new[] { (1, 1), (1, -1), (-1, 1), (-1, -1) })
            {
                ApplyShadow(verts, effectColor, start, verts.Count, effectDistance.x * x, effectDistance.y * y);
                start += n;
            }
            vh.Clear();
            vh.AddUIVertexTriangleStream(verts);
        }
    }
}
