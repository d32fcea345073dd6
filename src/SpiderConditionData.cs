/// <summary>
/// Target comes from levelLib.ConditionElementsCount[7]. SPIDER events raise currentCount and
/// SPIDER_PARTIAL events raise _partialCount, both only while unfinished. CompletePercentage uses
/// legs, not spiders: with 2 spiders and 12 partials it gives 12 / (2 × 8) = 0.75. The partial
/// count is saved and restored with the base data.
/// </summary>
public class SpiderConditionData : BaseConditionData
{
    const int SPIDER_LEG_COUNT = 8;

    int _partialCount;

    public SpiderConditionData(Condition item, ConditionItemSaveData? savedData, LevelLibItem levelLib) : base(item, savedData, levelLib)
    {
        _targetCount = levelLib.ConditionElementsCount[7];
        if (savedData != null) {
            _partialCount = savedData.Value.partialCount;
        }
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
        if (typeId == ConditionDataType.SPIDER && !IsDone)
        {
            currentCount++;
        }
        if(typeId == ConditionDataType.SPIDER_PARTIAL && !IsDone) {
            _partialCount++;
        }
    }

    public override float CompletePercentage => (float)_partialCount / (float)(_targetCount * SPIDER_LEG_COUNT);

    public override string GetName()
    {
        return "Spider";
    }

    public override ConditionItemSaveData SaveToObject()
    {
        ConditionItemSaveData result = base.SaveToObject();
        result.partialCount = _partialCount;
        return result;
    }
}
