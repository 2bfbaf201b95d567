/*
 * Routes ad requests from game code to one registered ad handler and sends the handler's events
 * back out to listeners. IsReady and PlayAd each pick the enabled handler with the highest
 * priority at the moment of the call. PlayAd wraps the caller's callbacks so that each show,
 * click, reward, close or error also reaches every registered AdListener. Lifecycle events travel
 * the other way: Init hooks this executor into the chosen handler, and each AdObjCycle method
 * passes the event on to the callbacks registered through RegisterAdObjCycle. Handlers, ad
 * listeners and lifecycle callbacks are kept in three separate registries on the same singleton
 * instance.
 */
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Scripting;

namespace FENNERA.Executor
{
    /// <summary>
    /// 广告执行器
    /// </summary>
    public class AdExecutor : SingletonExecutor<AdExecutor, AdExecutor.Handle>, AdObjCycle
    {
        /// <summary>
        /// 广告处理器
        /// </summary>
        public interface Handle : Priority {
            /// <summary>
            /// Reports whether an ad of the given type can be shown now; AdExecutor.IsReady returns
            /// this answer from the chosen handler unchanged.
            /// </summary>
            [Preserve]
            bool IsReady(AdType adType);
            [Preserve]
            AdResult PlayAd(PlayAdParam param);
            /// <summary>
            /// Receives the AdExecutor during Init so the handler can report lifecycle events,
            /// which are then passed on to every registered lifecycle callback.
            /// </summary>
            [Preserve]
            void SetAdObjCycle(AdObjCycle listener);
        }
        /// <summary>
        /// 广告监听
        /// </summary>
        private ListenerExecutor<AdListener> ListenerExecutor = new ListenerExecutor<AdListener>();
        /// <summary>
        /// The name is the runtime type name, so a subclass reports its own name rather than
        /// AdExecutor.
        /// </summary>
        public string ModuleName { get { return GetType().Name; } }
        /// <summary>
        /// A value of 1 is positive, so lookups that skip entries with priority zero or below keep
        /// this one wherever it is registered.
        /// </summary>
        public int Priority { get { return 1; } }
        /// <summary>
        /// 初始化执行器
        /// 请不要主动调用此方法
        /// </summary>
        [Preserve]
        protected override void Init()
        {
            // Waits for module loading so that handlers registered during loading are present
            // before the lookup; the callback runs whether loading failed or not, since err is not
            // checked.
            ModulesExecutor.GetLoadCompletePromise().WhenComplete((res, err) => {
                // Only the handler with the highest positive priority at this moment is hooked;
                // this code does not hook handlers registered later.
                var OldHandle = SingletonExecutor<AdExecutor, Handle>.Instance.GetItem(new GetItemParam(ExecuteType.ChainFlashback));
                // With no enabled handler nothing is hooked, and lifecycle callbacks then receive
                // only the play requests raised by PlayAd.
                if (OldHandle == null) return;
                OldHandle.SetAdObjCycle(this);
            });
        }
        /// <summary>
        /// Registry of lifecycle callbacks, kept apart from ListenerExecutor, which only hears the
        /// per-play show, click, reward, close and error events.
        /// </summary>
        private ListenerExecutor<AdObjCycle> adCycleListener = new ListenerExecutor<AdObjCycle>();
        /// <summary>
        /// The lifecycle methods are explicit interface implementations, so they are reachable only
        /// through an AdObjCycle reference such as the one given to the handler. Each passes the
        /// event to all callbacks with positive priority, highest first, and a callback that throws
        /// is logged without stopping the rest.
        /// </summary>
        void AdObjCycle.OnAd_userPlayAd(AdData adData)
        {
            adCycleListener.SyncExecuteAll((item)=> {
                item.OnAd_userPlayAd(adData);
            });
        }

        void AdObjCycle.OnAdCycle_userRequest(AdRequestValue value)
        {
            adCycleListener.SyncExecuteAll((item) =>
            {
                item.OnAdCycle_userRequest(value);
            });
        }

        void AdObjCycle.OnAdCycle_startLoad(AdBaseValue value)
        {
            adCycleListener.SyncExecuteAll((item) =>
            {
                item.OnAdCycle_startLoad(value);
            });
        }

        void AdObjCycle.OnAdCycle_loadSuccess(AdLoadValue value)
        {
            adCycleListener.SyncExecuteAll((item) =>
            {
                item.OnAdCycle_loadSuccess(value);
            });
        }

        /// <summary>
        /// Failure events pass the handler's error unchanged to each callback.
        /// </summary>
        void AdObjCycle.OnAdCycle_loadFailed(AdLoadValue value, SGError err)
        {
            adCycleListener.SyncExecuteAll((item) =>
            {
                item.OnAdCycle_loadFailed(value, err);
            });
        }

        void AdObjCycle.OnAdCycle_showSuccess(AdShowValue value)
        {
            adCycleListener.SyncExecuteAll((item) =>
            {
                item.OnAdCycle_showSuccess(value);
            });
        }

        void AdObjCycle.OnAdCycle_showFailed(AdShowValue value, SGError err)
        {
            adCycleListener.SyncExecuteAll((item) =>
            {
                item.OnAdCycle_showFailed(value,err);
            });
        }

        void AdObjCycle.OnAdCycle_didClicked(AdShowValue value)
        {
            adCycleListener.SyncExecuteAll((item) =>
            {
                item.OnAdCycle_didClicked(value);
            });
        }

