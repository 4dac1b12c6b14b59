// Stand-in for UnityEngine.Purchasing.ConfigurationBuilder, IDs, StandardPurchasingModule, GooglePlay, AppleAppStore (Unity IAP): the catalog the game registers before it initialises the store.
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Purchasing.Extension;

namespace UnityEngine.Purchasing.Extension
{
    public interface IPurchasingModule
    {
    }
}

namespace UnityEngine.Purchasing
{
    public class GooglePlay
    {
        public const string Name = "GooglePlay";
    }

    public class AppleAppStore
    {
        public const string Name = "AppleAppStore";
    }

    /// <summary>
    /// The store this device buys from: Google Play on Android, the App Store on iPhone, none elsewhere.
    /// </summary>
    public class StandardPurchasingModule : IPurchasingModule
    {
        private static readonly StandardPurchasingModule instance = new StandardPurchasingModule();

        public static StandardPurchasingModule Instance()
        {
            return instance;
        }

        internal static string StoreName
        {
            get
            {
                if (Application.platform == RuntimePlatform.Android) return GooglePlay.Name;
                if (Application.platform == RuntimePlatform.IPhonePlayer) return AppleAppStore.Name;
                return null;
            }
        }
    }

    /// <summary>A product's id in each store, by store name.</summary>
    public class IDs : IEnumerable<KeyValuePair<string, string>>
    {
        private readonly Dictionary<string, string> ids = new Dictionary<string, string>();

        public void Add(string id, params string[] stores)
        {
            foreach (string store in stores)
                ids[store] = id;
        }

        internal string ForStore(string store)
        {
            string id;
            return store != null && ids.TryGetValue(store, out id) ? id : null;
        }

        public IEnumerator<KeyValuePair<string, string>> GetEnumerator()
        {
            return ids.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class ConfigurationBuilder
    {
        private ConfigurationBuilder()
        {
            products = new HashSet<ProductDefinition>();
        }

        public static ConfigurationBuilder Instance(IPurchasingModule first, params IPurchasingModule[] rest)
        {
            return new ConfigurationBuilder();
        }

        public HashSet<ProductDefinition> products { get; private set; }

        /// <summary>The product's store id is the one given for this device's store, else the product id.</summary>
        public ConfigurationBuilder AddProduct(string id, ProductType type, IDs storeIDs)
        {
            string storeId = storeIDs == null ? null : storeIDs.ForStore(StandardPurchasingModule.StoreName);
            products.Add(new ProductDefinition(id, string.IsNullOrEmpty(storeId) ? id : storeId, type));
            return this;
        }

        public ConfigurationBuilder AddProduct(string id, ProductType type)
        {
            return AddProduct(id, type, null);
        }
    }
}
