/*
 * Holds feed items linked to pets by petId and looks them up by id or by pet through a single
 * shared instance; FeedPriceData pairs a feed item id with a count.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class FeedLibItem : BaseLibItem
{
    public int petId;

    public override void Init()
    {
    }
}

[Serializable]
public class FeedLibrary : BaseLibrary
{
    public static readonly FeedLibrary Instance = new FeedLibrary();

    public FeedLibItem GetItem(int id)
    {
        return (FeedLibItem)GetBaseItem(id);
    }

    public FeedLibItem GetItemByPetId(int id)
    {
        List<FeedLibItem> items = GetItems<FeedLibItem>();

        // Returns the first feed whose petId matches, or null when no feed lists that pet.
        FeedLibItem libItem = items.Find(it => it.petId == id);

        return libItem;
    }
}

[Serializable]
public class FeedPriceData
{
    public int item;
    public int count;

    public FeedPriceData(int feedId, int feedCount)
    {
        item = feedId;
        count = feedCount;
    }
}
