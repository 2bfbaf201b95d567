// Stand-in for Unity's UnityEngine.Events: UnityEvent and UnityAction with runtime listeners.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    [Serializable]
    public abstract class UnityEventBase
    {
        internal readonly List<Delegate> m_listeners = new List<Delegate>();

        internal UnityEventBase CloneWithoutRuntimeListeners() => (UnityEventBase)Activator.CreateInstance(GetType(), true);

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
        }
    }
}
