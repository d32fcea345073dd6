/// <summary>
/// Target comes from levelLib.ConditionElementsCount[5]. TREASURE events add one only below target,
/// so the count never passes it. CompletePercentage is the count over target: 1 of 4 gives 0.25.
/// </summary>
public class TreasureConditionData : BaseConditionData
{
    public TreasureConditionData(Condition item, ConditionItemSaveData? savedData, LevelLibItem levelLib) : base(item, savedData, levelLib)
    {
        _targetCount = levelLib.ConditionElementsCount[5];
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
        if(typeId == ConditionDataType.TREASURE && !IsDone)
        {
            currentCount++;
        }
    }

    public override float CompletePercentage => (float)currentCount / (float)_targetCount;

    public override string GetName()
    {
        return "Treasure";
    }
}
