/*
 * Implements IAPBase for TapTap: a purchase must first pass the spending check in Ex_CheatCheck
 * and then goes through FENNERA. Display strings and order recovery use the FENNERA_TapTap
 * singleton, and numeric prices come from the Vals_IAPCfg tables.
 */
using FENNERA;
using System.Collections.Generic;
using CommonCode;
using JsonFx.Json;
using JalmeDex;
using Ex = JalmeDex.Ex;

namespace BRIVERA
{
    public class IAP_TapTap :IAPBase
    {
	    public void BuyProductID(string productId)
	    {
		    // The spending check sees the configured price, 0 for an unknown id; a refusal returns
		    // without calling FENNERA or any callback.
		    float money=getPriceOfCurrent(productId);
		    if (!Ex_CheatCheck.Inst.checkCanPay(money))
		    {
			    return;
		    }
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
            return SingletonUnity<FENNERA_TapTap>.Instance.GetProduct(itemId);
        }

	    public string getLocalizedCurrency(string itemId)
	    {
		    // Fixed to CNY for every item, in line with the 元 format of getPriceOfRMB.
		    return "CNY";
	    }

	    public string GetTransactionId(string receipt)
	    {
		    try
		    {
			    var dict = JsonReader.Deserialize<System.Collections.Generic.Dictionary<string, string>>(receipt);
			    // Returns TransactionID, or the raw receipt when the key is missing or parsing
			    // throws.
			    return dict.ContainsKey("TransactionID") ? dict["TransactionID"] : receipt;
		    }
		    catch
		    {
			    return receipt;
		    }
	    }

	    public void restoreIAP()
	    {
            SingletonUnity<FENNERA_TapTap>.Instance.CheckVerifingOrders();
        }
        
        public float getPriceOfCurrent(string productId)
        {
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
		    return string.Format("{0}元", this.getPriceOfCurrent(productId));
	    }

        public void initIAP()
	    {
            
	    }

    }
}
