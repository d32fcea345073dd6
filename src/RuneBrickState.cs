/// <summary>
/// Behaviour state of an indestructible rune brick, registered with the rune manager together with
/// its hidden flag. Hits do nothing; the rune is blown only when it settles in a cell with a rune
/// receiver, which OnCellChanged checks after a landing.
/// </summary>
public class RuneBrickState : IBrickState
{
    private BrickData _brick;

    public void Load(BrickParams source, BrickData brick)
    {
        this._brick = brick;

        _brick.isRune = true;
        _brick.isIndestructible = true;
        brick.field.runeManager.Register(this, source.isHidden);
    }

    public void Clear()
    {
        _brick.isRune = false;
        _brick.isIndestructible = false;
        _brick = null;
    }

    public IBrickState PushToPool()
    {
        return null;
    }

    public void TakeHit(int type, ColorLibItem color = null)
    {
    }

    public void OnCellChanged()
    {
        if (_brick.FixedCell != null && _brick.FixedCell.hasRuneReceiver)
            _brick.field.SimpleBlowBrick(_brick);
    }

    public BrickParams SaveToObject()
    {
        return new BrickParams { };
    }
}
