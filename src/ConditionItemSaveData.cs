/// <summary>
/// Progress of one goal in a rewind snapshot. partialCount and totalPartialCount are used by the
/// goals that count parts (spider legs hit, horizontal guide steps).
/// </summary>
public struct ConditionItemSaveData
{
    public int current;
    public int partialCount;
    public int totalPartialCount;
}
