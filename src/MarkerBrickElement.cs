/// <summary>
/// Brick element that marks its parent brick while attached, setting hasMark on init and clearing
/// it when removed from the cell. Its library item is looked up only for a positive id. When blown
/// it notifies its listener, adds the points of cell element library item 3 to the score and counts
/// condition type 4.
/// </summary>
public class MarkerBrickElement : IBrickElement
{
    private const int COUNT_DELAY = 600;

    public IBrickElementListener listener;

    private BrickData _parentBrick;

    private CellElementLibItem _libItem;

    public void Init(BrickData parentBrick, FieldData field, BrickParams param)
    {
        _parentBrick = parentBrick;
        _parentBrick.hasMark = true;
        if (param.id > 0)
            _libItem = CellElementLibrary.Instance.GetItem(param.id);
    }

    public void OnRemovedFromCell()
    {
        _parentBrick.hasMark = false;
    }

    public void Clear()
    {
        _parentBrick = null;
    }

    public void Blow()
    {
        if (listener != null)
            listener.OnDestroyed();

        _parentBrick.field.level.ChangeScore(CellElementLibrary.Instance.GetItem(3).points);
        _parentBrick.field.level.conditionManager.CountByType(4);
    }

    public BrickParams SaveToObject()
    {
        return new BrickParams();
    }

    public CellElementLibItem LibItem
    {
        get { return _libItem; }
    }
}
