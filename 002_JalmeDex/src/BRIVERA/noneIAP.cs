/*
 * IAPBase that sells nothing: buying, init and restore only log, every price is -0.01, and the
 * price string is the literal "null".
 */
using CommonCode;

namespace BRIVERA
{
    public class noneIAP:IAPBase
    {
        public virtual void BuyProductID(string id)
        {
            Ex.log("noneIAP：BuyProduct");
        }

        public float getPriceOfUSD(string itemId)
        {
            // Returns -0.01 for every id, whereas the table-backed adapters return 0 for unknown
            // ids.
            return -0.01f;
        }

        public float getPriceLocalized(string itemId)
        {
            return -0.01f;
        }

        public string getLocalizedCurrency(string itemId)
        {
            return "USD";
        }

        public string getPriceStr(string itemId)
        {
            return "null";
        }

        public string GetTransactionId(string receipt)
        {
            return "";
        }

        public void initIAP()
        {
            Ex.log("noneIAP：initIAP");
        }

        public void restoreIAP()
        {
            Ex.log("noneIAP：restoreIAP");
        }
    }
}
