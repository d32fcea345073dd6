/// <summary>
/// Behaviour state of an uncoloured bomb brick: loading clears the brick's colour, and a
/// start-boost bomb adds a blocking event of 500 to the level. Any hit except type 2 fires a
/// colour-bomb effect for a random level colour from the brick's cell and then blows the brick.
/// </summary>
public class ColorBombBrickState : IBrickState
{
    private BrickData _brick;
    private bool _isStartBoost;

    public void Load(BrickParams source, BrickData brick)
    {
        this._brick = brick;

        _brick.color = null;
        _brick.isColored = false;
        _isStartBoost = source.isStartBoost;
        if (_isStartBoost)
            _brick.field.level.AddBlockEvent(500);
    }

    public void LoadManual(BrickData brick)
    {
        this._brick = brick;

        _brick.color = null;
        _brick.isColored = false;
    }

    public void Clear()
    {
        _brick = null;
        _isStartBoost = false;
    }

    public IBrickState PushToPool()
    {
        return null;
    }

    public void TakeHit(int type, ColorLibItem color = null)
    {
        if (type != 2)
        {
            _brick.field.effectsManager.ColorBomb(_brick.field.level.GetRandomColor(), _brick.FixedCell);
            _brick.field.SimpleBlowBrick(_brick);
        }
    }

    public void OnCellChanged()
    {
    }

    public BrickParams SaveToObject()
    {
        return new BrickParams { };
    }
}
