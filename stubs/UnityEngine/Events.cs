// Stand-in for Unity's UnityEngine.Events: UnityEvent and UnityAction with runtime listeners and the persistent calls a view's JSON wires.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    // A call wired in the view: the target object, the component on it (its type's name; none: the object itself),
    // the method or property setter ("set_x"), and a fixed argument, a value or an object (none: the event's own
    // argument, if any).
    [Serializable]
    public class PersistentCall
    {
        public Object target, objectArgument;
        public string component, method, argument;

        internal void Invoke(object eventArg, bool hasEventArg)
        {
            var go = target as GameObject ?? (target as Component)?.gameObject;
            object obj = string.IsNullOrEmpty(component) ? target : go?.GetComponent(TypeFinder.Find(component));
            if (!(obj is Object o) || !o || string.IsNullOrEmpty(method)) return;
            var ms = obj.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Where(x => x.Name == method).ToArray();
            bool fixedArg = argument != null || objectArgument != null;
            var m = ms.FirstOrDefault(x => x.GetParameters().Length == (fixedArg || hasEventArg ? 1 : 0)) ?? ms.FirstOrDefault(x => x.GetParameters().Length == 0);
            if (m == null) { Debug.LogError($"[UnityEvent] {obj.GetType().Name} has no method {method}"); return; }
            var ps = m.GetParameters();
            object arg = ps.Length == 0 ? null : objectArgument != null ? ObjectOf(objectArgument, ps[0].ParameterType)
                : argument == null ? eventArg : Convert(argument, ps[0].ParameterType);
            try { m.Invoke(obj, ps.Length == 0 ? null : new[] { arg }); }
            catch (TargetInvocationException e) { System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException ?? e).Throw(); }
        }

        // An object argument of the parameter's type: the object itself, or its component of that type.
        static object ObjectOf(Object o, Type t)
            => t.IsInstanceOfType(o) ? o : (o as GameObject ?? (o as Component)?.gameObject)?.GetComponent(t);

        static object Convert(string s, Type t)
            => t == typeof(string) ? s : t.IsEnum ? Enum.Parse(t, s) : System.Convert.ChangeType(s, t, CultureInfo.InvariantCulture);
    }

    [Serializable]
    public abstract class UnityEventBase
    {
        internal readonly List<Delegate> m_listeners = new List<Delegate>();
        [SerializeField] List<PersistentCall> m_PersistentCalls = new List<PersistentCall>();

        // Instantiate's copy: the persistent calls come along with their targets remapped into the copy.
        internal UnityEventBase CloneWithoutRuntimeListeners(Func<Object, Object> map)
        {
            var copy = (UnityEventBase)Activator.CreateInstance(GetType(), true);
            copy.m_PersistentCalls = (m_PersistentCalls ?? new List<PersistentCall>())
                .Select(c => new PersistentCall { target = map(c.target), objectArgument = map(c.objectArgument), component = c.component, method = c.method, argument = c.argument }).ToList();
            return copy;
        }

        protected void InvokePersistent(object arg, bool hasArg)
        {
            if (m_PersistentCalls == null) return;
            foreach (var c in m_PersistentCalls.ToArray()) c.Invoke(arg, hasArg);
        }

        protected void AddDelegate(Delegate d) { if (d != null) m_listeners.Add(d); }
        protected void RemoveDelegate(Delegate d) { int i = m_listeners.LastIndexOf(d); if (i >= 0) m_listeners.RemoveAt(i); }

        public void RemoveAllListeners() => m_listeners.Clear();
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => AddDelegate(call);
        public void RemoveListener(UnityAction call) => RemoveDelegate(call);

        public void Invoke()
        {
            foreach (var d in m_listeners.ToArray()) ((UnityAction)d)();
            InvokePersistent(null, false);
        }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => AddDelegate(call);
        public void RemoveListener(UnityAction<T0> call) => RemoveDelegate(call);
        public void Invoke(T0 arg0)
        {
            foreach (var d in m_listeners.ToArray()) ((UnityAction<T0>)d)(arg0);
            InvokePersistent(arg0, true);
        }
    }
}
