/*
 * Singleton catalog of color entries that can return them all as a typed list.
 */
using System;
using System.Collections.Generic;
[Serializable]
public class ColorLibrary : BaseLibrary
{
    public static readonly ColorLibrary Instance = new ColorLibrary();

    public ColorLibrary()
    {
    }

    public ColorLibItem GetItem(int id)
    {
        return (ColorLibItem)GetBaseItem(id);
    }

    public List<ColorLibItem> GetColorLibItems()
    {
        var retList = new List<ColorLibItem>();

        // Copies entries in dictionary enumeration order; any entry that is not a ColorLibItem
        // makes the cast throw.
        foreach (var item in itemsDict)
        {
            retList.Add((ColorLibItem)item.Value);
        }

        return retList;
    }
}
