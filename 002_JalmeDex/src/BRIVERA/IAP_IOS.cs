/*
 * Implements IAPBase for iOS: purchases go through FENNERA, display strings, currency codes and
 * order recovery use the FENNERA_IOS singleton, and numeric prices come from the Vals_IAPCfg
 * tables.
 */
using FENNERA;
using System.Collections.Generic;
using CommonCode;
using JsonFx.Json;
using JalmeDex;
using Ex = JalmeDex.Ex;

namespace BRIVERA
{
    public class IAP_IOS :IAPBase
    {
	    public void BuyProductID(string productId)
	    {
		    FENNERA.FENNERA.IAP.BuyProduct(productId);
        }
	    
	    /// <summary>
	    /// Reads the configured USD table, as the other adapters do; 0 when unknown.
	    /// </summary>
	    public float getPriceOfUSD(string itemId)
	    {
		    return Vals_IAPCfg.Inst.getPriceOfUSD(itemId);
	    }
	
	    public float getPriceLocalized(string itemId)
	    {
		    // Returns the configured table price, not a store price.
		    return getPriceOfCurrent(itemId);
	    }

	    public string getPriceStr(string itemId)
	    {
            return SingletonUnity<FENNERA_IOS>.Instance.GetProduct(itemId);
        }
	    

	    /// <summary>
	    /// 获取当前区域提供的货币
	    /// </summary>
	    /// <param name="itemId"></param>
	    /// <returns></returns>
	    public string getLocalizedCurrency(string itemId)
	    {
            return SingletonUnity<FENNERA_IOS>.Instance.GetCurrency(itemId);
        }

	    public string GetTransactionId(string receipt)
	    {
		    // Returns the receipt's TransactionID field, or the receipt itself when the field is
		    // missing or parsing throws.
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
		    // Re-checks orders still awaiting verification through the singleton.
		    SingletonUnity<FENNERA_IOS>.Instance.CheckVerifingOrders();
	    }
	    
	    public float getPriceOfCurrent(string productId)
	    {
		    // An unknown id gives 0.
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
		    // Configured price with a 元 suffix, e.g. 6 gives 6元.
		    return string.Format("{0}元", this.getPriceOfCurrent(productId));
	    }

        public void initIAP()
	    {
	            
	    }

    }
}
