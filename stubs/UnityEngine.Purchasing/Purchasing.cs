// Stand-in for Unity IAP (UnityEngine.Purchasing), written for this project; not Unity's code.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net.Http;

namespace UnityEngine.Purchasing
{
    public enum ProductType { Consumable }

    public enum InitializationFailureReason { PurchasingUnavailable, NoProductsAvailable }

    public enum PurchaseFailureReason { ProductUnavailable }

    public enum PurchaseProcessingResult { Complete, Pending }

    public interface IPurchasingModule { }

    public interface IExtensionProvider { }

    public interface IStoreController
    {
        ProductCollection products { get; }
        void InitiatePurchase(Product product);
    }

    public interface IStoreListener
    {
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);
        void OnInitializeFailed(InitializationFailureReason error);
        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
        void OnPurchaseFailed(Product i, PurchaseFailureReason p);
    }

    public class ProductDefinition
    {
        /// <summary>
        /// The type is dropped here, unlike Unity IAP, whose ProductDefinition keeps it as a type
        /// property.
        /// </summary>
        public ProductDefinition(string id, ProductType type)
        {
            this.id = id;
        }

        public string id { get; private set; }
    }

    public class ProductMetadata
    {
        public string localizedPriceString { get; internal set; }
        public decimal localizedPrice { get; internal set; }
        public string isoCurrencyCode { get; internal set; }
    }

    public class Product
    {
        public ProductDefinition definition { get; internal set; }
        public ProductMetadata metadata { get; internal set; }
        internal bool listed;
        public bool availableToPurchase => listed && StandardPurchasingModule.TestApprovedTransaction != null;
        public string transactionID { get; internal set; }
        public string receipt { get; internal set; }
    }

    public class ProductCollection
    {
        internal readonly List<Product> all = new List<Product>();

        public Product WithID(string id)
        {
            return all.Find(p => p.definition.id == id);
        }
    }

    public class PurchaseEventArgs
    {
        public Product purchasedProduct { get; internal set; }
    }

    /// <summary>
    /// The store answers unpaid: it lists the products of its catalogue, the server's
    /// "store/products.json" (store id to price in USD), with their prices, and no product is
    /// available to purchase; a purchase of one fails as ProductUnavailable.
    /// </summary>
    public class StandardPurchasingModule : IPurchasingModule
    {
        /// <summary>Test hook: while set, listed products are available and a purchase succeeds as this transaction.</summary>
        public static string TestApprovedTransaction;

        public static StandardPurchasingModule Instance()
        {
            return new StandardPurchasingModule();
        }
    }

    public class ConfigurationBuilder
    {
        internal readonly List<ProductDefinition> products = new List<ProductDefinition>();

        public static ConfigurationBuilder Instance(IPurchasingModule module)
        {
            return new ConfigurationBuilder();
        }

        public ConfigurationBuilder AddProducts(IEnumerable<ProductDefinition> products)
        {
            this.products.AddRange(products);
            return this;
        }
    }

    public static class UnityPurchasing
    {
        /// <summary>
        /// This runs at once and blocks on the HTTP fetch, so the listener is called before
        /// Initialize returns, unlike Unity IAP, which answers later and asynchronously.
        /// </summary>
        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            var url = Environment.GetEnvironmentVariable("GAME_SERVER_URL");
            string json = null;
            try { json = new HttpClient().GetStringAsync(url.TrimEnd('/') + "/store/products.json").Result; }
            catch (Exception) { }
            var prices = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, decimal>>(json ?? "null") ?? new Dictionary<string, decimal>();

            var store = new Store(listener);
            foreach (var definition in builder.products)
            {
                store.products.all.Add(new Product
                {
                    definition = definition,
                    listed = prices.TryGetValue(definition.id, out var price),
                    metadata = new ProductMetadata
                    {
                        localizedPrice = price,
                        isoCurrencyCode = "USD",
                        localizedPriceString = price.ToString("0.00", CultureInfo.InvariantCulture) + " USD"
                    }
                });
            }
            if (store.products.all.Exists(p => p.listed))
                listener.OnInitialized(store, store);
            else
                listener.OnInitializeFailed(InitializationFailureReason.NoProductsAvailable);
        }

        private class Store : IStoreController, IExtensionProvider
        {
            private readonly IStoreListener listener;

            public Store(IStoreListener listener)
            {
                this.listener = listener;
                products = new ProductCollection();
            }

            public ProductCollection products { get; private set; }

            public void InitiatePurchase(Product product)
            {
                if (StandardPurchasingModule.TestApprovedTransaction == null)
                {
                    listener.OnPurchaseFailed(product, PurchaseFailureReason.ProductUnavailable);
                    return;
                }
                product.transactionID = StandardPurchasingModule.TestApprovedTransaction;
                product.receipt = Newtonsoft.Json.JsonConvert.SerializeObject(new
                {
                    Store = "TestStore",
                    TransactionID = product.transactionID,
                    Payload = Newtonsoft.Json.JsonConvert.SerializeObject(new { json = "{\"productId\":\"" + product.definition.id + "\"}", signature = "" })
                });
                // The returned result is ignored, so Pending leaves nothing to confirm later,
                // unlike Unity IAP, which keeps a pending transaction until it is confirmed.
                listener.ProcessPurchase(new PurchaseEventArgs { purchasedProduct = product });
            }
        }
    }
}
