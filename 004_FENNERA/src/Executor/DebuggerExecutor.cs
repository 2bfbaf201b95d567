/*
 * Keeps two registries: handles that display the debugger, with DebuggerAdapter as the default,
 * and listeners that supply debugger blocks. StartShow picks a handle synchronously and gives it
 * GetDebuggerBlocks as a function, so the view gets fresh blocks each time it calls it. The
 * isShowing flag blocks a second show until the view's onHide callback clears it.
 */
using System;
using System.Collections.Generic;
using FENNERA.Bridge;
using UnityEngine.Scripting;

namespace FENNERA.Executor
{
    /// <summary>
    /// 调试器执行器: 收集各模块的调试信息块并交给调试界面展示
    /// </summary>
    public class DebuggerExecutor : SingletonExecutor<DebuggerExecutor, DebuggerExecutor.Handle>
    {
        private static readonly string TAG = "DebuggerExecutor";

        public interface Handle : Priority
        {
            /// <summary>
            /// 设置获取调试信息块的方法
            /// </summary>
            void SetDebuggerBlocksFunc(Func<DebuggerBlock[]> func);

            /// <summary>
            /// 显示调试器, 关闭时回调onHide
            /// </summary>
            void ShowDebugger(Action onHide);
        }

        /// <summary>
        /// Listeners are kept apart from the display handles and are registered through their own
        /// methods.
        /// </summary>
        private readonly ListenerExecutor<DebuggerListener> listenerExecutor = new ListenerExecutor<DebuggerListener>();

        /// <summary>
        /// Set by StartShow and cleared only by the onHide callback; if a handle never calls
        /// onHide, later StartShow calls do nothing.
        /// </summary>
        private bool isShowing = false;

        [Preserve]
        protected override void Init()
        {
            // The SDK's own view is the default; a native debugger registered later outranks it.
            Register(new DebuggerAdapter());
        }

        public static void RegisterHandle(Handle handle)
        {
            Instance.Register(handle);
        }

        public static void RemoveHandle(Handle handle)
        {
            Instance.UnRegister(handle);
        }

        public static void RegisterListener(DebuggerListener listener)
        {
            Instance.listenerExecutor.Register(listener);
        }

        public static void RemoveListener(DebuggerListener listener)
        {
            Instance.listenerExecutor.UnRegister(listener);
        }

        /// <summary>
        /// 收集全部监听者的调试信息块; 出错的监听者被跳过
        /// </summary>
        public static DebuggerBlock[] GetDebuggerBlocks()
        {
            var blocks = new List<DebuggerBlock>();
            // Listeners that return null add no block, and the order of blocks follows the order
            // SyncExecuteAll visits the listeners.
            Instance.listenerExecutor.SyncExecuteAll(listener =>
            {
                var block = listener.GetDebuggerBlock();
                if (block != null) blocks.Add(block);
            });
            return blocks.ToArray();
        }

        /// <summary>
        /// 开启调试器(已在显示时忽略)
        /// </summary>
        public static void StartShow()
        {
            var instance = Instance;
            if (instance.isShowing) return;
            // Looked up synchronously; with no handle, isShowing stays false so a later call can
            // try again.
            var item = instance.GetItem(new GetItemParam(ExecuteType.ChainFlashback));
            if (item == null)
            {
                SGLog.Warning(TAG, "StartShow: no debugger handle");
                return;
            }
            // Set before ShowDebugger, so a StartShow made from inside the view returns early.
            instance.isShowing = true;
            // Passes the method itself rather than a snapshot, so the view can pull new blocks.
            item.SetDebuggerBlocksFunc(GetDebuggerBlocks);
            item.ShowDebugger(() => { instance.isShowing = false; });
        }
    }
}
