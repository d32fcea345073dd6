/*
 * Singleton catalog of daily item entries; GetItem casts the base lookup to DailyItemLibItem.
 */
using System;
[Serializable]
public class DailyItemLibrary : BaseLibrary
{
    public static readonly DailyItemLibrary Instance = new DailyItemLibrary();

    public DailyItemLibrary()
    {
    }

    public DailyItemLibItem GetItem(int id)
    {
        return (DailyItemLibItem)GetBaseItem(id);
    }
}
