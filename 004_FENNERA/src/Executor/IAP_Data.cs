/*
 * Parameter objects that IAPExecutor fills and hands to its Handle. Each carries the account
 * token, the request data and callbacks that lead back to IAPExecutor's notifiers. [Preserve]
 * keeps the marked members from being removed by Unity's managed code stripping.
 */
using UnityEngine.Scripting;

namespace FENNERA.Executor
{
    public class IAPPayParam
    {
        [Preserve]
        public string channel;
        [Preserve]
        public string productId;
        [Preserve]
        public string token;
        /// <summary>
        /// When built by BuyProduct, this is never null and holds at most 128 characters.
        /// </summary>
        [Preserve]
        public string extras;
        [Preserve]
        public IApCustom custom;
        [Preserve]
        public System.Action<IAPOrderEntity> onCreateOrderSuccess;
        [Preserve]
        public System.Action<IAPOrderFailEntity> onCreateOrderFail;
        [Preserve]
        public System.Action<IAPOrderValidateEntity> onOrderPaySuccess;
        [Preserve]
        public System.Action<IAPOrderEntity, SGError> onOrderPayFail;
        [Preserve]
        public System.Action<IAPOrderValidateEntity> onOrderValidateSuccess;
        [Preserve]
        public System.Action<IAPOrderValidateEntity, SGError> onOrderValidateFail;
    }

    public class IAPVerifyParam
    {
        [Preserve]
        public string token;
        /// <summary>
        /// VerifyOrder sets a one-element array here, while CheckVerifingOrders leaves it null.
        /// </summary>
        [Preserve]
        public IAPOrderValidateEntity[] entities;
        [Preserve]
        public System.Action<IAPOrderValidateEntity> onOrderPaySuccess;
        [Preserve]
        public System.Action<IAPOrderEntity, SGError> onOrderPayFail;
        [Preserve]
        public System.Action<IAPOrderValidateEntity> onOrderValidateSuccess;
        [Preserve]
        public System.Action<IAPOrderValidateEntity, SGError> onOrderValidateFail;
    }

    public class IAPUpdateParam
    {
        public string channel;
        public System.Action<IAPProduct[], string[]> onUpdateProductsSuccess;
        public System.Action<SGError> onUpdateProductsFail;
    }
}
