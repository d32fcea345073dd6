/*
 * Singleton catalog of daily bonus entries, looked up by id or by the day number stored in each
 * entry.
 */
using System;
[Serializable]
public class DailyBonusLibrary : BaseLibrary
{
    public static readonly DailyBonusLibrary Instance = new DailyBonusLibrary();

    public DailyBonusLibrary()
    {
    }

    public DailyBonusLibItem GetItem(int id)
    {
        return (DailyBonusLibItem)GetBaseItem(id);
    }

    /// <summary>
    /// Scans entries in dictionary order and returns the first whose dayNum equals day, so a
    /// duplicate day number is shadowed; no match gives null.
    /// </summary>
    public DailyBonusLibItem GetItemByDay(int day)
    {
        foreach (var t in itemsDict)
        {
            var item = (DailyBonusLibItem)t.Value;
            if (item.dayNum == day)
            {
                return item;
            }
        }
        return null;
    }
}
