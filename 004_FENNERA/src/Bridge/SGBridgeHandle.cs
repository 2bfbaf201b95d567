using System;
using System.Collections.Generic;
using System.Reflection;
using FENNERA.LitJson;
using UnityEngine;

namespace FENNERA.Bridge
{
    /// <summary>
    /// Sends SDK commands to the native Android side. A call is the command name and its arguments
    /// as JSON; delegates inside the arguments travel as callback ids that the native side answers
    /// through <see cref="NativeCallbackProxy"/>. Where the native side cannot be reached (no
    /// Android runtime), the call fails: callback arguments get their fail, promises reject and
    /// value calls return the type's default.
    /// </summary>
    internal static class SGBridgeHandle
    {
        private static readonly string TAG = "SGBridgeHandle";

        private const string BridgeClassName = "com.fennera.sdk.unity.SGBridgeHandle";

        private static AndroidJavaClass bridgeClass;

        private static readonly Dictionary<string, Delegate> callbackMap = new Dictionary<string, Delegate>();

        private static long callbackIndex = 0;

        /// <summary>
        /// Delegates become callback ids only while a bridge call encodes its arguments; other JSON
        /// output keeps writing them as null.
        /// </summary>
        [ThreadStatic]
        private static List<string> encodingCallbacks;

        static SGBridgeHandle()
        {
            JsonMapper.RegisterGenerExporter(typeof(Delegate), (obj, writer) =>
            {
                if (encodingCallbacks == null)
                {
                    writer.Write((string)null);
                    return;
                }
                var id = RegisterCallback((Delegate)obj);
                encodingCallbacks.Add(id);
                writer.Write(id);
            });
            JsonMapper.RegisterGenerImporter(typeof(Delegate), (input, type) => NativeDelegate(input as string, type));
        }

        #region Callbacks
        private static string RegisterCallback(Delegate callback)
        {
            lock (callbackMap)
            {
                var id = "cb_" + (++callbackIndex);
                callbackMap[id] = callback;
                return id;
            }
        }

        private static void RemoveCallbacks(List<string> ids)
        {
            lock (callbackMap)
            {
                foreach (var id in ids) callbackMap.Remove(id);
            }
        }

        /// <summary>
        /// Runs a callback the native side answered, on the main thread; argsJson is a JSON array
        /// converted to the delegate's parameter types.
        /// </summary>
        internal static void OnNativeCallback(string id, string argsJson)
        {
            Delegate callback;
            lock (callbackMap)
            {
                callbackMap.TryGetValue(id ?? "", out callback);
            }
            if (callback == null)
            {
                SGLog.Warning(TAG, "OnNativeCallback: unknown callback " + id);
                return;
            }
            SGThread.EnqueueMain(() =>
            {
                var parameters = callback.Method.GetParameters();
                var json = JsonMapper.ToObject(string.IsNullOrEmpty(argsJson) ? "[]" : argsJson);
                var args = new object[parameters.Length];
                for (int i = 0; i < parameters.Length; i++)
                {
                    var item = json != null && json.IsArray && i < json.Count ? json[i] : null;
                    args[i] = JsonMapper.ToObject(item == null ? "null" : item.ToJson(), parameters[i].ParameterType);
                }
                callback.DynamicInvoke(args);
            });
        }

        /// <summary>
        /// A delegate returned by the native side (its callback id) that calls back into it.
        /// </summary>
        private static object NativeDelegate(string id, Type type)
        {
            if (string.IsNullOrEmpty(id)) return null;
            if (type == typeof(Action))
                return (Action)(() => Execute("invokeNativeCallback", id));
            if (type == typeof(Action<string>))
                return (Action<string>)(value => Execute("invokeNativeCallback", id, value));
            if (type == typeof(Action<int>))
                return (Action<int>)(value => Execute("invokeNativeCallback", id, value));
            SGLog.Warning(TAG, "no native delegate for " + type);
            return null;
        }

