/// <summary>
/// Counts each blown brick whose isLocust flag is set, but only while the condition is not yet
/// done.
/// </summary>
public class CrawlingUpConditionData : BaseConditionData
{
    public CrawlingUpConditionData(Condition item, ConditionItemSaveData? savedData) : base(item, savedData)
    {
    }

    public override void CountByBrickBlow(BrickData brick)
    {
        if (brick.isLocust && !IsDone){
            currentCount++;
        }
    }

    public override string GetName()
    {
        return "Locust";
    }
}
