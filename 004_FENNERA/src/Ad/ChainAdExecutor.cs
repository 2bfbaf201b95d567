/*
 * Builds and runs a chain of ad networks. Each network type is added through RegisterAdType. The
 * SDK start handle then creates the networks and starts them, and expands each one into
 * per-placement ad objects grouped by AdType. A play request tries those objects one by one until
 * one shows, and each object's lifecycle events are passed on to the registered listeners.
 * RegisterAdType must run before the SDK start, because types added after InitAllAdBase has run
 * are never created.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Scripting;
using FENNERA.Executor;

namespace FENNERA.Ad
{
    public class ChainAdExecutor : SingletonExecutor<ChainAdExecutor, SGAdBase>, AdObjCycle
    {
        private static readonly string TAG = "ChainAdExecutor";
        /// <summary>
        /// Holds the outside listeners that receive every lifecycle event this executor gets from
        /// its ad objects.
        /// </summary>
        private ListenerExecutor<AdObjCycle> ListenerExecutor = new ListenerExecutor<AdObjCycle>();

        #region 注册执行器
        /// <summary>
        /// Hooks the chain into the SDK start sequence with priority 100.
        /// </summary>
        internal class ExecutorHandleItem : SDKExecutor.Handle, Priority
        {
            public string ModuleName
            {
                get { return TAG; }
            }

            public int Priority
            {
                get => 100;
            }

            /// <summary>
            /// Resolves true straight away, so SDK start does not wait for the ad networks to
            /// finish starting.
            /// </summary>
            public SGPromise<bool> OnStartInit()
            {
                Instance.InitAllAdBase();
                return SGPromise<bool>.Resolve(true);
            }
        }

        [Preserve]
        protected override void Init()
        {
            SDKExecutor.RegisterHandle(new ExecutorHandleItem());
        }
        #endregion

        #region 初始化
        /// <summary>
        /// Holds the SGAdBase subtypes to create at start. RegisterAdType keeps this list free of
        /// duplicates.
        /// </summary>
        private readonly List<Type> adBaseTypeList = new List<Type>();
        /// <summary>
        /// Groups ad objects by the AdType they report. The order inside each list is the order
        /// they were created, and it is the order PlayAd tries them in.
        /// </summary>
        private readonly Dictionary<AdType, List<SGAdObjBase>> adObjTypeMap = new Dictionary<AdType, List<SGAdObjBase>>();

        private void InitAllAdBase()
        {
            SGLog.Info(TAG, "InitAllAdBase");
            for (int i = 0; i < adBaseTypeList.Count; i++)
            {
                // Activator.CreateInstance(Type) needs a public parameterless constructor. A type
                // without one throws here and stops the rest of the loop.
                var item = Activator.CreateInstance(adBaseTypeList[i]);
                Register((SGAdBase) item);
            }

            // Starts every registered network. Ad objects are built only for a network whose
            // StartWork completes without error, so a failed network adds nothing to adObjTypeMap.
            var adBaseParam =
                new AsyncParam<SGAdBase, bool>(ExecuteType.ChainFlashback)
                    .SetEndType(EndType.All)
                    .SetHandle((item, result)=>
                {
                    return item.StartWork()
                        .WhenComplete((result1, err) =>
                        {
                            if (err != null)
                            {
                                SGLog.Error(TAG,"onInitFail:module:" + item.ModuleName + " error:" + err);
                            }
                            else {
                                foreach (var adObj in item.GetAdObjectTypeConfig()) {
                                    InitAdObject(adObj.Key, adObj.Value, item);
                                }
                            }
                        });
                });
           
            this.ExecuteAsync(adBaseParam)
                .WhenComplete((res, err) =>
                {
                    if (err != null)
                    {
                        SGLog.Info(TAG, "startWork.InitAllAdvBase err:" + err);
                    }
                    else
                    {
                        SGLog.Info(TAG, "startWork.InitAllAdvBase success");
                    }
                });
        }
        
        private void InitAdObject(string adName, Type adObjType, SGAdBase supAdBase)
        {
            SGLog.Info(TAG, "InitAdObject:" + adName);
            // Names in the config that do not map to an SGAdObjBase subtype are skipped without a
            // log.
            if (!typeof(SGAdObjBase).IsAssignableFrom(adObjType))
            {
                return;
            }

            try
            {
                // Each argument returned here becomes one ad object. For example, two args for a
                // type give two objects of that type, which PlayAd tries in turn. Null or empty
                // means no objects.
                var adArgs = supAdBase.GetAdTypeArgs(adObjType);
                if (adArgs == null)
                {
                    return;
                }
                foreach (var adArg in adArgs) {
                    // The ad object type must have a constructor taking (string, string, SGAdBase,
                    // LoadType). Every object is asked for preload, and its own SupportLoadType
                    // can override that.
                    var adObj = (SGAdObjBase)Activator.CreateInstance(adObjType, new Object[]{adName,adArg,supAdBase,LoadType.preload});
                    var type = adObj.AdType;
                    if (!adObjTypeMap.ContainsKey(type))
                    {
                        adObjTypeMap.Add(type, new List<SGAdObjBase>());
                    }

                    var list = adObjTypeMap[type];
                    // Subscribes the executor to this object's events so they reach the
                    // ListenerExecutor listeners.
                    adObj.RegisterCycle(this);
                    list.Add(adObj);
                }
            }
            catch (Exception e)
            {
                SGLog.Error(TAG, e.StackTrace);
            }
        }

        /// <summary>
        /// An ad type counts as ready when at least one of its objects is ready. A type with no
        /// objects is not ready.
        /// </summary>
        private bool IsReady(AdType adType)
        {
            if (!adObjTypeMap.ContainsKey(adType))
            {
                return false;
            }

            foreach (var adObj in adObjTypeMap[adType])
            {
                if (adObj.isReady())
                {
                    return true;
                }
            }

            return false;
        }
        #endregion

        #region 播放广告
        /// <summary>
        /// Plays ads as a fallback chain. It shows the first object in the list, and on error it
        /// calls itself with the rest. For example, with [A, B, C], if A fails it tries [B, C], and
        /// if C also fails the delegate fails with C's errors. Objects are tried in order whether
        /// or not they report ready.
        /// </summary>
        private void PlayAd(AdDelegate dele, AdData adData, List<SGAdObjBase> objBases)
        {
            if (objBases == null || objBases.Count == 0)
            {
                dele.SetFail(true, new SGError("no adObj"));
                return;
            }

            // Works on a copy so the shared list in adObjTypeMap is never shortened.
            var remain = new List<SGAdObjBase>(objBases);
            var adObj = remain[0];
            remain.RemoveAt(0);

            var ad = adObj.CreateAd();
            ad.ConnectLastDele(dele, false);
            ad.RegisterCycle(new SGAd.Cycle
            {
                OnError = errs =>
                {
                    if (remain.Count == 0)
                    {
                        dele.SetFail(true, errs);
                    }
                    else
                    {
                        PlayAd(dele, adData, remain);
                    }
                },
            });
            
            ad.Show(adData, dele.RewardType);
        }

        #region 简易接口
        public void OnAd_userPlayAd(AdData adData)
        {
        }
        #endregion
        #endregion

        #region 广告事件转发
        /// <summary>
        /// Each forwarding method calls every registered listener at once with the same value.
        /// </summary>
        public void OnAdCycle_userRequest(AdRequestValue value)
        {
            ListenerExecutor.SyncExecuteAll(cycle => { cycle.OnAdCycle_userRequest(value); });
        }

        public void OnAdCycle_startLoad(AdBaseValue value)
        {
            ListenerExecutor.SyncExecuteAll(cycle => { cycle.OnAdCycle_startLoad(value); });
        }

        public void OnAdCycle_loadSuccess(AdLoadValue value)
        {
            ListenerExecutor.SyncExecuteAll(cycle => { cycle.OnAdCycle_loadSuccess(value); });
        }

        public void OnAdCycle_loadFailed(AdLoadValue value, SGError err)
        {
            ListenerExecutor.SyncExecuteAll(cycle => { cycle.OnAdCycle_loadFailed(value, err); });
        }

        public void OnAdCycle_showSuccess(AdShowValue value)
        {
            ListenerExecutor.SyncExecuteAll(cycle => { cycle.OnAdCycle_showSuccess(value); });
        }

        public void OnAdCycle_showFailed(AdShowValue value, SGError err)
        {
            ListenerExecutor.SyncExecuteAll(cycle => { cycle.OnAdCycle_showFailed(value, err); });
        }

        public void OnAdCycle_didClicked(AdShowValue value)
        {
            ListenerExecutor.SyncExecuteAll(cycle => { cycle.OnAdCycle_didClicked(value); });
        }

        public void OnAdCycle_didSkip(AdShowValue value)
        {
            ListenerExecutor.SyncExecuteAll(cycle => { cycle.OnAdCycle_didSkip(value); });
        }

        public void OnAdCycle_didClosed(AdCompleteValue value)
        {
            ListenerExecutor.SyncExecuteAll(cycle => { cycle.OnAdCycle_didClosed(value); });
        }

        public void OnAdCycle_adPaid(AdRevenueValue value)
        {
            ListenerExecutor.SyncExecuteAll(cycle => { cycle.OnAdCycle_adPaid(value); });
        }
        #endregion

        #region 对外公开操作接口
        /// <summary>
        /// Ignores types that are not SGAdBase subtypes, and ignores types already added.
        /// </summary>
        public static void RegisterAdType(Type type)
        {
            if (!typeof(SGAdBase).IsAssignableFrom(type))
            {
                return;
            }

            if (Instance.adBaseTypeList.Contains(type))
            {
                return;
            }

            Instance.adBaseTypeList.Add(type);
        }
        public static void RegisterListener(AdObjCycle cycle)
        {
            Instance.ListenerExecutor.Register(cycle);
        }
        public static void RemoveListener(AdObjCycle cycle)
        {
            Instance.ListenerExecutor.UnRegister(cycle);
        }

        public static bool IsReadyForType(AdType adType)
        {
            return Instance.IsReady(adType);
        }
        
        /// <summary>
        /// The delegate looks up the objects for this type when Show runs, not when the ad is
        /// created. A type with no objects fails with "no adObj".
        /// </summary>
        public static SGAd CreateAd(AdType adType)
        {
            var dele = new AdDelegate(new AdDelegate.Handle
            {
                IsReady = dele => Instance.IsReady(adType),
                Show = (dele, adData) =>
                {
                    var adObjs = Instance.adObjTypeMap.ContainsKey(adType)
                        ? Instance.adObjTypeMap[adType]
                        : null;
                    Instance.PlayAd(dele, adData, adObjs);
                },
            });
            return new SGAd(dele);
        }
        
        /// <summary>
        /// Wraps CreateAd with the caller's callbacks. Every callback gets the same AdData, built
        /// from the param's location and type. The returned AdResult closes this one ad.
        /// </summary>
        public static AdResult PlayAd(PlayAdParam param)
        {
            var adData = new AdData(){adLocation = param.adLocation, adType = param.adType};

            var ad = CreateAd(param.adType);
            ad.RegisterCycle(new SGAd.Cycle()
            {
                OnShow = _ =>
                {
                    param.onShow(adData);
                },
                OnClick = () =>
                {
                    param.onClick(adData);
                },
                OnReward = () =>
                {
                    param.onReward(adData);
                },
                OnClose = () =>
                {
                    param.onClose(adData);
                },
                OnError = errs =>
                {
                    // A single error is passed through unchanged. Several errors are joined by
                    // newlines into one SGError; for example, errors "e1" and "e2" become
                    // "e1\ne2".
                    if (errs.Length == 1)
                    {
                        param.onError(adData, errs[0]);
                    }
                    else
                    {
                        var sb = string.Join("\n",errs.Select(x => x.ToString()).ToArray());
                        param.onError(adData, new SGError(sb));
                    }
                },
            });
            // Video ads use RewardType.closeNotSkip, and all other types use RewardType.show.
            ad.Show(adData, param.adType == AdType.Video? RewardType.closeNotSkip : RewardType.show);
            return new AdResult() {close = () => { ad.Close(); }};
        }
        #endregion
    }

    /// <summary>
    /// A network module. It says which ad object types it provides and which arguments each type is
    /// created with.
    /// </summary>
    public abstract class SGAdBase :
        Executor.SGModuleBase
    {
        [Preserve]
        public abstract Dictionary<string, Type> GetAdObjectTypeConfig();
        
        [Preserve]
        public abstract string[] GetAdTypeArgs(Type type);
        
        #region 应用生命周期
        protected override void OnInitModule()
        {
        }

        #endregion
    }

}
