// Stand-in for Unity IAP's UnityEngine.Purchasing.ProductDefinition and ProductType (billing is not rebuilt).
namespace UnityEngine.Purchasing
{
    public enum ProductType
    {
        Consumable
    }

    /// <summary>
    /// A product's id in the game and in the store (the same id: no store-specific id is given).
    /// </summary>
    public class ProductDefinition
    {
        public ProductDefinition(string id, ProductType type)
        {
            this.id = id;
            storeSpecificId = id;
        }

        public string id { get; private set; }

        public string storeSpecificId { get; private set; }
    }
}
