/// <summary>
/// Behaviour state of a coloured fish brick that registers itself with the field's fish manager.
/// Load takes the colour from the parameters or, when the colour id is 0, a random level colour and
/// then marks the brick randomly coloured. Any hit except type 2 blows the brick, being eaten by a
/// cat is passed on to the listener, and saving keeps only the colour id.
/// </summary>
public class FishBrickState : IBrickState
{
    public IFishListener fishListener;

    BrickData _brick;

    public void Load(BrickParams source, BrickData brick)
    {
        ColorLibItem color;

        if (source.color != 0)
        {
            color = ColorLibrary.Instance.GetItem(source.color);
        }
        else
        {
            color = brick.field.level.GetRandomColor();
            brick.isRandomlyColored = true;
        }

        LoadManual(brick, color);
    }

    public void LoadManual(BrickData brick, ColorLibItem color)
    {
        this._brick = brick;
        _brick.isColored = true;
        _brick.color = color;

        _brick.field.fishManager.Register(this);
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
        if (type != 2)
            _brick.field.SimpleBlowBrick(_brick);
    }

    public void OnCellChanged()
    {
    }

    public void OnEatenByCat(CatCED cat)
    {
        if (fishListener != null)
            fishListener.OnEatenByCat(cat);
    }

    public BrickParams SaveToObject()
    {
        return new BrickParams
        {
            color = _brick.color.id
        };
    }
}
