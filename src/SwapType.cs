/// <summary>
/// Move kinds the bots rank differently (BotAI2Logic.CompareMoves switches MoveData.type on them).
/// </summary>
public static class SwapType
{
    public const int SwapMove = MoveData.TYPE_MATCH;
    public const int SwapCombo = MoveData.TYPE_COMBO;
}
