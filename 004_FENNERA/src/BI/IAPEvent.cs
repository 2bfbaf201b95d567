/*
 * Turns in-app purchase callbacks into analytics events. The constructor registers the instance
 * with IAPExecutor, so it receives the IAPListener callbacks. Each method builds a property
 * dictionary, replaces null strings with empty ones, and sends it through BIManager.Track with
 * true as the last argument. Individual steps are recorded under "fennera_inapp_Event" and tagged
 * with the method name. Payment outcomes are also recorded under "inapp_Purchase" with an
 * iap_result of success or failed.
 */
using System.Collections.Generic;

using FENNERA.Executor;

namespace FENNERA.BI
{
    internal class IAPEvent : IAPListener
    {
        internal IAPEvent()
        {
            IAPExecutor.RegisterListener(this);
        }

        /// <summary>
        /// Only the concise error text is reported, because this callback carries no product data.
        /// </summary>
        public void OnUpdateProductsFail(SGError err)
        {
            string eventName = "fennera_inapp_Event";
            Dictionary<string, object> properties = new Dictionary<string, object>
            {
                {"iap_event", "OnUpdateProductsFail"},
                {"iap_failedcode", err.ConciseString()}
            };
            BIManager.Track(eventName, properties,true);
        }

        /// <summary>
        /// Empty, so a successful product refresh sends no event.
        /// </summary>
        public void OnUpdateProductsSuccess(IAPProduct[] effectiveProducts, string[] invalidProductIds)
        {

        }

        public void OnCreateOrderFail(IAPOrderFailEntity failEntity)
        {
            // The failure entity carries a code and a message rather than an SGError, so one is
            // built only to reuse ConciseString for the iap_failedcode value.
            SGError sGError = new SGError(failEntity.code, failEntity.errMsg);
            string eventName = "fennera_inapp_Event";
            Dictionary<string,object> properties = new Dictionary<string, object>
            {
                {"iap_event","OnCreateOrderFail"},
                {"iap_channel",failEntity.channel??""},
                {"iap_productId",failEntity.productId??""},
                { "iap_failedcode",sGError.ConciseString()}
            };
            BIManager.Track(eventName, properties,true);
        }

        public void OnCreateOrderSuccess(IAPOrderEntity entity)
        {
            // Converts the price to an integer in hundredths by multiplying by 100 and casting,
            // which truncates toward zero; a price of 4.99 gives 499, and any fraction of a
            // hundredth is dropped.
            int bundlePrice = (int)(entity.price * 100);
            string eventName = "fennera_inapp_Event";
            // iap_item_id comes from the order's custom data and falls back to an empty string
            // when custom or its productName is null.
            Dictionary<string, object> properties = new Dictionary<string, object>
            {
                {"iap_Event", "OnCreateOrderSuccess"},
                {"iap_orderID", entity.orderId??""},
                {"iap_channel", entity.channel??""},
                {"iap_payChannel", entity.payChannel??""},
                {"iap_productId", entity.productId??""},
                {"iap_platform_productId", entity.platform_productId??""},
                {"iap_bundlePrice", bundlePrice},
                {"iap_currency_code", entity.currencyCode??""},
                {"iap_item_id",entity.custom?.productName??""}
            };
            BIManager.Track(eventName, properties,true);
        }

