// Stand-in for Unity's script lifecycle: Awake, OnEnable, Start, Update, LateUpdate, OnDisable, OnDestroy called by name.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    internal static class Lifecycle
    {
        internal sealed class State
        {
            public bool awoken, started, enabledCalled;
        }

        static readonly Dictionary<Behaviour, State> s_states = new Dictionary<Behaviour, State>();
        static readonly List<Behaviour> s_behaviours = new List<Behaviour>();
        static readonly Dictionary<(Type, string), MethodInfo> s_methods = new Dictionary<(Type, string), MethodInfo>();

        internal static IEnumerable<Behaviour> Behaviours => s_behaviours.ToArray();

        internal static void Reset()
        {
            s_states.Clear();
            s_behaviours.Clear();
        }

        static State StateOf(Behaviour b) => s_states.TryGetValue(b, out var s) ? s : null;

        public static MethodInfo FindMethod(Type type, string name)
        {
            var key = (type, name);
            if (s_methods.TryGetValue(key, out var m)) return m;
            for (var t = type; t != null && t != typeof(object) && m == null; t = t.BaseType)
                m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .Where(x => x.Name == name && !x.IsGenericMethodDefinition && x.GetParameters().Length <= 1)
                    .OrderBy(x => x.GetParameters().Length).FirstOrDefault();
            s_methods[key] = m;
            return m;
        }

        // Calls a message by name; an IEnumerator result (e.g. "IEnumerator Start") runs as a coroutine.
        public static bool CallMessage(Behaviour b, string name, object arg = null)
        {
            var m = FindMethod(b.GetType(), name);
            if (m == null) return false;
            try
            {
                var ps = m.GetParameters();
                var result = m.Invoke(b, ps.Length == 0 ? null : new[] { arg ?? (ps[0].ParameterType.IsValueType ? Activator.CreateInstance(ps[0].ParameterType) : null) });
                if (result is IEnumerator e && b is MonoBehaviour mb && !b.m_destroyed && b.gameObject.activeInHierarchy) mb.StartCoroutine(e);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
            }
            return true;
        }

        public static void Added(Component c)
        {
            if (!(c is Behaviour b)) return;
            Register(b);
            if (b.gameObject.activeInHierarchy) Activate(b);
        }

        public static void Register(Behaviour b)
        {
            s_states[b] = new State();
            s_behaviours.Add(b);
        }

        static void Activate(Behaviour b)
        {
            var s = StateOf(b);
            if (s == null) return;
            if (!s.awoken)
            {
                s.awoken = true;
                CallMessage(b, "Awake");
                if (b.m_destroyed) return;
            }
            if (b.enabled && !s.enabledCalled && b.gameObject.activeInHierarchy)
            {
                s.enabledCalled = true;
                CallMessage(b, "OnEnable");
            }
        }

        static void Deactivate(Behaviour b)
        {
            var s = StateOf(b);
            if (s == null) return;
            if (s.enabledCalled)
            {
                s.enabledCalled = false;
                CallMessage(b, "OnDisable");
            }
        }

        public static void ActiveChanged(GameObject go, bool nowActive, bool onlySelf = false)
        {
            var affected = new List<GameObject>();
            Collect(go, affected, onlySelf);
            // Objects activated together wake in script execution order (DefaultExecutionOrder), then hierarchy order.
            foreach (var (g, b) in affected.SelectMany(g => g.m_components.OfType<Behaviour>().ToArray().Select(b => (g, b)))
                         .OrderBy(x => x.b.GetType().GetCustomAttribute<DefaultExecutionOrder>(true)?.order ?? 0).ToArray())
            {
                if (nowActive) { if (g.activeInHierarchy) Activate(b); }
                else
                {
                    Deactivate(b);
                    if (b is MonoBehaviour mb) Coroutine.Stop(mb, c => true);
                }
            }
        }

        static void Collect(GameObject g, List<GameObject> list, bool onlySelf)
        {
            list.Add(g);
            if (onlySelf) return;
            foreach (var child in g.transform.m_children.ToArray())
                if (child.m_gameObject.activeSelf) Collect(child.m_gameObject, list, false);
        }

        public static void EnabledChanged(Behaviour c, bool value)
        {
            if (!(c is Behaviour b)) return;
            if (value) Activate(b);
            else Deactivate(b);
        }

        public static void Destroyed(Component c, bool single)
        {
            if (!(c is Behaviour b)) return;
            var s = StateOf(b);
            if (s == null) return;
            if (single) Deactivate(b);
            if (b is MonoBehaviour mb) Coroutine.Stop(mb, x => true);
            if (s.awoken) CallMessage(b, "OnDestroy");
            s_states.Remove(b);
            s_behaviours.Remove(b);
        }

        /// <summary>
        /// Start runs in registration order here, whatever the DefaultExecutionOrder, whereas Unity
        /// orders Start by script execution order.
        /// </summary>
        public static void RunStarts()
        {
            foreach (var b in Behaviours)
            {
                var s = StateOf(b);
                if (s == null || s.started || !s.awoken || !b.isActiveAndEnabled) continue;
                s.started = true;
                CallMessage(b, "Start");
            }
        }

        /// <summary>
        /// Messages broadcast here also go out in registration order, whereas Unity runs Update and
        /// LateUpdate in script execution order.
        /// </summary>
        public static void Broadcast(string message)
        {
            foreach (var b in Behaviours)
            {
                var s = StateOf(b);
                if (s == null || !s.started || !b.isActiveAndEnabled) continue;
                if (FindMethod(b.GetType(), message) != null) CallMessage(b, message);
            }
        }

        public static void BroadcastAll(string message, object arg)
        {
            foreach (var b in Behaviours)
                if (b.isActiveAndEnabled && FindMethod(b.GetType(), message) != null) CallMessage(b, message, arg);
        }
    }
}
