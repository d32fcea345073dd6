/*
 * Registers as an actor on Load. On each Play it may place brick element 4 on a random settled
 * brick that has simple state and no element, within the generator's total and alive-count limits.
 * OnStarBlown frees an alive slot.
 */
using System.Linq;
using ZalmeNex;
using UnityEngine;

public class StarManager : BaseGenerator, IActor {
	private FieldData _field;

	public ActorManager Manager {
		get;
		set;
	}

	public StarManager() {
	}

	public void Init(FieldData field) {
		this._field = field;
	}

	public void Load() {
		this.LoadParams(this._field.level.LibItem.GetSpecialGeneratorById(5));
		this._field.actorManager.Add(this);
	}

	public void Play() {
		// Random.value is compared with probability, so a probability of 0.25 spawns on about a
		// quarter of the calls that pass CanGenerate.
		if (!this.CanGenerate() || Random.value >= this.probability) {
			return;
		}
		var emptyCells = this._field.cells.Where(c => c.fixedBrick != null)
		                                  .Where(c => c.fixedBrick.BrickElement == null)
		                                  .Where(c => c.fixedBrick.State is SimpleBrickState)
		                                  .ToList();
		if (emptyCells.Count > 0) {
			CellData rand = emptyCells.GetRandomElement();
			this._field.SpawnBrickElement(rand.fixedBrick, new BrickParams() {
				id = 4,
			});
			this.currentAliveCount++;
			this.totalGenerated++;
		}
	}

	public bool CanGenerate() {
		return this.totalGenerated < this.totalToGenerate && this.currentAliveCount < this.maxAliveCount;
	}

	public void OnStarBlown() {
		this.currentAliveCount--;
	}
	public void Clear() {
		this._field.actorManager.Remove(this);
	}
}
