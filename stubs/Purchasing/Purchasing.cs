// Stand-in of Unity IAP (UnityEngine.Purchasing): a store kept in memory that lists the builder's
// products found in its catalogue (FakeStore.Catalogue: each product's price and title, as entered
// in the store's console). Purchases are never paid
// unless a test pays the next one with FakeStore.PayNextPurchase(). Answers come a frame later.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace UnityEngine.Purchasing
{
    /// <summary>
    /// Builds a store in memory from the products the builder added, keeps only those whose
    /// store-specific id is in FakeStore.Catalogue, and answers each call a frame later through the
    /// listener. Non-consumable purchases are kept in static state until the host resets, so a
    /// store made by a later Initialize starts with their receipts.
    /// </summary>
    public enum ProductType { Consumable, NonConsumable, Subscription }

    public enum PurchaseFailureReason { PurchasingUnavailable, ExistingPurchasePending, ProductUnavailable, PaymentDeclined, DuplicateTransaction, UserCancelled, Unknown }

    public enum InitializationFailureReason { PurchasingUnavailable, NoProductsAvailable }

    public enum PurchaseProcessingResult { Complete, Pending }

    public static class GooglePlay { public const string Name = "GooglePlay"; }
    public static class AppleAppStore { public const string Name = "AppleAppStore"; }
    public static class AmazonApps { public const string Name = "AmazonApps"; }
    public static class TizenStore { public const string Name = "TizenStore"; }

    /// <summary>Store-specific ids of a product: { {id, storeName, storeName...}, ... }.</summary>
    public class IDs : IEnumerable<KeyValuePair<string, string>>
    {
        private readonly Dictionary<string, string> byStore = new Dictionary<string, string>();

        public void Add(string id, params string[] stores) { foreach (var store in stores) byStore[store] = id; }

        internal string For(string store, string fallback) { return byStore.TryGetValue(store, out var id) ? id : fallback; }

        public IEnumerator<KeyValuePair<string, string>> GetEnumerator() { return byStore.GetEnumerator(); }

        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class StandardPurchasingModule
    {
        public static StandardPurchasingModule Instance() { return new StandardPurchasingModule(); }
    }

    public class ConfigurationBuilder
    {
        internal readonly List<ProductDefinition> products = new List<ProductDefinition>();

        /// <summary>
        /// The module argument is ignored here, whereas Unity IAP's ConfigurationBuilder takes its
        /// store setup from the modules passed in.
        /// </summary>
        public static ConfigurationBuilder Instance(StandardPurchasingModule module) { return new ConfigurationBuilder(); }

        public ConfigurationBuilder AddProduct(string id, ProductType type, IDs storeIDs)
        {
            products.RemoveAll(p => p.id == id);
            products.Add(new ProductDefinition(id, storeIDs == null ? id : storeIDs.For(FakeStore.Name, id), type));
            return this;
        }
    }

    public class ProductDefinition
    {
        internal ProductDefinition(string id, string storeSpecificId, ProductType type) { this.id = id; this.storeSpecificId = storeSpecificId; this.type = type; }

        public string id { get; private set; }
        public string storeSpecificId { get; private set; }
        public ProductType type { get; private set; }
    }

    public class ProductMetadata
    {
        public string localizedPriceString { get; internal set; }
        public string localizedTitle { get; internal set; }
    }

    public class Product
    {
        internal Product(ProductDefinition definition, (string price, string title) entry)
        {
            this.definition = definition;
            metadata = new ProductMetadata { localizedPriceString = entry.price, localizedTitle = entry.title };
        }

        public ProductDefinition definition { get; private set; }
        public ProductMetadata metadata { get; private set; }
        /// <summary>
        /// Always true in this stub. In Unity IAP this flag shows whether the store returned the
        /// product, and products the store lacks stay in the collection marked unavailable, while
        /// this stub drops them.
        /// </summary>
        public bool availableToPurchase { get { return true; } }
        public string transactionID { get; internal set; }
        public string receipt { get; internal set; }
        public bool hasReceipt { get { return !string.IsNullOrEmpty(receipt); } }
    }

    public class ProductCollection
    {
        internal ProductCollection(Product[] all) { this.all = all; }

        public Product[] all { get; private set; }

        public Product WithID(string id) { return all.FirstOrDefault(p => p.definition.id == id); }
    }

    public class PurchaseEventArgs
    {
        internal PurchaseEventArgs(Product product) { purchasedProduct = product; }

        public Product purchasedProduct { get; private set; }
    }

    public interface IStoreListener
    {
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);
        void OnInitializeFailed(InitializationFailureReason error);
        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
        void OnPurchaseFailed(Product product, PurchaseFailureReason reason);
    }

    public interface IStoreController
    {
        ProductCollection products { get; }
        void InitiatePurchase(Product product);
    }

    public interface IExtensionProvider
    {
        T GetExtension<T>() where T : class;
    }

    public interface IAppleExtensions
    {
        void RestoreTransactions(Action<bool> callback);
    }

    public static class UnityPurchasing
    {
        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            var store = new FakeStore(listener, builder.products);
            Host.Schedule(0, () =>
            {
                if (store.products.all.Length == 0) listener.OnInitializeFailed(InitializationFailureReason.NoProductsAvailable);
                else listener.OnInitialized(store, store);
            });
        }
    }

    /// <summary>The store itself. Tests pay a purchase with PayNextPurchase; nothing else does.</summary>
    public sealed class FakeStore : IStoreController, IExtensionProvider, IAppleExtensions
    {
        public const string Name = "fake";

        /// <summary>The store's catalogue: price and title of each product id it sells.</summary>
        public static readonly Dictionary<string, (string price, string title)> Catalogue = new Dictionary<string, (string, string)>
        {
            { "com.bravinor.hex.nd.hints.pack1", ("$1.99", "Hints pack 1") },
            { "com.bravinor.hex.nd.hints.pack1.1", ("$1.99", "Hints pack 1") },
            { "com.bravinor.hex.nd.hints.pack2", ("$3.99", "Hints pack 2") },
            { "com.bravinor.hex.nd.hints.pack3", ("$5.99", "Hints pack 3") },
            { "com.bravinor.hex.nd.hints.pack4", ("$14.99", "Hints pack 4") },
            { "com.bravinor.hex.nd.hints.unlimited_pack", ("$19.99", "Unlimited hints") },
            { "com.bravinor.hex.nd.master.pack1", ("$1.99", "Master pack") },
            { "com.bravinor.hex.nd.offers.pack1", ("$1.99", "Hints + no ads") },
            { "com.bravinor.hex.nd.offers.pack2", ("$2.99", "Hints + Master pack") },
            { "com.bravinor.hex.nd.offers.pack3", ("$15.99", "Unlimited hints offer") },
            { "com.bravinor.hex.nd.offers.pack4", ("$1.99", "Master pack + no ads") },
        };

        private static bool payNext;
        private static int transactions;
        private static readonly Dictionary<string, (string transaction, string receipt)> owned = new Dictionary<string, (string, string)>();

        private readonly IStoreListener listener;
        private Product pending;

        static FakeStore() { Host.OnReset += () => { payNext = false; transactions = 0; owned.Clear(); }; }

        /// <summary>Test hook: the next InitiatePurchase is paid (ends in ProcessPurchase).</summary>
        public static void PayNextPurchase() { payNext = true; }

        internal FakeStore(IStoreListener listener, IEnumerable<ProductDefinition> definitions)
        {
            this.listener = listener;
            products = new ProductCollection(definitions.Where(d => Catalogue.ContainsKey(d.storeSpecificId))
                .Select(d => new Product(d, Catalogue[d.storeSpecificId])).ToArray());
            foreach (var p in products.all)
                if (owned.TryGetValue(p.definition.id, out var o)) { p.transactionID = o.transaction; p.receipt = o.receipt; }
        }

        public ProductCollection products { get; private set; }

        public T GetExtension<T>() where T : class { return this as T; }

        public void InitiatePurchase(Product product)
        {
            bool paid = payNext;
            payNext = false;
            PurchaseFailureReason? failure = null;
            if (pending != null) failure = PurchaseFailureReason.ExistingPurchasePending;
            else if (product == null || !products.all.Contains(product)) failure = PurchaseFailureReason.ProductUnavailable;
            else if (product.definition.type != ProductType.Consumable && product.hasReceipt) failure = PurchaseFailureReason.DuplicateTransaction;
            else if (!paid) failure = PurchaseFailureReason.PaymentDeclined;
            if (failure != null)
            {
                Debug.Log("FakeStore: purchase of " + product?.definition.id + " failed: " + failure);
                Host.Schedule(0, () => listener.OnPurchaseFailed(product, failure.Value));
                return;
            }
            pending = product;
            string transaction = "fake-transaction-" + (++transactions);
            string payload = JsonConvert.SerializeObject(new { productId = product.definition.storeSpecificId, transactionId = transaction });
            product.transactionID = transaction;
            product.receipt = JsonConvert.SerializeObject(new { Store = Name, TransactionID = transaction, Payload = payload });
            if (product.definition.type != ProductType.Consumable) owned[product.definition.id] = (transaction, product.receipt);
            Debug.Log("FakeStore: purchase of " + product.definition.id + " paid, " + transaction);
            Host.Schedule(0, () => Deliver(product));
        }

        private void Deliver(Product product)
        {
            var result = listener.ProcessPurchase(new PurchaseEventArgs(product));
            if (result != PurchaseProcessingResult.Complete) return;
            pending = null;
            if (product.definition.type == ProductType.Consumable) { product.receipt = null; product.transactionID = null; }
        }

        /// <summary>Delivers again the non-consumables already paid for; there is nothing else to find.</summary>
        public void RestoreTransactions(Action<bool> callback)
        {
            Host.Schedule(0, () =>
            {
                foreach (var p in products.all.Where(p => p.definition.type != ProductType.Consumable && p.hasReceipt))
                    listener.ProcessPurchase(new PurchaseEventArgs(p));
                callback?.Invoke(true);
            });
        }
    }
}
