// Stand-in for Unity IAP (UnityEngine.Purchasing): a store that holds the configured products and never takes payment: every purchase fails as declined; only a test's own call (UnityStandIn.Billing) may set one.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Purchasing
{
    public enum ProductType { Consumable, NonConsumable, Subscription }
    public enum InitializationFailureReason { PurchasingUnavailable, NoProductsAvailable, AppNotKnown }
    public enum PurchaseFailureReason { PurchasingUnavailable, ExistingPurchasePending, ProductUnavailable, SignatureInvalid, UserCancelled, PaymentDeclined, DuplicateTransaction, Unknown }
    public enum PurchaseProcessingResult { Complete, Pending }

    public sealed class ProductDefinition
    {
        public ProductDefinition(string id, ProductType type) { this.id = storeSpecificId = id; this.type = type; }
        public string id { get; }
        public string storeSpecificId { get; }
        public ProductType type { get; }
    }

    public sealed class ProductMetadata
    {
        public string localizedPriceString { get; internal set; } = "";
        public string localizedTitle { get; internal set; } = "";
        public string localizedDescription { get; internal set; } = "";
        public string isoCurrencyCode { get; internal set; } = "";
        public decimal localizedPrice { get; internal set; }
    }

    public sealed class Product
    {
        internal Product(ProductDefinition definition) => this.definition = definition;
        public ProductDefinition definition { get; }
        public ProductMetadata metadata { get; } = new ProductMetadata();
        public bool availableToPurchase => true;
        public bool hasReceipt => receipt != null;
        public string receipt { get; internal set; }
        public string transactionID { get; internal set; }
    }

    public sealed class ProductCollection
    {
        readonly Product[] m_all;
        internal ProductCollection(IEnumerable<Product> products) => m_all = products.ToArray();
        public Product[] all => (Product[])m_all.Clone();
        public Product WithID(string id) => m_all.FirstOrDefault(p => p.definition.id == id);
    }

    public sealed class PurchaseEventArgs
    {
        internal PurchaseEventArgs(Product product) => purchasedProduct = product;
        public Product purchasedProduct { get; }
    }

    public interface IPurchasingModule { }
    public interface IExtensionProvider { }

    public interface IStoreController
    {
        ProductCollection products { get; }
        void InitiatePurchase(Product product);
        void InitiatePurchase(string productId);
        void ConfirmPendingPurchase(Product product);
    }

    public interface IStoreListener
    {
        void OnInitializeFailed(InitializationFailureReason error);
        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs purchaseEvent);
        void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason);
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);
    }

    public sealed class ConfigurationBuilder
    {
        internal readonly List<ProductDefinition> m_products = new List<ProductDefinition>();
        public static ConfigurationBuilder Instance(IPurchasingModule first, params IPurchasingModule[] rest) => new ConfigurationBuilder();
        public HashSet<ProductDefinition> products => new HashSet<ProductDefinition>(m_products);
        public ConfigurationBuilder AddProduct(string id, ProductType type)
        {
            m_products.RemoveAll(p => p.id == id);
            m_products.Add(new ProductDefinition(id, type));
            return this;
        }
    }

    public static class UnityPurchasing
    {
        internal sealed class Store : IStoreController, IExtensionProvider
        {
            public IStoreListener listener;
            public ProductCollection products { get; set; }
            public void InitiatePurchase(string productId) => InitiatePurchase(products.WithID(productId));
            public void InitiatePurchase(Product product)
            {
                if (product == null) { listener.OnPurchaseFailed(null, PurchaseFailureReason.ProductUnavailable); return; }
                listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
            }
            public void ConfirmPendingPurchase(Product product) { }
        }

        internal static Store s_store;

        // The configured products are listed; no payment is ever taken.
        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            s_store = new Store { listener = listener, products = new ProductCollection(builder.m_products.Select(d => new Product(d))) };
            if (builder.m_products.Count == 0) listener.OnInitializeFailed(InitializationFailureReason.NoProductsAvailable);
            else listener.OnInitialized(s_store, s_store);
        }
    }
}

namespace UnityStandIn
{
    using UnityEngine.Purchasing;

    // The stand-in's own hook (not Unity's API), for tests only: hands a purchase to the initialized store's listener.
    public static class Billing
    {
        public static bool SetPurchased(string productId, string receipt)
        {
            var store = UnityPurchasing.s_store;
            var product = store?.products.WithID(productId);
            if (product == null) return false;
            product.receipt = receipt;
            product.transactionID = Guid.NewGuid().ToString("N");
            store.listener.ProcessPurchase(new PurchaseEventArgs(product));
            return true;
        }
    }
}
