/// <summary>
/// Level goal type ids (ConditionDataType). Not the targeting conditions of
/// TargetingLibrary.ConditionType.
/// </summary>
public static class ConditionType
{
    /// <summary>
    /// The score goal.
    /// </summary>
    public const int GET_CASH = ConditionDataType.SCORE;

    public const int Color = ConditionDataType.COLOR;
}
