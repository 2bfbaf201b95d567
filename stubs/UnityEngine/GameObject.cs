// Stand-in for Unity's GameObject: the component list, activation, tags and layers, lookups by name and type.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_components = new List<Component>();
        internal Transform m_transform;
        internal SceneData m_scene;
        internal bool m_activeSelf = true;
        internal bool m_asset;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, true) { }

        internal GameObject(string name, bool addToScene)
        {
            base.name = name;
            m_transform = new Transform();
            m_transform.Attach(this);
            m_components.Add(m_transform);
            if (addToScene) MoveToScene(SceneManager.ActiveSceneData);
        }

        public Transform transform => m_transform;
        public GameObject gameObject => this;
        /// <summary>
        /// Any int is kept here, whereas Unity logs an error and refuses a layer outside 0 to 31.
        /// </summary>
        public int layer { get; set; }
        /// <summary>
        /// Any string is accepted here, whereas Unity throws a UnityException when the tag is not
        /// defined in the tag manager.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        public bool activeSelf => m_activeSelf;

        public bool activeInHierarchy
        {
            get
            {
                if (m_destroyed) return false;
                for (var t = m_transform; t != null; t = t.m_parent)
                {
                    if (!t.m_gameObject.m_activeSelf) return false;
                    if (t.m_parent == null && t.m_gameObject.m_asset) return false;
                }
                return true;
            }
        }

        internal IEnumerable<Component> ComponentsRaw => m_components.ToArray();

        internal void MoveToScene(SceneData scene)
        {
            if (m_transform.m_parent != null) return;
            m_scene?.roots.Remove(this);
            m_scene = scene;
            scene?.roots.Add(this);
        }

        public void SetActive(bool value)
        {
            if (m_activeSelf == value || m_destroyed) return;
            bool wasActive = activeInHierarchy;
            m_activeSelf = value;
            bool nowActive = activeInHierarchy;
            if (wasActive != nowActive) Lifecycle.ActiveChanged(this, nowActive);
        }

        public bool CompareTag(string tag) => this.tag == tag;

        // ---- components ----
        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        /// <summary>
        /// DisallowMultipleComponent is ignored here, so a second copy of such a component gets
        /// added, whereas Unity refuses it and returns null.
        /// </summary>
        public Component AddComponent(Type componentType)
        {
            if (m_destroyed) throw new MissingReferenceException("The object of type 'GameObject' has been destroyed.");
            if (componentType == typeof(Transform)) return m_transform;
            if (componentType.IsAbstract) throw new ArgumentException($"Cannot add abstract component {componentType}");
            foreach (RequireComponent req in componentType.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var t in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
                    if (t != null && GetComponent(t) == null) AddComponent(t);
            if (componentType == typeof(RectTransform) || componentType.IsSubclassOf(typeof(RectTransform)))
                return ReplaceTransform(componentType);
            var c = (Component)Activator.CreateInstance(componentType, true);
            c.Attach(this);
            m_components.Add(c);
            Lifecycle.Added(c);
            return c;
        }

        internal Transform ReplaceTransform(Type type)
        {
            if (type.IsInstanceOfType(m_transform)) return m_transform;
            var old = m_transform;
            var rt = (Transform)Activator.CreateInstance(type, true);
            rt.Attach(this);
            rt.CopyFrom(old);
            m_transform = rt;
            m_components[m_components.IndexOf(old)] = rt;
            old.m_destroyed = true;
            return rt;
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));

        public Component GetComponent(Type type)
        {
            foreach (var c in m_components)
                if (type.IsInstanceOfType(c) && !c.m_destroyed) return c;
            return null;
        }

        public bool TryGetComponent<T>(out T component)
        {
            component = GetComponent<T>();
            return component != null && !(component is Object o && !o);
        }

        public T[] GetComponents<T>() => m_components.Where(c => c is T && !c.m_destroyed).Cast<T>().ToArray();

        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive) => (T)(object)GetComponentInChildren(typeof(T), includeInactive);
        public Component GetComponentInChildren(Type type, bool includeInactive)
            => SelfAndDescendants(includeInactive).Select(g => g.GetComponent(type)).FirstOrDefault(c => c != null);

        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive)
            => SelfAndDescendants(includeInactive).SelectMany(g => g.GetComponents<T>()).ToArray();

        public T GetComponentInParent<T>() => GetComponentInParent<T>(false);
        public T GetComponentInParent<T>(bool includeInactive) => (T)(object)GetComponentInParent(typeof(T), includeInactive);
        public Component GetComponentInParent(Type type, bool includeInactive)
        {
            for (var t = m_transform; t != null; t = t.m_parent)
            {
                if (!includeInactive && !t.m_gameObject.activeInHierarchy) continue;
                var c = t.m_gameObject.GetComponent(type);
                if (c != null) return c;
            }
            return null;
        }

        internal IEnumerable<GameObject> SelfAndDescendants(bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) yield break;
            yield return this;
            foreach (var child in m_transform.m_children.ToArray())
                foreach (var g in child.m_gameObject.SelfAndDescendants(includeInactive))
                    yield return g;
        }

        // ---- messages ----
        public void SendMessage(string methodName) => SendMessage(methodName, null, SendMessageOptions.RequireReceiver);
        public void SendMessage(string methodName, SendMessageOptions options) => SendMessage(methodName, null, options);

        /// <summary>
        /// Unity also has BroadcastMessage and SendMessageUpwards, which this stub lacks.
        /// </summary>
        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            bool received = false;
            foreach (var c in m_components.OfType<MonoBehaviour>().ToArray())
                received |= Lifecycle.CallMessage(c, methodName, value);
            if (!received && options == SendMessageOptions.RequireReceiver)
                Debug.LogError($"SendMessage {methodName} has no receiver!");
        }

        // ---- static lookups ----
        internal static IEnumerable<GameObject> AllLoaded()
        {
            foreach (var scene in SceneManager.AllScenes())
                foreach (var root in scene.roots.ToArray())
                    foreach (var g in root.SelfAndDescendants(true))
                        yield return g;
        }

        /// <summary>
        /// Unity also has FindWithTag, FindGameObjectWithTag and FindGameObjectsWithTag, but this
        /// stub has no lookup by tag.
        /// </summary>
        public static GameObject Find(string name)
        {
            if (name == null) return null;
            if (name.Contains('/'))
            {
                var path = name.TrimStart('/');
                int slash = path.IndexOf('/');
                string rootName = slash < 0 ? path : path.Substring(0, slash);
                foreach (var scene in SceneManager.AllScenes())
                    foreach (var root in scene.roots.ToArray())
                    {
                        if (root.name != rootName || !root.activeInHierarchy) continue;
                        if (slash < 0) return root;
                        var t = root.transform.Find(path.Substring(slash + 1));
                        if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
                    }
                return null;
            }
            return AllLoaded().FirstOrDefault(g => g.name == name && g.activeInHierarchy);
        }

        internal override void DestroyNow()
        {
            if (m_destroyed) return;
            // As Unity does: the dying hierarchy is disabled, then OnDestroy runs from the top down, a parent's while its children are still there.
            if (activeInHierarchy) Lifecycle.ActiveChanged(this, false);
            foreach (var c in m_components.ToArray()) Lifecycle.Destroyed(c, false);
            foreach (var child in m_transform.m_children.ToArray()) child.m_gameObject.DestroyNow();
            foreach (var c in m_components) c.m_destroyed = true;
            if (m_transform.m_parent != null) m_transform.m_parent.m_children.Remove(m_transform);
            m_scene?.roots.Remove(this);
            m_destroyed = true;
        }
    }

    internal static class TypeFinder
    {
        static readonly Dictionary<string, Type> s_cache = new Dictionary<string, Type>();

        public static Type Find(string name)
        {
            if (s_cache.TryGetValue(name, out var t)) return t;
            t = Type.GetType(name);
            // Every script assembly is loaded in Unity: load the referenced ones not touched yet (e.g. tk2d).
            if (t == null)
                foreach (var r in AppDomain.CurrentDomain.GetAssemblies().SelectMany(a => a.GetReferencedAssemblies()).ToList())
                    try { Assembly.Load(r); } catch (Exception) { }
            if (t == null)
                foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
                {
                    Type[] types;
                    try { types = asm.GetTypes(); } catch (ReflectionTypeLoadException e) { types = e.Types.Where(x => x != null).ToArray(); }
                    t = types.FirstOrDefault(x => x.FullName == name) ?? types.FirstOrDefault(x => x.Name == name);
                    if (t != null) break;
                }
            s_cache[name] = t;
            return t;
        }
    }
}
