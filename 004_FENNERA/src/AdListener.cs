/*
 * Declares the listener interfaces for ad results and ad lifecycle events. ChainAdExecutor
 * implements AdObjCycle and relays each lifecycle event to its registered listeners.
 */
namespace FENNERA
{
    #region 广告api中已有success之类的参数了，这里只应该留下最简逻辑
    public interface AdListener
    {
        void OnAdShow(AdData adData);

        void OnAdClick(AdData adData);

        void OnAdClose(AdData adData);

        void OnAdError(AdData adData, SGError err);

        void OnAdReward(AdData adData);
    }
    #endregion
    
    /// <summary>
    /// A sink for per-ad lifecycle events. Ad objects send these to their subscribers, and the
    /// value passed with each event names the network, argument, ad type and ad name.
    /// </summary>
    public interface AdObjCycle
    {
        void OnAd_userPlayAd(AdData adData);
        
        void OnAdCycle_userRequest(AdRequestValue value);
        
        void OnAdCycle_startLoad(AdBaseValue value);
        
        void OnAdCycle_loadSuccess(AdLoadValue value);
        
        void OnAdCycle_loadFailed(AdLoadValue value, SGError err);
        
        void OnAdCycle_showSuccess(AdShowValue value);
        
        void OnAdCycle_showFailed(AdShowValue value, SGError err);
        
        void OnAdCycle_didClicked(AdShowValue value);
        
        void OnAdCycle_didSkip(AdShowValue value);
        
        void OnAdCycle_didClosed(AdCompleteValue value);
        
        void OnAdCycle_adPaid(AdRevenueValue value);
    }
}
