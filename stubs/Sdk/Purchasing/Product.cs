// Stand-in for Unity IAP's UnityEngine.Purchasing.Product, ProductMetadata and ProductCollection (billing is not rebuilt).
using System.Collections.Generic;

namespace UnityEngine.Purchasing
{
    /// <summary>
    /// A store product: its definition, its store metadata (price) and, after a paid purchase, its receipt.
    /// </summary>
    public class Product
    {
        internal Product(ProductDefinition definition, ProductMetadata metadata)
        {
            this.definition = definition;
            this.metadata = metadata;
            availableToPurchase = true;
        }

        public ProductDefinition definition { get; private set; }

        public ProductMetadata metadata { get; private set; }

        public bool availableToPurchase { get; internal set; }

        /// <summary>
        /// Null until a paid purchase of this product produced one.
        /// </summary>
        public string receipt { get; internal set; }
    }

    /// <summary>
    /// The store's localized description of a product.
    /// </summary>
    public class ProductMetadata
    {
        public ProductMetadata(string priceString, string title, string description, string currencyCode, decimal localizedPrice)
        {
            localizedPriceString = priceString;
            isoCurrencyCode = currencyCode;
            this.localizedPrice = localizedPrice;
        }

        public string localizedPriceString { get; private set; }

        public string isoCurrencyCode { get; private set; }

        public decimal localizedPrice { get; private set; }
    }

    /// <summary>
    /// The products the store knows, looked up by game id or store id.
    /// </summary>
    public class ProductCollection
    {
        private readonly List<Product> _products;

        internal ProductCollection(List<Product> products)
        {
            _products = products;
        }

        public Product WithID(string id)
        {
            return _products.Find(p => p.definition.id == id);
        }

        public Product WithStoreSpecificID(string id)
        {
            return _products.Find(p => p.definition.storeSpecificId == id);
        }
    }
}