        void AdObjCycle.OnAdCycle_didSkip(AdShowValue value)
        {
            adCycleListener.SyncExecuteAll((item) =>
            {
                item.OnAdCycle_didSkip(value);
            });
        }

        void AdObjCycle.OnAdCycle_didClosed(AdCompleteValue value)
        {
            adCycleListener.SyncExecuteAll((item) =>
            {
                item.OnAdCycle_didClosed(value);
            });
        }

        /// <summary>
        /// Revenue events are passed on like the others; this executor does not inspect the value.
        /// </summary>
        void AdObjCycle.OnAdCycle_adPaid(AdRevenueValue value)
        {
            adCycleListener.SyncExecuteAll((item) =>
            {
                item.OnAdCycle_adPaid(value);
            });
        }

        /// <summary>
        /// 注册处理
        /// </summary>
        /// <param name="handle"></param>
        public static void RegisterHandle(Handle handle)
        {
            // Handlers registered here become candidates for IsReady and PlayAd; registering the
            // same handler twice has no effect.
            Instance.Register(handle);
        }

        /// <summary>
        /// 移除处理
        /// </summary>
        /// <param name="handle"></param>
        public static void RemoveHandle(Handle handle)
        {
            Instance.UnRegister(handle);
        }

        /// <summary>
        /// 注册监听
        /// </summary>
        /// <param name="listener"></param>
        public static void RegisterListener(AdListener listener)
        {
            // Ad listeners hear events from every PlayAd call, in addition to the per-call
            // AdListenerItem callbacks.
            Instance.ListenerExecutor.Register(listener);
        }

        /// <summary>
        /// 移除监听
        /// </summary>
        /// <param name="listener"></param>
        public static void RemoveListener(AdListener listener)
        {
            Instance.ListenerExecutor.UnRegister(listener);
        }

        /// <summary>
        /// 注册广告生命周期回调
        /// </summary>
        /// <param name="listener"></param>
        public static void RegisterAdObjCycle(AdObjCycle listener)
        {
            // Callbacks registered here hear lifecycle events from the hooked handler and the play
            // requests raised by PlayAd.
            Instance.adCycleListener.Register(listener);
        }

        /// <summary>
        /// 移除广告生命周期回调
        /// </summary>
        /// <param name="listener"></param>
        public static void RemoveAdObjCycle(AdObjCycle listener)
        {
            Instance.adCycleListener.UnRegister(listener);
        }

        /// <summary>
        /// 判断观看广告是否准备好了
        /// </summary>
        /// <param name="adType"></param>
        /// <returns></returns>
        public static bool IsReady(AdType adType)
        {
            // Returns false rather than throwing when no handler has positive priority.
            var handle = Instance.GetItem(new GetItemParam(ExecuteType.ChainFlashback));
            if (handle == null) return false;
            return handle.IsReady(adType);
        }

        /// <summary>
        /// 观看广告
        /// </summary>
        /// <param name="adType"></param>
        /// <param name="adLocation"></param>
        /// <param name="item"></param>
        public static AdResult PlayAd(AdType adType,string adLocation, AdListenerItem item = null)
        {
            // Each wrapped callback first calls the matching per-call callback, when item and that
            // callback are set, and then notifies all registered ad listeners through a concurrent
            // run, so per-call code always runs first.
            var param = new PlayAdParam
            {
                adType = adType,
                adLocation = adLocation,
                onShow = (adData) =>
                {
                    item?.onShow?.Invoke(adData);
                    Instance.ListenerExecutor.ExecuteConcurrencyAll((listener) =>
                    {
                        listener.OnAdShow(adData);
                    });
                },
                onClick = (adData)=> {
                    item?.onClick?.Invoke(adData);
                    Instance.ListenerExecutor.ExecuteConcurrencyAll((listener) =>
                    {
                        listener.OnAdClick(adData);
                    });
                },
                onReward = (adData) => {
                    item?.onReward?.Invoke(adData);
                    Instance.ListenerExecutor.ExecuteConcurrencyAll((listener) =>
                    {
                        listener.OnAdReward(adData);
                    });
                },
                onClose = (adData) => {
                    item?.onClose?.Invoke(adData);
                    Instance.ListenerExecutor.ExecuteConcurrencyAll((listener) =>
                    {
                        listener.OnAdClose(adData);
                    });
                },
                onError = (adData, err) => {
                    item?.onError?.Invoke(adData,err);
                    Instance.ListenerExecutor.ExecuteConcurrencyAll((listener) =>
                    {
                        listener.OnAdError(adData,err);
                    });
                }
            };
            ((AdObjCycle)SingletonExecutor<AdExecutor, Handle>.Instance).OnAd_userPlayAd(new AdData { adType = param.adType, adLocation= param.adLocation});
            
            // The play request is announced to lifecycle callbacks before the handler lookup, so
            // they see it even when no handler exists and the call ends in an error.
            var handle = Instance.GetItem(new GetItemParam(ExecuteType.ChainFlashback));
            if (handle == null)
            {
                // With no handler the error path runs synchronously: the per-call onError and then
                // every ad listener's OnAdError are invoked before PlayAd returns.
                param.onError(new AdData { adType = param.adType, adLocation = param.adLocation }, new SGError("no handle"));
                // A result with a no-op close is returned so callers can call close without
                // checking for null.
                return new AdResult
                {
                    close = () => { }
                };
            }
            // From here the handler drives the flow; per-call and registered listeners are reached
            // only through the wrapped callbacks in param.
            return handle.PlayAd(param);
        }
    }
}
