/*
 * In-app purchase records: an order, a validation record built from an order with a token and a
 * channel order ID added, a failure record, and product config entries. ToString on the order,
 * validation, failure and product types renders the object through LitJson's
 * JsonMapper.ToFormatJson. The MutableCopy methods copy field by field. custom is a reference
 * type, so each copy shares the same IApCustom instance with its source.
 */
using System; 
using FENNERA.LitJson;
using UnityEngine.Scripting; 

namespace FENNERA {
    public class IApCustom
    {
        /// <summary>
        ///  推荐传入简化商品名称
        /// </summary>
        [Preserve]
        public string productName;
    }

    public class IAPOrderEntity {
        public override string ToString () {
            return JsonMapper.ToFormatJson(this, true);
        }

        [Preserve]
        public string channel;
        public string payChannel;

        [Preserve]
        public string productId;

        [Preserve]
        public string platform_productId;

        [Preserve]
        public double price;

        [Preserve]
        public string currencyCode;

        [Preserve]
        public string extras;

        [Preserve]
        public string orderId;

        [Preserve]
        public long expire_at;

        //自定义字段
        //自定义字段 推荐传如：productName 简化的产品名称
        public IApCustom custom;
        /// <summary>
        /// Editing plain fields on the copy leaves the source untouched, but a change to
        /// custom.productName made through either object is seen by both.
        /// </summary>
        internal IAPOrderEntity MutableCopy () {
            return new IAPOrderEntity {
                channel = this.channel,
                payChannel = this.payChannel,
                productId = this.productId,
                platform_productId = this.platform_productId,
                price = this.price,
                currencyCode = this.currencyCode,
                extras = this.extras,
                orderId = this.orderId,
                expire_at = this.expire_at,
                custom = this.custom,
            };
        }
    }

    /// <summary>
    /// Validation record: inherits every order field and adds the token and the channel order ID.
    /// </summary>
    public class IAPOrderValidateEntity : IAPOrderEntity {
        [Preserve]
        public string token;

        [Preserve]
        public string channelOrderId;

        public override string ToString()
        {
            return JsonMapper.ToFormatJson(this, true);
        }

        /// <summary>
        /// Parameterless form, used by object initializers such as MutableCopy below.
        /// </summary>
        public IAPOrderValidateEntity () { }
        /// <summary>
        /// Lifts an order into a validation record by copying its ten fields. token and
        /// channelOrderId are left null for the caller to fill. A null entity throws
        /// NullReferenceException on the first read.
        /// </summary>
        public IAPOrderValidateEntity (IAPOrderEntity entity) {
            this.channel = entity.channel;
            this.payChannel = entity.payChannel;
            this.productId = entity.productId;
            this.platform_productId = entity.platform_productId;
            this.price = entity.price;
            this.currencyCode = entity.currencyCode;
            this.extras = entity.extras;
            this.orderId = entity.orderId;
            this.expire_at = entity.expire_at;
            this.custom = entity.custom;
        }

        /// <summary>
        /// Unlike the base MutableCopy, this also carries token and channelOrderId, twelve fields
        /// in all.
        /// </summary>
        internal IAPOrderValidateEntity MutableCopy () {
            return new IAPOrderValidateEntity {
                channel = this.channel,
                payChannel = this.payChannel,
                productId = this.productId,
                platform_productId = this.platform_productId,
                price = this.price,
                currencyCode = this.currencyCode,
                extras = this.extras,
                orderId = this.orderId,
                expire_at = this.expire_at,
                token = this.token,
                channelOrderId = this.channelOrderId,
                custom = this.custom
            };
        }
    }

    /// <summary>
    /// Failure record with channel, product, extras, and an error code kept as a string.
    /// </summary>
    public class IAPOrderFailEntity {
        [Preserve]
        public string channel;
        [Preserve]
        public string productId;

        [Preserve]
        public string extras;
        [Preserve]
        public string code;
        [Preserve]
        public string errMsg;

        internal IAPOrderFailEntity MutableCopy () {
            return new IAPOrderFailEntity {
                channel = this.channel,
                productId = this.productId,
                extras = this.extras,
                code = this.code,
                errMsg = this.errMsg
            };
        }

        public override string ToString()
        {
            return JsonMapper.ToFormatJson(this, true); 
        }
    }

    /// <summary>
    /// Holds a product's ID, price, title and description. [Serializable] lets Unity serialize it
    /// as a nested field.
    /// </summary>
    [Serializable]
    public class IAPConfigItem {
        public string productId;
        public double price;
        public string title;

        public string desc;
    }

    /// <summary>
    /// Adds the currency code and a formatted price string to the config fields.
    /// </summary>
    [Serializable]
    public class IAPProduct : IAPConfigItem { 
        public string currencyCode;
        public string formatPrice;

        /// <summary>
        /// Copies all six fields. They are strings or a double, so the copy shares nothing mutable
        /// with its source.
        /// </summary>
        internal IAPProduct MutableCopy () {
            return new IAPProduct {
                productId = this.productId,
                price = this.price,

                title = this.title,
                desc = this.desc,

                currencyCode = this.currencyCode,
                formatPrice = this.formatPrice
            };
        }

        public override string ToString()
        {
            return JsonMapper.ToFormatJson(this, true);
        }
    }
}
