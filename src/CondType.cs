/// <summary>
/// Goal type ids (ConditionDataType) that pick a special row of the condition panel.
/// </summary>
public static class CondType
{
    public const int COLOR = ConditionDataType.COLOR;
    public const int COLOR_ID = ConditionDataType.COLOR;

    /// <summary>
    /// The fountain goal, shown by FountainConditionPanelItem.
    /// </summary>
    public const int FLOWERPOT_ID = ConditionDataType.FOUNTAIN;

    /// <summary>
    /// The flower pot goal, shown by PotConditionPanelItem.
    /// </summary>
    public const int FLOWERPOT_V2_ID = ConditionDataType.FLOWER_POT;
}
