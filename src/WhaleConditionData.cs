/// <summary>
/// Target comes from levelLib.ConditionElementsCount[27]. Each WHALE event adds one only while
/// below target, then calls listener.Reload when a listener is set. CompletePercentage divides the
/// count by the target, so 2 of 4 gives 0.5.
/// </summary>
public class WhaleConditionData : BaseConditionData 
{
    public WhaleConditionData(Condition item, ConditionItemSaveData? savedData, LevelLibItem levelLib) : base(item, savedData, levelLib)
    {
        _targetCount = levelLib.ConditionElementsCount[27];
    }

    public override int TargetCount => _targetCount;
    
    public override bool IsDone
    {
        get
        {
            return currentCount >= _targetCount;
        }
    }

    public override float CompletePercentage => (float)currentCount / (float)_targetCount;

    public override void CountByType(int typeId)
    {
        if(typeId == ConditionDataType.WHALE && !IsDone)
        {
            currentCount++;
            if (listener != null) 
            {
                listener.Reload();
            }
        }
    }

    public override string GetName()
    {
        return "Whale";
    }
}
