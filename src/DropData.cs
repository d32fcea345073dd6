/*
 * Serialized drop record whose Data struct holds typed arrays of boosts, currencies, feed, skins
 * and skin chests, plus single pet, key and bird values. GetDropWithWeight collects the four
 * weightable arrays into a list without null or empty ones and also stores it in _dropWithWeight.
 * Count lookups return the count of the first matching entry or 0, and the array getters return an
 * empty array instead of null so that callers such as Drops can loop without checks.
 */
using System;
using System.Collections.Generic;
[Serializable]
public class DropData
{
    [UnityEngine.SerializeField] private int id;
    [UnityEngine.SerializeField] public Data data;
    public List<IDropWeightable[]> _dropWithWeight;

    public List<IDropWeightable[]> GetDropWithWeight()
    {
        // The list is rebuilt on every call, replacing the previous one, in a fixed order: skin
        // rarity, currency, boost, skin.
        _dropWithWeight = new List<IDropWeightable[]>()
        {
            data.skinRarity,
            data.currency,
            data.boost,
            data.skin
        };
        for (var i = 0; i < _dropWithWeight.Count; i++)
        {
            // Stepping i back after RemoveAt keeps the next array from being skipped: with
            // skinRarity null, currency of two entries, boost empty and skin of one, the result is
            // [currency, skin].
            if (_dropWithWeight[i] == null || _dropWithWeight[i].Length == 0)
            {
                _dropWithWeight.RemoveAt(i);
                i--;
            }
        }
        return _dropWithWeight;
    }

    /// <summary>
    /// Returns the count of the first boost with this id; later entries with the same id are
    /// ignored, and null boost data gives 0.
    /// </summary>
    public int GetBoostCount(int boostId)
    {
        if (data.boost == null)
        {
            return 0;
        }
        foreach (var boost in data.boost)
        {
            if (boost.boostID == boostId)
            {
                return boost.count;
            }
        }
        return 0;
    }

    /// <summary>
    /// Same first-match rule for currencies, with 0 when none match or the array is null.
    /// </summary>
    public int GetCurrencyCount(int currencyId)
    {
        if (data.currency == null)
        {
            return 0;
        }
        foreach (var currency in data.currency)
        {
            if (currency.currency == currencyId)
            {
                return currency.count;
            }
        }
        return 0;
    }

    /// <summary>
    /// Same rule for feed entries, matched on feedID.
    /// </summary>
    public int GetFeedCount(int feedId)
    {
        if (data.feed == null)
        {
            return 0;
        }
        foreach (var feed in data.feed)
        {
            if (feed.feedID == feedId)
            {
                return feed.count;
            }
        }
        return 0;
    }

    public Data.DropDataCurrency[] GetCurrency()
    {
        // Returns an empty array instead of null so callers can iterate without a null check.
        return data.currency ?? new Data.DropDataCurrency[0];
    }

    public Data.DropDataBoost[] GetBoosts()
    {
        return data.boost ?? new Data.DropDataBoost[0];
    }

    public Data.DropDataFeed[] GetFeed()
    {
        return data.feed ?? new Data.DropDataFeed[0];
    }

    public int GetPet()
    {
        // The pet id is stored as smallpet; an unset value is 0.
        return data.smallpet;
    }

    public int GetBird()
    {
        return data.bird;
    }

    [Serializable]
    public struct Data
    {
        public DropDataBoost[] boost;
        public DropDataCurrency[] currency;
        public DropDataFeed[] feed;
        public int smallpet;
        public int key;
        public int bird;
        public DropDataSkin[] skinRarity;
        public DropDataSkinChest[] skinChest;
        public DropDataSkinPet[] skin;

        [Serializable]
        public class DropDataBoost : IDropWeightable
        {
            public int boostID;
            public int count;
            public float weight;
            public float innerWeight;

            public float Weight => weight;
            public float InnerWeight => innerWeight;
        }

        [Serializable]
        public class DropDataCurrency : IDropWeightable
        {
            public int currency;
            public int count;
            public float weight;
            public float innerWeight;

            public float Weight => weight;
            public float InnerWeight => innerWeight;
        }

        [Serializable]
        public class DropDataSkin : IDropWeightable
        {
            public int skinRarity;
            public float weight;
            public float innerWeight;

            public float Weight => weight;
            public float InnerWeight => innerWeight;
        }

        [Serializable]
        public class DropDataSkinPet : IDropWeightable
        {
            public int id;
            public float weight;
            public float innerWeight;

            public float Weight => weight;
            public float InnerWeight => innerWeight;
        }

        [Serializable]
        public struct DropDataFeed
        {
            public int feedID;
            public int count;
        }

        [Serializable]
        public struct DropDataSkinChest
        {
            public int id;
        }
    }
}
