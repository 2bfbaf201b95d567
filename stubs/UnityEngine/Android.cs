// Stand-in for Unity's Android bridge: there is no Android device here, so every call fails as it does off-device and the callers' fallbacks run.
using System;

namespace UnityEngine
{
    public class AndroidJavaException : Exception
    {
        public AndroidJavaException(string message) : base(message) { }
    }

    public class AndroidJavaObject : IDisposable
    {
        /// <summary>
        /// Every call and the AndroidJavaClass constructor throw here, even on Android, where
        /// Unity's classes reach the Java runtime.
        /// </summary>
        protected static Exception NoJava() => new AndroidJavaException("No Android runtime: AndroidJavaObject is only available on Android");

        protected AndroidJavaObject() { }

        public void Call(string methodName, params object[] args) => throw NoJava();
        public T Call<T>(string methodName, params object[] args) => throw NoJava();
        public void CallStatic(string methodName, params object[] args) => throw NoJava();
        public T CallStatic<T>(string methodName, params object[] args) => throw NoJava();
        public T Get<T>(string fieldName) => throw NoJava();
        public T GetStatic<T>(string fieldName) => throw NoJava();
        public void Dispose() { }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) => throw NoJava();
    }

    public class AndroidJavaProxy
    {
        public readonly string javaInterface;
        public AndroidJavaProxy(string javaInterface) => this.javaInterface = javaInterface;
    }
}
