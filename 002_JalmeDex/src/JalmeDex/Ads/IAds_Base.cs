/*
 * Rewarded-ad contract: SDK startup, load and playback state queries, loading, and showing by
 * reward type with a boolean completion callback.
 */
using UnityEngine;
using System;
using JalmeDex.Ads;

namespace JalmeDex.Ads
{
    public interface IAds_Base
    {
        void InitSdk();

        bool IsRewardAdsLoading();

        bool IsRewardAdsLoaded();
        bool IsRewardAdsPlaying();

        void LoadRewardAds();

        void ShowRewardAds(eAdsRewardedIdType type, Action<bool> onFinish);
        void ShowAdsChecker();
    }
}
