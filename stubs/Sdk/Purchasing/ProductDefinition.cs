// Stand-in for Unity IAP's UnityEngine.Purchasing.ProductDefinition and ProductType (billing is not rebuilt).
namespace UnityEngine.Purchasing
{
    public enum ProductType
    {
        Consumable,
        NonConsumable,
        Subscription
    }

    /// <summary>
    /// A product's id in the game and in the store; without a store id both are the same.
    /// </summary>
    public class ProductDefinition
    {
        public ProductDefinition(string id, ProductType type) : this(id, id, type)
        {
        }

        public ProductDefinition(string id, string storeSpecificId, ProductType type)
        {
            this.id = id;
            this.storeSpecificId = storeSpecificId;
            this.type = type;
        }

        public string id { get; private set; }

        public string storeSpecificId { get; private set; }

        public ProductType type { get; private set; }
    }
}
