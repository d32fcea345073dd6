/*
 * Describes purchasable market items and searches them by what they drop. Each item keeps its
 * serialized price and drop arrays and builds Price and Drops wrappers from them in Init, so Price
 * and Drop are null until Init runs. MarketLibrary looks items up by id or scans all items for one
 * whose drops include a given boost.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class MarketLibItem : BaseLibItem, IPurchasable
{
    public Price Price { get { return _price; } }
    public Drops Drop { get { return _drop; } }

    [UnityEngine.SerializeField]
    PriceData[] price;

    Price _price;

    [UnityEngine.SerializeField]
    public DropData[] drop;

    Drops _drop;

    public override void Init()
    {
        _price = new Price(price);
        _drop = new Drops(drop);
    }

    public int GetDropBoostCount(int boostId)
    {
        // Returns the first non-zero boost count found across the drop entries, in array order, or
        // 0 when no entry grants the boost.
        foreach (DropData dropItem in drop)
        {
            int count = dropItem.GetBoostCount(boostId);

            if (count > 0)
            {
                return count;
            }
        }
        return 0;
    }
}

[Serializable]
public class MarketLibrary : BaseLibrary
{
	public static readonly MarketLibrary Instance = new MarketLibrary();

	public MarketLibItem GetItem(int id)
    {
        return (MarketLibItem) GetBaseItem(id);
    }

    public MarketLibItem FindItemWithDropBoost(int boostId)
    {
        // Returns the first match in dictionary enumeration order; every stored item must be a
        // MarketLibItem or the cast throws.
        foreach (KeyValuePair<int, BaseLibItem> item in itemsDict)
        {
            MarketLibItem market = (MarketLibItem)item.Value;
            if (market.Drop.boosts.ContainsKey(boostId) && market.Drop.boosts[boostId] > 0)
            {
                return (MarketLibItem)item.Value;
            }
        }

        return null;
    }

    public MarketLibItem FindItemWithDropBoostAndCount(int boostId, int count)
    {
        foreach (KeyValuePair<int, BaseLibItem> item in itemsDict)
        {
            MarketLibItem market = (MarketLibItem)item.Value;
            // count is matched against how many different boosts the item drops, not against the
            // amount of this boost; for example, with boostId 5, count 2 finds an item dropping
            // boosts 5 and 7.
            if (market.Drop.boosts.ContainsKey(boostId) && market.Drop.boosts[boostId] > 0 &&
                market.Drop.boosts.Count == count)
            {
                return (MarketLibItem)item.Value;
            }
        }

        return null;
    }
}
