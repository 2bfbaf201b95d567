/*
 * Drives in-app purchases. Static entry points obtain a Handle through GetItemAsync or GetItem and
 * pass it a parameter object carrying the account token and callbacks. The handle reports back by
 * invoking those callbacks, which are private instance methods here. Each callback logs under TAG
 * and relays the event to listeners through ExecuteConcurrencyAll. Purchase and verification calls
 * wait for AccountExecutor.AccountInfoPromise before touching the handle. Products from a
 * successful update are cached by productId to serve the lookup and price helpers.
 */
using UnityEngine.Scripting;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace FENNERA.Executor
{

    public class IAPExecutor : SingletonExecutor<IAPExecutor, IAPExecutor.Handle>
    {
        private static readonly string TAG = "IAPExecutor";

        /// <summary>
        /// A handle returns no results directly: its three [Preserve] methods receive parameter
        /// objects whose callbacks lead back into this executor.
        /// </summary>
        public interface Handle : Priority
        {
            [Preserve]
            void UpdateProducts(IAPUpdateParam param);
            [Preserve]
            void BuyProduct(IAPPayParam param);
            [Preserve]
            void CheckVerifingOrders(IAPVerifyParam param);
            bool IsSupportRestoreProducts();
            SGPromise<IAPProduct[]> RestoreNonConsumeProducts();
        }

        /// <summary>
        /// Kept apart from the handles: handles do the store work, while listeners only hear
        /// outcomes relayed by the On* methods below.
        /// </summary>
        private ListenerExecutor<IAPListener> ListenerExecutor = new ListenerExecutor<IAPListener>();

        [Preserve]
        protected override void Init()
        {
        }

        /// <summary>
        /// Read without a lock by GetProductById, GetPriceStr and GetPriceStrOrig. It starts empty,
        /// so those return null or an empty string until the first successful product update.
        /// </summary>
        private Dictionary<string, IAPProduct> _productIdCache = new Dictionary<string, IAPProduct>();
        private void SetEffectiveProducts(IAPProduct[] effectives)
        {
            // A fresh dictionary is filled and then swapped in with a single assignment, so a
            // reader holding the old reference still sees a complete map. Duplicate productIds
            // keep the last entry, and a null array throws in the foreach.
            Dictionary<string, IAPProduct> productIdCache = new Dictionary<string, IAPProduct>();
            foreach (IAPProduct effectiveProduct in effectives)
            {
                IAPProduct currentProduct = effectiveProduct.MutableCopy();
                productIdCache[effectiveProduct.productId] = currentProduct;
            }
            _productIdCache = productIdCache;
        }

        private void OnUpdateProductsSuccess(IAPProduct[] effectiveProducts, string[] invalidProductIds)
        {
            SGLog.Info(TAG, "OnUpdateProductsSuccess");
            // The cache is replaced before listeners run, so a listener may call GetProductById or
            // GetPriceStr from inside its callback and get the new products.
            SetEffectiveProducts(effectiveProducts);
            this.ListenerExecutor.ExecuteConcurrencyAll(listener =>
            {
                listener.OnUpdateProductsSuccess(effectiveProducts, invalidProductIds);
            });
        }

        private void OnUpdateProductsFail(SGError err)
        {
            SGLog.Info(TAG, "OnUpdateProductsFail:" + err?.ToString());
            this.ListenerExecutor.ExecuteConcurrencyAll(listener =>
            {
                listener.OnUpdateProductsFail(err);
            });
        }

        private void OnCreateOrderSuccess(IAPOrderEntity resEntity)
        {
            SGLog.Info(TAG, "OnCreateOrderSuccess:" + resEntity?.ToString());
            this.ListenerExecutor.ExecuteConcurrencyAll(listener =>
            {
                // MutableCopy is called inside the per-listener lambda, so it runs once per
                // listener rather than once per event.
                listener.OnCreateOrderSuccess(resEntity.MutableCopy());
            });
        }

        private void OnCreateOrderFail(IAPOrderFailEntity failEntity)
        {
            SGLog.Info(TAG, "OnCreateOrderFail:" + failEntity?.ToString());
            this.ListenerExecutor.ExecuteConcurrencyAll(listener =>
            {
                listener.OnCreateOrderFail(failEntity.MutableCopy());
            });
        }

        private void OnOrderPaySuccess(IAPOrderValidateEntity resEntity)
        {
            SGLog.Info(TAG, "OnOrderPaySuccess:" + resEntity?.ToString());
            this.ListenerExecutor.ExecuteConcurrencyAll(listener =>
            {
                listener.OnOrderPaySuccess(resEntity.MutableCopy());
            });
        }

        private void OnOrderPayFail(IAPOrderEntity orderEntity, SGError err)
        {
            // err is dereferenced directly, so the handle must pass a non-null SGError here; the
            // other loggers use ?. on their argument.
            string errMsg = err.errMsg;
            SGLog.Info(TAG, "OnOrderPayFail:" + errMsg);
            this.ListenerExecutor.ExecuteConcurrencyAll(listener =>
            {
                listener.OnOrderPayFail(orderEntity.MutableCopy(), err);
            });
        }

        internal void OnOrderValidateSuccess(IAPOrderValidateEntity resEntity)
        {
            SGLog.Info(TAG, "OnOrderValidateSuccess:" + resEntity?.ToString());
            this.ListenerExecutor.ExecuteConcurrencyAll(listener =>
            {
                listener.OnOrderValidateSuccess(resEntity.MutableCopy());
            });
        }

        private void OnOrderValidateFail(IAPOrderValidateEntity validateEntity, SGError err)
        {
            string errMsg = err.errMsg;
            SGLog.Info(TAG, "OnOrderValidateFail:" + errMsg);
            this.ListenerExecutor.ExecuteConcurrencyAll(listener =>
            {
                listener.OnOrderValidateFail(validateEntity.MutableCopy(), err);
            });
        }

        #region 对外函数接口
        public static void RegisterHandle(Handle handle)
        {
            Instance.Register(handle);
        }

        public static void RemoveHandle(Handle handle)
        {
            Instance.UnRegister(handle);
        }

        public static void RegisterListener(IAPListener listener)
        {
            Instance.ListenerExecutor.Register(listener);
        }

        public static void RemoveListener(IAPListener listener)
        {
            Instance.ListenerExecutor.UnRegister(listener);
        }

        public static void UpdateProducts()
        {
            // If no handle can be obtained, the exception's Error goes through
            // OnUpdateProductsFail, so listeners see one failure path whether the lookup or the
            // handle failed.
            Instance.GetItemAsync(new GetItemParam(ExecuteType.ChainFlashback))
                .WhenComplete((item, ex) =>
                {
                    if (ex == null)
                    {
                        item.UpdateProducts(new IAPUpdateParam()
                        {
                            onUpdateProductsSuccess = Instance.OnUpdateProductsSuccess,
                            onUpdateProductsFail = Instance.OnUpdateProductsFail,
                        });
                    }
                    else
                    {
                        Instance.OnUpdateProductsFail(ex.Error);
                    }
                });
        }

        public static void BuyProduct(string productId, string extras, IApCustom custom = null)
        {
            // extras may be null, empty or up to 128 characters long. A 129-character string
            // rejects the first promise, which skips the handle lookup and the account wait and
            // lands in Catch.
            bool verifyExtras = string.IsNullOrEmpty(extras) || extras.Length <= 128;
            (verifyExtras ? SGPromise<bool>.Resolve(true) : SGPromise<bool>.Reject(new SGException("extras length > 128")))
            .Then(res => Instance.GetItemAsync(new GetItemParam(ExecuteType.ChainFlashback))).Then((item) =>
            {
                // Returning this promise keeps the chain pending until account info resolves, so a
                // failed account lookup also ends in Catch.
                return AccountExecutor.AccountInfoPromise.Then(account =>
                {
                    item.BuyProduct(new IAPPayParam()
                    {
                        token = account.token,
                        productId = productId,
                        extras = extras ?? "",
                        custom = custom,
                        onCreateOrderSuccess = Instance.OnCreateOrderSuccess,
                        onCreateOrderFail = Instance.OnCreateOrderFail,
                        onOrderPaySuccess = Instance.OnOrderPaySuccess,
                        onOrderPayFail = Instance.OnOrderPayFail,
                        onOrderValidateSuccess = Instance.OnOrderValidateSuccess,
                        onOrderValidateFail = Instance.OnOrderValidateFail,
                    });
                    return true;
                });
            }).Catch(err =>
            {
                // Failures from the extras check, the handle lookup or the account wait become a
                // create-order failure that keeps the productId and extras (null becomes "").
                // Listeners receive it through OnCreateOrderFail.
                IAPOrderFailEntity failEntity = new IAPOrderFailEntity();
                failEntity.productId = productId;
                failEntity.extras = extras ?? "";
                failEntity.code = err.code;
                failEntity.errMsg = err.errMsg;
                Instance.OnCreateOrderFail(failEntity);
            });
        }

        public static void VerifyOrder(IAPOrderValidateEntity resEntity)
        {
            Instance.GetItemAsync(new GetItemParam(ExecuteType.ChainFlashback)).Then((item) =>
            {
                // The null check runs after the handle lookup. A lookup failure and a null entity
                // therefore end in the same Catch, which reports through OnOrderValidateFail with
                // the original resEntity.
                if (resEntity == null) return SGPromise<bool>.Reject(new SGException("resEntity == null"));
                return AccountExecutor.AccountInfoPromise.Then(account =>
                {
                    // Only the given entity is sent, as a one-element array. The pay and validate
                    // callbacks are wired as in BuyProduct, without the create-order ones.
                    item.CheckVerifingOrders(new IAPVerifyParam()
                    {
                        token = account.token,
                        entities = new[] { resEntity },
                        onOrderPaySuccess = Instance.OnOrderPaySuccess,
                        onOrderPayFail = Instance.OnOrderPayFail,
                        onOrderValidateSuccess = Instance.OnOrderValidateSuccess,
                        onOrderValidateFail = Instance.OnOrderValidateFail,
                    });
                    return true;
                });
            }).Catch(err =>
            {
                Instance.OnOrderValidateFail(resEntity, err.Error);
            });
        }

        /// <summary>
        /// 检查待验证中的订单，如果没有待支付的订单，需要先初始化并打开订单检查开关
        /// </summary>
        public static void CheckVerifingOrders()
        {
            // Both steps use WhenSuccess, so a failed handle lookup or account fetch reports
            // nothing to listeners. entities is left unset, leaving the choice of pending orders
            // to the handle.
            Instance.GetItemAsync(new GetItemParam(ExecuteType.ChainFlashback)).WhenSuccess(item =>
            {
                AccountExecutor.AccountInfoPromise.WhenSuccess(account =>
                {
                    item.CheckVerifingOrders(new IAPVerifyParam()
                    {
                        token = account.token,
                        onOrderPaySuccess = Instance.OnOrderPaySuccess,
                        onOrderPayFail = Instance.OnOrderPayFail,
                        onOrderValidateSuccess = Instance.OnOrderValidateSuccess,
                        onOrderValidateFail = Instance.OnOrderValidateFail,
                    });
                });
            });
        }

        public static IAPProduct GetProductById(string productId)
        {
            var productIdCache = Instance._productIdCache;
            // An unknown id returns null, and a null productId makes Dictionary.ContainsKey throw.
            // Callers get the MutableCopy result, not the cached entry.
            return productIdCache.ContainsKey(productId) ? productIdCache[productId].MutableCopy() : null;
        }

        public static string GetPriceStr(string productId)
        {
            var productIdCache = Instance._productIdCache;
            // An unknown id gives an empty string, which GetPriceStrOrig treats as having no
            // price.
            return productIdCache.ContainsKey(productId) ? productIdCache[productId].formatPrice : string.Empty;
        }

        public static string GetPriceStrOrig(string productId, float cutOff)
        {
            // cutOff is the discount fraction already applied to the cached price. A value of 1 or
            // more would leave a zero or negative ratio, so it returns an empty string.
            if (cutOff >= 1) return string.Empty;

            string price = GetPriceStr(productId);
            if (string.IsNullOrEmpty(price)) return string.Empty;
            // The first digit splits the string: anything before it, such as "$", becomes the
            // prefix and the rest is parsed. With no digit the failed match has Index 0, so the
            // whole string is parsed, and a failed parse returns an empty string.
            Regex regex = new Regex("\\d");
            Match m = regex.Match(price);
            int index = m.Index;
            string prefix = price.Substring(0, index);
            float orign;
            bool success = Single.TryParse(price.Substring(index, price.Length - index), out orign);
            if (!success) return string.Empty;
            float ratio = 1 - cutOff;
            // This undoes the discount. For "$4.99" with cutOff 0.5, ratio is 0.5, newPrice is
            // about 9.98 and tempPrice is 9.
            float newPrice = orign / ratio;
            float tempPrice = (int)newPrice;
            string priceStr = "";
            // From 1000 up, any fraction rounds up and the result rises to the next multiple of 10
            // with no decimals: 1234.5 becomes 1235 and then 1240.
            if (tempPrice >= 1000)
            {
                if (tempPrice < newPrice) tempPrice++;
                if (tempPrice % 10 != 0) tempPrice += (10 - (tempPrice % 10));
                priceStr = tempPrice.ToString();
            }
            else if (tempPrice >= 100)
            {
                // From 100 to 999, a fraction above 0.2 adds one unless the whole part already
                // ends in 0: 123.5 gives "124.00", while 120.5 stays "120.00".
                if ((newPrice - tempPrice) > 0.2f && (tempPrice % 10) != 0) tempPrice++;
                priceStr = tempPrice.ToString("0.00");
            }
            else
            {
                // Below 100, the price ends in .99 unless that overshoots newPrice by more than
                // 5%. For 9.98 the overshoot is about 0.1%, giving "$9.99". For 1.5 it is about
                // 33%, giving "1.50".
                if (((tempPrice + 0.99f - newPrice) / newPrice) > 0.05f)
                {
                    priceStr = newPrice.ToString("0.00");
                }
                else
                {
                    priceStr = (tempPrice + 0.99f).ToString("0.00");
                }
            }
            return prefix + priceStr;
        }

        /// <summary>
        /// 是否支持恢复内购，未支持支持的平台返回false
        /// </summary>
        /// <returns></returns>
        public static bool IsSupportRestoreProducts()
        {
            Handle item = Instance.GetItem(new GetItemParam(ExecuteType.ChainFlashback));
            // With no handle this returns false instead of throwing.
            if (item == null) return false;
            return item.IsSupportRestoreProducts();
        }

        /// <summary>
        /// 查询非消耗品的已买商品列表
        /// </summary>
        public static SGPromise<IAPProduct[]> RestoreNonConsumeProducts()
        {
            // Unlike the purchase calls, nothing here goes through the listeners: the caller gets
            // the handle's promise through the returned chain.
            return Instance.GetItemAsync(new GetItemParam(ExecuteType.ChainFlashback)).Then((item) => item.RestoreNonConsumeProducts());
        }
        #endregion
    }
}
