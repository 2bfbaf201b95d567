/*
 * Base class for modules that ModulesExecutor starts. StartWork creates a single promise the first
 * time it is called. It runs the overridable InitModule step, and when that step reports success
 * it runs OnInitModule. The promise is resolved on success, or rejected when InitModule reports
 * failure or OnInitModule throws. GetConfigMsg reads the same promise to report the state as text.
 */
using System;

namespace FENNERA.Executor
{
    /**
     * 模块基类
     * ModulesExecutor.StartWork 会自动调用该类 StartWork， 不需要在工作初始化以后调用这里的方法
     * */
    public abstract class SGModuleBase : Priority
    {
        // 模块名称
        public virtual string ModuleName
        {
            get { return GetType().Name; }
        }

        // 权重
        public virtual int Priority
        {
            get { return 1; }
        }

        /// <summary>
        /// Maps the promise state to a message: not started, succeeded, the rejection's exception
        /// text, or still running.
        /// </summary>
        public string GetConfigMsg()
        {
            if (configPromise == null)
            {
                return "还未初始化";
            }
            if (configPromise.IsFulfilled)
            {
                return "初始化成功";
            }
            else if (configPromise.IsRejected)
            {
                return configPromise.Exception + "";
            }
            else
            {
                return "初始化中...";
            }
        }

        /// <summary>
        /// Subclasses can override this for asynchronous setup and must call success or fail on the
        /// callback. The default succeeds at once.
        /// </summary>
        protected virtual void InitModule(Callback callback)
        {
            callback.success();
        }

        protected abstract void OnInitModule();

        private SGPromise<bool> configPromise;

        public SGPromise<bool> StartWork()
        {
            // Locking on the instance keeps concurrent callers from creating two promises. Every
            // call returns the same promise.
            lock (this)
            {
                if (configPromise == null)
                {
                    string TAG = ModuleName;
                    configPromise = new SGPromise<bool>();
                    SGLog.Info(TAG, "InitModule");
                    InitModule(new Callback()
                    {
                        success = () =>
                        {
                            try
                            {
                                SGLog.Info(TAG, "OnInitModule");
                                OnInitModule();
                                // The promise is resolved only after OnInitModule returns without
                                // throwing.
                                configPromise.resolve(true);
                            }
                            catch (Exception e)
                            {
                                SGLog.Error(TAG, "OnInitModule catch:" + e.StackTrace);
                                // An exception from OnInitModule becomes a rejection wrapped in
                                // SGException, so the caller's promise still settles.
                                configPromise.reject(new SGException(e));
                            }
                        },
                        fail = (SGError err) =>
                        {
                            SGLog.Error(TAG, "InitModule fail:" + err.ToString());
                            configPromise.reject(err);
                        }
                    });
                }
                return configPromise;
            }
        }
    }
}
