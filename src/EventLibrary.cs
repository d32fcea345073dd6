/*
 * Looks up event definitions in a single shared library instance. Items are fetched by id,
 * filtered by end time, picked as the active first-win event, or matched by one of their level
 * rules. Time checks compare against ZalmeNex.PFExtension.GetTimestamp(). Items is not cached and
 * calls GetItems on every read.
 */
using System.Collections.Generic;

[System.Serializable]
public class EventLibrary : BaseLibrary
{
    public static readonly EventLibrary Instance = new EventLibrary();

    public class EventType
    {
        public const string UNDEFINED = "undefined";
        public const string SIMPLE = "simple";
        public const string SUPER = "super";
        public const string AUTO = "auto";
        public const string FIRST_WIN = "firstwin";
    }

    public EventLibItem GetItem(int id)
    {
        return (EventLibItem)GetBaseItem(id);
    }

    public List<EventLibItem> GetItemsNotEnded()
    {
        var items = GetItems<EventLibItem>();
        // The end time must be strictly later than now, so an event ending exactly at the current
        // timestamp is dropped.
        return items.FindAll(o => o.end > ZalmeNex.PFExtension.GetTimestamp());
    }

    public EventLibItem GetFirstWinEvent()
    {
        EventLibItem firstWinEvent = null;
        // Both bounds are inclusive. The loop keeps overwriting, so when several first-win events
        // are active the last one in Items order is returned; it returns null when none is active.
        foreach (var eventLibItem in Items)
        {
            if (eventLibItem.start <= ZalmeNex.PFExtension.GetTimestamp() 
                && eventLibItem.end >= ZalmeNex.PFExtension.GetTimestamp()
                && eventLibItem.type == EventType.FIRST_WIN) 
            { 
                firstWinEvent = eventLibItem;
            } 
        }
        return firstWinEvent;
    }


    /// <summary>
    /// Returns the first event whose levels contain a rule for levelId, or null if there is none.
    /// </summary>
    public EventLibItem GetBuyLevelId(int levelId)
    {
        foreach (var libItem in Items)
        {
            foreach (var levelRule in libItem.levels)
            {
                if (levelRule.level == levelId)
                {
                    return libItem;
                }
            }
        }

        return null;
    }

    public List<EventLibItem> Items => GetItems<EventLibItem>();
}
