/*
 * Exposes the registered Firebase handlers through static calls on the SingletonExecutor instance.
 * Handlers are added and removed with RegisterHandle and RemoveHandle. The two id getters ask the
 * executor for one handler with ExecuteType.ChainFlashback and chain that handler's promise. The
 * setters and CustomEvent pass the same call to every registered handler through SyncExecuteAll.
 * IsSupport reports the instance's IsEffective flag.
 */
namespace FENNERA.Executor
{
    /// <summary>
    /// Firebase执行器
    /// </summary>
    public class FirebaseExecutor : SingletonExecutor<FirebaseExecutor, FirebaseExecutor.Handle>
    {
        /// <summary>
        /// firebase处理器
        /// </summary>
        public interface Handle : Priority
        {
            /// <summary>
            /// Both id calls return promises, so a handler may deliver its value later.
            /// </summary>
            SGPromise<string> GetAppInstanceId();
            SGPromise<string> GetFirebaseInstallId();
            void SetUserId(string userId);
            void SetUserProperty(string name, string value);
            void SetDefaultEventDatas(EventData[] datas);
            void CustomEvent(string eventName, EventData[] datas);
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
        /// 判断firebase是否有效
        /// </summary>
        public static bool IsSupport => Instance.IsEffective;

        /// <summary>
        /// 获取appInstanceId(没有处理器时拒绝)
        /// </summary>
        public static SGPromise<string> AppInstanceId
        {
            get
            {
                // Each read of the property starts a new lookup; the promise resolves with the
                // chosen handler's id.
                return Instance.GetItemAsync(new GetItemParam(ExecuteType.ChainFlashback))
                    .Then(item => item.GetAppInstanceId());
            }
        }

        /// <summary>
        /// 获取firebaseInstallId(没有处理器时拒绝)
        /// </summary>
        public static SGPromise<string> FirebaseInstallId
        {
            get
            {
                return Instance.GetItemAsync(new GetItemParam(ExecuteType.ChainFlashback))
                    .Then(item => item.GetFirebaseInstallId());
            }
        }

        /// <summary>
        /// 设置玩家ID(发给全部处理器)
        /// </summary>
        public static void SetUserId(string userId)
        {
            // The lambda captures userId, so every handler receives the same value.
            Instance.SyncExecuteAll(handle => handle.SetUserId(userId));
        }

        /// <summary>
        /// 设置玩家属性
        /// </summary>
        public static void SetUserProperty(string name, string value)
        {
            Instance.SyncExecuteAll(handle => handle.SetUserProperty(name, value));
        }

        /// <summary>
        /// 设置事件默认参数
        /// </summary>
        public static void SetDefaultEventDatas(EventData[] datas)
        {
            Instance.SyncExecuteAll(handle => handle.SetDefaultEventDatas(datas));
        }

        /// <summary>
        /// 自定义事件(datas为null表示无参数)
        /// </summary>
        public static void CustomEvent(string eventName, EventData[] datas)
        {
            // datas is passed on to each handler as given, including null.
            Instance.SyncExecuteAll(handle => handle.CustomEvent(eventName, datas));
        }
    }
}
