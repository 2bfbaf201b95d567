
/*
 * Static entry point for sidebar features. Platform handles implementing Handle are registered
 * with the singleton. Each query asks the base class for one handle through GetItemAsync with
 * ChainFlashback, then maps the result to that handle's own promise. IsSupport only reports the
 * base class's IsEffective flag.
 */
namespace FENNERA.Executor
{
    /// <summary>
    /// 侧边栏的协议类
    /// </summary>
    public class SiderbarExecutor : SingletonExecutor<SiderbarExecutor,SiderbarExecutor.Handle>
    {

        
        #region CallBack_Regsiter

        /// <summary>
        /// Adds a platform implementation to the singleton's handle set, which the queries below
        /// choose from.
        /// </summary>
        public static void RegisterHandle(SiderbarExecutor.Handle handle)
        {
            Instance.Register(handle);
        }

        /// <summary>
        /// Takes the handle back out, so later lookups no longer see it.
        /// </summary>
        public static void RemoveHandle(SiderbarExecutor.Handle handle)
        {
            Instance.UnRegister(handle);
        }

        #endregion


        // 是否支持侧边栏
        public static bool IsSupport => Instance.IsEffective;

        
        
        // 检测是否是从侧边栏启动的
        public static SGPromise<bool> IsLaunchFromSiderbar()
        {
            // 使用链式反转，区别特殊需求，某些插件需要多次调用这个Api,传true会停止后续调用
            return Instance.GetItemAsync(new GetItemParam(ExecuteType.ChainFlashback))
                .Then(item => item.IsLaunchFromSiderbar(),true);
        }


        // 跳转到侧边栏
        public static SGPromise<bool> NavigateToSiderbar()
        {
            // 使用链式反转，区别特殊需求，某些插件需要多次调用这个Api,传true会停止后续调用
            return Instance.GetItemAsync(new GetItemParam(ExecuteType.ChainFlashback))
                .Then(item => item.NavigateToSiderbar(),true);
        }

        /// <summary>
        /// Implemented per platform; it extends Priority like the handles of the other executors.
        /// </summary>
        public interface Handle: Priority
        {
            // 检测是否是从侧边栏启动的
            SGPromise<bool> IsLaunchFromSiderbar();

            // 跳转到侧边栏
            SGPromise<bool> NavigateToSiderbar();

        }
    }
}
