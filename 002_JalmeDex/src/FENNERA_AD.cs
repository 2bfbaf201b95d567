/*
 * Connects the game to the FENNERA ad SDK for rewarded video. Init registers this object as an ad
 * listener and an ad-cycle observer, then starts a coroutine that checks video readiness once a
 * second and raises onChangeState whenever that changes. ShowRewardAds stores a completion
 * callback under the rewarded type's name and asks the SDK to play an ad. The reward, close and
 * error callbacks look up that name as the ad location, call the callback once and drop it. Each
 * reward and each paid-revenue report also updates saved counters and sends one-time Firebase and
 * Adjust milestone events.
 */
using System.Collections;
using System.Collections.Generic;
using CommonCode;
using FENNERA;
using JalmeDex;
using UnityEngine;
using Application = UnityEngine.Application;

/// <summary>
/// Singleton kept alive across scenes. It implements both listener interfaces, but most of the
/// cycle callbacks are empty and only the revenue report does any work.
/// </summary>
public class FENNERA_AD : SingletonUnity<FENNERA_AD>, AdListener, AdObjCycle
{
    /// <summary>
    /// Raised by the polling coroutine only when video readiness changes, not on every poll.
    /// </summary>
    public System.Action onChangeState;
    /// <summary>
    /// Set true by OnAdShow and back to false by close or error; a reward on its own leaves it
    /// unchanged.
    /// </summary>
    protected bool isPlaying;

    private IEnumerator m_coUpdate;
    private bool m_isInit;
    private bool m_isLoaded;

    /// <summary>
    /// True only when the current version type is Debug or Release; any other version type reports
    /// ads as disabled.
    /// </summary>
    public bool rIsEnable { get { return Vals.Inst._versionType._curVersion == versionType.Debug || Vals.Inst._versionType._curVersion == versionType.Release; } }

    private void Start()
    {
        // Keeps the object and its polling coroutine alive across scene loads.
        DontDestroyOnLoad(this);
    }

    private void OnDestroy()
    {
        // Cleared first, so a later Init on a new instance registers again.
        m_isInit = false;
        FENNERA.FENNERA.Ad.RemoveListener(this);
        FENNERA.Executor.AdExecutor.RemoveAdObjCycle(this);
        // The handle is null when Init never ran, so in that case there is no coroutine to stop.
        if (null != m_coUpdate)
        {
            CommonCode.Glb.endCo(m_coUpdate);
        }
    }

    public void Init()
    {
        // Repeat calls return here, so the listeners are registered and the coroutine is started
        // only once per instance.
        if (m_isInit == true)
            return;

        FENNERA.FENNERA.Ad.RegisterListener(this);
        FENNERA.Executor.AdExecutor.RegisterAdObjCycle(this);
        // The enumerator is kept so that OnDestroy can stop this exact coroutine.
        m_coUpdate = coUpdate();
        StartCoroutine(m_coUpdate);

        m_isInit = true;
    }

    protected IEnumerator coUpdate()
    {
        while (true)
        {
            // Waits in real time, so polling continues while the game's time scale is zero.
            yield return new WaitForSecondsRealtime(1);

            bool isReady = FENNERA.FENNERA.Ad.IsReady(AdType.Video);
            // Example: if readiness goes from false to true, onChangeState is raised once; later
            // polls that are still true stay silent until readiness turns false.
            if (m_isLoaded != isReady)
            {
                m_isLoaded = isReady;
                if (null != onChangeState)
                    onChangeState();
            }

            IsRewardAdsLoaded();
        }
    }

    public bool IsRewardAdsLoaded()
    {
        bool b = FENNERA.FENNERA.Ad.IsReady(AdType.Video);
        return b;
    }

    public bool IsRewardAdsPlaying()
    {
        return isPlaying;
    }

    Dictionary<string, System.Action<bool>> m_dicShowAd = new Dictionary<string, System.Action<bool>>();
    public void ShowRewardAds(JalmeDex.Ads.eAdsRewardedIdType type, System.Action<bool> onFinish)
    {
        // The type name is both the dictionary key and the ad location sent to the SDK. A second
        // call with the same type before the first finishes replaces the earlier callback, and
        // that earlier callback is never called.
        m_dicShowAd[type.ToString()] = onFinish;
        FENNERA.FENNERA.Ad.PlayVideoAd(type.ToString());
    }

