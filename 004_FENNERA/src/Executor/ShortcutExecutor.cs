/*
 * Routes shortcut checks and installation to a registered handle chosen with
 * ExecuteType.ChainFlashback, and tells every shortcut listener after an install that reports
 * success.
 */
namespace FENNERA.Executor {
    /// <summary>
    /// 快捷方式执行器
    /// </summary>
    public class ShortcutExecutor : SingletonExecutor<ShortcutExecutor, ShortcutExecutor.Handle> {
        /// <summary>
        /// 快捷方式功能处理接口
        /// </summary>
        public interface Handle : Priority {
            
            /// <summary>
            /// 检测快捷方式是否已安装
            /// </summary>
            /// <returns>bool</returns>
            SGPromise<bool> CheckShortCutState();
            
            /// <summary>
            /// 创建当前应用的快捷方式
            /// </summary>
            /// <returns>bool</returns>
            SGPromise<bool> InstallShortcut();
        }

        /// <summary>
        /// 快捷方式监听者
        /// </summary>
        public interface Listener : Priority {
            /// <summary>
            /// 装快捷方式成功回调接口
            /// </summary>
            void OnInstallShortcut();
        }
        
        /// <summary>
        /// 监听器
        /// </summary>
        private BaseExecutor<Listener> ListenerExecutor = new BaseExecutor<Listener>();
        
        /// <summary>
        /// 注册处理方
        /// </summary>
        /// <param name="handle">快捷方式功能处理接口</param>
        public static void RegisterHandle(Handle handle) {
            Instance.Register(handle);
        }
        
        /// <summary>
        /// 移除处理方
        /// </summary>
        /// <param name="handle">快捷方式功能处理接口</param>
        public static void RemoveHandle(Handle handle) {
            // Removing a handle only unregisters it; shortcut listeners are untouched.
            Instance.UnRegister(handle);
        }

        /// <summary>
        /// 注册监听者
        /// </summary>
        public static void RegisterListener(Listener listener) {
            // Listeners live in their own executor, separate from the handles used by IsInstall
            // and Install.
            Instance.ListenerExecutor.Register(listener);
        }

        /// <summary>
        /// 移除监听者
        /// </summary>
        public static void RemoveListener(Listener listener) {
            Instance.ListenerExecutor.UnRegister(listener);
        }

        /// <summary>
        /// 是否支持快捷方式功能
        /// </summary>
        /// <returns>bool</returns>
        public static bool IsSupport => Instance.IsEffective;
        
        /// <summary>
        /// 检测快捷方式是否已安装
        /// </summary>
        /// <returns>bool</returns>
        public static SGPromise<bool> IsInstall() {
            // Resolves with whatever the chosen handle's CheckShortCutState reports.
            return Instance.GetItemAsync(new GetItemParam(ExecuteType.ChainFlashback))
                .Then(item => item.CheckShortCutState());
        }
        
        /// <summary>
        /// 创建快捷方式
        /// </summary>
        /// <returns>bool</returns>
        public static SGPromise<bool> Install() {
            return Instance.GetItemAsync(new GetItemParam(ExecuteType.ChainFlashback))
                .Then(item => item.InstallShortcut()).WhenSuccess(res => {
                    // Listeners run only on a true result; a false result reaches the caller
                    // without any notification.
                    if (!res) return;
                    Instance.ListenerExecutor.ExecuteConcurrencyAll(listener => {
                        listener.OnInstallShortcut();
                    });
                });
        }
        
    }
}
