/*
 * Behaviour state of a coloured line brick that clears along a row or column. Any hit except type
 * 2 plays the line effect from the brick's cell, blows the brick and then hits that cell with type
 * 3, while a machete hit turns it into a bomb brick of the same colour.
 */
using UnityEngine;

public sealed class LineBrickState : IBrickState, ITransformableBrick
{
    public ITransformableBrickListener listener;

    BrickData _brick;
    public bool isVertical;

    public void Load(BrickParams source, BrickData brick)
    {
        this._brick = brick;
        _brick.isColored = true;
        isVertical = source.isVertical;
        // A colour id of 0 means a random level colour, and the brick is marked as randomly
        // coloured.
        if (source.color != 0)
        {
            _brick.color = ColorLibrary.Instance.GetItem(source.color);
        }
        else
        {
            _brick.color = brick.field.level.GetRandomColor();
            brick.isRandomlyColored = true;
        }
    }

    public void Clear()
    {
        _brick = null;
        listener = null;
    }

    public IBrickState PushToPool()
    {
        return null;
    }

    public void TakeHit(int type, ColorLibItem color = null)
    {
        if (type != 2)
        {
            // The cell is captured before the blow, so the follow-up hit goes to the cell the
            // brick occupied.
            var cell = _brick.FixedCell;
            _brick.field.effectsManager.LineHit(isVertical, _brick.FixedCell);
            _brick.field.SimpleBlowBrick(_brick);
            cell.TakeHit(3);
        }
    }

    public void OnCellChanged()
    {
    }

    public BrickParams SaveToObject()
    {
        return new BrickParams
        {
            color = _brick.color.id,
            isVertical = isVertical
        };
    }

    public void TransformByMachete()
    {
        TransformToBomb();
    }

    private void TransformToBomb()
    {
        // Kept in a local because SwitchState clears this state, which sets the listener field to
        // null.
        var listenerBuffer = listener;

        var bombState = new BombBrickState();
        bombState.LoadManual(_brick, _brick.color);
        _brick.SwitchState(bombState);
        if (listenerBuffer != null)
            listenerBuffer.OnBrickStateTransformedToBomb();

        AudioManager.Instance.PlaySound("match_3ex", false, 0.05f);
    }
}
