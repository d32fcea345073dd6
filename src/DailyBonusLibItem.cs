/*
 * Daily bonus entry for one day number, with weighted drop items, some marked guaranteed, plus
 * additional items and a targeting value.
 */
using System;
[Serializable]
public class DailyBonusLibItem : BaseLibItem
{
    public int dayNum;
    public DropItem[] items;
    public DropItem[] additionalItems;
    public int targeting;

    public override void Init()
    {
    }

    [Serializable]
    public class DropItem
    {
        public int weight;
        public bool guaranteed;
        public int itemId;
    }
}
