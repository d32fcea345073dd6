/// <summary>
/// Goal type ids (ConditionDataType) of the field elements that fly to the condition panel.
/// </summary>
public static class ElementsType
{
    /// <summary>
    /// Caterpillar steps count for the GUIDE_HOR goal ("Caterpillar").
    /// </summary>
    public const int Caterpillar = ConditionDataType.GUIDE_HOR;

    /// <summary>
    /// The marker's butterfly, the MARK goal.
    /// </summary>
    public const int Butterfly = ConditionDataType.MARK;

    /// <summary>
    /// The locust balloons, the CRAWLING_UP goal ("Locust").
    /// </summary>
    public const int Balloon = ConditionDataType.CRAWLING_UP;
}
