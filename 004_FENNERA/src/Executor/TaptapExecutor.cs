/*
 * Facade for TapTap features. Handles register with the singleton, and each static call asks
 * GetItem with ChainFlashback for one handle and forwards to it. When no handle is found, the call
 * does nothing. IsSupport reports the base class's IsEffective flag.
 */
using System;

namespace FENNERA.Executor
{
    /// <summary>
    /// taptap 的协议类
    /// </summary>
    public class TaptapExecutor: SingletonExecutor<TaptapExecutor,TaptapExecutor.Handle>
    {

        #region CallBack_Regsiter

        /// <summary>
        /// Adds a platform implementation that the calls below can choose.
        /// </summary>
        public static void RegisterHandle(TaptapExecutor.Handle handle)
        {
            Instance.Register(handle);
        }

        public static void RemoveHandle(TaptapExecutor.Handle handle)
        {
            Instance.UnRegister(handle);
        }

        #endregion




        // 是否支持taptap
        public static bool IsSupport => Instance.IsEffective;

        /// <summary>
        /// Extends Priority like the other executors' handles.
        /// </summary>
        public interface Handle: Priority
        {
            // 检测taptap更新
            void TapUpdate(Action onCancel = null);

            // 设置taptap live共享动态回调
            void SetMomentCallback(Action<int, string> callback);

            // 打开taptap live共享动态界面
            void OpenMoment();
        }
        
        
        // 检测taptap更新
        public static void TapUpdate(Action onCancel = null)
        {
            // With no handle, onCancel is never invoked, so a caller waiting on it gets no signal.
            var item = Instance.GetItem(new GetItemParam(ExecuteType.ChainFlashback));
            if (item == null) return;
            item.TapUpdate(onCancel);
        }
        

        // 设置taptap live共享动态回调
        public static void SetMomentCallback(Action<int, string> callback)
        {
            // Without a handle, the callback is not stored anywhere, so it cannot fire after
            // OpenMoment.
            var item = Instance.GetItem(new GetItemParam(ExecuteType.ChainFlashback));
            if (item == null) return;
            item.SetMomentCallback(callback);
        }
        
        /// <summary>
        /// 打开taptap live共享动态界面
        /// </summary>
        public static void OpenMoment()
        {
            var item = Instance.GetItem(new GetItemParam(ExecuteType.ChainFlashback));
            if (item == null) return;
            item.OpenMoment();
        }
    }
}
