/*
 * Drives an in-app purchase through three chained stages: creating an order on the server, paying
 * through a registered channel handle, and validating the payment with the server. Each outcome is
 * reported through the callbacks on the caller's parameter object. Orders that are paid but not
 * yet validated are kept in an encrypted, file-backed dictionary. CheckVerifingOrders can later
 * retry them, together with the pending orders the server returns. Channel handles are registered
 * by the host and found by channel name, or by chain order while the channel is still unknown.
 */
using System;
using System.Collections.Generic;
using FENNERA.Executor;
using FENNERA.LitJson;
using static FENNERA.Executor.BaseExecutor<FENNERA.Executor.ExecuteParam>;
using static FENNERA.Executor.SingletonExecutor<FENNERA.Pay.PayExecutor, FENNERA.Pay.PayExecutor.Handle>;

namespace FENNERA.Pay
{

    /// <summary>
    /// Singleton executor whose registered items are payment channel handles; the static entry
    /// points below all go through its Instance.
    /// </summary>
    public class PayExecutor : SingletonExecutor<PayExecutor, PayExecutor.Handle>
    {
        private static readonly string TAG = "PayExecutor";

        /// <summary>
        /// Contract for a payment channel. PreparePay resolves product details before an order
        /// exists, and StartPay pays a freshly created order. VerifyPayResult is called instead of
        /// StartPay when an order is resumed without product details.
        /// </summary>
        public interface Handle : Priority
        {
            SGPromise<ProductDetail> PreparePay(PayParam param, ConfigItem item, IAPProduct product);

            SGPromise<Receipt> StartPay(PayParam param, ProductDetail detail, IAPOrderEntity entity);

            SGPromise<Receipt> VerifyPayResult(PayParam param, IAPOrderEntity entity);
        }

        /// <summary>
        /// Paid but unvalidated orders keyed by orderId; the whole dictionary is rewritten to the
        /// "iap_wating_validate_entitys" file after every add or remove, so entries outlive the
        /// process.
        /// </summary>
        private Dictionary<string, IAPOrderValidateEntity> watingValidateEntitys;

        protected override void Init()
        {
            // Restores the waiting list saved by AddWatingValidateEntitys, decrypting it before
            // parsing it back into the dictionary.
            var content = FileStorageExecutor.ReadFile("iap_wating_validate_entitys");
            content = SecurityUtil.DecryptString(content, "[]");
            watingValidateEntitys = SGTools.SafeJsonParse(content,
                new Dictionary<string, IAPOrderValidateEntity>());
        }


        private void AddWatingValidateEntitys(IAPOrderValidateEntity entity)
        {
            // Adding an orderId that is already present replaces the earlier entry rather than
            // adding a second one.
            watingValidateEntitys[entity.orderId] = SGTools.MutableCopy(entity);
            var content = SGTools.ToJson(watingValidateEntitys);
            content = SecurityUtil.EncryptString(content);
            FileStorageExecutor.WriteFile("iap_wating_validate_entitys", content);
        }

        private void RemoveWatingValidateEntitys(IAPOrderValidateEntity entity)
        {
            // Removing an order that is not in the list returns early, so the file is not
            // rewritten.
            if (!watingValidateEntitys.ContainsKey(entity.orderId))
            {
                return;
            }

            watingValidateEntitys.Remove(entity.orderId);
            var content = SGTools.ToJson(watingValidateEntitys);
            content = SecurityUtil.EncryptString(content);
            FileStorageExecutor.WriteFile("iap_wating_validate_entitys", content);
        }

