/*
 * Translates ad lifecycle callbacks into BI events. The constructor registers the instance with
 * AdExecutor. Each callback that carries data builds a property dictionary and passes it to
 * BIManager.Track, which applies the default whitelist check. Null strings from the incoming value
 * objects are replaced with empty strings, so each listed key is present in the event. Several
 * callbacks have empty bodies and send nothing.
 */
using System.Collections.Generic;
using FENNERA.Executor;
using UnityEngine;

namespace FENNERA.BI
{
    internal class AdEvent : AdObjCycle
    {
        /// <summary>
        /// Registration happens as a side effect of construction, so each new instance registers
        /// itself with AdExecutor; BIManager creates one in RegisterBaseEvent.
        /// </summary>
        internal AdEvent()
        {
            AdExecutor.RegisterAdObjCycle(this);
        }

        /// <summary>
        /// Sent when the user asks to play an ad. ads_isLoaded records whether AdExecutor reported
        /// that ad type as ready at the moment of the click, so clicks on ads that were not yet
        /// loaded can be seen in the data.
        /// </summary>
        public void OnAd_userPlayAd(AdData adData)
        {
            BIManager.Track(
                eventName: "Ads_Click",
                properties: new Dictionary<string, object>
                {
                    { "ads_location", adData.adLocation ?? "" },
                    { "ads_isLoaded", AdExecutor.IsReady(adData.adType) },
                });
        }

        public void OnAdCycle_userRequest(AdRequestValue value)
        {
        }

        /// <summary>
        /// Reports the start of a load as Ads_Request; the ad type enum is sent as its name via
        /// ToString, not as its numeric value.
        /// </summary>
        public void OnAdCycle_startLoad(AdBaseValue value)
        {
            BIManager.Track(
                "Ads_Request",
                new Dictionary<string, object>
                {
                    { "ads_channel", value.channel ?? "" },
                    { "ads_arg", value.arg ?? "" },
                    { "ads_type", value.adType.ToString() },
                });
        }

        public void OnAdCycle_loadSuccess(AdLoadValue value)
        {
            BIManager.Track("Ads_Loaded",
                new Dictionary<string, object>
                {
                    { "ads_channel", value.channel ?? "" },
                    { "ads_arg", value.arg ?? "" },
                    { "ads_type", value.adType.ToString() },
                    { "ads_loadTime", value.loadTime },
                    { "ads_result", "success" },
                });
        }

        /// <summary>
        /// Failures reuse the Ads_Loaded event name with ads_result set to failed, so success and
        /// failure are told apart only by that property; the error object is not included in the
        /// event.
        /// </summary>
        public void OnAdCycle_loadFailed(AdLoadValue value, SGError err)
        {
            BIManager.Track("Ads_Loaded",
                new Dictionary<string, object>
                {
                    { "ads_channel", value.channel ?? "" },
                    { "ads_arg", value.arg ?? "" },
                    { "ads_type", value.adType.ToString() },
                    { "ads_loadTime", value.loadTime },
                    { "ads_result", "failed" },
                });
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

        /// <summary>
        /// Completion is reported on close. It is the only event in this class that carries both
        /// the ad network (adSource) and the placement location.
        /// </summary>
        public void OnAdCycle_didClosed(AdCompleteValue value)
        {
            BIManager.Track("Ads_Complete",
                new Dictionary<string, object>
                {
                    { "ads_channel", value.channel ?? "" },
                    { "ads_arg", value.arg ?? "" },
                    { "ads_type", value.adType.ToString() },
                    { "ads_network", value.adSource ?? "" },
                    { "ads_location", value.adLocation ?? "" },
                });
        }

        /// <summary>
        /// Revenue event. precisionType comes from the optional content dictionary: content
        /// {"precisionType": "abc"} yields ads_precisionType abc, while a null content or a missing
        /// key yields an empty string.
        /// </summary>
        public void OnAdCycle_adPaid(AdRevenueValue value)
        {
            string precisionType = null;
            if (value.content != null)
            {
                // The entry is cast to string, so when the key is present it must hold a string
                // value.
                precisionType = value.content.ContainsKey("precisionType") ? (string)value.content["precisionType"] : null;
            }

            BIManager.Track(
                "Ad_Impression_Revenue",
                new Dictionary<string, object>
                {
                    { "ads_channel", value.channel ?? "" },
                    { "ads_arg", value.arg ?? "" },
                    { "ads_type", value.adType.ToString() },
                    { "ads_value", value.price },
                    { "ads_precisionType", precisionType ?? "" },
                    { "ads_currency", value.currency ?? "" },
                    { "ads_network", value.adSource ?? "" },
                    { "ads_location", value.adLocation ?? "" }
                }
            );
        }
    }
}
