// Stand-in for Unity's UnityEngine.Object: identity, Unity's "destroyed equals null", Instantiate, Destroy, Find.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    [Flags]
    public enum HideFlags
    {
        None = 0, HideInHierarchy = 1, HideInInspector = 2,
        DontSave = 52, HideAndDontSave = 61
    }

    public class Object
    {
        static int s_nextId = 1;
        readonly int m_id = s_nextId++;
        internal bool m_destroyed;
        string m_name;

        // As in Unity, a name is never null: an object made or named with null is named "".
        public string name
        {
            get => this is Component c && c.m_gameObject is GameObject g ? g.name : m_name ?? "";
            set { if (this is Component c && c.m_gameObject is GameObject g) g.name = value; else m_name = value; }
        }

        public HideFlags hideFlags { get; set; }

        public int GetInstanceID() => m_id;
        public override int GetHashCode() => m_id;
        public override bool Equals(object other) => other is Object o ? this == o : (other == null && m_destroyed);
        public override string ToString() => $"{name} ({GetType().FullName})";

        static bool IsNull(Object o) => ReferenceEquals(o, null) || o.m_destroyed;

        public static bool operator ==(Object x, Object y)
        {
            bool xn = IsNull(x), yn = IsNull(y);
            if (xn || yn) return xn && yn;
            return ReferenceEquals(x, y);
        }

        public static bool operator !=(Object x, Object y) => !(x == y);
        public static implicit operator bool(Object o) => !IsNull(o);

        // ---- Instantiate ----
        public static T Instantiate<T>(T original) where T : Object => (T)Instantiate((Object)original);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => Instantiate(original, parent, false);
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
            => (T)Instantiate((Object)original, parent, worldPositionStays);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
            => (T)Instantiate((Object)original, position, rotation);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
            => (T)Instantiate((Object)original, position, rotation, parent);

        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
        {
            var o = Instantiate(original);
            var t = TransformOf(o);
            if (t != null) { t.position = position; t.rotation = rotation; }
            return o;
        }

        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent)
        {
            var o = Instantiate(original, parent, false);
            var t = TransformOf(o);
            if (t != null) { t.position = position; t.rotation = rotation; }
            return o;
        }

        public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace)
        {
            if (IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject src = original as GameObject ?? (original as Component)?.gameObject;
            if (src == null) return Instantiate(original);
            var copy = ObjectCloner.CloneTree(src, parent, instantiateInWorldSpace);
            return original is Component comp ? copy.Map(comp) : copy.Root;
        }

        public static Object Instantiate(Object original)
        {
            if (IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject src = original as GameObject ?? (original as Component)?.gameObject;
            if (src != null)
            {
                var copy = ObjectCloner.CloneTree(src, null, true);
                return original is Component comp ? copy.Map(comp) : copy.Root;
            }
            return ObjectCloner.CloneAsset(original);
        }

        internal Object ShallowCopy()
        {
            var clone = (Object)MemberwiseClone();
            clone.ResetIdentity();
            return clone;
        }

        void ResetIdentity()
        {
            typeof(Object).GetField(nameof(m_id), System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                .SetValue(this, s_nextId++);
            m_destroyed = false;
        }

        static Transform TransformOf(Object o) => o is GameObject g ? g.transform : (o as Component)?.transform;

        // ---- Destroy ----
        public static void Destroy(Object obj) => Destroy(obj, 0f);

        /// <summary>
        /// allowDestroyingAssets is ignored in this stub, so an asset is marked destroyed like any
        /// scene object, unlike Unity, which refuses to destroy an asset unless that argument is
        /// true.
        /// </summary>
        public static void Destroy(Object obj, float t)
        {
            if (IsNull(obj)) return;
            UnityStandIn.Player.QueueDestroy(obj, t);
        }

        public static void DestroyImmediate(Object obj) => DestroyImmediate(obj, false);
        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets)
        {
            if (IsNull(obj)) return;
            obj.DestroyNow();
        }

        internal virtual void DestroyNow() { m_destroyed = true; }

        /// <summary>
        /// For an object below the root, this stub moves its whole root tree to the kept scene,
        /// unlike Unity, which only warns that DontDestroyOnLoad works on root objects.
        /// </summary>
        public static void DontDestroyOnLoad(Object target)
        {
            var go = target as GameObject ?? (target as Component)?.gameObject;
            if (go == null) return;
            var root = go.transform.root.gameObject;
            root.MoveToScene(SceneManager.DontDestroyScene);
        }

        // ---- Find ----
        public static T FindObjectOfType<T>() where T : Object => (T)FindObjectOfType(typeof(T), false);
        public static Object FindObjectOfType(Type type) => FindObjectOfType(type, false);
        public static Object FindObjectOfType(Type type, bool includeInactive) => FindAll(type, includeInactive).FirstOrDefault();
        public static T[] FindObjectsOfType<T>() where T : Object => FindAll(typeof(T), false).Cast<T>().ToArray();
        // As in Unity, the array is of the type asked for, so `FindObjectsOfType(typeof(T)) as T[]` holds the objects.
        public static Object[] FindObjectsOfType(Type type)
        {
            var all = FindAll(type, false).ToArray();
            var typed = (Object[])Array.CreateInstance(type, all.Length);
            Array.Copy(all, typed, all.Length);
            return typed;
        }

        static IEnumerable<Object> FindAll(Type type, bool includeInactive)
        {
            foreach (var go in GameObject.AllLoaded())
            {
                if (!includeInactive && !go.activeInHierarchy) continue;
                if (type.IsInstanceOfType(go)) { yield return go; continue; }
                foreach (var c in go.ComponentsRaw)
                    if (type.IsInstanceOfType(c)) yield return c;
            }
        }
    }
}
