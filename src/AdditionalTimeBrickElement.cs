/// <summary>
/// Brick element that marks its parent brick as carrying extra time while it sits in a cell. When
/// blown, it adds its stored count to the level's time and notifies the additional time manager.
/// The library item is looked up only for a positive id.
/// </summary>
public class AdditionalTimeBrickElement : IBrickElement {
	private BrickData _parentBrick;
	private int _time;
	public IBrickElementListener listener;
	private CellElementLibItem _libItem;

	public void Init(BrickData parentBrick, FieldData field, BrickParams param) {
		_parentBrick = parentBrick;
		_parentBrick.hasAditionalTime = true;

		if (param.id > 0) {
			_libItem = CellElementLibrary.Instance.GetItem(param.id);
		}
		
		_time = param.count;
	}

	public void OnRemovedFromCell() {
		_parentBrick.hasAditionalTime = false;
	}

	public void Clear() {
		_parentBrick = null;
	}

	public void Blow() {
		if (listener != null) {
			listener.OnDestroyed();
		}

		_parentBrick.field.level.AddTimeCount(_time);
		_parentBrick.field.additionalTimeManager.OnAdditionalTimeBlown();
	}

	public BrickParams SaveToObject() {
		return new BrickParams {
			count = _time,
		};
	}

	public int Time {
		get {
			return _time;
		}
	}
	
	public CellElementLibItem LibItem {
		get {
			return _libItem;
		}
	}
}
