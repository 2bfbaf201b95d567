/*
 * Base class for a single ad placement. It drives the load and show lifecycle and sends each stage
 * to its subscribers as an AdObjCycle event. Subclasses implement the network calls and report
 * results through the protected Cycle_ methods. A load timeout and an internal cycle state drop
 * results that arrive late, twice or out of order. CreateAd wraps the object in an SGAd, which
 * checks for start errors and for a show already in progress, waits on the load strategy, and then
 * shows.
 */
using FENNERA.Executor;
using UnityEngine.Scripting;

// ReSharper disable once CheckNamespace

namespace FENNERA.Ad
{
    [Preserve]
    public abstract class SGAdObjBase {
        private readonly string TAG = "SGAdObjBase";
        public readonly string adName;
        public readonly string arg;
        public readonly SGAdBase supAdBase;
        public readonly LoadType loadType;
        private readonly global::FENNERA.Ad.LoadImp.Base loadImp;
        /// <summary>
        /// Set when InitAd reports failure. While it is set, every show request fails at once with
        /// this error.
        /// </summary>
        private SGError initErr;
        /// <summary>
        /// True from the start of a load until it succeeds, fails or times out. The load result
        /// methods check it so that only the first result counts.
        /// </summary>
        protected bool isLoading;

        private CycleType cycleType = CycleType.Close;
        /// <summary>
        /// Subscribers to this object's events: the chain executor, the load strategy, and a
        /// listener for each show.
        /// </summary>
        private readonly ListenerExecutor<AdObjCycle> cycleExecutor = new ListenerExecutor<AdObjCycle>();
        private string adLocation;
        private long startLoadTime;
        /// <summary>
        /// Id of the load-timeout timer, or null when no timeout is pending.
        /// </summary>
        private string timer;

        public abstract AdType AdType { get; }
        /// <summary>
        /// Flags for the load modes the network supports. The constructor reads this before any
        /// subclass constructor body runs, so it must not depend on subclass fields.
        /// </summary>
        public abstract LoadType SupportLoadType { get; }

        public abstract void InitAd(Callback callBack);
        public abstract void LoadAd();
        
        public abstract void PlayAd();
        
        public abstract void CloseAd();

        #region 构造函数及生命周期方法
        [Preserve]
        protected SGAdObjBase(string adName, string arg, SGAdBase supAdBase, LoadType loadType)
        {
            this.adName = adName;
            this.arg = arg;
            this.supAdBase = supAdBase;
            var suploadType = SupportLoadType;
            // When both modes are supported, the requested mode decides, and preload wins if it is
            // asked for. Otherwise the supported mode is used and the request is ignored. For
            // example, support = ordinary with request = preload gives ordinary.
            if ((suploadType & LoadType.preload) > 0 && (suploadType & LoadType.ordinary) > 0)
            {
                if ((loadType & LoadType.preload) > 0)
                {
                    this.loadType = LoadType.preload;
                }
                else
                {
                    this.loadType = LoadType.ordinary;
                }
            }
            else
            {
                this.loadType = suploadType;
            }

            loadImp = LoadImp.Manager.GetLoadBase(this.loadType, new LoadImp.Handle
            {
                LoadAd = () =>
                {
                    SGLog.Info(adName, "LoadAd");
                    Cycle_StartLoad();
                    LoadAd();
                },
                RegisterCycle = cycle => cycleExecutor.Register(cycle),
                RemoveCycle = cycle => cycleExecutor.UnRegister(cycle)
            });

            SGLog.Info(adName, "InitAd");
            // InitAd is called from the base constructor, before the subclass constructor body.
            // The load strategy starts only after InitAd reports success.
            InitAd(new Callback
            {
                success = () =>
                {
                    SGPromise.Resolve<bool>(true)
                        .WhenSuccess(_ => loadImp.StartWork());
                },
                fail = err =>
                {
                    initErr = err;
                }
            });
        }

        /// <summary>
        /// Moves the state forward only to a CycleType member with a greater value, which drops
        /// repeated or out-of-order callbacks. The one way back is from Close to WaitShow, which
        /// opens a new show. It returns whether the state changed, and the event methods use that
        /// to decide whether to notify.
        /// </summary>
        private bool SetCycleType(CycleType type)
        {
            if (type > cycleType)
            {
                cycleType = type;
                return true;
            }

            if (cycleType == CycleType.Close || cycleType == CycleType.Close)
            {
                if (type == CycleType.WaitShow)
                {
                    cycleType = type;
                    return true;
                }
            }

            return false;
        }
        #endregion

