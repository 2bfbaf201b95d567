/*
 * Routes rewarded-ad calls from game code to one ad implementation, picked at runtime from the
 * type in AdsConfigInfo, with the do-nothing Ads_None as the fallback. The implementation reports
 * load outcomes through RewardedAdLoadResult, which either raises onRewardedLoadSuccess or
 * requests another load, up to a fixed number of consecutive retries. In the Unity editor the
 * loaded state comes from SG_AdsConfig, and showing an ad reports success at once.
 */
using System;
using CommonCode;
using JalmeDex;
using UnityEngine;

namespace JalmeDex.Ads
{
    /// <summary>
    /// 广告中心
    /// </summary>
    public class AdsManager : MonoBehaviour
    {
        private static AdsManager _instance;

        public ExFunction_AdsEvent _exFunc = new ExFunction_AdsEvent();

        /// <summary>
        /// 回调，前端加载成功（无论是自己加载的还是sdk加载的）
        /// </summary>
        public Action onRewardedLoadSuccess;

        /// <summary>
        /// 回调，通知前端开始加载，做下黑幕
        /// </summary>
        public Action onRewardedStartLoading;

        /// <summary>
        /// Counts consecutive failed loads that were retried; only RewardedAdLoadSuccess sets it
        /// back to zero.
        /// </summary>
        private int _reloadTimes = 0;
        private int _reloadMaxTimes = 5;

        public static AdsManager Instance
        {
            get
            {
                // Reuses an AdsManager already in the scene, and creates a new GameObject for one
                // only when none exists.
                if (_instance == null)
                {
                    _instance = FindObjectOfType(typeof(AdsManager)) as AdsManager;
                    if (_instance == null)
                    {
                        var go = new GameObject(typeof(AdsManager).Name);
                        _instance = go.AddComponent<AdsManager>();
                    }
                }

                return _instance;
            }
        }
        
        private IAds_Base _adsInst;
        private IAds_Base curAds
        {
            get
            {
                if (_adsInst == null)
                {
                    // Read only on the first access; once _adsInst is set, later changes to the
                    // configured type do not switch the implementation.
                    var adstype = AdsConfigInfo.instance._adsType;
                    try
                    {
                        // The class named "JalmeDex.Ads." plus the enum name is created by
                        // reflection; a missing or non-IAds_Base class falls back to Ads_None.
                        _adsInst = System.Reflection.Assembly.GetExecutingAssembly()
                            .CreateInstance("JalmeDex.Ads." + adstype.ToString()) as IAds_Base;
                        if (_adsInst == null)
                        {
                            _adsInst = new Ads_None();
                            
                            Debug.Log("[UnityLog.ads]初始化失败");
                        }
                    }
                    catch (Exception)
                    {
                        _adsInst = new Ads_None();
                        Debug.Log("[UnityLog.ads]初始化失败");
                    }
                }

                return _adsInst;
            }
        }

        
        public void Init()
        {
            // Keeps this manager and its cached implementation when scenes change; the curAds
            // access on the next line creates the implementation if nothing has used it yet.
            DontDestroyOnLoad(this.gameObject);
            curAds.InitSdk();
        }
        
        /// <summary>
        /// 激励视频是否正在加载视频
        /// </summary>
        /// <returns></returns>
        public bool IsRewardAdsLoading()
        {
            return curAds.IsRewardAdsLoading();
        }

        /// <summary>
        /// 激励视频是否已加载完成可以播放
        /// </summary>
        public bool IsRewardAdsLoaded()
        {
            // In the editor the SG_AdsConfig flag gives the answer, so the SDK is never asked.
            if (Application.isEditor)
            {
                return SG_AdsConfig.instance._editorAdsLoadState;
            }
            
            return curAds.IsRewardAdsLoaded();
        }

        /// <summary>
        /// 激励视频是否正在播放
        /// </summary>
        public bool IsRewardAdsPlaying()
        {
            return curAds.IsRewardAdsPlaying();
        }
        
        public void LoadRewardAds()
        {
            curAds.LoadRewardAds();
        }

        public void ShowRewardAds(eAdsRewardedIdType type, Action<bool> onFinish)
        {
            if (Application.isEditor)
            {
                // Reports a finished ad immediately, without playing anything, so reward logic
                // still runs in the editor.
                onFinish?.Invoke(true);
                return;
            }
           
            curAds.ShowRewardAds(type, onFinish);
        }

        public void ShowAdsChecker()
        {
            curAds.ShowAdsChecker();
        }

        public void RewardedAdLoadResult(bool isSuccess)
        {
            if (isSuccess)
            {
                RewardedAdLoadSuccess();
            }
            else
            {
                RewardedAdLoadFail();
            }
        }

        /// <summary>
        /// 加载成功结果
        /// </summary>
        public void RewardedAdLoadSuccess()
        {
            onRewardedLoadSuccess?.Invoke();
            _reloadTimes = 0;
        }

        /// <summary>
        /// 加载失败结果，尝试重新加载
        /// </summary>
        public void RewardedAdLoadFail()
        {
            //尝试重载
            if (_reloadTimes >= _reloadMaxTimes)
            {
                return;
            }
            // Trace with a max of 5: failures one to five each request a reload and raise the
            // count to 5; the sixth returns early, and no more reloads happen until a success
            // resets the count.
            Instance.LoadRewardAds();
            _reloadTimes += 1;
        }

        /// <summary>
        /// 广播到前端，做下屏蔽和加载页
        /// </summary>
        public void RewardedStartLoading()
        {
            onRewardedStartLoading?.Invoke();
        }

    }

    /// <summary>
    /// Fallback for a type that cannot be created: it never reports an ad as loaded or playing,
    /// always reports loading, and its ShowRewardAds does not invoke onFinish.
    /// </summary>
    public class Ads_None : IAds_Base
    {
        public void InitSdk()
        {
        }

        public bool IsRewardAdsLoaded()
        {
            return false;
        }

        public bool IsRewardAdsLoading()
        {
            return true;
        }

        public bool IsRewardAdsPlaying()
        {
            return false;
        }

        public void LoadRewardAds()
        {
        }

        public void ShowAdsChecker()
        {
        }

        public void ShowRewardAds(eAdsRewardedIdType type, Action<bool> onFinish)
        {
        }
    }
}
