// Stand-in for Unity IAP (UnityEngine.Purchasing): a store with no payment behind it. Initialize lists a product for each id the game adds; a purchase fails as declined unless a test sets StandInStore.PaysPurchases, and then the product gets a receipt that the game's own validator must check. Answers arrive on the next frame.
using System;
using System.Collections.Generic;

namespace UnityEngine.Purchasing
{
    // The test hook: false (declined) by default and again after EngineLoop.Reset.
    public static class StandInStore
    {
        public static bool PaysPurchases;

        static StandInStore()
        {
            EngineLoop.OnReset += () => PaysPurchases = false;
        }
    }

    public interface IPurchasingModule
    {
    }

    public class StandardPurchasingModule : IPurchasingModule
    {
        public static StandardPurchasingModule Instance()
        {
            return new StandardPurchasingModule();
        }
    }

    public enum ProductType
    {
        Consumable
    }

    public class ConfigurationBuilder
    {
        internal readonly List<string> m_ProductIds = new List<string>();

        public static ConfigurationBuilder Instance(IPurchasingModule module)
        {
            return new ConfigurationBuilder();
        }

        public ConfigurationBuilder AddProduct(string id, ProductType type)
        {
            // The product type is dropped here, unlike Unity IAP, which keeps it in the product
            // definition as definition.type.
            m_ProductIds.Add(id);
            return this;
        }
    }

    public enum InitializationFailureReason
    {
    }

    public enum PurchaseFailureReason
    {
        PaymentDeclined
    }

    public enum PurchaseProcessingResult
    {
        Complete
    }

    public interface IStoreListener
    {
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);
        void OnInitializeFailed(InitializationFailureReason error);
        void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason);
        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args);
    }

    public interface IStoreController
    {
        ProductCollection products { get; }
        void InitiatePurchase(Product product);
    }

    public interface IExtensionProvider
    {
    }

    public static class UnityPurchasing
    {
        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            List<Product> products = new List<Product>();
            foreach (string id in builder.m_ProductIds)
            {
                products.Add(new Product(id));
            }
            StoreController controller = new StoreController(listener, new ProductCollection(products.ToArray()));
            // Initialization always succeeds here, on the next frame, so OnInitializeFailed is
            // never called; Unity IAP calls it when the store is unavailable or no product can be
            // fetched.
            EngineLoop.NextFrame(() => listener.OnInitialized(controller, controller));
        }
    }

    class StoreController : IStoreController, IExtensionProvider
    {
        static int s_TransactionCount;

        readonly IStoreListener m_Listener;

        public StoreController(IStoreListener listener, ProductCollection products)
        {
            m_Listener = listener;
            this.products = products;
        }

        public ProductCollection products { get; private set; }

        public void InitiatePurchase(Product product)
        {
            EngineLoop.NextFrame(() =>
            {
                if (StandInStore.PaysPurchases)
                {
                    s_TransactionCount++;
                    product.receipt = "{\"Store\":\"StandInStore\",\"TransactionID\":\"" + s_TransactionCount + "\",\"Payload\":\"\"}";
                    // The PurchaseProcessingResult returned here is ignored, unlike Unity IAP,
                    // where a Pending result keeps the transaction open until
                    // ConfirmPendingPurchase is called.
                    m_Listener.ProcessPurchase(new PurchaseEventArgs(product));
                }
                else
                {
                    m_Listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
                }
            });
        }
    }

    public class ProductCollection
    {
        internal ProductCollection(Product[] products)
        {
            all = products;
        }

        public Product[] all { get; private set; }

        public Product WithID(string id)
        {
            return Array.Find(all, p => p.definition.id == id);
        }

        // The stand-in store uses the game's ids as its own.
        public Product WithStoreSpecificID(string id)
        {
            return WithID(id);
        }
    }

    public class Product
    {
        internal Product(string id)
        {
            definition = new ProductDefinition(id);
            // The stand-in store lists every product at one price.
            metadata = new ProductMetadata(0.99m, "$0.99", "USD");
            availableToPurchase = true;
        }

        public ProductDefinition definition { get; private set; }

        public ProductMetadata metadata { get; private set; }

        public bool availableToPurchase { get; private set; }

        // Null until the product is paid for.
        public string receipt { get; internal set; }
    }

    public class ProductDefinition
    {
        internal ProductDefinition(string id)
        {
            this.id = id;
        }

        public string id { get; private set; }
    }

    public class ProductMetadata
    {
        internal ProductMetadata(decimal price, string priceString, string currencyCode)
        {
            localizedPrice = price;
            localizedPriceString = priceString;
            isoCurrencyCode = currencyCode;
        }

        public decimal localizedPrice { get; private set; }

        public string localizedPriceString { get; private set; }

        public string isoCurrencyCode { get; private set; }
    }

    public class PurchaseEventArgs
    {
        internal PurchaseEventArgs(Product product)
        {
            purchasedProduct = product;
        }

        public Product purchasedProduct { get; private set; }
    }
}
