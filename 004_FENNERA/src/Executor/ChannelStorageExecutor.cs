/*
 * Forwards key-value storage to a handle registered by a channel platform. Each operation first
 * asks the singleton for a handle with GetItemAsync using ChainFlashback. It then calls that
 * handle inside the promise chain, so results and failures arrive through the returned promise.
 * This class registers no default handle, so IsSupport and every call depend on RegisterHandle
 * having been called.
 */
namespace FENNERA.Executor
{
    /// <summary>
    /// 渠道存储执行器(存储由渠道平台提供)
    /// </summary>
    public class ChannelStorageExecutor : SingletonExecutor<ChannelStorageExecutor, ChannelStorageExecutor.Handle>
    {
        public interface Handle : Priority
        {
            SGPromise<string> GetStorage(string key);
            SGPromise<bool> SetStorage(string key, string value);
            SGPromise<bool> RemoveStorage(string key);
            SGPromise<bool> ClearStorage();
        }

        /// <summary>
        /// Registration goes to the shared singleton, so every static call sees the current set of
        /// handles.
        /// </summary>
        public static void RegisterHandle(Handle handle)
        {
            Instance.Register(handle);
        }

        public static void RemoveHandle(Handle handle)
        {
            Instance.UnRegister(handle);
        }

        /// <summary>
        /// 是否支持渠道存储
        /// </summary>
        public static bool IsSupport => Instance.IsEffective;

        public static SGPromise<string> GetStorage(string key)
        {
            // The handle is chosen when GetItemAsync resolves, not at call time; the key is
            // captured by the lambda.
            return Instance.GetItemAsync(new GetItemParam(ExecuteType.ChainFlashback))
                .Then(item => item.GetStorage(key));
        }

        public static SGPromise<bool> SetStorage(string key, string value)
        {
            return Instance.GetItemAsync(new GetItemParam(ExecuteType.ChainFlashback))
                .Then(item => item.SetStorage(key, value));
        }

        public static SGPromise<bool> RemoveStorage(string key)
        {
            return Instance.GetItemAsync(new GetItemParam(ExecuteType.ChainFlashback))
                .Then(item => item.RemoveStorage(key));
        }

        public static SGPromise<bool> ClearStorage()
        {
            return Instance.GetItemAsync(new GetItemParam(ExecuteType.ChainFlashback))
                .Then(item => item.ClearStorage());
        }
    }
}