        /// <summary>
        /// A payment failure is sent twice: once as an "inapp_Purchase" result record and once as a
        /// detailed "fennera_inapp_Event" step.
        /// </summary>
        public void OnOrderPayFail(IAPOrderEntity entity, SGError err)
        {
            // Same hundredths conversion as for order creation; both events below use this value.
            int bundlePrice = (int)(entity.price * 100);
            string eventName = "inapp_Purchase";
            Dictionary<string, object> properties = new Dictionary<string, object>
            {
                {"iap_orderID", entity.orderId??""},
                {"iap_productId", entity.productId??""},
                {"iap_platform_productId", entity.platform_productId??""},
                {"iap_bundlePrice", bundlePrice},
                {"iap_currency_code", entity.currencyCode??""},
                {"iap_result", "failed"},
                {"iap_failedcode", err.ConciseString()},
                {"iap_item_id",entity.custom?.productName??""},
            };
            BIManager.Track(eventName, properties,true);

            // The second record repeats the purchase fields and adds channel and payChannel, which
            // the inapp_Purchase record leaves out.
            string eventName1 = "fennera_inapp_Event";
            Dictionary<string, object> properties1 = new Dictionary<string, object>
            {
                {"iap_Event", "OnOrderPayFail"},
                {"iap_orderID", entity.orderId??""},
                {"iap_channel", entity.channel??""},
                {"iap_payChannel", entity.payChannel??""},
                {"iap_productId", entity.productId??""},
                {"iap_platform_productId", entity.platform_productId??""},
                {"iap_bundlePrice", bundlePrice},
                {"iap_currency_code", entity.currencyCode??""},
                {"iap_item_id",entity.custom?.productName??""},
                {"iap_failedcode", err.ConciseString()}
            };
            BIManager.Track(eventName1, properties1,true);
        }
        /// <summary>
        /// Takes a validate entity and, like the failure path, sends an inapp_Purchase result
        /// followed by a fennera_inapp_Event step, here without a failure code.
        /// </summary>
        public void OnOrderPaySuccess(IAPOrderValidateEntity entity)
        {
            int bundlePrice = (int)(entity.price * 100);
            string eventName = "inapp_Purchase";
            Dictionary<string, object> properties = new Dictionary<string, object>
            {
                {"iap_orderID", entity.orderId??""},
                {"iap_productId", entity.productId??""},
                {"iap_platform_productId", entity.platform_productId??""},
                {"iap_bundlePrice", bundlePrice},
                {"iap_currency_code", entity.currencyCode??""},
                {"iap_result", "success"},
                {"iap_item_id",entity.custom?.productName??""},
            };
            BIManager.Track(eventName, properties,true);

            string eventName1 = "fennera_inapp_Event";
            Dictionary<string, object> properties1 = new Dictionary<string, object>
            {
                {"iap_Event", "OnOrderPaySuccess"},
                {"iap_channel", entity.channel??""},
                {"iap_payChannel", entity.payChannel??""},
                {"iap_orderID", entity.orderId??""},
                {"iap_productId", entity.productId??""},
                {"iap_platform_productId", entity.platform_productId??""},
                {"iap_bundlePrice", bundlePrice},
                {"iap_currency_code", entity.currencyCode??""},
                {"iap_item_id",entity.custom?.productName??""},
            };
            BIManager.Track(eventName1, properties1,true);
        }

        /// <summary>
        /// Validation outcomes send only the step event and add no inapp_Purchase record.
        /// </summary>
        public void OnOrderValidateFail(IAPOrderValidateEntity entity, SGError err)
        {
            int bundlePrice = (int)(entity.price * 100);
            string eventName = "fennera_inapp_Event";
            Dictionary<string, object> properties = new Dictionary<string, object>
            {
                {"iap_Event", "OnOrderValidateFail"},
                {"iap_orderID", entity.orderId??""},
                {"iap_channel", entity.channel??""},
                {"iap_payChannel", entity.payChannel??""},
                {"iap_productId", entity.productId??""},
                {"iap_platform_productId", entity.platform_productId??""},
                {"iap_bundlePrice", bundlePrice},
                {"iap_currency_code", entity.currencyCode??""},
                {"iap_item_id",entity.custom?.productName??""},
                {"iap_failedcode", err.ConciseString()}
            };
            BIManager.Track(eventName, properties,true);
        }

        /// <summary>
        /// Same fields as the validation-failure step, minus iap_failedcode.
        /// </summary>
        public void OnOrderValidateSuccess(IAPOrderValidateEntity entity)
        {
            int bundlePrice = (int)(entity.price * 100);
            string eventName = "fennera_inapp_Event";
            Dictionary<string, object> properties = new Dictionary<string, object>
            {
                {"iap_Event", "OnOrderValidateSuccess"},
                {"iap_orderID", entity.orderId??""},
                {"iap_channel", entity.channel??""},
                {"iap_payChannel", entity.payChannel??""},
                {"iap_productId", entity.productId??""},
                {"iap_platform_productId", entity.platform_productId??""},
                {"iap_bundlePrice", bundlePrice},
                {"iap_currency_code", entity.currencyCode??""},
                {"iap_item_id",entity.custom?.productName??""},
            };
            BIManager.Track(eventName, properties,true);
        }
    }
}