        private SGPromise<bool> CreateOrderProcess(IAPPayParam param)
        {
            // The chain looks up the product's config, picks a handle in chain order and asks it
            // to prepare the payment. It then creates the server order, reports that result, and
            // continues into payment with the same handle and detail.
            return SGPromise<bool>.GetChainPromise("IAP_createOrderProcess", () =>
                PurchaseExecutor.GetProductPayConfig(param.productId).Then((res) =>
                {
                    // The channel from the config item is written back into param, because
                    // CreateOrderNetwork and the failure entity below read it from there.
                    param.channel = res.x.channel;
                    return GetItemAsync(new GetItemParam(ExecuteType.ChainFlashback)).Then((handle) =>
                    {
                        var payParam = new PayParam()
                        {
                            token = param.token,
                            custom = param.custom,
                        };
                        return handle.PreparePay(payParam, res.x, res.y).Then((a) =>
                        {
                            // The handle travels with the detail so the pay stage reuses the
                            // handle that prepared the payment instead of looking one up again.
                            return new Tuple<Handle, ProductDetail>(handle, a);
                        });
                    });
                }).Then((tuple) =>
                {
                    return CreateOrderNetwork(param.channel, param, tuple.y).Then((res) =>
                    {
                        return new Triple<Handle, ProductDetail, IAPOrderEntity>(tuple.x, tuple.y, res);
                    });
                }).WhenComplete((res, err) =>
                {
                    // Any failure in config lookup, preparation or order creation is turned into a
                    // failure entity that carries the error's code and message.
                    if (err != null)
                    {
                        var entity = new IAPOrderFailEntity();
                        entity.channel = param.channel;
                        entity.productId = param.productId;
                        entity.extras = param.extras;
                        entity.code = err.code;
                        entity.errMsg = err.errMsg;
                        param.onCreateOrderFail(entity);
                        return;
                    }

                    param.onCreateOrderSuccess(SGTools.MutableCopy(res.z));
                }).Then((res) =>
                {
                    
                    // Wrapping param in an IAPHandle lets the pay and validate stages report
                    // through the same callbacks the caller supplied.
                    return OrderPayProcess(new IAPHandle(param),res.x, res.y, res.z);
                }));
        }

        /// <summary>
        /// Pays an existing order. When item is null, the handle is looked up by channel. When
        /// detail is null, as for orders resumed from the server, VerifyPayResult is used instead
        /// of StartPay.
        /// </summary>
        private SGPromise<bool> OrderPayProcess(IAPHandle param, Handle item, ProductDetail detail, IAPOrderEntity entity)
        {
            PayParam payParam = new PayParam()
            {
                token = param.token,
                custom = entity.custom,
            };

            return SGPromise<bool>.GetChainPromise("IAP_orderPayProcess", () =>
            {
                // payChannel wins when set; for example, payChannel null and channel "c" selects
                // the handle named "c".
                var channel = entity.payChannel ?? entity.channel;
                return (item != null ? SGPromise.Resolve(item) : GetItemAsync(new GetItemParam(channel)))
                    .Then((handle) =>
                    {
                        // The resolved handle is kept so ValidOrderProcess receives it and needs
                        // no second lookup.
                        item = handle;
                        if (detail == null)
                        {
                            return handle.VerifyPayResult(payParam, entity);
                        }

                        return handle.StartPay(payParam, detail, entity);
                    }).Then((res) => { return new IAPOrderValidateEntity(entity) { token = res.token, channelOrderId = res.channelOrderId }; }).WhenComplete((res, err) =>
                    {
                        {
                            if (err != null)
                            {
                                // On payment failure the server is told the order is in state 2;
                                // that request is not awaited before the caller is notified.
                                SetPayFailNetWork(param.token, entity.orderId);
                                param.onOrderPayFail(SGTools.MutableCopy(entity), err.Error);
                                return;
                            }
                            param.onOrderPaySuccess(SGTools.MutableCopy<IAPOrderValidateEntity>(res));
                        }
                    }).Then((res) =>
                    {
                        // The order is persisted as waiting before validation starts, so a failed
                        // or interrupted validation leaves it for CheckVerifingOrders to retry.
                        AddWatingValidateEntitys(res);
                        return ValidOrderProcess(param, item, res);
                    });
            });
        }

