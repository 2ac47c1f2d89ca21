// Stand-in for the licensing agent SDK (Sp.Agent.Storage.Internal): the stores of a product, each a
// folder that holds one sub-folder per configuration.
using System.Collections.Generic;
using System.IO;

namespace Sp.Agent.Storage.Internal
{
    public class ProductStores
    {
        public ProductStores(string configurationFolder) { ConfigurationFolder = configurationFolder; }

        internal string ConfigurationFolder { get; }
    }

    public class Store
    {
        private readonly string folder;

        public Store(string folder) { this.folder = folder; }

        public string GetFolder(string configurationName) => Path.Combine(folder, configurationName);
    }

    public class Stores
    {
        private readonly List<Store> stores;

        internal Stores(IEnumerable<Store> stores) { this.stores = new List<Store>(stores); }

        public IEnumerable<Store> All() => stores;
    }

    public static class ProductStoresExtensions
    {
        public static Stores Configuration(this ProductStores that) => new Stores(new[] { new Store(that.ConfigurationFolder) });
    }
}