    public void OnAdClick(AdData adData)
    {
    }

    public void OnAdClose(AdData adData)
    {
        isPlaying = false;
        // A close that comes after a reward finds no entry, because OnAdReward already removed it.
        // A close without a reward reports false to the caller.
        if (true == m_dicShowAd.ContainsKey(adData.adLocation))
        {
            m_dicShowAd[adData.adLocation]?.Invoke(false);
            m_dicShowAd.Remove(adData.adLocation);
        }
    }

    public void OnAdError(AdData adData, SGError err)
    {
        isPlaying = false;
        if (true == m_dicShowAd.ContainsKey(adData.adLocation))
        {
            m_dicShowAd[adData.adLocation]?.Invoke(false);
            m_dicShowAd.Remove(adData.adLocation);
        }
    }

    /// <summary>
    /// Callers get true here and their entry is removed, so each ShowRewardAds callback fires at
    /// most once.
    /// </summary>
    public void OnAdReward(AdData adData)
    {
        if (true == m_dicShowAd.ContainsKey(adData.adLocation))
        {
            m_dicShowAd[adData.adLocation]?.Invoke(true);
            m_dicShowAd.Remove(adData.adLocation);
        }

        {
            // Saved lifetime count of rewards; the milestones below compare against the value
            // after this increment.
            Game_SaveLoad.rwRewardedAdTotalCount++;
            
            var list = new List<FireBasePuttingEventData>();
            //第0天观看1次广告 
            //第0天观看5次广告 
            //第0天观看10次广告
            //第1天观看25次广告
            //总计看到35次广告（含35）
            //总计看到45次广告（含45）
            //总计看到60次广告（含60）
            
            list.Add(new FireBasePuttingEventData{ key = FireBaseKey.Ads0DTimes_1,  day = 0 , value = 1f});
            list.Add(new FireBasePuttingEventData { key = FireBaseKey.Ads0DTimes_5, day = 0, value = 5f });
            list.Add(new FireBasePuttingEventData { key = FireBaseKey.Ads0DTimes_10, day = 0, value = 10f });
            list.Add(new FireBasePuttingEventData { key = FireBaseKey.Ads1DTimes_25, day = 1, value = 25f});
            list.Add(new FireBasePuttingEventData { key = FireBaseKey.AdsTimes_35, day = -1, value = 35f});
            list.Add(new FireBasePuttingEventData { key = FireBaseKey.AdsTimes_45, day = -1, value = 45f});
            list.Add(new FireBasePuttingEventData { key = FireBaseKey.AdsTimes_60, day = -1, value = 60f});

            // A milestone fires only when the count equals its value exactly and the role day
            // matches (-1 means any day). It fires only once, because its saved flag blocks
            // resending. Example: the fifth reward on role day 0 sends Ads0DTimes_5. A fifth
            // reward on day 1 sends nothing, and Ads0DTimes_5 can never fire later because the
            // count has already passed 5.
            foreach (var v in list)
            {
                if (v.day == -1 || v.day == Game_SaveLoad.GetCreatRoleDay())
                {
                    if (v.value == Game_SaveLoad.rwRewardedAdTotalCount
                        && Game_SaveLoad.GetFireBaseDotEventState(v.key.ToString()) == false
                        )
                    {
                        ExVersionFunManager.Instance.SendFireBaseEvent(v.key);
                        // The Adjust event is found by parsing the Firebase key's name into an
                        // adjustKey.
                        ExVersionFunManager.Instance.SendAdjustEvent(CommonCode.Ex.toEnum<adjustKey>(v.key.ToString(), ""));
                        Game_SaveLoad.SetFireBaseDotEventState(v.key.ToString(), true);
                    }
                }
            }
        }
    }

    public void OnAdShow(AdData adData)
    {
        isPlaying = true;
    }

    public void OnAd_userPlayAd(AdData adData)
    {
    }

