/// <summary>
/// Brick state that ignores its saved params and marks the brick as blocking effects. Any hit whose
/// type is not 2 blows the brick through SimpleBlowBrick.
/// </summary>
public class AntilineBrickState : IBrickState {
	private BrickData _brick;

	public void Load(BrickParams source, BrickData brick) {
		LoadManual(brick);
	}

	public void LoadManual(BrickData brick) {
		_brick = brick;
		_brick.blocksFX = true;
	}

	public void Clear() {
		_brick = null;
	}
	
	public IBrickState PushToPool() {
		return null;
	}

	public void TakeHit(int type, ColorLibItem color = null) {
		if (type != 2) {
			_brick.field.SimpleBlowBrick(_brick);
		}
	}

	public void OnCellChanged() {
	}
	
	
	public BrickParams SaveToObject() {
		return new BrickParams();
	}
}
