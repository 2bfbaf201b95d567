/*
 * Forwards login and logout to a Handle registered with the SingletonExecutor base, chosen through
 * ExecuteType.ChainFlashback. It also broadcasts each outcome to the registered
 * ChannelLoginListener instances. The broadcast is attached with WhenComplete to the handle's own
 * promise, so listeners hear about both success and failure of every Login and Logout that reaches
 * a handle. ActiveChannels is the one synchronous query, and it reads from the same handle
 * selection.
 */
using FENNERA.LitJson;
using UnityEngine.Scripting;

namespace FENNERA.Executor
{
    public class LoginExecutor : SingletonExecutor<LoginExecutor, LoginExecutor.Handle>
    {
        public interface Handle : Priority
        {
            string[] ActiveChannels { get; }
            SGPromise<UserInfo> Login(string moduleName = null);
            SGPromise<bool> Logout(string moduleName);
        }

        public static void RegisterHandle(Handle handle)
        {
            Instance.Register(handle);
        }

        public static void RemoveHandle(Handle handle)
        {
            Instance.UnRegister(handle);
        }

        public static void RegisterListener(ChannelLoginListener listener)
        {
            Instance.ListenerExecutor.Register(listener);
        }

        public static void RemoveListener(ChannelLoginListener listener)
        {
            Instance.ListenerExecutor.UnRegister(listener);
        }


        // 已激活的 LoginHandle
        public static string[] ActiveChannels
        {
            get
            {
                // Uses the synchronous GetItem, which can return null when no handle is
                // registered. In that case the property yields an empty array rather than null.
                var handle = Instance.GetItem(new GetItemParam(ExecuteType.ChainFlashback));
                return handle == null ? new string[] { } : handle.ActiveChannels;
            }
        }

        public static SGPromise<UserInfo> Login(string moduleName = null)
        {
            return Instance.GetItemAsync(new GetItemParam(ExecuteType.ChainFlashback))
                .Then(item => item.Login(moduleName).WhenComplete((res, err) =>
                {
                    // Listeners receive err.errMsg on failure or the UserInfo on success. The call
                    // runs for every registered listener through ExecuteConcurrencyAll.
                    Instance.ListenerExecutor.ExecuteConcurrencyAll(listener =>
                    {
                        if (err != null)
                            listener.OnChannelLoginFail(err.errMsg);
                        else
                            listener.OnChannelLoginSuccess(res);
                    });
                }));
        }

        public static SGPromise<bool> Logout(string moduleName)
        {
            return Instance.GetItemAsync(new GetItemParam(ExecuteType.ChainFlashback))
                .Then(item => item.Logout(moduleName).WhenComplete((res, err) =>
                {
                    // On success, listeners do not receive the handle's bool result. They receive
                    // the channel that AccountChannelMapper.SwitchChannel derives from moduleName.
                    Instance.ListenerExecutor.ExecuteConcurrencyAll(listener =>
                    {
                        if (err != null)
                            listener.OnChannelLogoutFail(err.errMsg);
                        else
                            listener.OnChannelLogoutSuccess(AccountChannelMapper.SwitchChannel(moduleName));
                    });
                }));
        }

        /// <summary>
        /// A per-instance registry behind the static RegisterListener and RemoveListener methods;
        /// both notification paths above read from it.
        /// </summary>
        private ListenerExecutor<ChannelLoginListener> ListenerExecutor = new ListenerExecutor<ChannelLoginListener>();
    }
}
