/*
 * Behaviour state of a pie brick that reacts to preswaps and, when hit with type 3, fires a pie
 * effect in one random direction that stays on the field. A start-boost pie adds a blocking event
 * of 500 to the level, and other hit types do nothing.
 */
using System.Collections.Generic;

using UnityEngine;

using ZalmeNex;

public class PieBrickState : IBrickState
{
    private BrickData _brick;
    private bool _isStartBoost;

    public void Load(BrickParams source, BrickData brick)
    {
        this._brick = brick;

        _brick.reactsToPreswap = true;

        _isStartBoost = source.isStartBoost;
        if (_isStartBoost)
            _brick.field.level.AddBlockEvent(500);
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
        if (type == 3)
        {
            var list = new List<Vector2>();
            // Directions are (column, row) steps, each kept only when a neighbouring line exists
            // that way; a brick at both the minimum column and the minimum row can only go (1, 0)
            // or (0, 1).
            if (_brick.FixedCell.col > _brick.field.MinCellCol)
                list.Add(new Vector2(-1, 0));
            if (_brick.FixedCell.col < _brick.field.MaxCellCol)
                list.Add(new Vector2(1, 0));
            if (_brick.FixedCell.row > _brick.field.MinCellRow)
                list.Add(new Vector2(0, -1));
            if (_brick.FixedCell.row < _brick.field.MaxCellRow)
                list.Add(new Vector2(0, 1));
            var dir = list.GetRandomElement();

            _brick.field.effectsManager.Pie(_brick.FixedCell, (int)dir.x, (int)dir.y);
        }
    }

    public void OnCellChanged()
    {
    }

    public bool IsStartBoost
    {
        get
        {
            return _isStartBoost;
        }
    }

    public BrickParams SaveToObject()
    {
        return new BrickParams { };
    }

    public void LoadManual(BrickData brick)
    {
        this._brick = brick;
    }
}
