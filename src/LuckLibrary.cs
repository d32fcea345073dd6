/*
 * Defines luck option records: each item holds options with an id plus checkpoint and win-rate
 * values, Init leaves them as loaded, and LuckLibrary casts the base item found by id to
 * LuckLibItem.
 */
using System;

[Serializable]
public class LuckLibItem : BaseLibItem
{
    public LuckOptions[] options;

    public override void Init()
    {
    }
}

[Serializable]
public class LuckOptions
{
    public int id;
    public LuckOptionsFields fields;
}

[Serializable]
public class LuckOptionsFields
{
    public float checkpoints;
    public float winRate;
}

[Serializable]
public class LuckLibrary : BaseLibrary
{
    public static readonly LuckLibrary Instance = new LuckLibrary();

    public LuckLibItem GetItem(int id)
    {
        return (LuckLibItem) GetBaseItem(id);
    }
}
