/*
 * Declares the plain data types used by the payment flow: pending order records, product details
 * that pair a config item with a store product, a receipt, order parameters and an internal
 * handle. IAPHandle copies the token and the four pay and validate callbacks from either a pay or
 * a verify parameter object, so both flows can be tracked with one handle type.
 */
using System;
using FENNERA.Executor;
using UnityEngine;
using UnityEngine.Scripting;

namespace FENNERA.Pay
{
    /// <summary>
    /// Each pending order carries its order id, channel, state, product ids, transaction id,
    /// free-form extra and additional text, and an expiry time.
    /// </summary>
    class PendingResOrder
    {
        // 以下类型需要调用者校验，继续处理，然后再删除这些订单
        public string order_id;
        public string channel;
        public int state;
        public string product_id;
        public string platform_product;
        public string transaction_id;
        public string extra;
        public string additional;
        public long expired_at; // ms-timestamp
    }

    class PendingRes
    {
        public PendingResOrder[] orders;
    }

    /// <summary>
    /// 物品详情
    /// </summary>
    public class ProductDetail
    {
        /// <summary>
        /// 配置
        /// </summary>
        public ConfigItem configItem;

        /// <summary>
        /// 商店获得的物品信息
        /// </summary>
        public IAPProduct product;

        /// <summary>
        /// 额外参数
        /// </summary>
        public string additional;

        /// <summary>
        /// 物品签名
        /// </summary>
        public string sign;
    }

    /// <summary>
    /// 订单信息   iOS：苹果返回的订单凭证
    /// </summary>
    public class Receipt
    {
        /// <summary>
        /// iOS平台：苹果返回lap凭证  | Android平台：google 购买商品的凭证
        /// </summary>
        public string token;
        /// <summary>
        /// iOS平台：为空  | Android平台：  google订单id
        /// </summary>
        public string channelOrderId;
    }

    /// <summary>
    /// 下单参数
    /// </summary>
    public class PayParam
    {
        /// <summary>
        /// 苹果token时，需要传入为订单凭证
        /// </summary>
        public string token;
        public IApCustom custom;
    }

    internal class IAPHandle
    {

        /// <summary>
        /// Unity's Preserve attribute keeps these members from being removed by managed code
        /// stripping, which matters when they are reached only through reflection or serialization.
        /// </summary>
        [Preserve]
        public string token;
        [Preserve]
        public Action<IAPOrderValidateEntity> onOrderPaySuccess;
        [Preserve]
        public Action<IAPOrderEntity, SGError> onOrderPayFail;
        [Preserve]
        public Action<IAPOrderValidateEntity> onOrderValidateSuccess;
        [Preserve]
        public Action<IAPOrderValidateEntity, SGError> onOrderValidateFail;

        /// <summary>
        /// The five fields take the values held at construction time, so assigning new callbacks on
        /// the param object afterwards does not reach this handle.
        /// </summary>
        internal IAPHandle(IAPPayParam param)
        {
            this.token = param.token;
            this.onOrderPaySuccess = param.onOrderPaySuccess;
            this.onOrderPayFail = param.onOrderPayFail;
            this.onOrderValidateSuccess = param.onOrderValidateSuccess;
            this.onOrderValidateFail = param.onOrderValidateFail;
        }

        /// <summary>
        /// This mirrors the pay constructor for the verify path, so any field added to one
        /// constructor needs adding to the other to keep handles from both paths alike.
        /// </summary>
        internal IAPHandle(IAPVerifyParam param)
        {
            this.token = param.token;
            this.onOrderPaySuccess = param.onOrderPaySuccess;
            this.onOrderPayFail = param.onOrderPayFail;
            this.onOrderValidateSuccess = param.onOrderValidateSuccess;
            this.onOrderValidateFail = param.onOrderValidateFail;
        }

    }
}
