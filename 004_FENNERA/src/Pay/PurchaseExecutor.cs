/*
 * Loads product configuration from the server and matches it against registered purchase channel
 * handles, giving PayExecutor a config item and product for an id. UpdateConfig fetches once,
 * unless an update is forced, and then replaces both maps. VerifyProductIds asks a handle to
 * filter the config and build products, splitting the requested ids into effective products and
 * invalid ids. DefaultPurchaseHandle builds its products from the server's custom product list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FENNERA.Executor;
using FENNERA.LitJson;
using static FENNERA.Executor.BaseExecutor<FENNERA.Executor.ExecuteParam>;
using static FENNERA.Executor.SingletonExecutor<FENNERA.Pay.PurchaseExecutor, FENNERA.Pay.PurchaseExecutor.Handle>;

namespace FENNERA.Pay
{
    public class ConfigItem
    {
        public string channel;
        public string product_id;
        public string platform_product_id;
    }

    public class CustomProduct
    {
        public string product_id;
        public string price;
        public string default_name;
        public string default_desc;
    }

    public class ValidateProductResult
    {
        public Tuple<ConfigItem, IAPProduct>[] effectiveProducts;
        public string[] invalidProductIds;
    }

    /// <summary>
    /// Handle registered under its channel name with priority 1; currency defaults to "CNY" with
    /// "¥".
    /// </summary>
    public class DefaultPurchaseHandle : PurchaseExecutor.Handle, Priority
    {
        public readonly string channel; 
        public readonly string currencyCode;
        public readonly string currencySymbol;
        
        public DefaultPurchaseHandle(string channel, string currencyCode = "CNY", string currencySymbol = "¥")
        {
            this.channel = channel;
            this.currencyCode = currencyCode;
            this.currencySymbol = currencySymbol;
        }
        
        public string ModuleName => channel;

        public int Priority => 1;

        /// <summary>
        /// Skips items missing either id, stamps this handle's channel on each kept item and keys
        /// it by product_id; Dictionary.Add throws if a product_id appears twice.
        /// </summary>
        public Dictionary<string, ConfigItem> GetConfigSetting(ConfigItem[] configItems)
        {
            Dictionary<string, ConfigItem> map = new Dictionary<string, ConfigItem>();
            foreach (var v in configItems)
            {
                if (string.IsNullOrEmpty(v.product_id) || string.IsNullOrEmpty(v.platform_product_id))
                {
                    continue;
                }

                v.channel = channel;
                map.Add(v.product_id, v);
            }

            return map;
        }

        public SGPromise<IAPProduct[]> VerifyConfigItems(ConfigItem[] configItems, Dictionary<string, CustomProduct> customProductMap)
        {
            List<IAPProduct> products = new List<IAPProduct>();
            foreach (var v in configItems)
            {
                // Matches on platform_product_id but labels the product with product_id; items
                // without a custom product are dropped and end up as invalid ids.
                if (customProductMap.ContainsKey(v.platform_product_id))
                {
                    var contentProduct = customProductMap[v.platform_product_id];
                    var product = new IAPProduct();
                    product.productId = v.product_id;
                    // The price string is divided by 100, for example "990" gives 9.9 and a
                    // formatPrice of "¥9.9".
                    product.price = double.Parse(contentProduct.price) / 100.00;
                    product.title = contentProduct.default_name;
                    product.desc = contentProduct.default_desc;
                    product.currencyCode = currencyCode;
                    product.formatPrice = currencySymbol + product.price;
                    products.Add(product);
                }
            }

            return SGPromise.Resolve(products.ToArray());
        }
    }

    public class PurchaseExecutor : SingletonExecutor<PurchaseExecutor, PurchaseExecutor.Handle>
    {
        public interface Handle : Priority
        {
            Dictionary<string, ConfigItem> GetConfigSetting(ConfigItem[] configItems);

            SGPromise<IAPProduct[]> VerifyConfigItems(ConfigItem[] configItems , Dictionary<string, CustomProduct> customProductMap);
        }


        /// <summary>
        /// These two maps are replaced together by UpdateConfig, and loadConfig becomes true after
        /// the first successful load.
        /// </summary>
        private Dictionary<string, ConfigItem> configItemMap = new Dictionary<string, ConfigItem>();
        private Dictionary<string, CustomProduct> customProductMap = new Dictionary<string, CustomProduct>();
        private bool loadConfig;


        /// <summary>
        /// A null or empty list selects every configured item; requested ids with no config are
        /// skipped.
        /// </summary>
        private ConfigItem[] GetConfigItems(List<string> productIds)
        {
            if (productIds == null || productIds.Count == 0)
            {
                return configItemMap.Values.ToArray();
            }

            List<ConfigItem> temp = new List<ConfigItem>();
            foreach (var v in productIds)
            {
                if (configItemMap.ContainsKey(v))
                {
                    temp.Add(configItemMap[v]);
                }
            }

            return temp.ToArray();
        }

        /// <summary>
        /// Throws when no config is loaded, no handle matches the channel, or the handle keeps no
        /// items. VerifyProductIds calls this inside Then, so those throws surface as rejections.
        /// </summary>
        private SGPromise<Tuple<ConfigItem, IAPProduct>[]> VerifyProductIdsHandle(string channel,
            List<string> productIds)
        {
            if (configItemMap.Count == 0)
            {
                throw new SGException("product config is empty");
            }

            var handle = GetItem(new GetItemParam(channel));
            if (handle == null)
            {
                throw new SGException("not support channel:" + channel);
            }

            var configSetting = handle.GetConfigSetting(GetConfigItems(productIds));
            if (configSetting == null || configSetting.Count == 0)
            {
                throw new SGException("configSetting size == 0");
            }

            // An empty request list is filled with every id the handle kept; since it is the
            // caller's list, VerifyProductIds then sees these ids.
            if (productIds.Count == 0)
            {
                productIds.AddRange(configSetting.Keys.ToArray());
            }

            if (configSetting.Count == 0)
            {
                return SGPromise<Tuple<ConfigItem, IAPProduct>[]>.Resolve(new Tuple<ConfigItem, IAPProduct>[0]);
            }

            return handle.VerifyConfigItems(configSetting.Values.ToArray(), customProductMap).Then((res) =>
            {
                List<Tuple<ConfigItem, IAPProduct>> temp = new List<Tuple<ConfigItem, IAPProduct>>();
                foreach (var product in res)
                {
                    // Only products whose productId is a key of the config setting are kept, each
                    // paired with its config item.
                    if (configSetting.ContainsKey(product.productId))
                    {
                        temp.Add(new Tuple<ConfigItem, IAPProduct>(configSetting[product.productId], product));
                    }
                }

                return temp.ToArray();
            });
        }

        /// <summary>
        /// Sends only the package name; this request carries no user token.
        /// </summary>
        private SGPromise<JsonData> GetPayConfigNetWork()
        {
            var data = new Dictionary<string, string>()
            {
                {"package_name", SystemExecutor.PackageName}
            };
            return SGHttp.Post_Promise<JsonData>(new SGHttpRequest<JsonData>.Builder()
                .Url(SettingExecutor.ServerUrl + "/aggregate/user/configuration")
                .Body(LitJson.JsonMapper.ToJson(data))
                .Build());
        }

        /// <summary>
        /// Returns immediately once config is loaded unless update is true.
        /// </summary>
        private SGPromise<bool> UpdateConfig(bool update)
        {
            if (!update && loadConfig)
            {
                return SGPromise.Resolve(true);
            }

            return SGPromise<bool>.GetHandlePromise("IAP_UpdateConfig", () =>
                GetPayConfigNetWork().Then((res) =>
                {
                    var configItems = SGTools.GetValue(res, "products", new ConfigItem[0]);
                    var customProducts = SGTools.GetValue(res, "custom_products", new CustomProduct[0]);
                    Dictionary<string, ConfigItem> configMap = new Dictionary<string, ConfigItem>();
                    Dictionary<string, CustomProduct> customMap = new Dictionary<string, CustomProduct>();
                    foreach (var v in configItems)
                    {
                        // When ids repeat in the response, the later entry overwrites the earlier
                        // one.
                        configMap[v.product_id] = v;
                    }

                    foreach (var v in customProducts)
                    {
                        customMap[v.product_id] = v;
                    }

                    Instance.configItemMap = configMap;
                    Instance.customProductMap = customMap;
                    Instance.loadConfig = true;
                    return true;
                }));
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
        /// Requested ids not returned as products are reported as invalid; for example, requesting
        /// ["a","b"] when the handle yields only "a" gives effective [a] and invalid ["b"].
        /// </summary>
        public static SGPromise<ValidateProductResult> VerifyProductIds(bool update, string[] productIds = null)
        {
            return SGPromise<ValidateProductResult>.GetHandlePromise("IAP_VerifyProductIds", () =>

                Instance.UpdateConfig(update).Then((res) =>
                {
                    List<string> tempProductIds = new List<string>();
                    tempProductIds.AddRange(productIds ?? new string[0]);
                    return Instance.VerifyProductIdsHandle(null, tempProductIds).Then((products) =>
                    {
                        List<Tuple<ConfigItem, IAPProduct>> validProducts = new List<Tuple<ConfigItem, IAPProduct>>();
                        foreach (var product in products)
                        {
                            tempProductIds.Remove(product.y.productId);
                            validProducts.Add(product);
                        }

                        var result = new ValidateProductResult();
                        result.effectiveProducts = validProducts.ToArray();
                        result.invalidProductIds = tempProductIds.ToArray();
                        return result;
                    });
                }));
        }

        /// <summary>
        /// Uses cached config and rejects with "verify productId err" when the id is not among the
        /// effective products.
        /// </summary>
        public static SGPromise<Tuple<ConfigItem, IAPProduct>> GetProductPayConfig(string productId)
        {
            return VerifyProductIds(false, new string[] {productId}).Then((res) =>
            {
                foreach (var item in res.effectiveProducts)
                {
                    if (item.y.productId == productId)
                    {
                        return SGPromise<Tuple<ConfigItem, IAPProduct>>.Resolve(item);
                    }
                }

                throw new SGException("verify productId err");
            });
        }
    }
}
