/// <summary>
/// Target comes from levelLib.ConditionElementsCount[3]. MARK events add one only below target, so
/// the count stops there. CompletePercentage is the count over the target: 2 of 5 gives 0.4.
/// </summary>
public class MarkConditionData : BaseConditionData
{
    public MarkConditionData(Condition item, ConditionItemSaveData? savedData, LevelLibItem levelLib) : base(item, savedData, levelLib)
    {
        _targetCount = levelLib.ConditionElementsCount[3];
    }

    public override int TargetCount => _targetCount;

    public override bool IsDone
    {
        get
        {
            return currentCount >= _targetCount;
        }
    }

    public override void CountByType(int typeId)
    {
        if(typeId == ConditionDataType.MARK && !IsDone)
        {
            currentCount++;
        }
    }

    public override float CompletePercentage => (float)currentCount / (float)_targetCount;

    public override string GetName()
    {
        return "Mark";
    }
}