        /// <summary>
        /// Calls the fail of every argument that carries one (Callback, Callback&lt;T&gt; and their
        /// subclasses).
        /// </summary>
        private static void FailCallbacks(object[] args, SGError err)
        {
            if (args == null) return;
            foreach (var arg in args)
            {
                if (arg == null) continue;
                var field = arg.GetType().GetField("fail", BindingFlags.Public | BindingFlags.Instance);
                if (field == null || field.FieldType != typeof(Action<SGError>)) continue;
                var fail = (Action<SGError>)field.GetValue(arg);
                try
                {
                    fail?.Invoke(err);
                }
                catch (Exception e)
                {
                    SGLog.Error(TAG, "fail callback err:" + e);
                }
            }
        }
        #endregion

        /// <summary>
        /// Native proxy: the Java side calls onCallback(id, argsJson) to answer a callback.
        /// </summary>
        private class NativeCallbackProxy : AndroidJavaProxy
        {
            public NativeCallbackProxy() : base("com.fennera.sdk.unity.SGBridgeCallback") { }

            public void onCallback(string id, string argsJson)
            {
                OnNativeCallback(id, argsJson);
            }
        }

        private static AndroidJavaClass BridgeClass
        {
            get
            {
                if (bridgeClass == null)
                {
                    var cls = new AndroidJavaClass(BridgeClassName);
                    cls.CallStatic("setCallbackProxy", new NativeCallbackProxy());
                    bridgeClass = cls;
                }
                return bridgeClass;
            }
        }

        /// <summary>
        /// Sends the command; returns the native result (JSON text or null). Throws when the native
        /// side is not there.
        /// </summary>
        private static string CallNative(string method, object[] args, List<string> callbackIds)
        {
            string argsJson;
            encodingCallbacks = callbackIds;
            try
            {
                argsJson = JsonMapper.ToJson(args ?? new object[0]);
            }
            finally
            {
                encodingCallbacks = null;
            }
            return BridgeClass.CallStatic<string>("execute", method, argsJson);
        }

        private static bool TryCall(string method, object[] args, out string result)
        {
            var callbackIds = new List<string>();
            try
            {
                result = CallNative(method, args, callbackIds);
                return true;
            }
            catch (Exception e)
            {
                SGLog.Warning(TAG, method + " failed: " + e.Message);
                RemoveCallbacks(callbackIds);
                FailCallbacks(args, new SGError("1001", method + ": " + e.Message));
                result = null;
                return false;
            }
        }

        public static void Execute(string method, params object[] args)
        {
            TryCall(method, args, out _);
        }

        public static T Execute<T>(string method, params object[] args)
        {
            if (!TryCall(method, args, out string result) || string.IsNullOrEmpty(result))
                return default(T);
            try
            {
                return JsonMapper.ToObject<T>(result);
            }
            catch (Exception e)
            {
                SGLog.Warning(TAG, method + " result err: " + e.Message);
                return default(T);
            }
        }

        /// <summary>
        /// The native side settles the promise through a callback added after the arguments.
        /// </summary>
        public static SGPromise<bool> ExecutePromise(string method, params object[] args)
        {
            var promise = new SGPromise<bool>();
            var callback = new Callback
            {
                success = () => promise.resolve(true),
                fail = promise.reject,
            };
            Execute(method, Append(args, callback));
            return promise;
        }

        public static SGPromise<T> ExecutePromise<T>(string method, params object[] args)
        {
            var promise = new SGPromise<T>();
            var callback = new Callback<T>
            {
                success = promise.resolve,
                fail = promise.reject,
            };
            Execute(method, Append(args, callback));
            return promise;
        }

        private static object[] Append(object[] args, object last)
        {
            args = args ?? new object[0];
            var all = new object[args.Length + 1];
            Array.Copy(args, all, args.Length);
            all[args.Length] = last;
            return all;
        }
    }
}
