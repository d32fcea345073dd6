/// <summary>
/// Counts each TIMER_BOMB event while the goal is unfinished. Target, completion and percentage
/// come from the base class.
/// </summary>
public class TimerBombConditionData : BaseConditionData
{
    public TimerBombConditionData(Condition item, ConditionItemSaveData? savedData, LevelLibItem levelLib) : base(item, savedData, levelLib)
    {
       
    }

    public override void CountByType(int typeId)
    {
        if (typeId == ConditionDataType.TIMER_BOMB && !IsDone) {
            currentCount++;
        }
    }

    public override string GetName()
    {
        return "TimerBomb";
    }
}
