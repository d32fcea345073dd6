/// <summary>
/// Done when blown caterpillar bricks reach the target from levelLib.ConditionGemsCount[6].
/// CompletePercentage does not use that count. Instead, each CATERPILLAR_PARTIAL event raises
/// _partialCount, which is divided by _totalPartialCount. That total defaults to 1 and can be set
/// through SetTotalPartialCount or saved data. Example: 3 partials of 4 give 0.75. Both partial
/// fields are written by SaveToObject and restored by the constructor.
/// </summary>
public class GuideHorizontalConditionData : BaseConditionData
{
    int _partialCount;
    int _totalPartialCount;

    public GuideHorizontalConditionData(Condition item, ConditionItemSaveData? savedData, LevelLibItem levelLib) : base(item, savedData, levelLib)
    {
        _targetCount = levelLib.ConditionGemsCount[6];
        _totalPartialCount = 1;
        if (savedData != null) {
            _partialCount = savedData.Value.partialCount;
            _totalPartialCount = savedData.Value.totalPartialCount;
        }
    }

    public void SetTotalPartialCount(int value) {
        _totalPartialCount = value;
    }

    public override int TargetCount => _targetCount;

    public override bool IsDone
    {
        get
        {
            return currentCount >= _targetCount;
        }
    }

    public override void CountByBrickBlow(BrickData brick)
    {
        if(brick.isCaterpillar && !IsDone)
        {
            currentCount++;
        }
    }

    public override void CountByType(int typeId)
    {
        if(typeId == ConditionDataType.CATERPILLAR_PARTIAL)
        {
            _partialCount++;
        }
    }

    public override float CompletePercentage => (float)_partialCount / (float)_totalPartialCount;

    public override string GetName()
    {
        return "Caterpillar";
    }

    public override ConditionItemSaveData SaveToObject()
    {
        var res = base.SaveToObject();
        res.partialCount = _partialCount;
        res.totalPartialCount = _totalPartialCount;
        return res;
    }
}
