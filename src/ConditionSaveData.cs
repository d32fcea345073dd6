using System.Collections.Generic;

/// <summary>
/// Progress of every goal in a rewind snapshot, keyed by goal type.
/// </summary>
public class ConditionSaveData
{
    public Dictionary<int, ConditionItemSaveData> data;
}
