// Stand-in for Unity's Transform and RectTransform: the parent/child tree with local and world position, rotation and scale.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Only Self is declared, while Unity also has World = 0; the else branches of Rotate treat any
    /// value other than Self as world space.
    /// </summary>
    public enum Space { Self = 1 }

    public class Transform : Component, IEnumerable
    {
        internal Transform m_parent;
        internal readonly List<Transform> m_children = new List<Transform>();
        internal Vector3 m_localPosition;
        internal Quaternion m_localRotation = Quaternion.identity;
        internal Vector3 m_localScale = Vector3.one;

        internal Transform() { }

        internal virtual void CopyFrom(Transform old)
        {
            m_parent = old.m_parent;
            if (m_parent != null) m_parent.m_children[m_parent.m_children.IndexOf(old)] = this;
            m_children.AddRange(old.m_children);
            foreach (var c in m_children) c.m_parent = this;
            m_localPosition = old.m_localPosition;
            m_localRotation = old.m_localRotation;
            m_localScale = old.m_localScale;
        }

        public bool hasChanged { get; set; }

        public virtual Vector3 localPosition { get => m_localPosition; set { m_localPosition = value; hasChanged = true; } }
        public Quaternion localRotation { get => m_localRotation; set { m_localRotation = value; hasChanged = true; } }
        public Vector3 localScale { get => m_localScale; set { m_localScale = value; hasChanged = true; } }

        public Vector3 position
        {
            get => m_parent == null ? localPosition : m_parent.TransformPoint(localPosition);
            set => localPosition = m_parent == null ? value : m_parent.InverseTransformPoint(value);
        }

        public Quaternion rotation
        {
            get => m_parent == null ? m_localRotation : m_parent.rotation * m_localRotation;
            set => localRotation = m_parent == null ? value : Quaternion.Inverse(m_parent.rotation) * value;
        }

        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
        public Vector3 localEulerAngles { get => m_localRotation.eulerAngles; set => localRotation = Quaternion.Euler(value); }

        public Vector3 lossyScale => m_parent == null ? m_localScale : Vector3.Scale(m_parent.lossyScale, m_localScale);

        public Vector3 right { get => rotation * Vector3.right; set => rotation = Quaternion.FromToRotation(Vector3.right, value); }
        public Vector3 up { get => rotation * Vector3.up; set => rotation = Quaternion.FromToRotation(Vector3.up, value); }
        public Vector3 forward { get => rotation * Vector3.forward; set => rotation = Quaternion.LookRotation(value); }

        public Matrix4x4 localToWorldMatrix => m_parent == null
            ? Matrix4x4.TRS(localPosition, m_localRotation, m_localScale)
            : m_parent.localToWorldMatrix * Matrix4x4.TRS(localPosition, m_localRotation, m_localScale);
        public Matrix4x4 worldToLocalMatrix => localToWorldMatrix.inverse;

        public Vector3 TransformPoint(Vector3 p)
        {
            var local = localPosition + m_localRotation * Vector3.Scale(m_localScale, p);
            return m_parent == null ? local : m_parent.TransformPoint(local);
        }

        public Vector3 InverseTransformPoint(Vector3 p)
        {
            var inParent = m_parent == null ? p : m_parent.InverseTransformPoint(p);
            return DivideScale(Quaternion.Inverse(m_localRotation) * (inParent - localPosition), m_localScale);
        }

        static Vector3 DivideScale(Vector3 v, Vector3 s)
            => new Vector3(s.x != 0 ? v.x / s.x : 0, s.y != 0 ? v.y / s.y : 0, s.z != 0 ? v.z / s.z : 0);

        public void Rotate(Vector3 eulers) => Rotate(eulers, Space.Self);
        public void Rotate(Vector3 eulers, Space relativeTo)
        {
            var q = Quaternion.Euler(eulers);
            if (relativeTo == Space.Self) localRotation = m_localRotation * q;
            else rotation = q * rotation;
        }
        public void Rotate(Vector3 axis, float angle) => Rotate(axis, angle, Space.Self);
        public void Rotate(Vector3 axis, float angle, Space relativeTo)
        {
            if (relativeTo == Space.Self) localRotation = m_localRotation * Quaternion.AngleAxis(angle, axis);
            else rotation = Quaternion.AngleAxis(angle, axis) * rotation;
        }

        public void RotateAround(Vector3 point, Vector3 axis, float angle)
        {
            var q = Quaternion.AngleAxis(angle, axis);
            position = point + q * (position - point);
            rotation = q * rotation;
        }

        public void LookAt(Transform target) => LookAt(target.position, Vector3.up);
        public void LookAt(Vector3 worldPosition) => LookAt(worldPosition, Vector3.up);
        public void LookAt(Vector3 worldPosition, Vector3 worldUp)
        {
            var dir = worldPosition - position;
            if (dir != Vector3.zero) rotation = Quaternion.LookRotation(dir, worldUp);
        }

        // ---- hierarchy ----
        public Transform parent { get => m_parent; set => SetParent(value, true); }
        public Transform root { get { var t = this; while (t.m_parent != null) t = t.m_parent; return t; } }
        public int childCount => m_children.Count;

        public void SetParent(Transform p) => SetParent(p, true);

        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (p == m_parent) return;
            if (p != null && p.IsChildOf(this)) { Debug.LogError("Cannot make a transform a child of itself or its descendants."); return; }
            Vector3 wp = default, ws = default;
            Quaternion wr = default;
            if (worldPositionStays) { wp = position; wr = rotation; ws = lossyScale; }
            bool wasActive = m_gameObject.activeInHierarchy;
            if (m_parent != null) m_parent.m_children.Remove(this);
            else m_gameObject.m_scene?.roots.Remove(this.m_gameObject);
            var oldScene = m_gameObject.m_scene;
            m_parent = p;
            if (p != null)
            {
                p.m_children.Add(this);
                m_gameObject.m_scene = null;
            }
            else m_gameObject.MoveToScene(oldScene ?? SceneManagement.SceneManager.ActiveSceneData);
            if (worldPositionStays)
            {
                position = wp;
                rotation = wr;
                var ps = p == null ? Vector3.one : p.lossyScale;
                localScale = DivideScale(ws, ps);
            }
            OnParentChanged();
            bool nowActive = m_gameObject.activeInHierarchy;
            if (wasActive != nowActive) Lifecycle.ActiveChanged(m_gameObject, nowActive);
        }

        internal virtual void OnParentChanged() { }

        public Transform GetChild(int index)
        {
            if (index < 0 || index >= m_children.Count) throw new UnityException("Transform child out of bounds");
            return m_children[index];
        }

        public Transform Find(string n)
        {
            if (n == null) return null;
            Transform t = this;
            foreach (var part in n.Split('/'))
            {
                if (part.Length == 0) continue;
                if (part == "..") { t = t.m_parent; if (t == null) return null; continue; }
                t = t.m_children.FirstOrDefault(c => c.name == part);
                if (t == null) return null;
            }
            return t;
        }

        public bool IsChildOf(Transform p)
        {
            for (var t = this; t != null; t = t.m_parent)
                if (t == p) return true;
            return false;
        }

        public int GetSiblingIndex() => m_parent == null ? (m_gameObject.m_scene?.roots.IndexOf(m_gameObject) ?? 0) : m_parent.m_children.IndexOf(this);

        public void SetSiblingIndex(int index)
        {
            // A root transform is left where it is, so SetAsFirstSibling and SetAsLastSibling do
            // nothing on roots, while Unity reorders root objects within their scene.
            if (m_parent == null) return;
            var list = m_parent.m_children;
            list.Remove(this);
            list.Insert(Mathf.Clamp(index, 0, list.Count), this);
        }

        public void SetAsFirstSibling() => SetSiblingIndex(0);
        public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);

        public IEnumerator GetEnumerator() => m_children.ToArray().GetEnumerator();
    }

    public sealed class DrivenRectTransformTracker
    {
        /// <summary>
        /// Add and Clear record nothing, so no property is ever marked as driven, unlike Unity's
        /// tracker, which marks the given properties as driven.
        /// </summary>
        public void Add(Object driver, RectTransform rectTransform, DrivenTransformProperties drivenProperties) { }
        public void Clear() { }
    }

    [Flags]
    public enum DrivenTransformProperties
    {
        SizeDeltaX = 4096, SizeDeltaY = 8192
    }

    public sealed class RectTransform : Transform
    {
        public enum Edge { Left, Right, Top, Bottom }
        /// <summary>
        /// No members are declared, where Unity has Horizontal and Vertical;
        /// SetSizeWithCurrentAnchors uses the value as a vector index, 0 for x and 1 for y.
        /// </summary>
        public enum Axis { }

        Vector2 m_anchorMin = new Vector2(0.5f, 0.5f);
        Vector2 m_anchorMax = new Vector2(0.5f, 0.5f);
        Vector2 m_anchoredPosition;
        Vector2 m_sizeDelta = new Vector2(100f, 100f);
        Vector2 m_pivot = new Vector2(0.5f, 0.5f);
        float m_z;

        RectTransform() { }

        internal override void CopyFrom(Transform old)
        {
            base.CopyFrom(old);
            m_anchoredPosition = (Vector2)old.m_localPosition;
            m_z = old.m_localPosition.z;
        }

        public Vector2 anchorMin { get => m_anchorMin; set => m_anchorMin = value; }
        public Vector2 anchorMax { get => m_anchorMax; set => m_anchorMax = value; }
        public Vector2 anchoredPosition { get => m_anchoredPosition; set { m_anchoredPosition = value; hasChanged = true; } }
        public Vector3 anchoredPosition3D
        {
            get => new Vector3(m_anchoredPosition.x, m_anchoredPosition.y, m_z);
            set { m_anchoredPosition = new Vector2(value.x, value.y); m_z = value.z; }
        }
        public Vector2 sizeDelta { get => m_sizeDelta; set => m_sizeDelta = value; }
        public Vector2 pivot { get => m_pivot; set => m_pivot = value; }

        public Vector2 offsetMin
        {
            get => m_anchoredPosition - Vector2.Scale(m_sizeDelta, m_pivot);
            set
            {
                var offset = value - offsetMin;
                m_sizeDelta -= offset;
                m_anchoredPosition += Vector2.Scale(offset, Vector2.one - m_pivot);
            }
        }

        public Vector2 offsetMax
        {
            get => m_anchoredPosition + Vector2.Scale(m_sizeDelta, Vector2.one - m_pivot);
            set
            {
                var offset = value - offsetMax;
                m_sizeDelta += offset;
                m_anchoredPosition += Vector2.Scale(offset, m_pivot);
            }
        }

        Rect ParentRect
        {
            get
            {
                if (m_parent is RectTransform prt) return prt.rect;
                float w = Screen.width, h = Screen.height;
                return new Rect(-w / 2f, -h / 2f, w, h);
            }
        }

        public Rect rect
        {
            get
            {
                if (!(m_parent is RectTransform) && m_gameObject.GetComponent<Canvas>() != null)
                    return new Rect(-Screen.width / 2f, -Screen.height / 2f, Screen.width, Screen.height);
                var pr = ParentRect;
                var size = Vector2.Scale(pr.size, m_anchorMax - m_anchorMin) + m_sizeDelta;
                return new Rect(-m_pivot.x * size.x, -m_pivot.y * size.y, size.x, size.y);
            }
        }

        Vector2 AnchorReference
        {
            get
            {
                var pr = ParentRect;
                var a = new Vector2(Mathf.LerpUnclamped(m_anchorMin.x, m_anchorMax.x, m_pivot.x), Mathf.LerpUnclamped(m_anchorMin.y, m_anchorMax.y, m_pivot.y));
                return pr.min + Vector2.Scale(pr.size, a);
            }
        }

        public override Vector3 localPosition
        {
            get
            {
                if (!(m_parent is RectTransform)) return new Vector3(m_anchoredPosition.x, m_anchoredPosition.y, m_z);
                var p = AnchorReference + m_anchoredPosition;
                return new Vector3(p.x, p.y, m_z);
            }
            set
            {
                var p = m_parent is RectTransform ? (Vector2)value - AnchorReference : (Vector2)value;
                m_anchoredPosition = p;
                m_z = value.z;
                hasChanged = true;
            }
        }

        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            int i = (int)axis;
            var sd = m_sizeDelta;
            sd[i] = size - ParentRect.size[i] * (m_anchorMax[i] - m_anchorMin[i]);
            m_sizeDelta = sd;
        }

        public void SetInsetAndSizeFromParentEdge(Edge edge, float inset, float size)
        {
            int axis = edge == Edge.Top || edge == Edge.Bottom ? 1 : 0;
            bool end = edge == Edge.Top || edge == Edge.Right;
            float anchor = end ? 1 : 0;
            var amin = m_anchorMin; amin[axis] = anchor; m_anchorMin = amin;
            var amax = m_anchorMax; amax[axis] = anchor; m_anchorMax = amax;
            var sd = m_sizeDelta; sd[axis] = size; m_sizeDelta = sd;
            var ap = m_anchoredPosition;
            ap[axis] = end ? -inset - size * (1 - m_pivot[axis]) : inset + size * m_pivot[axis];
            m_anchoredPosition = ap;
        }

        public void GetLocalCorners(Vector3[] fourCornersArray)
        {
            var r = rect;
            fourCornersArray[0] = new Vector3(r.xMin, r.yMin, 0);
            fourCornersArray[1] = new Vector3(r.xMin, r.yMax, 0);
            fourCornersArray[2] = new Vector3(r.xMax, r.yMax, 0);
            fourCornersArray[3] = new Vector3(r.xMax, r.yMin, 0);
        }

        public void GetWorldCorners(Vector3[] fourCornersArray)
        {
            GetLocalCorners(fourCornersArray);
            for (int i = 0; i < 4; i++) fourCornersArray[i] = TransformPoint(fourCornersArray[i]);
        }
    }
}
