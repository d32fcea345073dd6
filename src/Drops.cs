/*
 * Aggregates an array of DropData records into totals: currency amounts by kind, summed boost and
 * feed counts per id, a pet id and a key flag. The constructor does all the work in one pass,
 * reading each record through DropData's null-safe array getters; the two First methods then
 * report the first id in the boost or feed maps.
 */
using System.Collections.Generic;
public class Drops
{
    public int petId;
    public bool hasKey;
    public CurrencyDrop currency = new CurrencyDrop();
    public Dictionary<int, int> boosts = new Dictionary<int, int>();
    public Dictionary<int, int> feed = new Dictionary<int, int>();

    /// <summary>
    /// data must be non-null; a null array throws in the foreach.
    /// </summary>
    public Drops(DropData[] data)
    {
        foreach (var dropData in data)
        {
            foreach (var currencyData in dropData.GetCurrency())
            {
                // Currency 1 adds to paw, 2 to crystal and 3 to key; any other currency id is left
                // out.
                if (currencyData.currency == 1)
                {
                    currency.paw += currencyData.count;
                }
                if (currencyData.currency == 2)
                {
                    currency.crystal += currencyData.count;
                }
                if (currencyData.currency == 3)
                {
                    currency.key += currencyData.count;
                }
            }

            foreach (var boost in dropData.GetBoosts())
            {
                // Counts for a repeated id add up: boost 7 with count 2 in one record and count 1
                // in another gives boosts[7] = 3.
                if (boosts.ContainsKey(boost.boostID))
                {
                    boosts[boost.boostID] += boost.count;
                }
                else
                {
                    boosts.Add(boost.boostID, boost.count);
                }
            }

            foreach (var feedData in dropData.GetFeed())
            {
                if (feed.ContainsKey(feedData.feedID))
                {
                    feed[feedData.feedID] += feedData.count;
                }
                else
                {
                    feed.Add(feedData.feedID, feedData.count);
                }
            }

            // petId takes the next record's smallpet while it is below 1, so the first value of at
            // least 1 wins: smallpets 0, 4, 7 give 4. If none reaches 1, the last record's value
            // remains.
            if (petId < 1)
            {
                petId = dropData.GetPet();
            }
            // hasKey becomes true once any record has a nonzero key and stays true.
            hasKey |= dropData.data.key != 0;
        }
    }

    public int GetFirstBoostId()
    {
        // Returns the first key the dictionary enumerates, or 0 when there are no boosts;
        // Dictionary does not promise any particular order.
        foreach (var boost in boosts)
        {
            return boost.Key;
        }
        return 0;
    }

    public int GetFirstFeedId()
    {
        foreach (var feedItem in feed)
        {
            return feedItem.Key;
        }
        return 0;
    }
}
