/*
 * Describes pig entries with a name, duration, multiplier, reject and accept delays, and half and
 * max capacity values; Init leaves them as loaded, and PigLibrary casts the item found by id to
 * PigLibItem.
 */
using System;

[Serializable]
public class PigLibItem : BaseLibItem
{
    public new string name;
    public int duration;
    public int multiplier;
    public Delay delay;
    public Capacity capacity;

    public override void Init()
    {
    }

    [Serializable]
    public struct Delay
    {
        public int reject;
        public int accept;
    }

    [Serializable]
    public struct Capacity
    {
        public int half;
        public int max;
    }
}

[Serializable]
public class PigLibrary : BaseLibrary
{
    public static readonly PigLibrary Instance = new PigLibrary();

	public PigLibItem GetItem(int id)
    {
        return (PigLibItem) GetBaseItem(id);
    }
}
