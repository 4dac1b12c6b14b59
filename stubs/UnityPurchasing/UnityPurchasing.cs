// Stand-in for UnityEngine.Purchasing.UnityPurchasing, IStoreController, IExtensionProvider, IAppleExtensions (Unity IAP): a store that answers unpaid. Initialising succeeds with the registered products (no price known); a purchase started by the game stays pending for ever: only a test's own call (CompletePurchase, FailPurchase) ends it.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Purchasing
{
    public interface IStoreController
    {
        ProductCollection products { get; }

        void InitiatePurchase(string productId);

        void ConfirmPendingPurchase(Product product);
    }

    public interface IStoreExtension
    {
    }

    public interface IAppleExtensions : IStoreExtension
    {
        void RestoreTransactions(Action<bool> callback);
    }

    public interface IExtensionProvider
    {
        T GetExtension<T>() where T : IStoreExtension;
    }

    public static class UnityPurchasing
    {
        private static Store store;

        /// <summary>
        /// Answers OnInitialized with every registered product (metadata: the id as title, no price),
        /// or OnInitializeFailed(NoProductsAvailable) when none was registered, as the real store does.
        /// </summary>
        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            var products = builder.products
                .Select(d => new Product(d, new ProductMetadata(string.Empty, d.id, string.Empty, string.Empty, 0m)))
                .ToList();
            if (products.Count == 0)
            {
                store = null;
                listener.OnInitializeFailed(InitializationFailureReason.NoProductsAvailable);
                return;
            }
            store = new Store(listener, new ProductCollection(products));
            listener.OnInitialized(store, store);
        }

        /// <summary>Stand-in only: the ids of the purchases started and not ended yet, oldest first.</summary>
        public static List<string> PendingPurchases
        {
            get { return store == null ? new List<string>() : store.pending.ToList(); }
        }

        /// <summary>Stand-in only: the ids of the purchases the game confirmed, oldest first.</summary>
        public static List<string> ConfirmedPurchases
        {
            get { return store == null ? new List<string>() : store.confirmed.ToList(); }
        }

        /// <summary>
        /// Stand-in only, for a test: the store reports the product as bought with this receipt
        /// (ProcessPurchase). The purchase stays pending until the game confirms it, unless the
        /// listener answers Complete.
        /// </summary>
        public static void CompletePurchase(string productId, string receipt, string transactionId)
        {
            Product product = store.products.WithID(productId);
            product.receipt = receipt;
            product.transactionID = transactionId;
            if (!store.pending.Contains(productId))
                store.pending.Add(productId);
            if (store.listener.ProcessPurchase(new PurchaseEventArgs(product)) == PurchaseProcessingResult.Complete)
                store.Confirm(productId);
        }

        /// <summary>Stand-in only, for a test: the store reports the purchase as failed.</summary>
        public static void FailPurchase(string productId, PurchaseFailureReason reason)
        {
            store.pending.Remove(productId);
            store.listener.OnPurchaseFailed(store.products.WithID(productId), reason);
        }

        private class Store : IStoreController, IExtensionProvider, IAppleExtensions
        {
            public readonly IStoreListener listener;
            public readonly List<string> pending = new List<string>();
            public readonly List<string> confirmed = new List<string>();

            public Store(IStoreListener listener, ProductCollection products)
            {
                this.listener = listener;
                this.products = products;
            }

            public ProductCollection products { get; private set; }

            /// <summary>
            /// Nothing is charged: the purchase waits. An unknown id, or one already pending, fails
            /// at once as the real store does.
            /// </summary>
            public void InitiatePurchase(string productId)
            {
                Product product = products.WithID(productId);
                if (product == null)
                {
                    listener.OnPurchaseFailed(null, PurchaseFailureReason.ProductUnavailable);
                    return;
                }
                if (pending.Contains(productId))
                {
                    listener.OnPurchaseFailed(product, PurchaseFailureReason.ExistingPurchasePending);
                    return;
                }
                pending.Add(productId);
            }

            public void ConfirmPendingPurchase(Product product)
            {
                if (product != null)
                    Confirm(product.definition.id);
            }

            public void Confirm(string productId)
            {
                if (pending.Remove(productId))
                    confirmed.Add(productId);
            }

            public T GetExtension<T>() where T : IStoreExtension
            {
                return this is T ? (T)(object)this : default(T);
            }

            /// <summary>Nothing was ever paid, so nothing comes back; the restore itself succeeds.</summary>
            public void RestoreTransactions(Action<bool> callback)
            {
                callback(true);
            }
        }
    }
}
