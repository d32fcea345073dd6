/*
 * Describes news entries such as events, offers and updates, with text, dates, targeting,
 * per-platform active flags and drops. Init turns the raw drop array into the Drops object exposed
 * by Drop, which stays null until Init has run. NewsLibrary returns items by id and names the type
 * strings.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class NewsLibItem : BaseLibItem
{
    public string description;
    public string type;
    public string action;
    public string button;
    public string dateStart;
    public string dateEnd;
    public int targeting;
    public DropData[] drop;

    public List<NewsPlatform> platforms;

    Drops _drop;

    public Drops Drop
    {
        get { return _drop; }
    }

    public override void Init()
    {
        _drop = new Drops(drop);
    }
}

[Serializable]
public class NewsPlatform
{
    public string platform;
    public bool active;
}

[Serializable]
public class NewsLibrary : BaseLibrary
{
    public static readonly NewsLibrary Instance = new NewsLibrary();

    /// <summary>
    /// An empty type string means the entry has no type.
    /// </summary>
    public const string TYPE_NONE = "";
    public const string TYPE_EVENT = "event";
    public const string TYPE_OFFER = "offer";
    public const string TYPE_UPDATE = "update";

    public NewsLibItem GetItem(int id)
	{
        return (NewsLibItem) GetBaseItem(id);
    }
}
