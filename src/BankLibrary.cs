/*
 * Singleton catalog of bank offers with lookups by id, by store identifier, and for entries that
 * carry drops.
 */
using System;
using System.Collections.Generic;
[Serializable]
public class BankLibrary : BaseLibrary
{
    public static readonly BankLibrary Instance = new BankLibrary();

    public enum Type
    {
        Simple = 1,
        /// <summary>
        /// Values count up from Simple = 1, so FailSpecialOffer is 2 and FirstPay is 4; inserting a
        /// member shifts every one after it.
        /// </summary>
        FailSpecialOffer,
        SpecialOffer,
        FirstPay,
        NewSpecialOffer,
        MoneyBox,
        Skin
    }

    public BankLibrary()
    {
    }

    public BankLibItem GetItem(int id)
    {
        return (BankLibItem)GetBaseItem(id);
    }

    public BankLibItem GetItemByStoreId(string storeId)
    {
        // Returns the first entry whose StoreIdentifier equals storeId, or null; Items rebuilds
        // the list through GetItems on each access.
        return Items.Find(item => item.StoreIdentifier == storeId);
    }

    public List<BankLibItem> GetItemsWithDrop()
    {
        var items = GetItems<BankLibItem>();
        return items.FindAll(o => o.drop != null);
    }

    public List<BankLibItem> Items { get => GetItems<BankLibItem>(); }
}
