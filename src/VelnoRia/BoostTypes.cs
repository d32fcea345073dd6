namespace VelnoRia.Unity.Framework
{
    /// <summary>
    /// The pet boosts that turn a random brick into a special one (LevelData.TransformRandomBrick);
    /// None means no boost.
    /// </summary>
    public enum BoostTypes
    {
        None = 0,
        Thunder = BoostLibrary.ID_BOOMERANG,
        Bomb = BoostLibrary.ID_PIE,
        BlackBall = BoostLibrary.ID_COLOR_BOMB
    }
}
