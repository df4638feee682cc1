// Stand-in for Unity IAP (UnityEngine.Purchasing), written for this project; not Unity's code.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace UnityEngine.Purchasing
{
    public enum ProductType { Consumable }

    public enum InitializationFailureReason { PurchasingUnavailable }

    public enum PurchaseFailureReason { ProductUnavailable }

    public enum PurchaseProcessingResult { Complete }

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
        public bool availableToPurchase { get; internal set; }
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
    /// The store answers unpaid: it lists the products with their prices, and every purchase fails
    /// as ProductUnavailable. Prices come from the setting GAME_IAP_PRICES ("id=0.99;id2=4.99", in
    /// GAME_IAP_CURRENCY, USD by default); an unlisted product costs 0.
    /// </summary>
    public class StandardPurchasingModule : IPurchasingModule
    {
        /// <summary>Test hook: while true, purchases succeed (ProcessPurchase gets a new transaction).</summary>
        public static bool TestApprovePurchases;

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
        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            var prices = new Dictionary<string, decimal>();
            foreach (var entry in (Environment.GetEnvironmentVariable("GAME_IAP_PRICES") ?? "").Split(';', StringSplitOptions.RemoveEmptyEntries))
            {
                var pair = entry.Split('=');
                prices[pair[0].Trim()] = decimal.Parse(pair[1], CultureInfo.InvariantCulture);
            }
            var currency = Environment.GetEnvironmentVariable("GAME_IAP_CURRENCY") ?? "USD";

            var store = new Store(listener);
            foreach (var definition in builder.products)
            {
                prices.TryGetValue(definition.id, out var price);
                store.products.all.Add(new Product
                {
                    definition = definition,
                    availableToPurchase = true,
                    metadata = new ProductMetadata
                    {
                        localizedPrice = price,
                        isoCurrencyCode = currency,
                        localizedPriceString = price.ToString("0.00", CultureInfo.InvariantCulture) + " " + currency
                    }
                });
            }
            listener.OnInitialized(store, store);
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
                if (!StandardPurchasingModule.TestApprovePurchases)
                {
                    listener.OnPurchaseFailed(product, PurchaseFailureReason.ProductUnavailable);
                    return;
                }
                product.transactionID = Guid.NewGuid().ToString();
                product.receipt = Newtonsoft.Json.JsonConvert.SerializeObject(new
                {
                    Store = "TestStore",
                    TransactionID = product.transactionID,
                    Payload = Newtonsoft.Json.JsonConvert.SerializeObject(new { json = "{\"productId\":\"" + product.definition.id + "\"}", signature = "" })
                });
                listener.ProcessPurchase(new PurchaseEventArgs { purchasedProduct = product });
            }
        }
    }
}
