/*
 * Bank offer entry holding pricing, drop lists, skipped and bought follow-up ids, and a pig id
 * resolved through PigLibrary. Its store identifier comes from productIdAnd alone; the other
 * product id fields are not read here.
 */
using System;
using System.Collections.Generic;
using UnityEngine.UI;
[Serializable]
public class BankLibItem : BaseLibItem, IPurchasable
{
    /// <summary>
    /// Values of type for the special offers, as BankLibrary.Type.
    /// </summary>
    public static class SpecialOfferType
    {
        public const int fail = (int)BankLibrary.Type.FailSpecialOffer;
        public const int bird = (int)BankLibrary.Type.FirstPay;
    }

    public int karma;
    public int type;
    public int targeting;
    public string description;
    public int currency;
    public int order;
    public int amount;
    public float fakePrice;
    public float price;
    public List<DropData> drop;
    public NextOfferItems next;
    public int pig;

    [UnityEngine.SerializeField] private string productIdAnd;
    [UnityEngine.SerializeField] private string productIdIos;
    [UnityEngine.SerializeField] private string productIdAz;
    [UnityEngine.SerializeField] private string productIdFbgr;
    /// <summary>
    /// BankLibrary.GetItemByStoreId compares against this value.
    /// </summary>
    public string StoreIdentifier { get => productIdAnd; }

    public override void Init()
    {
    }

    public PigLibItem GetPigData()
    {
        // Whatever PigLibrary.GetItem returns for pig is passed through unchanged.
        var item = PigLibrary.Instance.GetItem(pig);
        return item;
    }

    [Serializable]
    public struct NextOfferItems
    {
        public int skipped;
        public int bought;
    }

    private class ListExtender : List<DropData>
    {
    }
}