    public void OnAdCycle_userRequest(AdRequestValue value)
    {
    }

    public void OnAdCycle_startLoad(AdBaseValue value)
    {
    }

    public void OnAdCycle_loadSuccess(AdLoadValue value)
    {
    }

    public void OnAdCycle_loadFailed(AdLoadValue value, SGError err)
    {
    }

    public void OnAdCycle_showSuccess(AdShowValue value)
    {
    }

    public void OnAdCycle_showFailed(AdShowValue value, SGError err)
    {
    }

    public void OnAdCycle_didClicked(AdShowValue value)
    {
    }

    public void OnAdCycle_didSkip(AdShowValue value)
    {
    }

    public void OnAdCycle_didClosed(AdCompleteValue value)
    {
    }

    public void OnAdCycle_adPaid(AdRevenueValue value)
    {
        #region 上传指定广告收入
        // Each payment is added both to the held amount below the threshold and to the lifetime
        // total.
        float price = (float)value.price;
        float newTotal = price + Game_SaveLoad.rwRewardedAdAccumulatedPrice;
        

        List<FireBaseEventData> list = new List<FireBaseEventData>();
        // With the 0.01 threshold, a payment of 0.004 on top of 0.007 held gives 0.011, so the
        // event is sent and the held amount is cleared; the event value is the whole total.
        if (newTotal >= 0.01f)
        {
            Game_SaveLoad.rwRewardedAdAccumulatedPrice = 0;
            list = new List<FireBaseEventData>();
            list.Add(new FireBaseEventData{ name = "currency" , value = value.currency});
            list.Add(new FireBaseEventData{ name = "value", value = (double)newTotal});
            
            ExVersionFunManager.Instance.SendFireBaseEvent(FireBaseKey.Total_Ads_Revenue_001, list.ToArray());
        }
        
        // Below the threshold the total is held for later; after sending the held amount is zero.
        if (newTotal < 0.01f)
            Game_SaveLoad.rwRewardedAdAccumulatedPrice = newTotal;
        // The lifetime total grows with every payment, whatever happens with the threshold
        // reporting above.
        Game_SaveLoad.rwRewardedAdTotalPrice += price;
        #endregion

        //观看广告价值的埋点上传
        {
            List<FireBasePuttingEventData> puttingList = new List<FireBasePuttingEventData>();
            
            puttingList.Add(new FireBasePuttingEventData{ key = FireBaseKey.Ads0DValue_0_3, day = 0, value = 0.3f});
            puttingList.Add(new FireBasePuttingEventData{ key = FireBaseKey.Ads0DValue_0_5, day = 0, value = 0.5f});
            puttingList.Add(new FireBasePuttingEventData{ key = FireBaseKey.Ads1DValue_1_0, day = 1, value = 1f});
            puttingList.Add(new FireBasePuttingEventData{ key = FireBaseKey.AdsValue_1_5, day = -1, value = 1.5f});
            puttingList.Add(new FireBasePuttingEventData{ key = FireBaseKey.AdsValue_2_0, day = -1, value = 2f});

            // Unlike the count milestones, these use <=, so a threshold crossed between payments
            // still fires on the next payment made on a matching day. Example: a total of 0.28
            // plus a 0.05 payment on role day 0 gives 0.33, which sends Ads0DValue_0_3;
            // Ads0DValue_0_5 waits until the total reaches 0.5.
            foreach (var v in puttingList)
            {
                if (v.day == -1 || v.day == Game_SaveLoad.GetCreatRoleDay())
                {
                    if (v.value <= Game_SaveLoad.rwRewardedAdTotalPrice
                        && Game_SaveLoad.GetFireBaseDotEventState(v.key.ToString()) == false
                       )
                    {
                        ExVersionFunManager.Instance.SendFireBaseEvent(v.key);
                        ExVersionFunManager.Instance.SendAdjustEvent(CommonCode.Ex.toEnum<adjustKey>(v.key.ToString(), ""));
                        Game_SaveLoad.SetFireBaseDotEventState(v.key.ToString(), true);
                    }
                }
            }
        }
    }
}
