/*
 * Implements IAPBase for Google Play: purchases and order recovery go through FENNERA and the
 * FENNERA_Google singleton, while every numeric price comes from the Vals_IAPCfg tables.
 */
using FENNERA;
using System.Collections.Generic;
using CommonCode;
using JsonFx.Json;
using JalmeDex;
using Ex = JalmeDex.Ex;

namespace BRIVERA
{
    /// <summary>
    /// Google Play adapter; buying goes through FENNERA and display prices come from the Google SDK
    /// singleton.
    /// </summary>
    public class IAP_Google :IAPBase
    {
	    public void BuyProductID(string productId)
	    {
		    FENNERA.FENNERA.IAP.BuyProduct(productId);
        }
        
        public float getPriceOfUSD(string itemId)
        {
	        // USD price from the config table, not from the store.
	        return Vals_IAPCfg.Inst.getPriceOfUSD(itemId);
        }

        public float getPriceLocalized(string itemId)
        {
	        // Same as getPriceOfCurrent, so the localized number is the configured table price.
	        return getPriceOfCurrent(itemId);
        }

        public string getPriceStr(string itemId)
        {
            return SingletonUnity<FENNERA_Google>.Instance.GetProduct(itemId);
        }

        /// <summary>
        /// 获取当前区域提供的货币
        /// </summary>
        /// <param name="itemId"></param>
        /// <returns></returns>
        public string getLocalizedCurrency(string itemId)
        {
            return SingletonUnity<FENNERA_Google>.Instance.GetCurrency(itemId);
        }

        public string GetTransactionId(string receipt)
        {
	        // Parses the receipt as a flat JSON string map and returns its TransactionID; if the
	        // key is missing or parsing throws, the whole receipt is returned.
	        try
	        {
		        var dict = JsonReader.Deserialize<System.Collections.Generic.Dictionary<string, string>>(receipt);
		        return dict.ContainsKey("TransactionID") ? dict["TransactionID"] : receipt;
	        }
	        catch
	        {
		        return receipt;
	        }
        }

        public void restoreIAP()
        {
            SingletonUnity<FENNERA_Google>.Instance.CheckVerifingOrders();
        }

        public float getPriceOfCurrent(string productId)
        {
            // Linear search of the configured id/price pairs; an unknown id gives 0.
            KeyValF maybeProduct=Ex.find(Vals_IAPCfg.Inst.kPurchaserIdListWithPrice, (e) => { return e._key == productId; });
            if (maybeProduct!=null)
            {
	            return maybeProduct._val;
            }
            else
            {
	            return 0;
            }
        }

        public string getPriceOfRMB(string productId)
        {
	        // Appends 元 to the configured price, e.g. 6 gives 6元.
	        return string.Format("{0}元", this.getPriceOfCurrent(productId));
        }

        public void initIAP()
        {
           
        }
    }
}
