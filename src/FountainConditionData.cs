/// <summary>
/// Runs the base CountByType first, then counts each FOUNTAIN event while the goal is unfinished.
/// Target and completion come from the base class.
/// </summary>
class FountainConditionData : BaseConditionData
{
    public FountainConditionData(Condition item, ConditionItemSaveData? savedData, LevelLibItem levelLib) : base(item, savedData, levelLib)
    {
        
    }

    public override void CountByType(int typeId)
    {
        base.CountByType(typeId);
        if (typeId == ConditionDataType.FOUNTAIN && !IsDone)
        {
            currentCount++;
        }
    }
}
