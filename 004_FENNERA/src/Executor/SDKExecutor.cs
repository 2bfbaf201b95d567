/*
 * Entry point that initializes the SDK and provides a cached server clock. InitSdk starts the
 * modules and statistics, applies settings, and then calls initHandle. That method waits for
 * ModulesExecutor's load-complete promise before running each registered Handle's OnStartInit.
 * completePromise is resolved once with any error text. GetServiceTime fetches the server time
 * once and then extrapolates it from the local clock. The cache is cleared whenever the app is
 * shown or hidden, and when the fetch fails.
 */
using FENNERA.LitJson;

namespace FENNERA.Executor
{
    /**
     * SDK 入口接口
     * */
    public class SDKExecutor : SingletonExecutor<SDKExecutor, SDKExecutor.Handle>, ApplicationExecutor.Listener
    {
        /**
         * fennera 入口的监听回调
         * */
        public interface Handle : Priority
        {
            /**
             * sdk 初始化回调
             * 主入口可以在这里对进行初始化操作   如弹窗口等
             * 初始化中所有的逻辑都要在这里执行不要使用其他回调导致一些点击、启动loading 加载等逻辑被屏蔽
             * */
            SGPromise<bool> OnStartInit();
        }

        private static string TAG = "SDKExecutor";
        /// <summary>
        /// Created in Init and handed out to every initHandle caller, so repeated InitSdk calls
        /// share one result.
        /// </summary>
        private SGPromise<string> completePromise;
        private bool isStart = false;
        /// <summary>
        /// Cached server-time request. It is null when no fetch is in flight or stored.
        /// </summary>
        private SGPromise<long> timePromise;
        /// <summary>
        /// Local seconds recorded when the cached fetch began, used to move the server time
        /// forward.
        /// </summary>
        private long localTime;

        [UnityEngine.Scripting.Preserve]
        protected override void Init()
        {
            completePromise = new SGPromise<string>();
            ApplicationExecutor.RegisterListener(this);
        }

        private SGPromise<string> initHandle()
        {
            // Later calls return the same promise without running the handlers again.
            if (isStart)
            {
                return completePromise;
            }
            isStart = true;

            AsyncParam<SDKExecutor.Handle, bool> asyncParam = new AsyncParam<SDKExecutor.Handle, bool>(ExecuteType.ChainFlashback)
            .SetEndType(EndType.All)
            .SetHandle((SDKExecutor.Handle item, bool result) =>
            {
                SGLog.Info(TAG, "initHandle.module:" + item.ModuleName);
                return item.OnStartInit()
                           .Catch(err =>
                           {
                               SGLog.Error(TAG, "initHandle.module:" + item.ModuleName + " error:" + err);
                           }, true)
                           .Then(res =>
                           {
                               SGLog.Info(TAG, "initHandle.module:" + item.ModuleName + " success");
                               return res;
                           }, true);
            });
            // Handlers run only after every module has finished StartWork, so OnStartInit can rely
            // on the modules. The module error string is ignored here.
            ModulesExecutor.GetLoadCompletePromise().Then(res =>
            {
                return ExecuteAsync(asyncParam).WhenComplete((a, err) =>
                {
                    SGLog.Info(TAG, "initHandle.OnComplete");
                    // Resolves with the error text or null and never rejects, matching how
                    // ModulesExecutor reports completion.
                    completePromise.resolve(err != null ? err.ToString() : null);
                }, true);
            }, true);
            return completePromise;
        }

        //////////////////////////////////////////////////////////////////////////////
        //////////////////////////////////////////////////////////////////////////////
        //////////////////////////////////////////////////////////////////////////////
        //////////////////////////////////////////////////////////////////////////////
        public string ModuleName
        {
            get { return GetType().Name; }
        }

        public int Priority
        {
            get { return 1; }
        }

        void ApplicationExecutor.Listener.OnApplicationShow()
        {
            // Dropping the cache on show and hide makes the next GetServiceTime refetch, so time
            // spent in the background is not trusted.
            timePromise = null;
        }

        void ApplicationExecutor.Listener.OnApplicationHide()
        {
            timePromise = null;
        }

        void ApplicationExecutor.Listener.OnGameMouseButtonDown()
        {

        }

        /**
         * 注册sdk初始化回调
         * 在此之后主入口可以在这里对进行初始化操作   如弹窗口等
         * */
        public static void RegisterHandle(Handle handle)
        {
            SGSingleton<SDKExecutor>.Instance.Register(handle);
        }

        public static void RemoveHandle(Handle handle)
        {
            SGSingleton<SDKExecutor>.Instance.UnRegister(handle);
        }

        /**
         * 初始化
         * */
        public static SGPromise<string> InitSdk(SettingParam param = null)
        {
            // Both start calls happen before the settings promise resolves. The handler step still
            // waits for settings and module loading.
            ModulesExecutor.StartWork();
            StatistExecutor.StartWork();
            return SettingExecutor.InitWithParam(param).Then(res =>
            {
                return SGSingleton<SDKExecutor>.Instance.initHandle();
            }, true);
        }

        /**
         * 获取服务器时间
         * */
        public static SGPromise<long> GetServiceTime()
        {
            if (SGSingleton<SDKExecutor>.Instance.timePromise != null)
            {
                return SGSingleton<SDKExecutor>.Instance.timePromise.Then(result =>
                {
                    // Example: the server said 1000 when the local clock read 500. At local time
                    // 530, this returns 1000 + (530 - 500) = 1030.
                    return result + (SGTools.GetTimeSeconds() - SGSingleton<SDKExecutor>.Instance.localTime);
                }, true);
            }
            else
            {
                // The local time is recorded before the request is sent, so network delay is not
                // counted in the elapsed time.
                SGSingleton<SDKExecutor>.Instance.localTime = SGTools.GetTimeSeconds();
                SGSingleton<SDKExecutor>.Instance.timePromise = SGPromise.Resolve(true).Then(res =>
                {
                    return new SGHttpRequest<JsonData>.Builder()
                   .Url(SettingExecutor.ServerUrl + "/aggregate/user/time")
                   .AddHeader("X-User-Token", AccountExecutor.CurToken ?? "")
                   .Body("{}")
                   .Build();
                }, true)
                    .Then(SGHttp.Post_Promise, true).Then(res =>
                    {
                        return SGTools.GetLongValue(res, "now");
                    }, err =>
                    {
                        SGLog.Warning(TAG, string.Format("serviceTime err:{0}", err));
                        // Clearing the cache on failure makes the next call try again instead of
                        // reusing the failed promise.
                        SGSingleton<SDKExecutor>.Instance.timePromise = null;
                    }, true);
                return SGSingleton<SDKExecutor>.Instance.timePromise;
            }
        }
    }
}
