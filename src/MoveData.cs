/*
 * Describes a candidate move for hints and ranking. Its cell list supplies the swap cells, and its
 * type tells match, combo and swipe apart. MatchOrder classifies the match shape around the
 * secondary cell so that CompareByRank can sort moves, and GetExplosive lists the cells a combo
 * would hit.
 */
using System.Collections.Generic;

public class MoveData {
	public const string TAG_QUAD = "quad";
	public const int TYPE_MATCH = 0;
	public const int TYPE_COMBO = 1;
	public const int TYPE_SWIPE = 2;
	public string tag;
	public int type;
	public int score = -1;
	public int totalScore = -1;
	public List<CellData> cells;
	public CellData primarySwapCell;
	public CellData secondarySwapCell;
	public float conditionRating;
	public int appxRating;
	public int gemBlow;
	private int _matchOrder = -1;
	/// <summary>
	/// A 5×5 scratch grid shared by every instance and reset at the start of each MatchOrder
	/// computation.
	/// </summary>
	private static bool[] _helperFlags = new bool[5 * 5];

	/// <summary>
	/// Needs at least four cells, since entries 0 and 3 become the swap cells.
	/// </summary>
	public MoveData(List<CellData> cells, int type = TYPE_MATCH, string tag = null) {
		this.type = type;
		this.tag = tag;
		this.cells = cells;
		this.primarySwapCell = cells[0];
		this.secondarySwapCell = cells[3];
	}

	/// <summary>
	/// A match hint lights every settled brick except the secondary one. A combo lights both swap
	/// bricks, and any other type lights only the primary.
	/// </summary>
	public void ShowHint() {
		if (this.type == TYPE_MATCH) {
			for (int i = 0; i < this.cells.Count; i++) {
				if (this.cells[i] != this.secondarySwapCell && this.cells[i] != null && this.cells[i].fixedBrick != null) {
					this.cells[i].fixedBrick.ShowHint();
				}
			}
		} else if (this.type == TYPE_COMBO) {
			if (this.primarySwapCell != null && this.primarySwapCell.fixedBrick != null) {
				this.primarySwapCell.fixedBrick.ShowHint();
			}
			if (this.secondarySwapCell != null && this.secondarySwapCell.fixedBrick != null) {
				this.secondarySwapCell.fixedBrick.ShowHint();
			}
		} else {
			if (this.primarySwapCell != null && this.primarySwapCell.fixedBrick != null) {
				this.primarySwapCell.fixedBrick.ShowHint();
			}
		}
	}

	/// <summary>
	/// Yields nothing for non-combo moves. Both swap cells come first. The brick states are read
	/// only if enumeration goes further, and the pair of states picks the extra area around the
	/// secondary cell.
	/// </summary>
	public IEnumerable<CellData> GetExplosive() {
		if (this.type != TYPE_COMBO) {
			yield break;
		}
		yield return this.primarySwapCell;
		yield return this.secondarySwapCell;
		IBrickState firstState = this.primarySwapCell.fixedBrick.State;
		IBrickState secondState = this.secondarySwapCell.fixedBrick.State;
		if (firstState is LineBrickState && secondState is LineBrickState) {
			foreach (CellData cell in this.secondarySwapCell.GetCross()) {
				yield return cell;
			}
		} else if (firstState is BombBrickState && secondState is BombBrickState) {
			foreach (CellData cell in this.secondarySwapCell.GetAround()) {
				yield return cell;
			}
		} else if (firstState is LineBrickState && secondState is BombBrickState || secondState is LineBrickState && firstState is BombBrickState) {
			foreach (CellData cell in this.secondarySwapCell.GetTripleCross()) {
				yield return cell;
			}
		}
	}

	public void Merge(MoveData other) {
		this.tag = null;
		foreach (CellData cell in other.cells) {
			if (cell == this.primarySwapCell || cell == this.secondarySwapCell || this.cells.Contains(cell)) {
				continue;
			}
			this.cells.Add(cell);
		}
	}

	/// <summary>
	/// Computed once and cached, with -1 meaning not yet computed. Each non-swap cell marks index
	/// 12 plus its column offset plus five times its row offset from the secondary cell, which
	/// assumes offsets of at most two. Five in a line gives 4, an L or T gives 3, four in a line
	/// gives 2, and anything else gives 0. For example, marks at left1, left2 and right1 give 2.
	/// </summary>
	public int MatchOrder {
		get {
			if (this._matchOrder == -1) {
				int i;
				for (i = 0; i < 5 * 5; i++) {
					_helperFlags[i] = false;
				}
				foreach (CellData cell in this.cells) {
					if (cell == this.primarySwapCell || cell == this.secondarySwapCell) {
						continue;
					}
					i = 2 * 5 + 2 + (cell.col - this.secondarySwapCell.col) + 5 * (cell.row - this.secondarySwapCell.row);
					_helperFlags[i] = true;
				}
				bool left1 = _helperFlags[2 * 5 + 1];
				bool left2 = _helperFlags[2 * 5 + 0];
				bool right1 = _helperFlags[2 * 5 + 3];
				bool right2 = _helperFlags[2 * 5 + 4];
				bool top1 = _helperFlags[1 * 5 + 2];
				bool top2 = _helperFlags[0 * 5 + 2];
				bool bottom1 = _helperFlags[3 * 5 + 2];
				bool bottom2 = _helperFlags[4 * 5 + 2];
				if (left1 && left2 && right1 && right2 ||
				    top1 && top2 && bottom1 && bottom2) {
					this._matchOrder = 4;
				} else if (top1 && top2 && right1 && right2 ||
				           right1 && right2 && bottom1 && bottom2 ||
				           bottom1 && bottom2 && left1 && left2 ||
				           left1 && left2 && top1 && top2) {
					this._matchOrder = 3;
				} else if (top1 && top2 && left1 && right1 ||
				           bottom1 && bottom2 && left1 && right1 ||
				           left1 && left2 && top1 && bottom1 ||
				           right1 && right2 && top1 && bottom1) {
					this._matchOrder = 3;
				} else if (top1 && top2 && bottom1 ||
				           bottom1 && bottom2 && top1 ||
				           left1 && left2 && right1 ||
				           right1 && right2 && left1) {
					this._matchOrder = 2;
				} else {
					this._matchOrder = 0;
				}
			}
			return this._matchOrder;
		}
	}

	/// <summary>
	/// Match moves sort before other types. Among matches, higher MatchOrder comes first: a at 4
	/// and b at 2 give -2, placing a first. Two non-match moves compare equal.
	/// </summary>
	public static int CompareByRank(MoveData a, MoveData b) {
		if (a.type == b.type) {
			if (a.type == TYPE_MATCH) {
				return b.MatchOrder - a.MatchOrder;
			}
			return 0;
		}
		if (a.type == TYPE_MATCH) {
			return -1;
		} else if (b.type == TYPE_MATCH) {
			return 1;
		}
		return 0;
	}
}
