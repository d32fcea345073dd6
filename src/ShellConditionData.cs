/// <summary>
/// Target is the sum of levelLib.ConditionElementsCount[18] and [21]. SHELL events add one only
/// while below that sum. CompletePercentage divides count by target, so 3 of 6 gives 0.5.
/// </summary>
public class ShellConditionData : BaseConditionData
{
    public ShellConditionData(Condition item, ConditionItemSaveData? savedData, LevelLibItem levelLib) : base(item, savedData, levelLib)
    {
        _targetCount = levelLib.ConditionElementsCount[18] + levelLib.ConditionElementsCount[21];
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
        if(typeId == ConditionDataType.SHELL && !IsDone)
        {
            currentCount++;
        }
    }

    public override float CompletePercentage => (float)currentCount / (float)TargetCount;

    public override string GetName()
    {
        return "Shell";
    }
}
