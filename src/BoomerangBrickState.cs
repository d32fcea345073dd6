/*
 * Boomerang brick state, plus the path of direction offsets it can carry. A type 3 hit launches a
 * boomerang from the brick's cell along one of four straight directions and passes PredictivePath
 * along. PredictivePath stays null unless a path was created or appended to.
 * BoomerangPredictivePath turns BoomerangDirection values into horizontal and vertical steps of
 * -1, 0 or 1.
 */
using System.Collections.Generic;
using UnityEngine;

public class BoomerangBrickState : IBrickState {
	private BrickData _brick;
	private bool _isStartBoost;

	public BoomerangBrickState() {
	}
	
	public BoomerangPredictivePath PredictivePath {
		get;
		private set;
	}

	public void CreatePredictivePath(System.Collections.Generic.List<BoomerangDirection> path) {
		PredictivePath = new BoomerangPredictivePath(path);
	}
	
	public void AddToPredectivePath(BoomerangDirection direction) {
		if(PredictivePath == null) {
			PredictivePath = new BoomerangPredictivePath();
		}

		PredictivePath.AddDirectionInPath(direction);
	}

	public void Load(BrickParams source, BrickData brick) {
		_brick = brick;
		_brick.reactsToPreswap = true;
		// A start-boost boomerang adds a block event of 500 to the level as it loads.
		_isStartBoost = source.isStartBoost;

		if (_isStartBoost) {
			_brick.field.level.AddBlockEvent(500);
		}
	}

	public void Clear() {
		_brick = null;
		_isStartBoost = false;
	}

	public IBrickState PushToPool() {
		return null;
	}

	public void TakeHit(int type, ColorLibItem color = null) {
		if (type != 3) {
			return;
		}

		// Two independent coin flips pick the sign and then which offset argument carries it, so
		// each of the four sign-and-slot pairs comes up a quarter of the time. For example,
		// horizontal -1 in the second branch passes offsets 0 and -1.
		int horizontal = Random.value < 0.5f ? 1 : -1;

		if (Random.value < 0.5f) {
			_brick.field.effectsManager.Boomerang(_brick.FixedCell, horizontal, 0, PredictivePath);
		} else {
			_brick.field.effectsManager.Boomerang(_brick.FixedCell, 0, horizontal, PredictivePath);
		}
	}

	public void OnCellChanged() {
	}
	
	public bool IsStartBoost {
		get {
			return _isStartBoost;
		}
	}
	
	/// <summary>
	/// No fields are written, so the start-boost flag and any predictive path are not saved.
	/// </summary>
	public BrickParams SaveToObject() {
		return new BrickParams {
		};
	}
	
	public void LoadManual(BrickData brick) {
		_brick = brick;
	}
}

public class BoomerangPredictivePath {
	private List<BoomerangDirectionData> _path;

	public BoomerangPredictivePath() {
		_path = new List<BoomerangDirectionData>();
	}

	public BoomerangPredictivePath(List<BoomerangDirection> directions) {
		_path = new List<BoomerangDirectionData>();
		foreach (var item in directions) {
			AddDirectionInPath(item);
		}
	}


	public int Len {
		get {
			return _path.Count;
		}
	}

	public BoomerangDirectionData GetAt(int index) {
		return _path[index];
	}

	public void AddDirectionInPath(BoomerangDirection item) {
		BoomerangDirectionData data;
		data = new BoomerangDirectionData();
		// Negative vertical means up: Top maps to (0, -1) and LowerRight to (1, 1). A value not
		// listed still adds an entry, with its offsets left unassigned.
		switch (item) {
			case BoomerangDirection.Top:
				data.horizontal = 0;
				data.vertical = -1;
				break;
			case BoomerangDirection.UpperRight:
				data.horizontal = 1;
				data.vertical = -1;
				break;
			case BoomerangDirection.Right:
				data.horizontal = 1;
				data.vertical = 0;
				break;
			case BoomerangDirection.LowerRight:
				data.horizontal = 1;
				data.vertical = 1;
				break;
			case BoomerangDirection.Bottom:
				data.horizontal = 0;
				data.vertical = 1;
				break;
			case BoomerangDirection.LowerLeft:
				data.horizontal = -1;
				data.vertical = 1;
				break;
			case BoomerangDirection.Left:
				data.horizontal = -1;
				data.vertical = 0;
				break;
			case BoomerangDirection.UpperLeft:
				data.horizontal = -1;
				data.vertical = -1;
				break;
			default:
				break;
		}

		_path.Add(data);
	}
}
