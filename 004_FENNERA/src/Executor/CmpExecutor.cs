/*
 * Forwards consent queries and actions to a handle registered on the single CmpExecutor instance.
 * Handles are added and removed through RegisterHandle and RemoveHandle; each static call asks the
 * executor for one item with a ChainFlashback lookup and uses it, so the outcome depends on what
 * is registered at call time.
 */
namespace FENNERA.Executor
{
    /// <summary>
    /// cmp(用户授权)执行器
    /// </summary>
    public class CmpExecutor : SingletonExecutor<CmpExecutor, CmpExecutor.Handle>
    {
        public interface Handle : Priority
        {
            /// <summary>
            /// 用户授权信息
            /// </summary>
            CmpAuthority Authority { get; }

            /// <summary>
            /// 重置cmp设置
            /// </summary>
            void ResetCMPSetting();

            /// <summary>
            /// 忘记cmp信息
            /// </summary>
            void ForgetMe();
        }

        /// <summary>
        /// Handles live on the shared instance, so a handle registered from any caller affects
        /// every later static call.
        /// </summary>
        public static void RegisterHandle(Handle handle)
        {
            Instance.Register(handle);
        }

        public static void RemoveHandle(Handle handle)
        {
            Instance.UnRegister(handle);
        }

        public static bool IsSupport => Instance.IsEffective;

        /// <summary>
        /// Without a consent platform the user is treated as outside the EEA, where every purpose
        /// is allowed.
        /// </summary>
        public static CmpAuthority Authority
        {
            get
            {
                var item = Instance.GetItem(new GetItemParam(ExecuteType.ChainFlashback));
                return item?.Authority ?? new CmpAuthority(false);
            }
        }

        public static void ResetCMPSetting()
        {
            var item = Instance.GetItem(new GetItemParam(ExecuteType.ChainFlashback));
            // With no handle the reset is skipped without error; ForgetMe below does the same.
            if (item == null) return;
            item.ResetCMPSetting();
        }

        public static void ForgetMe()
        {
            var item = Instance.GetItem(new GetItemParam(ExecuteType.ChainFlashback));
            if (item == null) return;
            item.ForgetMe();
        }
    }
}
