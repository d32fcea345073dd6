// Stand-in for Unity IAP's UnityEngine.Purchasing.ConfigurationBuilder (billing is not rebuilt).
using System.Collections.Generic;
using UnityEngine.Purchasing.Extension;

namespace UnityEngine.Purchasing
{
    /// <summary>
    /// Collects the product definitions handed to UnityPurchasing.Initialize.
    /// </summary>
    public class ConfigurationBuilder
    {
        private readonly List<ProductDefinition> _products = new List<ProductDefinition>();

        private ConfigurationBuilder()
        {
        }

        internal IEnumerable<ProductDefinition> products
        {
            get { return _products; }
        }

        public static ConfigurationBuilder Instance(IPurchasingModule first, params IPurchasingModule[] rest)
        {
            return new ConfigurationBuilder();
        }

        /// <summary>
        /// A definition whose id is already present is skipped, as in Unity IAP.
        /// </summary>
        public ConfigurationBuilder AddProducts(IEnumerable<ProductDefinition> products)
        {
            foreach (var product in products)
            {
                if (_products.Exists(p => p.id == product.id))
                    continue;
                _products.Add(product);
            }
            return this;
        }
    }
}
