/// <summary>
/// Carries a finished level's result: turns and bricks left, order, event and first-win flags.
/// </summary>
public struct LevelResultStruct {
    public int turnsLeft;
    public int fxBrickLeft;
    public int levelOrder;
    public bool isEventActive;
    public bool isFirstWin;
}
