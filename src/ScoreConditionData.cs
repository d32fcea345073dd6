/// <summary>
/// Only names itself. ConditionDataManager.SetCurrentScore writes its currentCount, and the
/// parameterless constructor passes default condition data with null save and level data.
/// </summary>
public class ScoreConditionData : BaseConditionData
{
    bool _checkMarkShowed;

    public ScoreConditionData(Condition item, ConditionItemSaveData? savedData, LevelLibItem levelLib = null) : base(item, savedData, levelLib)
    {
    }

    public ScoreConditionData() : this(default(Condition), null, null)
    {
    }

    public override string GetName()
    {
        return "Score";
    }
}
