/*
 * Unity singleton that survives scene loads and receives FENNERA's in-app purchase callbacks.
 * Product updates fill the shared _effectiveProducts cache, which GetProduct and GetCurrency read
 * and extend for price display; a failed update schedules a retry. Order ids created here go into
 * _orderList, so a validation success can tell a purchase from this run from one arriving without
 * a matching creation. In both cases the item is provided through Purchaser, analytics are sent
 * and the id is dropped. The remaining callbacks only write game logs.
 */
using System;
using System.Collections.Generic;
using FENNERA;
using CommonCode;
using JalmeDex;
using DataNet;
using Ex = JalmeDex.Ex;

namespace BRIVERA
{
    public class FENNERA_Steam : SingletonUnity<FENNERA_Steam>, IAPListener
    {
        /// <summary>
        /// Static, so the cache is shared by every instance and outlives any one of them.
        /// </summary>
        public static List<IAPProduct> _effectiveProducts = new List<IAPProduct>();
        /// <summary>
        /// Ids of orders created since this object started; entries leave only on validation
        /// success.
        /// </summary>
        private List<string> _orderList = new List<string>();
        public string _UpdateUrl= "taptap://taptap.com/app?app_id=TAPTAP_APP_ID&source=outer|update";

        public string rUpdateUrl => _UpdateUrl;
        
        private bool isSetMomentCallBack;

        private void Start()
        {
            // Keeps the listener alive across scene loads so purchase callbacks still have a
            // target.
            DontDestroyOnLoad(this);
        }

        void OnDestroy()
        {
            // Unregisters from FENNERA so callbacks never reach a destroyed object.
            FENNERA.FENNERA.IAP.RemoveListener(this);
        }
        public void Logout()
        {
            FENNERA.FENNERA.ChannelLogin.Logout(AccountChannel.steam);
        }
        
        public void CheckVerifingOrders()
        {
            FENNERA.FENNERA.IAP.CheckVerifingOrders();
        }

        #region  IAPListener接口回调
        public void OnUpdateProductsSuccess(IAPProduct[] effectiveProducts, string[] invalidProductIds)
        {
            // An equal entry is removed before adding, so each product appears once and refreshed
            // entries move to the end; entries are only added or replaced here, never dropped.
            for (int i = 0; i < effectiveProducts.Length; i++)
            {
                if (_effectiveProducts.Contains(effectiveProducts[i]))
                {
                    _effectiveProducts.Remove(effectiveProducts[i]);
                }
                _effectiveProducts.Add(effectiveProducts[i]);
            }
        }

        public void OnUpdateProductsFail(SGError err)
        {
            // Each failure schedules another UpdateProducts after a 10f delay, so a failing fetch
            // keeps retrying.
            Ex.delayCallAbs(10f, () => { FENNERA.FENNERA.IAP.UpdateProducts(); });
        }

        /// <summary>
        /// 创建订单成功
        /// </summary>
        /// <param name="orderEntity">订单信息</param>
        public void OnCreateOrderSuccess(IAPOrderEntity orderEntity)
        {
            // Recorded so OnOrderValidateSuccess can recognise orders from this run.
            _orderList.Add(orderEntity.orderId);
            Ex_DataNetOp.SendGameLog(DataNet.LogTag.Action, "内购", "创建订单成功:" + orderEntity.orderId, DataNet.LogScene.IAP);
        }

        /// <summary>
        /// 创建订单失败
        /// </summary>
        /// <param name="failEntity">失败信息</param>
        public void OnCreateOrderFail(IAPOrderFailEntity failEntity)
        {
            Ex_DataNetOp.SendGameLog(DataNet.LogTag.Action, "内购", "创建订单失败", DataNet.LogScene.IAP);
        }

        /// <summary>
        /// 支付成功
        /// </summary>
        /// <param name="validateEntity"></param>
        public void OnOrderPaySuccess(IAPOrderValidateEntity validateEntity)
        {
            Ex_DataNetOp.SendGameLog(DataNet.LogTag.Action, "内购", "支付成功:" + validateEntity.orderId, DataNet.LogScene.IAP);
        }

