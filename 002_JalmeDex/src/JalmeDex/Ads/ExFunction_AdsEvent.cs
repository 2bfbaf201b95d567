/*
 * Reports rewarded-ad lifecycle callbacks as analytics events through ExVersionFunManager, and
 * keeps saved running totals of rewarded-ad revenue and watch count. Each virtual hook builds a
 * name/value list of FireBaseEventData and sends it under one FireBaseKey, so a subclass can
 * override any single callback. exOnRewardedAdPaid and exRewardedAdShowed also update
 * Game_SaveLoad counters and compare them with milestone tables, sending each reached milestone to
 * both Firebase and Adjust once and recording a flag so it is not sent again.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace JalmeDex.Ads
{
    /// <summary>
    /// 广告 事件 回调
    /// </summary>
    public class ExFunction_AdsEvent
    {
        /// <summary>
        /// Overridable hook; the base class does nothing on init.
        /// </summary>
        public virtual void exInit()
        {
        }

        //视频广告开始加载
        public virtual void exRewardedAdLoading()
        {
            // A load request carries no parameters, so null is passed instead of an event data
            // array.
            SingletonUnity<ExVersionFunManager>.Instance.SendFireBaseEvent(FireBaseKey.Ads_RV_request, null);
        }
        //视频广告加载失败
        public virtual void exRewardedAdLoadFail(string errorMsg)
        {
            var datas = new List<FireBaseEventData>();
            datas.Add(new FireBaseEventData() { name = "result", value = "Fail" });
            datas.Add(new FireBaseEventData() { name = "errorMsg", value = errorMsg });
            // Fail and success both use Ads_RV_loaded; only the "result" parameter, plus the error
            // text on failure, tells them apart.
            SingletonUnity<ExVersionFunManager>.Instance.SendFireBaseEvent(FireBaseKey.Ads_RV_loaded, datas.ToArray());
        }
        //视频广告加载加载成功
        public virtual void exRewardedAdLoadSuccess()
        {
            var datas = new List<FireBaseEventData>();
            datas.Add(new FireBaseEventData() { name = "result", value = "Success" });
            SingletonUnity<ExVersionFunManager>.Instance.SendFireBaseEvent(FireBaseKey.Ads_RV_loaded, datas.ToArray());
        }
        /// <summary>
        /// Reports each paid impression three ways: the single impression value, a batched revenue
        /// total once it reaches 0.01, and one-time lifetime milestones checked against
        /// rwRewardedAdTotalPrice.
        /// </summary>
        public virtual void exOnRewardedAdPaid(eAdsRewardedIdType type, string network, string precisionType, string currency, float price)
        {
            //上报广告价值
            var datas = new List<FireBaseEventData>();
            datas.Add(new FireBaseEventData() { name = "adNetwork", value = network });
            datas.Add(new FireBaseEventData() { name = "precisionType", value = precisionType });
            datas.Add(new FireBaseEventData() { name = "currency", value = currency });
            // The price is sent as a double, while the float itself is what gets added to the
            // saved totals below.
            datas.Add(new FireBaseEventData() { name = "value", value = (double)price });
            SingletonUnity<ExVersionFunManager>.Instance.SendFireBaseEvent(FireBaseKey.Ad_Impression_Revenue, datas.ToArray());
            //上报累计广告价值
            if ((price + Game_SaveLoad.rwRewardedAdAccumulatedPrice) >= 0.01f)
            {
                // The accumulator is offset by this call's price, so the add below leaves it empty
                // once the sum has been reported.
                double totalPrice = price + Game_SaveLoad.rwRewardedAdAccumulatedPrice;
                Game_SaveLoad.rwRewardedAdAccumulatedPrice = -price;
                datas = new List<FireBaseEventData>();
                datas.Add(new FireBaseEventData() { name = "currency", value = currency });
                datas.Add(new FireBaseEventData() { name = "value", value = totalPrice });
                SingletonUnity<ExVersionFunManager>.Instance.SendFireBaseEvent(FireBaseKey.Total_Ads_Revenue_001, datas.ToArray());
            }
            // Example: saved 0.003 and price 0.004 give 0.007, which is below 0.01, so nothing is
            // sent and 0.007 is kept; a next price of 0.005 gives 0.012, which is sent, and the
            // saved value goes to -0.005 and back to 0.
            Game_SaveLoad.rwRewardedAdAccumulatedPrice += price;
            // The lifetime total is never reset here, so the milestone checks below see every
            // impression paid so far.
            Game_SaveLoad.rwRewardedAdTotalPrice += price;

            //累计广告价值达标上报
            List<FireBasePuttingEventData> rInfos = new List<FireBasePuttingEventData>();
            // day 0 and day 1 entries only count when GetCreatRoleDay() returns that same value;
            // day -1 entries count on any day.
            rInfos.Add(new FireBasePuttingEventData() { key = FireBaseKey.Ads0DValue_0_3, day = 0, value = 0.3f });
            rInfos.Add(new FireBasePuttingEventData() { key = FireBaseKey.Ads0DValue_0_5, day = 0, value = 0.5f });
            rInfos.Add(new FireBasePuttingEventData() { key = FireBaseKey.Ads1DValue_1_0, day = 1, value = 1f });
            rInfos.Add(new FireBasePuttingEventData() { key = FireBaseKey.AdsValue_1_5, day = -1, value = 1.5f });
            rInfos.Add(new FireBasePuttingEventData() { key = FireBaseKey.AdsValue_2_0, day = -1, value = 2 });
            foreach (var rInfo in rInfos)
            {
                if (rInfo.day == -1 || rInfo.day == Game_SaveLoad.GetCreatRoleDay())
                {
                    // The threshold uses <=, so a jump past several values in one impression sends
                    // every one of them in this pass, each only once because of its saved flag.
                    if (rInfo.value <= Game_SaveLoad.rwRewardedAdTotalPrice && !Game_SaveLoad.GetFireBaseDotEventState(rInfo.key.ToString()))
                    {
                        SingletonUnity<ExVersionFunManager>.Instance.SendFireBaseEvent(rInfo.key, null);
                        // The Adjust key is the adjustKey member found by the same name as the
                        // Firebase key, so both enums need matching names for each milestone.
                        SingletonUnity<ExVersionFunManager>.Instance.SendAdjustEvent(CommonCode.Ex.toEnum<adjustKey>(rInfo.key.ToString()));
                        Game_SaveLoad.SetFireBaseDotEventState(rInfo.key.ToString(), true);
                    }
                }
            }
        }
        /// <summary>
        /// Overridable hooks; the base class sends nothing for impressions or clicks.
        /// </summary>
        public virtual void exOnRewardedAdImpressionRecorded(eAdsRewardedIdType type)
        {
        }

        public virtual void exOnRewardedAdClicked(eAdsRewardedIdType type)
        {
        }

        /// <summary>
        /// Although the hook is named for opening, it sends Ads_RV_complete, tagged with the
        /// placement type.
        /// </summary>
        public virtual void exOnRewardedAdOpened(eAdsRewardedIdType type)
        {
            //视频广告播放完成上报
            var datas = new List<FireBaseEventData>();
            datas.Add(new FireBaseEventData() { name = "type", value = type.ToString() });
            SingletonUnity<ExVersionFunManager>.Instance.SendFireBaseEvent(FireBaseKey.Ads_RV_complete, datas.ToArray());

        }

        public virtual void exOnRewardedAdClosed(eAdsRewardedIdType type)
        {
            //视频广告关闭上报
            var datas = new List<FireBaseEventData>();
            datas.Add(new FireBaseEventData() { name = "type", value = type.ToString() });
            SingletonUnity<ExVersionFunManager>.Instance.SendFireBaseEvent(FireBaseKey.Ads_RV_close, datas.ToArray());
        }

        public virtual void exOnRewardedAdFailed(eAdsRewardedIdType type, string errorMsg)
        {
            //视频广告失败上报
            var datas = new List<FireBaseEventData>();
            datas.Add(new FireBaseEventData() { name = "type", value = type.ToString() });
            datas.Add(new FireBaseEventData() { name = "errorMsg", value = errorMsg });
            SingletonUnity<ExVersionFunManager>.Instance.SendFireBaseEvent(FireBaseKey.Ads_RV_show_fail, datas.ToArray());
        }

        /// <summary>
        /// Sends the show event with the placement type as its only parameter.
        /// </summary>
        public virtual void exRewardedAdShow(eAdsRewardedIdType type)
        {
            //视频广告播放
            var datas = new List<FireBaseEventData>();
            datas.Add(new FireBaseEventData() { name = "type", value = type.ToString() });
            SingletonUnity<ExVersionFunManager>.Instance.SendFireBaseEvent(FireBaseKey.Ads_RV_show, datas.ToArray());
        }
        //视频广告关闭后结束游戏一次播放
        public virtual void exRewardedAdShowed(eAdsRewardedIdType type, string currency, float price)
        {
            //累计视频广告次数
            Game_SaveLoad.rwRewardedAdTotalCount++;

            // Count milestones: the day value works as in the revenue table, with -1 meaning any
            // day.
            List<FireBasePuttingEventData> rInfos = new List<FireBasePuttingEventData>();
            rInfos.Add(new FireBasePuttingEventData() { key = FireBaseKey.Ads0DTimes_1, day = 0, value = 1 });
            rInfos.Add(new FireBasePuttingEventData() { key = FireBaseKey.Ads0DTimes_5, day = 0, value = 5 });
            rInfos.Add(new FireBasePuttingEventData() { key = FireBaseKey.Ads0DTimes_10, day = 0, value = 10 });
            rInfos.Add(new FireBasePuttingEventData() { key = FireBaseKey.Ads1DTimes_25, day = 1, value = 25 });
            rInfos.Add(new FireBasePuttingEventData() { key = FireBaseKey.AdsTimes_35, day = -1, value = 35 });
            rInfos.Add(new FireBasePuttingEventData() { key = FireBaseKey.AdsTimes_45, day = -1, value = 45 });
            rInfos.Add(new FireBasePuttingEventData() { key = FireBaseKey.AdsTimes_60, day = -1, value = 60 });
            foreach (var rInfo in rInfos)
            {
                if (rInfo.day == -1 || rInfo.day == Game_SaveLoad.GetCreatRoleDay())
                {
                    // Unlike the revenue check this needs exact equality, so a milestone is only
                    // sent on the watch that makes the count equal to its value; if the day
                    // condition fails on that watch, the milestone is not sent later.
                    if (rInfo.value == Game_SaveLoad.rwRewardedAdTotalCount && !Game_SaveLoad.GetFireBaseDotEventState(rInfo.key.ToString()))
                    {
                        SingletonUnity<ExVersionFunManager>.Instance.SendFireBaseEvent(rInfo.key, null);
                        SingletonUnity<ExVersionFunManager>.Instance.SendAdjustEvent(CommonCode.Ex.toEnum<adjustKey>(rInfo.key.ToString()));
                        Game_SaveLoad.SetFireBaseDotEventState(rInfo.key.ToString(), true);
                    }
                }
            }
        }
    }
}
