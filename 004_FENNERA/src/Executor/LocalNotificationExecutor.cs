/*
 * Routes local-notification calls to a platform Handle that has been registered with the
 * SingletonExecutor base. Schedule, Cancel and CancelAll each wait for GetItemAsync with
 * ExecuteType.ChainFlashback, then forward their arguments to the chosen handle and return its
 * bool promise. IsSupport reports the base's IsEffective flag.
 */
namespace FENNERA.Executor
{
    public class LocalNotificationExecutor : SingletonExecutor<LocalNotificationExecutor, LocalNotificationExecutor.Handle>
    {
        /// <summary>
        /// A handle's name argument ties Schedule to later Cancel calls. CancelAll takes no name.
        /// </summary>
        public interface Handle : Priority
        {
            SGPromise<bool> Schedule(string name, LocalNotificationParam param);
            SGPromise<bool> Cancel(string name);
            SGPromise<bool> CancelAll();
        }

        public static bool IsSupport => Instance.IsEffective;

        public static void RegisterHandle(Handle handle)
        {
            Instance.Register(handle);
        }

        public static void RemoveHandle(Handle handle)
        {
            Instance.UnRegister(handle);
        }

        public static SGPromise<bool> Schedule(string name, LocalNotificationParam param)
        {
            return Instance.GetItemAsync(new GetItemParam(ExecuteType.ChainFlashback))
                .Then(item => item.Schedule(name, param));
        }

        public static SGPromise<bool> Cancel(string name)
        {
            return Instance.GetItemAsync(new GetItemParam(ExecuteType.ChainFlashback))
                .Then(item => item.Cancel(name));
        }

        public static SGPromise<bool> CancelAll()
        {
            return Instance.GetItemAsync(new GetItemParam(ExecuteType.ChainFlashback))
                .Then(item => item.CancelAll());
        }
    }
}
