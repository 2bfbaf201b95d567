/*
 * Implements IAPBase for Steam: buying and order checks go to FENNERA, display strings and
 * currency codes come from the FENNERA_Steam product cache, and numeric prices come from the
 * Vals_IAPCfg tables.
 */
using BRIVERA;
using CommonCode;
using JalmeDex;
using UnityEngine;
using JsonFx.Json;
using FENNERA;
using Ex = JalmeDex.Ex;

namespace BRIVERA
{
    /// <summary>
    /// Steam adapter; restoring calls FENNERA directly instead of the Steam singleton.
    /// </summary>
    public class IAP_Steam:IAPBase
    {
        public void initIAP()
        {
     
        }
        
        public void BuyProductID(string productId)
        {
            FENNERA.FENNERA.IAP.BuyProduct(productId);
        }

        public float getPriceOfUSD(string itemId)
        {
	        return Vals_IAPCfg.Inst.getPriceOfUSD(itemId);
        }

        public float getPriceLocalized(string itemId)
        {
	        return getPriceOfCurrent(itemId);
        }

        public string getPriceStr(string itemId)
        {
            // Empty string when the product is known neither to the cache nor to FENNERA.
            return SingletonUnity<FENNERA_Steam>.Instance.GetProduct(itemId);
        }
        
        /// <summary>
        /// 获取当前区域提供的货币
        /// </summary>
        /// <param name="itemId"></param>
        /// <returns></returns>
        public string getLocalizedCurrency(string itemId)
        {
            return SingletonUnity<FENNERA_Steam>.Instance.GetCurrency(itemId);
        }

        public void restoreIAP()
        {
            FENNERA.FENNERA.IAP.CheckVerifingOrders();
        }
        
        public string GetTransactionId(string receipt)
        {
	        // Returns an empty string for every receipt, whereas the other adapters fall back to
	        // the receipt itself.
	        return string.Empty;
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
    }
}
