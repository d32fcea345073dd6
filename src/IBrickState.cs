/// <summary>
/// Behaviour of a brick by kind (simple, line, bomb, locust...). BrickStateFactory pops one per
/// brick; BrickData forwards hits and cell changes to it and saves it in the rewind snapshot.
/// </summary>
public interface IBrickState
{
    void Load(BrickParams source, BrickData brick);
    void OnCellChanged();
    /// <summary>
    /// Hit types: 1 match, 2 side of a match (HitType.BOMB), 3 effects and boosts, 4 forced.
    /// </summary>
    void TakeHit(int type, ColorLibItem color = null);
    /// <summary>
    /// Returns the state to use next; every state returns null.
    /// </summary>
    IBrickState PushToPool();
    BrickParams SaveToObject();
    void Clear();
}
