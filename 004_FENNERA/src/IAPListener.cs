namespace FENNERA
{
    /// <summary>
    /// Each stage of a purchase has a success and a fail callback, and an implementer must handle
    /// every one of them.
    /// </summary>
    public interface IAPListener
    {

        /// <summary>
        /// Updates the products success.
        /// </summary>
        /// <param name="effectiveProducts">Effective products.</param>
        /// <param name="invalidProductIds">Invalid product ids.</param>
        void OnUpdateProductsSuccess(IAPProduct[] effectiveProducts, string[] invalidProductIds);

        /// <summary>
        /// Updates the products fail.
        /// </summary>
        /// <param name="err">Err.</param>
        void OnUpdateProductsFail(SGError err);

        /// <summary>
        /// Create the order success.
        /// </summary>
        /// <param name="orderEntity">Order entity.</param>
        void OnCreateOrderSuccess(IAPOrderEntity orderEntity);

        /// <summary>
        /// Creates the order fail.
        /// </summary>
        /// <param name="failEntity">Fail entity.</param>
        void OnCreateOrderFail(IAPOrderFailEntity failEntity);

        /// <summary>
        /// Orders the pay success.
        /// </summary>
        /// <param name="validateEntity">Validate entity.</param>
        void OnOrderPaySuccess(IAPOrderValidateEntity validateEntity);

        /// <summary>
        /// Orders the pay fail.
        /// </summary>
        /// <param name="orderEntity">Order entity.</param>
        /// <param name="err">Err.</param>
        void OnOrderPayFail(IAPOrderEntity orderEntity, SGError err);

        /// <summary>
        /// Orders the validate success.
        /// </summary>
        /// <param name="validateEntity">Validate entity.</param>
        void OnOrderValidateSuccess(IAPOrderValidateEntity validateEntity);

        /// <summary>
        /// Orders the validate fail.
        /// </summary>
        /// <param name="validateEntity">Validate entity.</param>
        /// <param name="err">Err.</param>
        void OnOrderValidateFail(IAPOrderValidateEntity validateEntity, SGError err);
    }
}
