/// <summary>
/// Counts each blown brick whose isRune flag is set, only while not done. Target and percentage
/// come from the base class.
/// </summary>
public class GuideVerticalConditionData : BaseConditionData
{
    public GuideVerticalConditionData(Condition item, ConditionItemSaveData? savedData) : base(item, savedData)
    {
    }

    public override void CountByBrickBlow(BrickData brick)
    {
        if(brick.isRune && !IsDone)
        {
            currentCount++;
        }
    }

    public override string GetName()
    {
        return "Rune";
    }
}
