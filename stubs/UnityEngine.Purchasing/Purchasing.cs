// Stand-in for the engine's in-app purchasing (UnityEngine.Purchasing): the store initialises with the
// configured products and answers every purchase unpaid (OnPurchaseFailed). No store is reached, and
// nothing here ever delivers a paid purchase; only a test's own ProcessPurchase call can.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Purchasing
{
    public enum ProductType { Consumable, NonConsumable, Subscription }
    public enum InitializationFailureReason { PurchasingUnavailable, NoProductsAvailable, AppNotKnown }
    public enum PurchaseProcessingResult { Complete, Pending }
    public enum PurchaseFailureReason { PurchasingUnavailable, ExistingPurchasePending, ProductUnavailable, SignatureInvalid, UserCancelled, PaymentDeclined, DuplicateTransaction, Unknown }

    public class ProductDefinition
    {
        public string id { get; }
        public string storeSpecificId { get; }
        public ProductType type { get; }
        public ProductDefinition(string id, ProductType type) { this.id = id; storeSpecificId = id; this.type = type; }
    }

    public class Product
    {
        public ProductDefinition definition { get; }
        public bool availableToPurchase { get; }
        /// <summary>
        /// Every product here is available to purchase, while the engine's store sets
        /// availableToPurchase from what the store reports for that product.
        /// </summary>
        public Product(string id, ProductType type) { definition = new ProductDefinition(id, type); availableToPurchase = true; }
    }

    public class ProductCollection
    {
        readonly List<Product> _products;
        internal ProductCollection(List<Product> products) { _products = products; }
        public Product WithID(string id) => _products.FirstOrDefault(p => p.definition.id == id);
    }

    public class PurchaseEventArgs
    {
        public Product purchasedProduct { get; }
        public PurchaseEventArgs(Product purchasedProduct) { this.purchasedProduct = purchasedProduct; }
    }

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
        void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason);
    }

    public interface IPurchasingModule { }

    public class StandardPurchasingModule : IPurchasingModule
    {
        public static StandardPurchasingModule Instance() => new StandardPurchasingModule();
    }

    public class ConfigurationBuilder
    {
        internal readonly List<Product> _products = new List<Product>();
        ConfigurationBuilder() { }
        /// <summary>
        /// Both module arguments are ignored; in the engine the module decides which store the
        /// builder's products are bought from.
        /// </summary>
        public static ConfigurationBuilder Instance(IPurchasingModule module, params IPurchasingModule[] modules) => new ConfigurationBuilder();
        public ConfigurationBuilder AddProduct(string id, ProductType type) { _products.Add(new Product(id, type)); return this; }
    }

    public static class UnityPurchasing
    {
        /// <summary>
        /// OnInitialized is called before Initialize returns and OnInitializeFailed never is; the
        /// engine's purchasing initialises asynchronously and answers later with one or the other.
        /// </summary>
        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder) =>
            listener.OnInitialized(new Store(listener, builder._products), new Extensions());

        class Extensions : IExtensionProvider { }

        /// <summary>The stand-in store: every purchase is answered unpaid.</summary>
        class Store : IStoreController
        {
            readonly IStoreListener _listener;
            public ProductCollection products { get; }
            public Store(IStoreListener listener, List<Product> products) { _listener = listener; this.products = new ProductCollection(products); }
            public void InitiatePurchase(Product product) => _listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
        }
    }
}
