/*
 * Forwards privacy-policy requests to a registered Handle. Callers register implementations of
 * Handle, and the static members pick one with a ChainFlashback lookup to read its policy items or
 * to ask it to show the settings screen or a single item. With no language given, the system
 * language is used. The show calls return promises that resolve to true once the chosen handle has
 * been called.
 */
namespace FENNERA.Executor
{
    /**
     * 隐私协议控制器
     * */
    public class PrivacyPolicyExecutor : SingletonExecutor<PrivacyPolicyExecutor, PrivacyPolicyExecutor.Handle>
    {
        /// <summary>
        /// 隐私协议处理接口
        /// </summary>
        public interface Handle : Priority
        {
            /// <summary>
            /// The policy items that this handle can show, read by the static PrivacyPolicyItems
            /// property.
            /// </summary>
            PrivacyPolicyItem[] PrivacyPolicyItems
            {
                get;
            }

            //显示设置界面
            void ShowPrivacyPolicySetting(Language language);

            //显示 隐私项
            void ShowPrivacyPolicyItem(PrivacyPolicyItem item, Language language);
        }

        public static void RegisterHandle(Handle handle)
        {
            SGSingleton<PrivacyPolicyExecutor>.Instance.Register(handle);
        }

        public static void RemoveHandle(Handle handle)
        {
            SGSingleton<PrivacyPolicyExecutor>.Instance.UnRegister(handle);
        }

        //////////////////////////////////////////////////////////////////////////////
        //////////////////////////////////////////////////////////////////////////////
        //////////////////////////////////////////////////////////////////////////////
        //////////////////////////////////////////////////////////////////////////////

        /**
         * 当前是否支持 隐私协议 功能
         * */
        public static bool IsSupport
        {
            // Comes from the base executor's IsEffective state, not from any check made in this
            // class.
            get { return SGSingleton<PrivacyPolicyExecutor>.Instance.IsEffective; }
        }

        /**
         * 获取当前的隐私项数组
         * */
        public static PrivacyPolicyItem[] PrivacyPolicyItems
        {
            get
            {
                // The synchronous lookup can return null when no suitable handle is registered.
                Handle handle = SGSingleton<PrivacyPolicyExecutor>.Instance.GetItem(new GetItemParam(ExecuteType.ChainFlashback));
                if (handle == null)
                {
                    // A missing handle gives an empty array, not null, so callers can iterate
                    // without checking.
                    return new PrivacyPolicyItem[] { };
                }
                else
                {
                    return handle.PrivacyPolicyItems;
                }
            }
        }

        /// <summary>
        /// 显示用户隐私设置界面
        /// </summary>
        /// <returns></returns>
        public static SGPromise<bool> ShowPrivacyPolicySetting()
        {
            return ShowPrivacyPolicySetting(LanguageExecutor.SystemLangage);
        }

        public static SGPromise<bool> ShowPrivacyPolicySetting(Language language)
        {
            // The asynchronous lookup is chained, so the handle is called only after one has been
            // obtained. The promise resolves to true right after the show call returns, not when
            // the screen closes.
            return SGSingleton<PrivacyPolicyExecutor>.Instance.GetItemAsync(new GetItemParam(ExecuteType.ChainFlashback)).Then((Handle item) =>
            {
                item.ShowPrivacyPolicySetting(language);
                return true;
            }, true);
        }

        /// <summary>
        /// 显示对应的 隐私协议信息
        /// </summary>
        /// <returns></returns>
        public static SGPromise<bool> ShowPrivacyPolicyItem(PrivacyPolicyItem item)
        {
            return ShowPrivacyPolicyItem(item, LanguageExecutor.SystemLangage);
        }

        public static SGPromise<bool> ShowPrivacyPolicyItem(PrivacyPolicyItem item, Language language)
        {
            // A null item rejects at once, without looking up a handle.
            if (item == null) { return SGPromise<bool>.Reject(new SGException("item == null")); }
            return SGSingleton<PrivacyPolicyExecutor>.Instance.GetItemAsync(new GetItemParam(ExecuteType.ChainFlashback)).Then(handle =>
            {
                handle.ShowPrivacyPolicyItem(item, language);
                return true;
            }, true);
        }
    }
}
