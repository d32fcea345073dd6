/*
 * Maps store ids to bank item ids for purchases, converting to and from a list of save records.
 */
using System.Collections.Generic;
using UnityEngine;

public class UserPurchaesData
{
    public UserPurchaesData()
    {
        UserPurchases = new Dictionary<string, int>();
    }

    public Dictionary<string, int> UserPurchases { get; set; }

    public List<PurchasesSaveData> CreateSave()
    {
        var saveData = new List<PurchasesSaveData>();
        foreach (var kvp in UserPurchases)
        {
            saveData.Add(new PurchasesSaveData
            {
                storeId = kvp.Key,
                bankId = kvp.Value
            });
        }

        return saveData;
    }
    public void LoadFromSave(List<PurchasesSaveData> purchases)
    {
        foreach (var purchase in purchases)
        {
            // Dictionary.Add throws if the same store id appears twice in the saved list.
            UserPurchases.Add(purchase.storeId, purchase.bankId);
        }
    }
    /// <summary>
    /// Looks up the shared user data's purchases rather than this instance's own map, falling back
    /// to the id of the bank library item with that store id.
    /// </summary>
    public int GetForgottenPurchase(string storeId)
    {
        if (UserData.Instance.purchases.UserPurchases.ContainsKey(storeId))
        {
            return UserData.Instance.purchases.UserPurchases[storeId];
        }
        return BankLibrary.Instance.GetItemByStoreId(storeId).id;
    }
}
