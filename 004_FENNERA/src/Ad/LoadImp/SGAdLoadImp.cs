/*
 * Holds two loading strategies that an ad object chooses between through Manager. Ordinary loads
 * only when a show asks for it. PerLoad loads ahead of time and reloads after each show or
 * failure. Both strategies reach the ad object only through a Handle: they trigger loads with it
 * and subscribe to its events with it.
 */
using System;

// ReSharper disable once CheckNamespace
namespace FENNERA.Ad.LoadImp {
    /// <summary>
    /// Delegates supplied by SGAdObjBase. LoadAd starts a load and emits the start-load event.
    /// RegisterCycle and RemoveCycle subscribe to or unsubscribe from the object's lifecycle
    /// events.
    /// </summary>
    internal class Handle {
        public  Action LoadAd;
        public  Action<AdObjCycle> RegisterCycle;
        public  Action<AdObjCycle> RemoveCycle;
    }

    internal abstract class Base
    {
        protected readonly Handle handle;
        public abstract void StartWork();
        public abstract bool IsReady();
        public abstract SGPromise<bool> LoadPromise();

        public Base(Handle handle) 
        {
            this.handle = handle;
        }
    }

    internal class Ordinary : Base
    {
        
        public Ordinary(Handle handle) : base(handle)
        {
            
        }

        /// <summary>
        /// Always reports ready, so readiness checks never hold back an on-demand ad.
        /// </summary>
        public override bool IsReady()
        {
            return true;
        }

        public override void StartWork()
        {
            handle.RegisterCycle(new AdCycleItem
            {
                On_LoadSuccess = On_adCycle_loadSuccess,
                On_LoadFail = On_adCycle_loadFailed,
                
                On_ShowFail = On_adCycle_showFailed,
                On_DidClosed = On_adCycle_didClosed
            });
        }

        /// <summary>
        /// Holds the promise of the load in progress, or null when no load is waiting. Every caller
        /// during one load shares this promise.
        /// </summary>
        private SGPromise<bool> _loadPromise;
        public override SGPromise<bool> LoadPromise()
        {
            // Starts a load only when none is waiting. A second call before the result arrives
            // gets the same promise and does not start another load.
            if (_loadPromise == null) {
                _loadPromise = new SGPromise<bool>();
                handle.LoadAd();
            }
            return _loadPromise;
        }
        
        /// <summary>
        /// Each result handler settles the waiting promise and clears it, so the next request
        /// starts a new load. Events that arrive while nothing is waiting are ignored.
        /// </summary>
        private void On_adCycle_loadSuccess(AdLoadValue value)
        {
            if (_loadPromise == null)
            {
                return;
            }
            
            _loadPromise.resolve(true);
            _loadPromise = null;
        }

        private void On_adCycle_loadFailed(AdLoadValue value, SGError err)
        {
            if (_loadPromise == null)
            {
                return;
            }
            
            _loadPromise.reject(err);
            _loadPromise = null;
        }

        private void On_adCycle_showFailed(AdShowValue value, SGError err)
        {
            if (_loadPromise == null)
            {
                return;
            }
            
            _loadPromise.reject(err);
            _loadPromise = null;
        }

        private void On_adCycle_didClosed(AdCompleteValue value)
        {
            if (_loadPromise == null)
            {
                return;
            }
            
            _loadPromise.reject(new SGException("on_adCycle_didClosed"));
            _loadPromise = null;
        }
    }

    internal class PerLoad : Base
    {
        private bool loadSuccess = false;
        private SGError loadErr = null;
        private bool isLoading = false;
        
        /// <summary>
        /// The current retry delay. It is reset to 0 by an immediate load and grows with each
        /// failed load.
        /// </summary>
        private int span = 0;
        public PerLoad(Handle handle) : base(handle)
        {
            
        }

        public override bool IsReady()
        {
            return loadSuccess;
        }
        
        public override void StartWork()
        {
            handle.RegisterCycle(new AdCycleItem
            {
                On_LoadSuccess = On_adCycle_loadSuccess,
                On_LoadFail = On_adCycle_loadFailed,
                
                On_ShowFail = On_adCycle_showFailed,
                On_DidClosed = On_adCycle_didClosed
            });
            StartPerLoad(false);
        }
        
        protected void StartPerLoad(bool delay)
        {
            // Does nothing while an ad is already loaded or a load is in progress, including a
            // delayed retry that is waiting to run, so loads never overlap.
            if (loadSuccess || isLoading)
            {
                return;
            }
            isLoading = true;

            if (!delay)
            {
                span = 0;
                handle.LoadAd();
            }
            else
            {
                // Each failed load adds 10000 to the delay, up to 60000. For example, consecutive
                // failures wait 10000, 20000, … 60000, and then 60000 each time after that.
                span += 10000;
                span = Math.Min(span, 60000);
                SGPlayTimer.SetTimeout(handle.LoadAd, span);
            }
        }

        /// <summary>
        /// Never starts a load. It resolves only if an ad is already loaded, and otherwise rejects
        /// at once with the last load error, or "ad is loading" if there is none.
        /// </summary>
        public override SGPromise<bool> LoadPromise()
        {
            if (loadSuccess)
            {
                return SGPromise<bool>.Resolve(true);
            }
            
            else
            {
                return SGPromise<bool>.Reject(loadErr ?? new SGError("ad is loading"));
            }
        }

        private void On_adCycle_loadSuccess(AdLoadValue value)
        {
            loadSuccess = true;
            isLoading = false;
            loadErr = null;
        }

        private void On_adCycle_loadFailed(AdLoadValue value, SGError err)
        {
            loadSuccess = false;
            isLoading = false;
            loadErr = err;
            StartPerLoad(true);
        }

        private void On_adCycle_showFailed(AdShowValue value, SGError err)
        {
            loadSuccess = false;
            isLoading = false;
            loadErr = null;
            StartPerLoad(false);
        }

        /// <summary>
        /// A shown or closed ad cannot be used again, so the loaded flag is cleared and a new load
        /// starts at once.
        /// </summary>
        private void On_adCycle_didClosed(AdCompleteValue value)
        {
            loadSuccess = false;
            isLoading = false;
            loadErr = null;
            StartPerLoad(false);
        }
    }

    internal static class Manager
    {
        public static Base GetLoadBase(LoadType loadType, Handle handle)
        {
            // Only LoadType.ordinary selects the on-demand strategy. Any other value selects
            // PerLoad.
            if (loadType == LoadType.ordinary)
            {
                return new Ordinary(handle);
            }
            else
            {
                return new PerLoad(handle);
            }
        }
    }
}
