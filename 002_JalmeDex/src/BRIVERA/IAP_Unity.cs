/*
 * Implements IAPBase without FENNERA: every price comes from the configured
 * kPurchaserIdListWithPrice table, and the display string's currency sign depends on the build
 * version. Init only logs and calls an empty setup method, and restore does nothing.
 */
using FENNERA;
using System;
using System.Collections.Generic;
using JsonFx.Json;

namespace BRIVERA
{
    /// <summary>
    /// Unity IAP adapter; buying goes straight to Purchaser rather than FENNERA.
    /// </summary>
    public class IAP_Unity:IAPBase
    {
        public void initIAP()
        {
	        CommonCode.Ex.log("初始化内购：unityIAP", UnityEngine.Color.yellow);
	        InitUnityIAP();
        }

        public void BuyProductID(string productId)
        {
	        Purchaser.Instance.tryProvideWithCallBack(productId);
        }

        /// <summary>
        /// Writes two debug lines and sends the failure reason to the game log.
        /// </summary>
        private void onPurchaseFailed(string failureReason)
        {
            UnityEngine.Debug.Log("[ne]----Purchaser.onPurchaseFailed befor data report!!! errorMsg:" + failureReason);
            UnityEngine.Debug.Log("[ne]----Purchaser.onPurchaseFailed after data report!!!");
            
            JalmeDex.Ex_DataNetOp.SendGameLog(DataNet.LogTag.Action, "内购","失败:"+ failureReason, DataNet.LogScene.IAP);
        }
        
        public float getPriceOfUSD(string itemId)
        {
            // Reads the id/price pairs directly instead of going through
            // Vals_IAPCfg.getPriceOfUSD; an unknown id gives 0.
            CommonCode.KeyValF maybeProduct=CommonCode.Ex.find(Vals_IAPCfg.Inst.kPurchaserIdListWithPrice, (e) => { return e._key == itemId; });
            if (maybeProduct!=null)
            {
                return maybeProduct._val;
            }
            else
            {
                return 0;
            }
        }

        public string getPriceStr(string itemId)
        {
            // Only the sign changes with the version: the three Android versions below get $ and
            // every other version gets ￥, both in front of the same table number, e.g. 0.99 on
            // TestAndroidAll gives $0.99.
            switch (Vals_Version.Inst._versionType._curVersion)
            {
                case versionType.Android_taptap:
                case versionType.TestAndroidAll:
                case versionType.Android_Kunbuyu:
                    return string.Format("${0}", getPriceOfUSD(itemId));
                default:
                    return string.Format("￥{0}", getPriceOfUSD(itemId));
            }
        }
        
        public float getPriceLocalized(string itemId)
        {
            return getPriceOfUSD(itemId);
        }

        /// <summary>
        /// 获取当前区域提供的货币
        /// </summary>
        /// <param name="itemId"></param>
        /// <returns></returns>
        public string getLocalizedCurrency(string itemId)
        {
           return "USD";
        }

        public void restoreIAP()
        {

        }

        public string GetTransactionId(string receipt)
        {
	        // Returns TransactionID or the receipt itself, but with no try/catch here a parse
	        // exception reaches the caller.
	        Dictionary<System.String, System.String> purchase_data_json = JsonReader.Deserialize<System.Collections.Generic.Dictionary<System.String, System.String>>(receipt);
	        return purchase_data_json.ContainsKey("TransactionID") ? purchase_data_json["TransactionID"] : receipt;
        }
        
        void InitUnityIAP()
        {

        }
    }
}