        /// <summary>
        /// 支付失败
        /// </summary>
        /// <param name="orderEntity"></param>
        /// <param name="err"></param>
        public void OnOrderPayFail(IAPOrderEntity orderEntity, SGError err)
        {
            Ex_DataNetOp.SendGameLog(DataNet.LogTag.Action, "内购", "支付失败:" + orderEntity.orderId+",Error:"+err.errMsg, DataNet.LogScene.IAP);
        }

        /// <summary>
        /// 内购验证通过：当确定自己的服务器验证通过之后才能在此回调里真正给发货，否则谨慎发货
        /// </summary>
        /// <param name="validateEntity">验证实体信息</param>
        public void OnOrderValidateSuccess(IAPOrderValidateEntity validateEntity)
        {
		    
            // The item is provided before the order check, so it is granted whether or not the
            // order was created in this run.
            Purchaser.Instance.tryProvideWithCallBack(validateEntity.productId);
            
            // Example: role 42, product com.studio.gems_100, server s1 gives 42_gems_100_s1.
            var kIapPar = $"{Game_SaveLoad.rwRoleId}_{validateEntity.productId}_{Ex_DataNetOp.getServerName()}".Replace("com.studio.", "");
            Game_ExFunc.sendGa("IAP", new[]{"validation", "successBuy", kIapPar });
		    // An id missing here means validation arrived for an order not created in this run,
		    // such as one picked up by CheckVerifingOrders, and it is logged as a re-delivery.
		    if (!_orderList.Contains(validateEntity.orderId))
            {
			    Ex_DataNetOp.SendGameLog(DataNet.LogTag.Action, "内购", "尝试补发,ProductID:" +validateEntity.productId, DataNet.LogScene.IAP);
            }
            // List.Remove simply returns false when the id is absent.
            _orderList.Remove(validateEntity.orderId);
            SendEvent(validateEntity);
        }
        
        /// <summary>
        /// 内购验证失败
        /// </summary>
        /// <param name="validateEntity">验证实体信息</param>
        /// <param name="err">Err.</param>
        public void OnOrderValidateFail(IAPOrderValidateEntity validateEntity, SGError err)
        {
            var productId = validateEntity.productId;
            string kGa = productId;
            // Same role_product_server key as the success path, sent under failBuy.
            var kIapPar = $"{Game_SaveLoad.rwRoleId}_{kGa}_{Ex_DataNetOp.getServerName()}".Replace("com.studio.", "");
            Game_ExFunc.sendGa("IAP", new[]{"validation", "failBuy", kIapPar});
            Ex_DataNetOp.SendGameLog(DataNet.LogTag.Action, "内购", "失败,ProductId:" + productId, DataNet.LogScene.IAP);
        }
        #endregion 
    
        private void SendEvent(IAPOrderValidateEntity validateEntity)
        {
            string productId = validateEntity.productId;
            // Amount is the localized price times 100, truncated to int (2.5 becomes 250); ids
            // containing gems are typed gemPack, and the currency is always sent as USD.
            Game_ExFunc.sendGaBusiness(new ReceiptContents_GP() { amount =(int)( Purchaser.Instance.getPriceOfLocallied(productId) *100), itemId = productId, itemType = productId.Contains("gems") ?"gemPack":"other",
                currency = "USD", receipt = "" });
        }
	
        /// <summary>
        /// Looks in the cache first, then asks FENNERA and caches any hit; returns an empty string
        /// when the product is unknown.
        /// </summary>
        public string GetProduct(string itemID)
        {
            IAPProduct ipProduct = _effectiveProducts.Find(val => val.productId == itemID);
            if (ipProduct == null)
            {
                ipProduct = FENNERA.FENNERA.IAP.GetProductById(itemID);
                if (ipProduct != null)
                    _effectiveProducts.Add(ipProduct);
            }
            if (ipProduct != null)
                return ipProduct.formatPrice;
            return string.Empty;
        }
        
        public string GetCurrency(string itemID)
        {
            // Same cache-then-FENNERA lookup as GetProduct, so either call fills the cache for the
            // other; returns the currency code, or an empty string for an unknown id.
            IAPProduct ipProduct = _effectiveProducts.Find(val => val.productId == itemID);
            if (ipProduct == null)
            {
                ipProduct = FENNERA.FENNERA.IAP.GetProductById(itemID);
                if (ipProduct != null)
                    _effectiveProducts.Add(ipProduct);
            }
            if (ipProduct != null)
                return ipProduct.currencyCode;
            return string.Empty;
        }
    }
}