        #region 广告事件
        private void Cycle_StartLoad()
        {
            SGLog.Info(TAG, adName+ ".Cycle_StartLoad.arg:" + arg);
            // A new load replaces any pending timeout from an earlier load.
            if (!string.IsNullOrEmpty(timer)) {
                SGPlayTimer.ClearTimer(timer);
                timer = null;
            }
            isLoading = true;
            startLoadTime = SGPlayTimer.PlayingTime;
            cycleExecutor.ExecuteConcurrencyAll(cycle =>
            {
                cycle.OnAdCycle_startLoad(new AdBaseValue()
                {
                    channel = supAdBase.ModuleName,
                    arg = arg,
                    adType = AdType,
                    adName = adName
                });
            });
            // If no result arrives within 30000, the load is reported as failed with "load time
            // out". Cycle_LoadFailed then clears isLoading, so a late real result is ignored.
            timer = SGPlayTimer.SetTimeout(() =>
            {
                Cycle_LoadFailed(new SGError("load time out"));
            }, 30000);
        }

        protected void Cycle_LoadSuccess()
        {
            if (!isLoading) {
                return;
            }
            if (!string.IsNullOrEmpty(timer)) {
                SGPlayTimer.ClearTimer(timer);
                timer = null;
            }
            isLoading = false;
           
            SGLog.Info(TAG, adName + ".Cycle_LoadSuccess.arg:" + arg);

            cycleExecutor.ExecuteConcurrencyAll(cycle =>
                {
                    cycle.OnAdCycle_loadSuccess(new AdLoadValue()
                    {
                        channel = supAdBase.ModuleName,
                        arg = arg,
                        adType = AdType,
                        adName = adName,
                        loadTime = SGPlayTimer.PlayingTime - startLoadTime
                    });
                }
            );
        }

        protected void Cycle_LoadFailed(SGError err)
        {
            if (!isLoading) {
                return;
            }
            if (!string.IsNullOrEmpty(timer)) {
                SGPlayTimer.ClearTimer(timer);
                timer = null;
            }
            isLoading = false;

            SGLog.Info(TAG, adName + ".Cycle_LoadFailed.arg:" + arg + " err:" + err);
            cycleExecutor.ExecuteConcurrencyAll(cycle =>
                {
                    cycle.OnAdCycle_loadFailed(new AdLoadValue()
                    {
                        channel = supAdBase.ModuleName,
                        arg = arg,
                        adType = AdType,
                        adName = adName,
                        loadTime = SGPlayTimer.PlayingTime - startLoadTime
                    }, err);
                }
            );
        }
        
        protected void Cycle_ShowSuccess(AdShowParam param = null)
        {
            if (SetCycleType(CycleType.Showed))
            {
                SGLog.Info(TAG, adName + ".Cycle_ShowSuccess.arg:" + arg);
            }
            else
            {
                SGLog.Info(TAG, adName + ".Cycle_ShowSuccess.arg:" + arg + " cycleType:" + cycleType);
                return;
            }
            cycleExecutor.ExecuteConcurrencyAll(cycle =>
                {
                    cycle.OnAdCycle_showSuccess(new AdShowValue()
                    {
                        channel = supAdBase.ModuleName,
                        arg = arg,
                        adType = AdType,
                        adName = adName,
                        adSource = param?.adSource ?? supAdBase.ModuleName,
                        adLocation = adLocation
                    });
                }
            );
        }

        protected void Cycle_ShowFailed(SGError err)
        {
            if (SetCycleType(CycleType.Close))
            {
                SGLog.Info(TAG, adName + ".Cycle_ShowFailed.arg:" + arg);
            }
            else
            {
                SGLog.Info(TAG, adName + ".Cycle_ShowFailed.arg:" + arg + " cycleType:" + cycleType);
                return;
            }

            cycleExecutor.ExecuteConcurrencyAll(cycle =>
                {
                    cycle.OnAdCycle_showFailed(new AdShowValue()
                    {
                        channel = supAdBase.ModuleName,
                        arg = arg,
                        adType = AdType,
                        adName = adName,
                        adLocation = adLocation
                    }, err);
                }
            );
        }

        protected void Cycle_DidClick(AdShowParam param = null)
        {
            if (SetCycleType(CycleType.Click))
            {
                SGLog.Info(TAG, adName + ".Cycle_DidClick.arg:" + arg);
            }
            else
            {
                SGLog.Info(TAG, adName + ".Cycle_DidClick.arg:" + arg + " cycleType:" + cycleType);
                return;
            }
            cycleExecutor.ExecuteConcurrencyAll(cycle =>
                {
                    cycle.OnAdCycle_didClicked(new AdShowValue()
                    {
                        channel = supAdBase.ModuleName,
                        arg = arg,
                        adType = AdType,
                        adName = adName,
                        adLocation = adLocation
                    });
                }
            );
        }

        protected void Cycle_DidSkip()
        {
            if (SetCycleType(CycleType.Skip))
            {
                SGLog.Info(TAG, adName + ".Cycle_DidSkip.arg:" + arg);
            }
            else
            {
                SGLog.Info(TAG, adName + ".Cycle_DidSkip.arg:" + arg + " cycleType:" + cycleType);
                return;
            }
            cycleExecutor.ExecuteConcurrencyAll(cycle =>
                {
                    cycle.OnAdCycle_didSkip(new AdShowValue()
                    {
                        channel = supAdBase.ModuleName,
                        arg = arg,
                        adType = AdType,
                        adName = adName,
                        adLocation = adLocation
                    });
                }
            );
        }

