/*
 * Facade for vibration. Handles register with the singleton. VibrateShort and VibrateLong each ask
 * GetItem with ChainFlashback for one handle and do nothing when none is found. IsSupport reports
 * the base class's IsEffective flag.
 */
using UnityEngine;

namespace FENNERA.Executor
{
    /// <summary>
    ///    <para>手机震动相关接口</para>
    ///    <para>Iphone 6/6 plus 上震动效果不明显</para>
    /// </summary>
    public class VibrateExecutor : SingletonExecutor<VibrateExecutor,VibrateExecutor.Handle>
    {

        #region CallBack_Regsiter

        /// <summary>
        /// Adds an implementation that the calls below can select.
        /// </summary>
        public static void RegisterHandle(VibrateExecutor.Handle handle)
        {
            Instance.Register(handle);
        }

        public static void RemoveHandle(VibrateExecutor.Handle handle)
        {
            Instance.UnRegister(handle);
        }

        #endregion




        // 是否支持手机震动
        public static bool IsSupport => Instance.IsEffective;

        public interface Handle: Priority
        {
            /// <summary>
            ///   <para>调用手机振动</para>
            /// </summary>
            void VibrateShort();

            /// <summary>
            ///   <para>调用约 1 秒长的振动</para>
            /// </summary>
            void VibrateLong();
        }

        // 轻微的震动
        public static void VibrateShort()
        {
            // When no handle is returned, nothing vibrates and no error is raised.
            var item = Instance.GetItem(new GetItemParam(ExecuteType.ChainFlashback));
            if (item == null) return;
            item.VibrateShort();
        }
        
        
        // 长震动
        public static void VibrateLong()
        {
            // Uses the same lookup as VibrateShort; only the forwarded method differs.
            var item = Instance.GetItem(new GetItemParam(ExecuteType.ChainFlashback));
            if (item == null) return;
            item.VibrateLong();
        }
    }
}
