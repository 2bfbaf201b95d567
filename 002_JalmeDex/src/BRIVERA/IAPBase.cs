/*
 * Declares the purchase contract: setup, buying by product id, per-item price and currency
 * queries, restore and receipt parsing.
 */
namespace BRIVERA
{
    public interface IAPBase
    {
        void initIAP();

        void BuyProductID(string id);

        float getPriceOfUSD(string itemId);

        string getPriceStr(string itemId);

        float getPriceLocalized(string itemId);

        string getLocalizedCurrency(string itemId);


        void restoreIAP();

        string GetTransactionId(string receipt);
    }
}
