/*
 * Facade for opening URLs. Handles register with the singleton. OpenWebView and OpenSystemWebView
 * each ask GetItem with ChainFlashback for one handle and pass the URL through unchanged. They do
 * nothing when no handle is found. IsSupport reports the base class's IsEffective flag.
 */
using UnityEngine;

namespace FENNERA.Executor
{
    /// <summary>
    ///    <para>web相关接口</para>
    /// </summary>
    public class WebExecutor : SingletonExecutor<WebExecutor,WebExecutor.Handle>
    {

        #region CallBack_Regsiter

        /// <summary>
        /// Adds an implementation that the calls below can select.
        /// </summary>
        public static void RegisterHandle(WebExecutor.Handle handle)
        {
            Instance.Register(handle);
        }

        public static void RemoveHandle(WebExecutor.Handle handle)
        {
            Instance.UnRegister(handle);
        }

        #endregion


        // 当前项目是否支持web
        public static bool IsSupport => Instance.IsEffective;
        
        
        // 使用游戏内置浏览器打开URL地址
        public static void OpenWebView(string url)
        {
            // The URL is not checked here; an empty or null value reaches the handle as it is.
            var item = Instance.GetItem(new GetItemParam(ExecuteType.ChainFlashback));
            if (item == null) return;
            item.OpenWebView(url);
        }

        // 使用系统浏览器打开URL地址
        public static void OpenSystemWebView(string url)
        {
            var item = Instance.GetItem(new GetItemParam(ExecuteType.ChainFlashback));
            if (item == null) return;
            item.OpenSystemWebView(url);
        }

        /// <summary>
        /// Extends Priority like the other executors' handles.
        /// </summary>
        public interface Handle: Priority
        {
            
            /// <summary>
            ///   <para>使用游戏内置浏览器打开URL地址</para>
            /// </summary>
            void OpenWebView(string url);
            /// <summary>
            ///   <para>使用系统浏览器打开URL地址</para>
            /// </summary>
            void OpenSystemWebView(string url);

        }
    }
}
