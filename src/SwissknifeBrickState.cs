/*
 * Brick state that reacts only to cannon hits: it fires the swissknife effect with a random color
 * from its cell, then blows the brick. A start boost calls AddBlockEvent with 500 at load.
 */
using UnityEngine;

public class SwissknifeBrickState : IBrickState
{
	private BrickData _brick;

	private bool _isStartBoost;

	public void Load(BrickParams source, BrickData brick)
	{
		_brick = brick;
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

	public void TakeHit(int type, ColorLibItem color = default(ColorLibItem))
	{
		if (type == HitType.CANNON)
		{
			_brick.field.effectsManager.Swissknife(_brick.field.level.GetRandomColor(), _brick.FixedCell);
			_brick.field.SimpleBlowBrick(_brick, false);
		}
	}

	public void OnCellChanged()
	{
	}

	public bool IsStartBoost {
		get {
			return _isStartBoost;
		}
	}

	public BrickParams SaveToObject()
	{
		// Saves empty parameters, so the start boost flag is not kept.
		return new BrickParams();
	}
}
