// Stand-in for Unity's UnityEngine.Events: UnityEvent and UnityAction with runtime listeners.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
    public delegate void UnityAction<T0, T1, T2>(T0 arg0, T1 arg1, T2 arg2);
    public delegate void UnityAction<T0, T1, T2, T3>(T0 arg0, T1 arg1, T2 arg2, T3 arg3);

    public enum PersistentListenerMode { EventDefined, Void, Object, Int, Float, String, Bool }
    public enum UnityEventCallState { Off, EditorAndRuntime, RuntimeOnly }

    [Serializable]
    public abstract class UnityEventBase
    {
        internal readonly List<Delegate> m_listeners = new List<Delegate>();

        internal UnityEventBase CloneWithoutRuntimeListeners() => (UnityEventBase)Activator.CreateInstance(GetType(), true);

        protected void AddDelegate(Delegate d) { if (d != null) m_listeners.Add(d); }
        protected void RemoveDelegate(Delegate d) { int i = m_listeners.LastIndexOf(d); if (i >= 0) m_listeners.RemoveAt(i); }

        protected void InvokeAll(params object[] args)
        {
            foreach (var d in m_listeners.ToArray())
            {
                try { d.DynamicInvoke(args); }
                catch (System.Reflection.TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
            }
        }

        public void RemoveAllListeners() => m_listeners.Clear();
        public int GetPersistentEventCount() => 0;
        public string GetPersistentMethodName(int index) => "";
        public Object GetPersistentTarget(int index) => null;
        public void SetPersistentListenerState(int index, UnityEventCallState state) { }
        internal int ListenerCount => m_listeners.Count;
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

    [Serializable]
    public class UnityEvent<T0, T1> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1> call) => AddDelegate(call);
        public void RemoveListener(UnityAction<T0, T1> call) => RemoveDelegate(call);
        public void Invoke(T0 arg0, T1 arg1)
        {
            foreach (var d in m_listeners.ToArray()) ((UnityAction<T0, T1>)d)(arg0, arg1);
        }
    }

    [Serializable]
    public class UnityEvent<T0, T1, T2> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1, T2> call) => AddDelegate(call);
        public void RemoveListener(UnityAction<T0, T1, T2> call) => RemoveDelegate(call);
        public void Invoke(T0 arg0, T1 arg1, T2 arg2)
        {
            foreach (var d in m_listeners.ToArray()) ((UnityAction<T0, T1, T2>)d)(arg0, arg1, arg2);
        }
    }

    [Serializable]
    public class UnityEvent<T0, T1, T2, T3> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1, T2, T3> call) => AddDelegate(call);
        public void RemoveListener(UnityAction<T0, T1, T2, T3> call) => RemoveDelegate(call);
        public void Invoke(T0 arg0, T1 arg1, T2 arg2, T3 arg3)
        {
            foreach (var d in m_listeners.ToArray()) ((UnityAction<T0, T1, T2, T3>)d)(arg0, arg1, arg2, arg3);
        }
    }
}
