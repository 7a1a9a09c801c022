// Stand-in for the engine's in-app purchasing (Unity IAP, UnityEngine.Purchasing) over the game's
// store, Google Play: the store knows the products it is set up with but cannot take payment, so
// every purchase fails unpaid. Only when a test sets StandardPurchasingModule.useFakeStoreAlways
// does the store pay, with a receipt shaped as Google Play's (its purchase data and a signature
// that signs nothing).
using System;
using System.Collections.Generic;
using System.Text.Json;

namespace UnityEngine.Purchasing
{
    public enum ProductType
    {
        Consumable,
        NonConsumable
    }

    public enum PurchaseProcessingResult
    {
        Complete
    }

    public enum PurchaseFailureReason
    {
        PurchasingUnavailable,
        ProductUnavailable
    }

    public class ProductDefinition
    {
        public string id { get; }
        public ProductType type { get; }

        public ProductDefinition(string id, ProductType type)
        {
            this.id = id;
            this.type = type;
        }
    }

    /// <summary>
    /// The store's price of a product; the stand-in store has no prices.
    /// </summary>
    public class ProductMetadata
    {
        public decimal localizedPrice { get; } = 0m;
        public string isoCurrencyCode { get; } = string.Empty;
    }

    public class Product
    {
        public ProductDefinition definition { get; }
        public ProductMetadata metadata { get; } = new ProductMetadata();

        /// <summary>
        /// The store's receipt of the last paid purchase; null until one is paid.
        /// </summary>
        public string receipt { get; internal set; }

        internal Product(ProductDefinition definition)
        {
            this.definition = definition;
        }
    }

    public class ProductCollection
    {
        internal readonly List<Product> all = new List<Product>();

        /// <summary>
        /// The product with the id; null when the store was not set up with it.
        /// </summary>
        public Product WithID(string id) => all.Find(p => p.definition.id == id);
    }

    public class PurchaseEventArgs
    {
        public Product purchasedProduct { get; }

        internal PurchaseEventArgs(Product product)
        {
            purchasedProduct = product;
        }
    }

    public interface IExtensionProvider
    {
    }

    public interface IStoreController
    {
        void InitiatePurchase(string productId);
    }

    /// <summary>
    /// The game's side of the store: told when the store is ready and how each purchase ends.
    /// </summary>
    public interface IStoreListener
    {
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);

        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);

        void OnPurchaseFailed(Product product, PurchaseFailureReason reason);
    }

    public interface IPurchasingModule
    {
    }

    public class StandardPurchasingModule : IPurchasingModule
    {
        static readonly StandardPurchasingModule instance = new StandardPurchasingModule();

        /// <summary>
        /// When set, the fake store takes every purchase and pays it.
        /// </summary>
        public bool useFakeStoreAlways { get; set; }

        public static StandardPurchasingModule Instance() => instance;
    }

    public class ConfigurationBuilder
    {
        internal readonly StandardPurchasingModule module;
        internal readonly List<ProductDefinition> products = new List<ProductDefinition>();

        ConfigurationBuilder(StandardPurchasingModule module)
        {
            this.module = module;
        }

        public static ConfigurationBuilder Instance(IPurchasingModule first, params IPurchasingModule[] rest)
        {
            return new ConfigurationBuilder((StandardPurchasingModule)first);
        }

        public ConfigurationBuilder AddProduct(string id, ProductType type)
        {
            products.Add(new ProductDefinition(id, type));
            return this;
        }
    }

    public static class UnityPurchasing
    {
        /// <summary>
        /// Sets the store up with the builder's products and tells the listener it is ready.
        /// </summary>
        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            var store = new Store(listener, builder.module);
            foreach (ProductDefinition definition in builder.products)
            {
                store.products.all.Add(new Product(definition));
            }
            listener.OnInitialized(store, store);
        }

        /// <summary>
        /// The platform store. It cannot take payment; the fake store pays every purchase.
        /// </summary>
        class Store : IStoreController, IExtensionProvider
        {
            readonly IStoreListener listener;
            readonly StandardPurchasingModule module;

            public ProductCollection products { get; } = new ProductCollection();

            public Store(IStoreListener listener, StandardPurchasingModule module)
            {
                this.listener = listener;
                this.module = module;
            }

            public void InitiatePurchase(string productId)
            {
                Product product = products.WithID(productId);
                if (product == null)
                {
                    listener.OnPurchaseFailed(new Product(new ProductDefinition(productId, ProductType.Consumable)), PurchaseFailureReason.ProductUnavailable);
                }
                else if (!module.useFakeStoreAlways)
                {
                    Debug.Log("Store: no payment taken for " + productId);
                    listener.OnPurchaseFailed(product, PurchaseFailureReason.PurchasingUnavailable);
                }
                else
                {
                    // The unified receipt: its Payload holds Google Play's purchase data ("json")
                    // and signature, each a string.
                    string token = Guid.NewGuid().ToString("N");
                    string json = JsonSerializer.Serialize(new { orderId = "GPA." + token, productId, purchaseTime = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(), purchaseState = 0, purchaseToken = token });
                    string payload = JsonSerializer.Serialize(new { json, signature = "fake" });
                    product.receipt = JsonSerializer.Serialize(new { Store = "GooglePlay", TransactionID = "GPA." + token, Payload = payload });
                    listener.ProcessPurchase(new PurchaseEventArgs(product));
                }
            }
        }
    }
}
