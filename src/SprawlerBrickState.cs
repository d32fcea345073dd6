/*
 * Colored brick with a level from 1 up to MAX_LEVEL. A non-bomb hit recolors it, locks its cell
 * for 400 and queues a simple match on that cell, and a cannon hit also raises its level. Reaching
 * MAX_LEVEL, whether at load or through LevelUp, adds one to the sprawler condition count.
 */
using UnityEngine;

public class SprawlerBrickState : IBrickState
{
	public const int MAX_LEVEL = 2;

	private BrickData _brick;

	private int _level;

	public void Load(BrickParams source, BrickData brick)
	{
		_brick = brick;
		brick.isColored = true;

		if (source.color > 0)
		{
			_brick.color = ColorLibrary.Instance.GetItem(source.color);
		}
		else
		{
			_brick.color = brick.field.level.GetRandomColor();
			brick.isRandomlyColored = true;
		}

		// A missing or non-positive level becomes 1.
		_level = (source.level > 0 ? source.level : 1);

		if (_level == MAX_LEVEL)
			_brick.field.level.conditionManager.CountByType(ConditionDataType.SPRAWLER);
	}

	public void Clear()
	{
		_brick = null;
	}

	public IBrickState PushToPool()
	{
		return null;
	}

	public void TakeHit(int type, ColorLibItem color = default(ColorLibItem))
	{
		if (type == HitType.BOMB)
			return; // не задетый бомбой, кирпич не взрывается

		var luck = _brick.field.level.luckManager.GetLuck();
		
		// With zero luck or no fixed cell the new color comes from GetRandomColor given the
		// current color; otherwise the luck manager picks one for the cell, told whether luck is
		// positive.
		if (luck == 0 || _brick.FixedCell == null) // full random
			_brick.ChangeColor(_brick.field.level.GetRandomColor(_brick.color));
		else // luck
			_brick.ChangeColor(_brick.field.level.luckManager.GetColorToFillCell(_brick.FixedCell, luck > 0, _brick.color));

		_brick.field.fallManager.SetCellLockTimeout(_brick.FixedCell, 400, "sprawler hit lock");

		_brick.field.delayedEffectManager.Add(
			new DelayedEffect(param => {
				CellData cell = (CellData)param[0];
				_brick.field.matchManager.MatchSimple(cell);
			}, _brick.FixedCell)
		);

		if (type == HitType.CANNON)
			LevelUp();
	}

	public void OnCellChanged()
	{
	}

	public BrickParams SaveToObject()
	{
		return new BrickParams {
			color = _brick.color.id,
			level = _level
		};
	}

	public void LevelUp()
	{
		// At the top level there is no score and no further count.
		if (_level >= MAX_LEVEL)
			return;

		_brick.field.level.ChangeScore(BrickLibrary.Instance.GetItem(14).points);

		_level++;

		if (_level == MAX_LEVEL)
			_brick.field.level.conditionManager.CountByType(ConditionDataType.SPRAWLER);

		if (_brick.listener != null)
			_brick.listener.OnStateSpecificDataChanged();
	}

	public int Level {
		get {
			return _level;
		}
	}
}