        /// <summary>
        /// Sends the order id and the receipt token to the server for verification. On success, and
        /// on the two error codes below, it drops the order from the waiting list.
        /// </summary>
        private SGPromise<bool> ValidOrderProcess(IAPHandle param, Handle item, IAPOrderValidateEntity entity)
        {
            return SGPromise<bool>.GetChainPromise("IAP_validOrderProcess", () =>
            {
                var channel = entity.payChannel ?? entity.channel;
                return (item != null ? SGPromise.Resolve(item) : GetItemAsync(new GetItemParam(channel)))
                    .Then((handle) =>
                    {
                        return ValidateOrderNetWork(param.token, entity.orderId, entity.token);
                    }).WhenComplete((res, err) =>
                    {
                        if (err != null)
                        {
                            SGLog.Warning(TAG, "validate fail:" + err);
                            // These codes come from ValidateOrderNetWork: a server state of 5
                            // gives 10011, and any other state below 6 gives 10012. Both remove
                            // the stored order, while other errors such as network failures keep
                            // it for a later retry.
                            if (err.code == "10012" || err.code == "10011")
                            {
                                //订单已经处理
                                RemoveWatingValidateEntitys(entity);
                            }

                            param.onOrderValidateFail(SGTools.MutableCopy(entity), err.Error);
                            return;
                        }

                        RemoveWatingValidateEntitys(entity);
                        param.onOrderValidateSuccess(SGTools.MutableCopy(entity));
                    });
            });
        }

        private string serverUrl => SettingExecutor.ServerUrl;

        /// <summary>
        /// Posts to /iap/user/create with the user token header; extras are sent under both
        /// pass_through and extra. The order entity is built from the response's order_id and
        /// expired_at plus the detail's config and price; an empty order_id rejects the promise.
        /// </summary>
        private SGPromise<IAPOrderEntity> CreateOrderNetwork(string payChannel, IAPPayParam payParam,
            ProductDetail detail)
        {
            var data = new Dictionary<string, string>()
            {
                {"pay_channel", payParam.channel},
                {"product_id", payParam.productId},
                {"pass_through", payParam.extras},
                {"additional", detail.additional},
                {"extra", payParam.extras},
            };
            return SGHttp.Post_Promise<JsonData>(new SGHttpRequest<JsonData>.Builder()
                    .Url(serverUrl + "/iap/user/create")
                    .AddHeader("X-User-Token", payParam.token)
                    .Body(JsonMapper.ToJson(data))
                    .Build())
                .Then((res) =>
                {
                    string orderId = SGTools.GetStringValue(res, "order_id");
                    if (string.IsNullOrEmpty(orderId))
                    {
                        throw new SGException("orderId == null");
                    }

                    // channel comes from payParam and payChannel from the argument;
                    // CreateOrderProcess passes param.channel for both.
                    var entity = new IAPOrderEntity()
                    {
                        channel = payParam.channel,
                        payChannel = payChannel,
                        productId = detail.configItem.product_id,
                        platform_productId = detail.configItem.platform_product_id,
                        price = detail.product.price,
                        currencyCode = detail.product.currencyCode,
                        extras = payParam.extras,
                        orderId = orderId,
                        expire_at = SGTools.GetLongValue(res, "expired_at"),
                        custom = payParam.custom
                    };
                    return entity;
                });
        }

        /// <summary>
        /// Reports the order as state 2 and rejects unless the response echoes state 2 back.
        /// </summary>
        private SGPromise<bool> SetPayFailNetWork(string token, string orderId)
        {
            var data = new Dictionary<string, object>()
            {
                {"order_id", orderId},
                {"state", 2},
            };
            return SGHttp.Post_Promise<JsonData>(new SGHttpRequest<JsonData>.Builder()
                    .Url(serverUrl + "/iap/user/update_status")
                    .AddHeader("X-User-Token", token)
                    .Body(JsonMapper.ToJson(data))
                    .Build())
                .Then((res) =>
                {
                    int state = SGTools.GetIntValue(res, "state");
                    if (state != 2)
                    {
                        throw new SGException("state err:" + state);
                    }

                    return true;
                });
        }

