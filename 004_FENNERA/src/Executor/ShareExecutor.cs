/*
 * Chooses a share object from the active handle's configuration and shares it, and relays share
 * results from handles to ShareListener objects. ShareAppMessage picks a handle, resolves the
 * object by id, and asks the handle to share it. When a handle is registered, it is given three
 * callbacks. The first picks the object through the id returned by onShareFunc, and the other two
 * pass success or failure, with the handle's ModuleName, to every listener.
 */
using System;

namespace FENNERA.Executor {
    /// <summary>
    /// 分享功能执行器
    /// </summary>
    public class ShareExecutor : SingletonExecutor<ShareExecutor, ShareExecutor.Handle> {

        /// <summary>
        /// 分享功能处理接口
        /// </summary>
        public interface Handle : Priority {
            
            /// <summary>
            /// 获取分享配置
            /// </summary>
            ShareObject[] GetShareConfig();
            
            /// <summary>
            /// 分享指定对象
            /// </summary>
            SGPromise<bool> ShareAppMessage(ShareObject shareObject);
            
            /// <summary>
            /// 监听吊起分享事件
            /// </summary>
            /// <param name="onShare">获取被吊起时选中的 share</param>
            /// <param name="success">有效吊起成功</param>
            /// <param name="fail">无效吊起</param>
            void MonitorOnShareAppMessage(Func<ShareObject> onShare, Action success, Action<SGError> fail);

        }

        /// <summary>
        /// 吊起监听
        /// </summary>
        private Func<string> onShareFunc;
        /// <summary>
        /// 分享监听器
        /// </summary>
        private ListenerExecutor<ShareListener> ListenerExecutor = new ListenerExecutor<ShareListener>();

        /// <summary>
        /// 分享结束回调
        /// </summary>
        /// <param name="moduleName">处理方名字</param>
        private void OnShareSuccess(string moduleName, ShareObject shareObject) {
            // Every registered listener is notified with the handle's module name and the object
            // that was shared.
            ListenerExecutor.ExecuteConcurrencyAll(listener => {
                listener.OnShareSuccess(moduleName, shareObject);
            });
        }

        /// <summary>
        /// 分享失败回调
        /// </summary>
        /// <param name="moduleName">处理方名字</param>
        private void OnShareFail(string moduleName, SGError err) {
            ListenerExecutor.ExecuteConcurrencyAll(listener => {
                listener.OnShareFail(moduleName, err);
            });
        }

        /// <summary>
        /// 获取分享数据
        /// </summary>
        private ShareObject GetShareObject(Handle handle, string shareId) {
            ShareObject[] shareObjects = handle.GetShareConfig();
            // A null or empty configuration yields null.
            if (shareObjects == null || shareObjects.Length == 0) {
                return null;
            }
            // An empty or null id picks a random entry, with 0 and Length - 1 as the bounds given
            // to GetRandomInt.
            if (string.IsNullOrEmpty(shareId)) {
                int shareIndex = SGTools.GetRandomInt(0, shareObjects.Length - 1);
                return shareObjects[shareIndex];
            }
            
            foreach (var shareObject in shareObjects) {
                if (shareObject.id == shareId) {
                    return shareObject;
                }
            }

            // An id matching no entry also yields null, which GetShareObjectPromise turns into a
            // rejection.
            return null;
        }
        /// <summary>
        /// 获取分享数据Promise
        /// </summary>
        private SGPromise<ShareObject> GetShareObjectPromise(Handle handle, string shareId) {
            ShareObject shareObject = GetShareObject(handle, shareId);
            if (shareObject == null) {
                return SGPromise<ShareObject>.Reject(new SGError("shareObject == null"));
            }

            return SGPromise.Resolve(shareObject);
        }

        /// <summary>
        /// 注册分享功能处理对象
        /// </summary>
        /// <param name="handle">处理对象</param>
        public static void RegisterHandle(Handle handle) {
            // A handle already registered is ignored, so its callbacks are not hooked twice.
            if (Instance.IsRegister(handle)) {
                return;
            }
            Instance.Register(handle);
            // Shared by this handle's callbacks: the object chosen when sharing is raised is the
            // one later reported on success. It stays null if success comes first.
            ShareObject shareObject = null;
            handle.MonitorOnShareAppMessage(() => {
                // onShareFunc is read at the moment sharing is raised, so a callback set later by
                // OnShareAppMessage still applies.
                shareObject = Instance.GetShareObject(handle,Instance.onShareFunc?.Invoke());
                return shareObject;
            }, () => {
                Instance.OnShareSuccess(handle.ModuleName, shareObject);
                
            }, err => {
                Instance.OnShareFail(handle.ModuleName, err);
            });

        }
        
        /// <summary>
        /// 移除分享功能处理对象
        /// </summary>
        /// <param name="handle">处理对象</param>
        public static void RemoveHandle(Handle handle) {
            Instance.UnRegister(handle);
        }

        /// <summary>
        /// 注册监听者
        /// </summary>
        public static void RegisterListener(ShareListener listener) {
            Instance.ListenerExecutor.Register(listener);
        }

        /// <summary>
        /// 移除监听者
        /// </summary>
        public static void RemoveListener(ShareListener listener) {
            Instance.ListenerExecutor.UnRegister(listener);
        }

        /// <summary>
        /// 是否支持分享功能
        /// </summary>
        /// <returns>bool</returns>
        public static bool IsSupport => Instance.IsEffective;
        

        /// <summary>
        /// 获取分享数据
        /// </summary>
        public static ShareObject[] GetShareConfig() {
            // With no available handle, an empty array is returned rather than null.
            Handle handle = Instance.GetItem(new GetItemParam(ExecuteType.ChainFlashback));
            if (handle == null) {
                return new ShareObject[0];
            }
            
            return handle.GetShareConfig();
        }

        /// <summary>
        /// 分享指定对象
        /// </summary>
        public static SGPromise<ShareObject> ShareAppMessage(string shareId = null) {

            // The handle's bool result is mapped to the object that was shared. A missing object
            // rejects before the handle is asked to share.
            return Instance.GetItemAsync(new GetItemParam(ExecuteType.ChainFlashback))
                .Then(item => 
                    Instance.GetShareObjectPromise(item, shareId)
                        .Then(obj => item.ShareAppMessage(obj).Then(res => obj)));
                          
        }

        /// <summary>
        /// 监听吊起分享事件
        /// </summary>
        /// <param name="callback">返回分享对象 id</param>
        public static void OnShareAppMessage(Func<string> callback) {
            // Only one callback is kept; each call replaces the previous one for all handles.
            Instance.onShareFunc = callback;
        }
    }
}
