/// <summary>
/// Minimal brick state that only holds its brick: a hit of any type blows it, and saving writes
/// empty parameters.
/// </summary>
public class GarbageBrickState : IBrickState
{
    private BrickData _brick;

    public void Load(BrickParams source, BrickData brick)
    {
        this._brick = brick;
    }

    public void LoadManual(BrickData brick)
    {
        this._brick = brick;
    }

    public void Clear()
    {
        _brick = null;
    }

    public IBrickState PushToPool()
    {
        return null;
    }

    public void TakeHit(int type, ColorLibItem color = null)
    {
        _brick.field.SimpleBlowBrick(_brick);
    }

    public void OnCellChanged()
    {
    }

    public BrickParams SaveToObject()
    {
        return new BrickParams { };
    }
}
