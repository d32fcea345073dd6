/*
 * Two-stage bomb brick. The first qualifying hit fires a circle hit around its cell and queues a
 * DelayedEffect. When that effect runs, the bomb fires a second circle hit and blows itself.
 * chargesLeft counts the stages down from NUM_CHARGES, and the pending effect is kept so Clear can
 * withdraw it.
 */
using System.Collections.Generic;
using UnityEngine;

public class BombBrickState : IBrickState {
	private const int NUM_CHARGES = 2;
	
	private BrickData _brick;
	private DelayedEffect _delayedEffect;
	public int blowRadius = 1;
	public int chargesLeft;

	public BombBrickState() {
	}

	public void Load(BrickParams source, BrickData brick) {
		_brick = brick;
		_brick.isColored = true;
		// A stored color of 0 means the color is rolled from the level at load time and the brick
		// is flagged as randomly colored.
		if (source.color != 0) {
			_brick.color = ColorLibrary.Instance.GetItem(source.color);
		} else {
			_brick.color = brick.field.level.GetRandomColor();
			brick.isRandomlyColored = true;
		}

		chargesLeft = NUM_CHARGES;
		blowRadius = 1;
	}

	public void LoadManual(BrickData brick, ColorLibItem color) {
		_brick = brick;
		brick.isColored = true;
		brick.color = color;
		chargesLeft = NUM_CHARGES;
		blowRadius = 1;
	}

	public void Clear() {
		// SecondaryExplosion dereferences _brick, which is nulled below, so a pending effect has
		// to be removed first.
		if (_delayedEffect != null) {
			_brick.field.delayedEffectManager.Remove(_delayedEffect);
			_delayedEffect = null;
		}

		_brick = null;
	}

	public IBrickState PushToPool() {
		return null;
	}

	public void TakeHit(int type, ColorLibItem color = null) {
		if (type == 2) {
			return;
		}

		// Only the first hit on a brick with a fixed cell gets through. After it, chargesLeft is
		// 1, which is below NUM_CHARGES of 2, so any later hit returns here.
		if (_brick.FixedCell == null || chargesLeft < NUM_CHARGES) {
			return;
		}

		chargesLeft--;

		var cell = _brick.FixedCell;
		_brick.field.level.timeLineManager.Add(0, (param) => {
			_brick.field.effectsManager.CircleHit((int) param[0], (CellData) param[1]);
			AudioManager.Instance.PlaySound("bank");
		}, blowRadius, _brick.FixedCell);

		_brick.AddHitLock();
		cell.TakeHit(3);
		_brick.RemoveHitLock();

		_delayedEffect = new DelayedEffect(SecondaryExplosion);
		_brick.field.delayedEffectManager.Add(_delayedEffect);
		_brick.unmatchable = true;
		if (_brick.listener != null) {
			_brick.listener.OnBrickHit();
		}
	}

	private void SecondaryExplosion(params object[] p) {
		_delayedEffect = null;
		chargesLeft--;

		var cell = _brick.FixedCell;
		var fall = _brick.field.fallManager;

		fall.AddCellFallLock(cell);
		_brick.field.level.timeLineManager.Add(0, (param) => {
			_brick.field.effectsManager.CircleHit((int) param[0], (CellData) param[1]);
			_brick.field.SimpleBlowBrick(_brick);
		}, blowRadius, _brick.FixedCell);

		cell.TakeHit(3);
		fall.RemoveCellFallLock(cell);
	}

	public void OnCellChanged() {
	}
	
	public BrickParams SaveToObject() {
		return new BrickParams {
			color = _brick.color.id,
		};
	}
}