        protected void Cycle_DidClosed()
        {
            if (SetCycleType(CycleType.Close))
            {
                SGLog.Info(TAG, adName + ".Cycle_DidClosed.arg:" + arg);
            }
            else
            {
                SGLog.Info(TAG, adName + ".Cycle_DidClosed.arg:" + arg + " cycleType:" + cycleType);
                return;
            }
            cycleExecutor.ExecuteConcurrencyAll(cycle =>
                {
                    cycle.OnAdCycle_didClosed(new AdCompleteValue()
                    {
                        channel = supAdBase.ModuleName,
                        arg = arg,
                        adType = AdType,
                        adName = adName,
                        adLocation = adLocation
                    });
                }
            );
        }

        protected void Cycle_AdPaid(AdPaidParam param)
        {
            SGLog.Info(TAG, adName + ".Cycle_AdPaid.arg:" + arg);

            cycleExecutor.ExecuteConcurrencyAll(cycle =>
            {
                cycle.OnAdCycle_adPaid(new AdRevenueValue()
                {
                    channel = supAdBase.ModuleName,
                    arg = arg,
                    adType = AdType,
                    adName = adName,
                    adSource = param?.adSource ?? supAdBase.ModuleName,
                    currency = param.currency,
                    price = param.price,
                    adLocation  = adLocation,
                    content = param.content
                });
            });
        }
        #endregion

        #region 播放广告
        private void ShowAd(AdDelegate dele, AdData adData)
        {
            // Remembered so that the show, click, skip and close events of this show carry the
            // requested location.
            adLocation = adData?.adLocation;
            // Declared before it is assigned so the lambdas below can unregister this listener
            // themselves.
            AdObjCycle adCycle = null;
            // Connects this object's events to the caller's delegate for one show. It unregisters
            // on show failure or close so the next show does not get stale callbacks.
            adCycle = new AdCycleItem
            {
                On_ShowSuccess = value =>
                {
                    dele.SetShowed(true, AdType);
                },
                On_ShowFail = (value, err) =>
                {
                    dele.SetFail(true, err);
                    cycleExecutor.UnRegister(adCycle);
                },
                On_DidClicked = value =>
                {
                    dele.SetClicked(true);
                },
                On_DidSkip = value =>
                {
                    dele.SetSkiped(true);
                },
                On_DidClosed = value =>
                {
                    dele.SetClosed(true);
                    cycleExecutor.UnRegister(adCycle);
                },
            };
            cycleExecutor.Register(adCycle);
            SGLog.Info(adName, "PlayAd");
            PlayAd();
        }
        #endregion

        internal void RegisterCycle(AdObjCycle adCycle)
        {
            cycleExecutor.Register(adCycle);
        }

        public bool isReady()
        {
            return loadImp.IsReady();
        }

        public SGAd CreateAd()
        {
            var dele = new AdDelegate(new AdDelegate.Handle
            {
                IsReady = dele => isReady(),
                Show = ((dele, adData) =>
                {
                    // Every show request is reported to subscribers first, along with whether an
                    // ad was loaded at that moment. This happens even if the request then fails.
                    cycleExecutor.ExecuteConcurrencyAll(cycle =>
                    {
                        cycle.OnAdCycle_userRequest(new AdRequestValue
                        {
                            channel = supAdBase.ModuleName,
                            arg = arg,
                            adType = AdType,
                            adName = adName,
                            adLocation = adData?.adLocation,
                            isLoaded = loadImp.IsReady()
                        });
                    });
                    if (initErr != null)
                    {
                        dele.SetFail(true, initErr);
                        return;
                    }

                    // Fails if a show is already in progress, that is, if the state cannot move to
                    // WaitShow.
                    if (!SetCycleType(CycleType.WaitShow))
                    {
                        dele.SetFail(true, new SGError("广告正在播放中..."));
                        return;
                    }

                    // For an ordinary ad this waits for a new load. For a preloaded ad it settles
                    // at once based on whether an ad is loaded.
                    loadImp.LoadPromise()
                        .Then(_ =>
                        {
                            cycleType = CycleType.WaitShow;
                            ShowAd(dele, adData);
                            return true;
                        })
                        .Catch(err =>
                        {
                            // Puts the state back to Close so a later request can move to WaitShow
                            // again.
                            SetCycleType(CycleType.Close);
                            dele.SetFail(true, err.Error);
                        });
                }),
                Close = (dele => {
                    SGLog.Info(adName, "CloseAd");
                    CloseAd();
                })
            });
            return new SGAd(dele);
        }
    }
}
