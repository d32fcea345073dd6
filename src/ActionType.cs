/// <summary>
/// Level goal type ids (ConditionDataType) by what the player does.
/// </summary>
public static class ActionType
{
    /// <summary>
    /// Clear bricks of one colour.
    /// </summary>
    public const int ClearColor = ConditionDataType.COLOR;
}
