/// <summary>
/// Counts matches of exactly five cells that are not FiveMatchData, only while not done. Each
/// counted match calls listener.Reload when a listener is set.
/// </summary>
public class FiveComboConditionData : BaseConditionData
{
    public FiveComboConditionData(Condition item, ConditionItemSaveData? savedData) : base(item, savedData)
    {
    }

    public override void CountByMatchBlow(BaseMatchData match)
    {
        if (match.cells.Count == 5 && !(match is FiveMatchData) && !IsDone){
            currentCount++;
            if (listener != null) 
            {
                listener.Reload();
            }
        }        
    }

    public override string GetName()
    {
        return "Five combo";
    }
}
