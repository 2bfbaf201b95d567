/*
 * Implements IAPBase for Lorrofen: purchases go through FENNERA, display strings and order
 * recovery use the FENNERA_Lorrofen singleton, and numeric prices come from the Vals_IAPCfg
 * tables.
 */
using CommonCode;
using FENNERA;
using JalmeDex;
using Ex = JalmeDex.Ex;

namespace BRIVERA
{
    /// <summary>
    /// Lorrofen adapter; the receipt itself is used as the transaction id.
    /// </summary>
    public class IAP_Lorrofen : IAPBase
    {
        public void BuyProductID(string id)
        {
            FENNERA.FENNERA.IAP.BuyProduct(id);
        }

        public float getPriceOfUSD(string itemId)
        {
            return Vals_IAPCfg.Inst.getPriceOfUSD(itemId);
        }

        public float getPriceLocalized(string itemId)
        {
            // Looks up the configured id/price pairs directly; an unknown id gives 0.
            KeyValF maybeProduct=Ex.find(Vals_IAPCfg.Inst.kPurchaserIdListWithPrice, (e) => { return e._key == itemId; });
            if (maybeProduct!=null)
            {
                return maybeProduct._val;
            }
            else
            {
                return 0;
            }
        }

        public string getLocalizedCurrency(string itemId)
        {
            // Fixed to USD for every item.
            return "USD";
        }

        public string getPriceStr(string itemId)
        {
            return SingletonUnity<FENNERA_Lorrofen>.Instance.GetProduct(itemId);
        }
        
        public string GetTransactionId(string receipt)
        {
            return receipt;
        }

        /// <summary>
        /// Nothing is set up for this adapter.
        /// </summary>
        public void initIAP()
        {
        }

        public void restoreIAP()
        {
            SingletonUnity<FENNERA_Lorrofen>.Instance.CheckVerifingOrders();
        }
    }
}
