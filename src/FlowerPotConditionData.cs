/// <summary>
/// Target is item.fields.count multiplied by BailerBrickGenerator.BAILERS_PER_POT. Every blown
/// bailer brick adds one to the count with no IsDone check, while FLOWER_POT events add one only
/// while the goal is unfinished. IncreaseFlowerStage cycles the stage 1, 2, up to BAILERS_PER_POT,
/// then back to 1. CompletePercentage is the count over that target.
/// </summary>
public class FlowerPotConditionData : BaseConditionData
{
    public ColorLibItem CurrentColor;
    private int _currentFlowerStage;

    public FlowerPotConditionData(Condition item, ConditionItemSaveData? savedData, LevelLibItem levelLib) : base(item, savedData, levelLib)
    {
        _targetCount = item.fields.count;
    }

    public override int TargetCount => _targetCount * BailerBrickGenerator.BAILERS_PER_POT;

    public override bool IsDone
    {
        get
        {
            return currentCount >= TargetCount;
        }
    }

    public void IncreaseFlowerStage()
    {
        if (_currentFlowerStage >= BailerBrickGenerator.BAILERS_PER_POT)
        {
            _currentFlowerStage = 0;
        }   
        _currentFlowerStage++;
    }

    public override void CountByBrickBlow(BrickData brick)
    {
        if (brick.isBailer)
        {
            Increase();
        }
    }

    public override void CountByType(int typeId)
    {
        if(typeId == ConditionDataType.FLOWER_POT && !IsDone)
        {
            Increase();
        }
    }

    private void Increase()
    {
        currentCount++;
    }

    public override float CompletePercentage => (float)currentCount / (float)TargetCount;
    public int CurrentFlowerStage => _currentFlowerStage;

    public override string GetName()
    {
        return "FlowerPot";
    }
}