        /// <summary>
        /// A null additional is sent as an empty string. A response state of 6 or more resolves
        /// true; state 5 rejects with code 10011; anything lower, for example 3, rejects with
        /// 10012.
        /// </summary>
        private SGPromise<bool> ValidateOrderNetWork(string token, string orderId, string additional)
        {
            var data = new Dictionary<string, string>
            {
                {"order_id", orderId},
                {"additional", additional ?? ""},
            };

            return SGHttp.Post_Promise<JsonData>(new SGHttpRequest<JsonData>.Builder()
                    .Url(serverUrl + "/iap/user/verify")
                    .AddHeader("X-User-Token", token)
                    .Body(JsonMapper.ToJson(data))
                    .Build())
                .Then((res) =>
                {
                    int state = SGTools.GetIntValue(res, "state");
                    if (state >= 6)
                    {
                        //已经发货，直接订单已经处理
                        return true;
                    }

                    if (state == 5)
                    {
                        throw new SGException("10011", "order state == " + state);
                    }

                    throw new SGException("10012", "order state == " + state);
                });
        }

        /// <summary>
        /// Posts an empty JSON object; the resolved orders array may be null, which
        /// CheckVerifingOrders checks.
        /// </summary>
        private SGPromise<PendingResOrder[]> GetPendingOrdersNetWork(string token)
        {
            return SGHttp.Post_Promise<PendingRes>(new SGHttpRequest<PendingRes>.Builder()
                    .Url(serverUrl + "/iap/user/get_pending")
                    .AddHeader("X-User-Token", token).Body("{}")
                    .Build())
                .Then((res) => res.orders);
        }

        /// <summary>
        /// Wraps one pending order as an executor item named by its order id, which lets
        /// CheckVerifingOrders detect duplicates with GetItem.
        /// </summary>
        private class VerifyItem : Priority
        {
            private PendingResOrder order;

            public string ModuleName => order.order_id;

            public int Priority => 1;

            internal VerifyItem(PendingResOrder order)
            {
                this.order = order;
            }

            /// <summary>
            /// For an order that was created but not paid, an order entity is rebuilt from config
            /// and order data. OrderPayProcess is then rerun with a null handle and null detail, so
            /// the handle is found by channel and VerifyPayResult is used.
            /// </summary>
            private SGPromise<bool> VerifyState_one(IAPHandle handle)
            {
                return PurchaseExecutor.GetProductPayConfig(order.product_id).Then((res) =>
                {
                    var entity = new IAPOrderEntity();
                    entity.channel = res.x.channel;
                    entity.payChannel = order.channel;
                    entity.productId = order.product_id;
                    entity.platform_productId = order.platform_product;
                    entity.price = res.y.price;
                    entity.currencyCode = res.y.currencyCode;
                    entity.orderId = order.order_id;
                    entity.extras = order.extra;

                    entity.expire_at = order.expired_at;
                    return Instance.OrderPayProcess(handle, null, null, entity);
                });
            }

            /// <summary>
            /// Builds a validate entity directly from the order: the order's additional value
            /// becomes the receipt token, and transaction_id falls back to order_id as the channel
            /// order id.
            /// </summary>
            private SGPromise<bool> VerifyState_three_five(IAPHandle handle)
            {
                return PurchaseExecutor.GetProductPayConfig(order.product_id).Then((res) =>
                    {
                        return new IAPOrderValidateEntity()
                        {
                            channel = res.x.channel,
                            payChannel = order.channel,
                            productId = order.product_id,
                            platform_productId = order.platform_product,
                            price = res.y.price,
                            currencyCode = res.y.currencyCode,
                            orderId = order.order_id,
                            extras = order.extra,
                            expire_at = order.expired_at,
                            channelOrderId = order.transaction_id ?? order.order_id,
                            token = order.additional
                        };
                    }).WhenSuccess((res) =>
                    {
                        // Only state 3 reports pay success before validation; state 5 goes
                        // straight to validation without that callback.
                        if (order.state == 3)
                        {
                            handle.onOrderPaySuccess(SGTools.MutableCopy(res));
                        }
                    })
                    .Then((res) => { return Instance.ValidOrderProcess(handle, null, res); });
            }

