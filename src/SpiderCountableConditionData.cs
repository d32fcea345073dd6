/*
 * Counts whole spiders (SPIDER events) into currentCount and legs (SPIDER_PARTIAL events) into
 * _partialCount, both only while unfinished. Only the legs drive CompletePercentage.
 */
using System;

public class SpiderCountableConditionData : BaseConditionData
{
    const int SPIDER_LEG_COUNT = 8;

    int _partialCount;

    public SpiderCountableConditionData(Condition item, ConditionItemSaveData? savedData) : base(item, savedData)
    {
        if (savedData != null) {
            _partialCount = savedData.Value.partialCount;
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

    /// <summary>
    /// Legs done over legs needed, capped at 1. TargetCount 3 means 24 legs, so 12 partials give
    /// 0.5 and 30 give 1.
    /// </summary>
    public override float CompletePercentage => Math.Min((float)_partialCount / (TargetCount * SPIDER_LEG_COUNT), 1f);

    public override ConditionItemSaveData SaveToObject()
    {
        ConditionItemSaveData result = base.SaveToObject();
        result.partialCount = _partialCount;
        return result;
    }
}
