/// <summary>
/// Colored brick state that takes the generator's current color on load and registers itself with
/// that generator. Hits other than type 2 go to the field's BailerBlowBrick, and only the color id
/// is saved. Clear resets both flags that loading set.
/// </summary>
public class BailerBrickState : IBrickState {
	private BrickData _brick;

	public void Load(BrickParams source, BrickData brick) {
		LoadManual(brick, brick.field.bailerManager);
	}

	public void LoadManual(BrickData brick, BailerBrickGenerator generator) {
		_brick = brick;
		_brick.isColored = true;
		_brick.isBailer = true;

		_brick.color = generator.CurrentColor;

		generator.Register(this);
	}

	public void Clear() {
		_brick.isColored = false;
		_brick.isBailer = false;
		_brick = null;
	}

	public IBrickState PushToPool() {
		return null;
	}

	public void TakeHit(int type, ColorLibItem color = null) {
		if (type != 2) {
			_brick.field.BailerBlowBrick(_brick);
		}
	}

	public void OnCellChanged() {
	}
	
	
	public BrickParams SaveToObject() {
		return new BrickParams {
			color = _brick.color.id,
		};
	}
}
