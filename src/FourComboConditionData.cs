/// <summary>
/// Counts each FourMatchData match while the goal is unfinished. After each counted match it calls
/// listener.Reload if a listener is set.
/// </summary>
public class FourComboConditionData : BaseConditionData
{
    public FourComboConditionData(Condition item, ConditionItemSaveData? savedData) : base(item, savedData)
    {
        
    }

    public override void CountByMatchBlow(BaseMatchData match)
    {
        if (match is FourMatchData && !IsDone){
            currentCount++;
            if (listener != null) 
            {
                listener.Reload();
            }
        }        
    }

    public override string GetName()
    {
        return "Four combo";
    }
}
