using System.Security.Cryptography;

namespace FENNERA.Executor {
    /// <summary>
    /// 会话功能执行器
    /// </summary>
    public class SessionExecutor : SingletonExecutor<SessionExecutor, SessionExecutor.Handle> {

        /// <summary>
        /// 会话功能处理接口
        /// </summary>
        public interface Handle : Priority {
            
            /// <summary>
            /// 校验会话
            /// </summary>
            SGPromise<bool> CheckSession();
            
            /// <summary>
            /// 数据解密
            /// </summary>
            /// <param name="data">加密数据</param>
            /// <param name="iv">iv</param>
            SGPromise<string> DataDecryption(string data,string iv);
        }

        /// <summary>
        /// 注册会话功能处理对象
        /// </summary>
        /// <param name="handle">处理对象</param>
        public static void RegisterHandle(Handle handle) {
            // Registers a handler. Calls use the handler selected by ExecuteType.ChainFlashback.
            Instance.Register(handle);
        }
        
        /// <summary>
        /// 移除会话功能处理对象
        /// </summary>
        /// <param name="handle">处理对象</param>
        public static void RemoveHandle(Handle handle) {
            Instance.UnRegister(handle);
        }
        
        /// <summary>
        /// 是否支持会话功能
        /// </summary>
        /// <returns>bool</returns>
        public static bool IsSupport => Instance.IsEffective;
        
        /// <summary>
        /// 校验会话
        /// </summary>
        public static SGPromise<bool> CheckSession() {

            // Waits for a usable handler before checking the session.
            return Instance.GetItemAsync(new GetItemParam(ExecuteType.ChainFlashback)).Then(item => item.CheckSession());

        }
        
        /// <summary>
        /// 数据解密
        /// </summary>
        /// <param name="data">加密数据</param>
        /// <param name="iv">iv</param>
        public static SGPromise<string> DataDecryption(string data,string iv) {
            
            // The data and iv are passed through unchanged to the selected handler.
            return Instance.GetItemAsync(new GetItemParam(ExecuteType.ChainFlashback)).Then(item => item.DataDecryption(data, iv));
            
        }
    }
}
