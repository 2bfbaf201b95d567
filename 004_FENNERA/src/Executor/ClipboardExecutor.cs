/*
 * Forwards clipboard reads and writes to a registered handle. Each call obtains the handle through
 * GetItemAsync with ChainFlashback and chains the handle's own promise, so the result arrives
 * asynchronously. This class registers no default handle.
 */
namespace FENNERA.Executor
{
    /// <summary>
    /// 剪贴板执行器
    /// </summary>
    public class ClipboardExecutor : SingletonExecutor<ClipboardExecutor, ClipboardExecutor.Handle>
    {
        public interface Handle : Priority
        {
            /// <summary>
            /// 获取剪贴板数据
            /// </summary>
            SGPromise<string> GetClipboardData();

            /// <summary>
            /// 设置剪贴板数据
            /// </summary>
            SGPromise<bool> SetClipboardData(string content);
        }

        public static void RegisterHandle(Handle handle)
        {
            Instance.Register(handle);
        }

        public static void RemoveHandle(Handle handle)
        {
            Instance.UnRegister(handle);
        }

        /// <summary>
        /// 是否支持剪贴板
        /// </summary>
        public static bool IsSupport => Instance.IsEffective;

        public static SGPromise<string> GetClipboardData()
        {
            // The handle is chosen when GetItemAsync resolves, and its own promise becomes the
            // result.
            return Instance.GetItemAsync(new GetItemParam(ExecuteType.ChainFlashback))
                .Then(item => item.GetClipboardData());
        }

        public static SGPromise<bool> SetClipboardData(string content)
        {
            return Instance.GetItemAsync(new GetItemParam(ExecuteType.ChainFlashback))
                .Then(item => item.SetClipboardData(content));
        }
    }
}
