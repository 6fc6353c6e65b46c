// Stand-in for Unity IAP (UnityEngine.Purchasing; outside library, not rebuilt): a store on this machine that answers
// unpaid. It lists the products the game configures (id and type; the title is the id, the price 0 USD). A purchase is
// declined (PaymentDeclined) unless a test has first called StandInStore.TestPayNextPurchase(productId, storeKey): that
// purchase then completes with a Google Play style receipt whose Payload holds the purchase JSON and its signature,
// Base64(HMAC-SHA256(storeKey, json)). Receipts of non-consumables are kept in PlayerPrefs, as a store keeps them, and
// replayed by the Apple restore.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;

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
        ProductUnavailable,
        PaymentDeclined,
        DuplicateTransaction
    }

    public enum InitializationFailureReason
    {
        NoProductsAvailable
    }

    public interface IStoreListener
    {
        void OnInitializeFailed(InitializationFailureReason error);
        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
        void OnPurchaseFailed(Product i, PurchaseFailureReason p);
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);
    }

    public interface IStoreController
    {
        ProductCollection products { get; }
        void InitiatePurchase(Product product);
        void ConfirmPendingPurchase(Product product);
    }

    public interface IStoreExtension
    {
    }

    public interface IExtensionProvider
    {
        T GetExtension<T>() where T : IStoreExtension;
    }

    public interface IAppleExtensions : IStoreExtension
    {
        void RestoreTransactions(Action<bool> callback);
    }

    public interface IStoreConfiguration
    {
    }

    public interface IGooglePlayConfiguration : IStoreConfiguration
    {
        void SetPublicKey(string key);
    }

    public interface IAppleConfiguration : IStoreConfiguration
    {
    }

    public interface IPurchasingModule
    {
    }

    public class StandardPurchasingModule : IPurchasingModule
    {
        private static StandardPurchasingModule instance;

        public static StandardPurchasingModule Instance()
        {
            if (instance == null)
            {
                instance = new StandardPurchasingModule();
            }
            return instance;
        }
    }

    public class ProductDefinition
    {
        public string id { get; private set; }
        public string storeSpecificId { get; private set; }
        public ProductType type { get; private set; }

        public ProductDefinition(string id, string storeSpecificId, ProductType type)
        {
            this.id = id;
            this.storeSpecificId = storeSpecificId;
            this.type = type;
        }

        public ProductDefinition(string id, ProductType type) : this(id, id, type)
        {
        }
    }

    public class ProductMetadata
    {
        public string localizedPriceString { get; internal set; }
        public string localizedTitle { get; internal set; }
        public string localizedDescription { get; internal set; }
        public string isoCurrencyCode { get; internal set; }
        public decimal localizedPrice { get; internal set; }
    }

    public class Product
    {
        public ProductDefinition definition { get; private set; }
        public ProductMetadata metadata { get; internal set; }
        public bool availableToPurchase { get; internal set; }
        public string transactionID { get; internal set; }
        public string receipt { get; internal set; }

        public bool hasReceipt
        {
            get { return !string.IsNullOrEmpty(receipt); }
        }

        internal Product(ProductDefinition definition, ProductMetadata metadata)
        {
            this.definition = definition;
            this.metadata = metadata;
            availableToPurchase = true;
        }
    }

    public class ProductCollection
    {
        private readonly List<Product> products;

        internal ProductCollection(List<Product> products)
        {
            this.products = products;
        }

        public Product[] all
        {
            get { return products.ToArray(); }
        }

        public Product WithID(string id)
        {
            return products.FirstOrDefault(p => p.definition.id == id);
        }

        public Product WithStoreSpecificID(string id)
        {
            return products.FirstOrDefault(p => p.definition.storeSpecificId == id);
        }
    }

    public class PurchaseEventArgs
    {
        public Product purchasedProduct { get; private set; }

        internal PurchaseEventArgs(Product purchasedProduct)
        {
            this.purchasedProduct = purchasedProduct;
        }
    }

    public class ConfigurationBuilder
    {
        private readonly StoreConfiguration configuration = new StoreConfiguration();

        internal List<ProductDefinition> Products { get; private set; }

        private ConfigurationBuilder()
        {
            Products = new List<ProductDefinition>();
        }

        public static ConfigurationBuilder Instance(IPurchasingModule first, params IPurchasingModule[] rest)
        {
            // The modules passed in are ignored here, and each call gives a new builder; Unity IAP
            // builds its store setup from the given modules.
            return new ConfigurationBuilder();
        }

        public T Configure<T>() where T : IStoreConfiguration
        {
            return (T)(object)configuration;
        }

        public ConfigurationBuilder AddProduct(string id, ProductType type)
        {
            if (!Products.Any(p => p.id == id))
            {
                Products.Add(new ProductDefinition(id, type));
            }
            return this;
        }

        private class StoreConfiguration : IGooglePlayConfiguration, IAppleConfiguration
        {
            /// <summary>
            /// The key is dropped in this stub, while Unity IAP keeps it to check the signatures of
            /// Google Play purchases.
            /// </summary>
            public void SetPublicKey(string key)
            {
            }
        }
    }

    public static class UnityPurchasing
    {
        /// <summary>Opens the store with the configured products and tells the listener.</summary>
        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            // Unity IAP reports the outcome of Initialize later and asynchronously; this stub
            // calls OnInitializeFailed or OnInitialized before Initialize returns.
            StandInStore store = new StandInStore(listener, builder.Products);
            if (builder.Products.Count == 0)
            {
                listener.OnInitializeFailed(InitializationFailureReason.NoProductsAvailable);
                return;
            }
            listener.OnInitialized(store, store);
        }
    }

    /// <summary>
    /// The store of this machine behind UnityPurchasing, with the hook a test uses to pay a purchase.
    /// </summary>
    public class StandInStore : IStoreController, IExtensionProvider, IAppleExtensions
    {
        private const string RECEIPT_KEY_PREFIX = "IAP_STANDIN_RECEIPT_";

        private static readonly Dictionary<string, string> paidNextPurchases = new Dictionary<string, string>();

        private readonly IStoreListener listener;
        private readonly ProductCollection collection;

        internal StandInStore(IStoreListener listener, List<ProductDefinition> definitions)
        {
            this.listener = listener;
            List<Product> products = new List<Product>();
            foreach (ProductDefinition definition in definitions)
            {
                Product product = new Product(definition, Listing(definition.id));
                if (definition.type != ProductType.Consumable)
                {
                    product.receipt = PlayerPrefs.GetString(RECEIPT_KEY_PREFIX + definition.storeSpecificId, string.Empty);
                }
                products.Add(product);
            }
            collection = new ProductCollection(products);
        }

        /// <summary>
        /// TEST HOOK: the next purchase of this product is paid; its receipt is signed with this
        /// store key. Without this call every purchase is declined.
        /// </summary>
        public static void TestPayNextPurchase(string productId, string storeKey)
        {
            paidNextPurchases[productId] = storeKey;
        }

        public ProductCollection products
        {
            get { return collection; }
        }

        public void InitiatePurchase(Product product)
        {
            string storeKey;
            if (product == null || !product.availableToPurchase)
            {
                listener.OnPurchaseFailed(product, PurchaseFailureReason.ProductUnavailable);
                return;
            }
            if (!paidNextPurchases.TryGetValue(product.definition.id, out storeKey))
            {
                listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
                return;
            }
            paidNextPurchases.Remove(product.definition.id);

            string orderId = "GPA." + Guid.NewGuid().ToString("N");
            string purchaseJson = JsonConvert.SerializeObject(new Dictionary<string, object>
            {
                { "orderId", orderId },
                { "packageName", Application.identifier },
                { "productId", product.definition.storeSpecificId },
                { "purchaseTime", DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() },
                { "purchaseState", 0 },
                { "purchaseToken", Guid.NewGuid().ToString("N") }
            });
            string signature;
            using (HMACSHA256 hmac = new HMACSHA256(Encoding.UTF8.GetBytes(storeKey)))
            {
                signature = Convert.ToBase64String(hmac.ComputeHash(Encoding.UTF8.GetBytes(purchaseJson)));
            }
            string payload = JsonConvert.SerializeObject(new Dictionary<string, object> { { "json", purchaseJson }, { "signature", signature } });
            product.transactionID = orderId;
            product.receipt = JsonConvert.SerializeObject(new Dictionary<string, object>
            {
                { "Store", "GooglePlay" }, { "TransactionID", orderId }, { "Payload", payload }
            });
            if (product.definition.type != ProductType.Consumable)
            {
                PlayerPrefs.SetString(RECEIPT_KEY_PREFIX + product.definition.storeSpecificId, product.receipt);
                PlayerPrefs.Save();
            }
            // The value ProcessPurchase returns is ignored here; in Unity IAP a Pending result
            // leaves the transaction open until ConfirmPendingPurchase is called.
            listener.ProcessPurchase(new PurchaseEventArgs(product));
        }

        /// <summary>
        /// Empty in this stub; in Unity IAP this finishes a transaction that ProcessPurchase left
        /// pending.
        /// </summary>
        public void ConfirmPendingPurchase(Product product)
        {
        }

        public T GetExtension<T>() where T : IStoreExtension
        {
            return (T)(object)this;
        }

        /// <summary>Replays the kept purchases of non-consumables to the game.</summary>
        public void RestoreTransactions(Action<bool> callback)
        {
            foreach (Product product in collection.all)
            {
                if (product.definition.type != ProductType.Consumable && product.hasReceipt)
                {
                    listener.ProcessPurchase(new PurchaseEventArgs(product));
                }
            }
            if (callback != null)
            {
                callback(true);
            }
        }

        private static ProductMetadata Listing(string productId)
        {
            return new ProductMetadata
            {
                localizedTitle = productId,
                localizedDescription = string.Empty,
                localizedPrice = 0m,
                isoCurrencyCode = "USD",
                localizedPriceString = "0.00 USD"
            };
        }
    }
}
