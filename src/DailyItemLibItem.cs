/*
 * Daily item entry whose Init folds the serialized drop array into a Drops summary; Drop stays
 * null until then.
 */
using System;
using UnityEngine;
[Serializable]
public class DailyItemLibItem : BaseLibItem
{
    public DropData[] drop;
    
    public int targeting;
    private Drops _drop;
    public Drops Drop { get { return _drop; } }
    
    public DailyItemLibItem()
    {
    }

    public override void Init()
    {
        _drop = new Drops(drop);
    }
}