            /// <summary>
            /// Dispatches on the order state: 1 resumes payment, 3 and 5 go to validation, and
            /// every other state rejects with a logged message.
            /// </summary>
            public SGPromise<bool> StartVerify(IAPHandle handle)
            {
                // 订单状态[1:已创建 2:支付失败 3:支付成功 4:发货失败 5:已发货 6:已收货 type:int]
                if (order.state == 1)
                {
                    return VerifyState_one(handle);
                }
                else if (order.state == 3 || order.state == 5)
                {
                    return VerifyState_three_five(handle);
                }

                string msg = "order [" + order.order_id + "] state [" + order.state + "] not support verify";
                SGLog.Warning(ModuleName, "StartVerify err:" + msg);
                return SGPromise<bool>.Reject(new SGException(msg));
            }
        }

        public static void RegisterHandle(Handle handle)
        {
            Instance.Register(handle);
        }

        public static void RemoveHandle(Handle handle)
        {
            Instance.UnRegister(handle);
        }

        /// <summary>
        /// Returns nothing; the caller learns the outcome only through the callbacks on param.
        /// </summary>
        public static void BuyProduct(IAPPayParam param)
        {
            SGPromise<bool>.GetChainPromise("IAP_Action", () =>
            {
                return Instance.CreateOrderProcess(param);
            });
        }

        /// <summary>
        /// With explicit entities, each is validated in its own chain promise. Otherwise the
        /// server's pending orders are merged with the locally waiting ones, and each merged order
        /// is verified through StartVerify.
        /// </summary>
        public static void CheckVerifingOrders(IAPVerifyParam param)
        {
            IAPHandle handle = new IAPHandle(param);
            if (param.entities != null && param.entities.Length > 0)
            {
                //校验特定订单
                foreach (var entity in param.entities)
                {
                    SGPromise<bool>.GetChainPromise("IAP_Action", () =>
                    {
                        return Instance.ValidOrderProcess(new IAPHandle(param), null, entity);
                    });
                }
            }
            else
            {
                //校验所有未完成订单
                SGPromise<bool>.GetHandleChainPromise("IAP_VerifingOrders", "IAP_Action", () =>
                {
                    return Instance.GetPendingOrdersNetWork(param.token).Then((orders) =>
                    {
                        BaseExecutor<VerifyItem> baseExecutor = new BaseExecutor<VerifyItem>();
                        // Local waiting entries are registered first and marked state 5, so they
                        // take the validation path with their stored receipt token.
                        foreach (var entity in Instance.watingValidateEntitys.Values)
                        {
                            var order = new PendingResOrder();
                            order.order_id = entity.orderId;
                            order.channel = entity.payChannel;
                            order.state = 5;
                            order.product_id = entity.productId;
                            order.platform_product = entity.platform_productId;
                            order.transaction_id = entity.channelOrderId;
                            order.extra = entity.extras;
                            order.additional = entity.token;
                            order.expired_at = entity.expire_at;
                            baseExecutor.Register(new VerifyItem(order));
                        }

                        if (orders != null)
                        {
                            foreach (var order in orders)
                            {
                                // A server pending order is added only when no local entry has the
                                // same order id, so the local copy takes precedence.
                                if (baseExecutor.GetItem(new GetItemParam(order.order_id)) == null)
                                {
                                    baseExecutor.Register(new VerifyItem(order));
                                }
                            }
                        }

                        // Every registered item's StartVerify is called with the one shared
                        // IAPHandle built from param.
                        var env = new AsyncParam<VerifyItem, bool>(ExecuteType.RegisterSequence)
                            .SetEndType(EndType.All).SetHandle((item, result) =>
                            {
                                return item.StartVerify(handle);
                            }, true);
                        return baseExecutor.ExecuteAsync(env);
                    });
                });
            }
        }
    }
}
