/// <summary>
/// Told about boost changes of a level (LevelData.boostListener). It may be unset, so every call
/// site checks for null.
/// </summary>
public interface IBoostListener
{
    void OnBoostChanged();
    void OnFrozenStatusChanged();
    void OnRewind();
}
