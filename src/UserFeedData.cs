/*
 * Accumulates feed amounts per item id in a serialized list, keeping one entry per id and saving
 * after each positive addition.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class UserFeedData
{
    [SerializeField] private List<FeedPriceData> _feed;

    public void AddFeed(int feedId, int feedCount)
    {
        // A zero or negative count changes nothing and does not save.
        if (feedCount <= 0) return;

        if (_feed == null)
            _feed = new List<FeedPriceData>();

        // A repeated id raises the existing count instead of adding an entry.
        FeedPriceData f = _feed.Find(d => d.item == feedId);
		if (f == null)
		{
			f = new FeedPriceData(feedId, feedCount);
			_feed.Add(f);
		}
		else
        f.count += feedCount;
        UserData.Instance.Save();
    }

    public void Clear()
    {
        _feed = null;
    }
}
