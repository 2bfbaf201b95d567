// Stand-in for Unity's Component, Behaviour and MonoBehaviour: components on a GameObject, enabling, coroutines, Invoke.
using System;
using System.Collections;

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject m_gameObject;

        internal virtual void Attach(GameObject go) => m_gameObject = go;

        public GameObject gameObject => m_gameObject;
        public Transform transform => m_gameObject?.transform;
        public string tag { get => m_gameObject.tag; set => m_gameObject.tag = value; }
        public bool CompareTag(string tag) => m_gameObject.CompareTag(tag);

        public T GetComponent<T>() => m_gameObject.GetComponent<T>();
        public Component GetComponent(Type type) => m_gameObject.GetComponent(type);
        public bool TryGetComponent<T>(out T component) => m_gameObject.TryGetComponent(out component);
        public T[] GetComponents<T>() => m_gameObject.GetComponents<T>();
        public T GetComponentInChildren<T>() => m_gameObject.GetComponentInChildren<T>();
        public T GetComponentInChildren<T>(bool includeInactive) => m_gameObject.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>() => m_gameObject.GetComponentsInChildren<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive) => m_gameObject.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => m_gameObject.GetComponentInParent<T>();

        public void SendMessage(string methodName) => m_gameObject.SendMessage(methodName);
        public void SendMessage(string methodName, SendMessageOptions options) => m_gameObject.SendMessage(methodName, options);

        internal override void DestroyNow()
        {
            if (m_destroyed) return;
            // Destroying a Transform destroys its whole GameObject here, while Unity refuses to
            // destroy a Transform and logs an error.
            if (this is Transform) { m_gameObject.DestroyNow(); return; }
            Lifecycle.Destroyed(this, true);
            m_gameObject?.m_components.Remove(this);
            m_destroyed = true;
        }
    }

    public class Behaviour : Component
    {
        bool m_enabled = true;

        public bool enabled
        {
            get => m_enabled;
            set
            {
                if (m_enabled == value) return;
                m_enabled = value;
                if (m_gameObject != null && m_gameObject.activeInHierarchy) Lifecycle.EnabledChanged(this, value);
            }
        }

        public bool isActiveAndEnabled => !m_destroyed && m_enabled && m_gameObject != null && m_gameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        public static void print(object message) => Debug.Log(message);

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (m_destroyed || m_gameObject == null || !m_gameObject.activeInHierarchy)
            {
                Debug.LogError($"Coroutine couldn't be started because the the game object '{name}' is inactive!");
                return null;
            }
            return Coroutine.Start(this, routine);
        }

        public Coroutine StartCoroutine(string methodName) => StartCoroutine(methodName, null);

        public Coroutine StartCoroutine(string methodName, object value)
        {
            var m = Lifecycle.FindMethod(GetType(), methodName);
            // Of overloads by that name, the one whose parameter takes the argument.
            if (m != null && value != null)
                m = System.Linq.Enumerable.FirstOrDefault(m.DeclaringType.GetMethods(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic),
                    x => x.Name == methodName && x.GetParameters().Length == 1 && x.GetParameters()[0].ParameterType.IsInstanceOfType(value)) ?? m;
            if (m == null) { Debug.LogError($"Coroutine '{methodName}' couldn't be started!"); return null; }
            var routine = (IEnumerator)m.Invoke(this, m.GetParameters().Length == 0 ? null : new[] { value });
            var c = StartCoroutine(routine);
            if (c != null) c.m_methodName = methodName;
            return c;
        }

        public void StopCoroutine(IEnumerator routine) => Coroutine.Stop(this, c => c.m_root == routine);
        public void StopCoroutine(Coroutine routine) { if (routine != null) Coroutine.Stop(this, c => c == routine); }
        public void StopCoroutine(string methodName) => Coroutine.Stop(this, c => c.m_methodName == methodName);
        public void StopAllCoroutines() => Coroutine.Stop(this, c => true);

        public void Invoke(string methodName, float time) => InvokeRepeating(methodName, time, -1f);

        public void InvokeRepeating(string methodName, float time, float repeatRate)
        {
            var m = Lifecycle.FindMethod(GetType(), methodName);
            if (m == null) { Debug.LogError($"Trying to Invoke method: {GetType().Name}.{methodName} couldn't be called."); return; }
            Coroutine.StartInvoke(this, methodName, InvokeRoutine(m, time, repeatRate));
        }

        IEnumerator InvokeRoutine(System.Reflection.MethodInfo m, float time, float repeatRate)
        {
            if (time > 0) yield return new WaitForSeconds(time);
            else yield return null;
            while (true)
            {
                m.Invoke(this, null);
                if (repeatRate < 0) yield break;
                yield return repeatRate > 0 ? new WaitForSeconds(repeatRate) : null;
            }
        }

        public void CancelInvoke() => Coroutine.Stop(this, c => c.m_invoke != null);
        public void CancelInvoke(string methodName) => Coroutine.Stop(this, c => c.m_invoke == methodName);
    }
}
