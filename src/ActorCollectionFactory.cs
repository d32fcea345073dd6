/*
 * Builds the scheduling description for each supported actor type: an ActorCollection with a
 * priority, flags for sorting, shuffling, concurrency within the class and across classes, and an
 * optional onComplete callback. GetCollection picks a builder through a chain of `is` checks and
 * throws for any other type. ActorManager calls it the first time it meets a type and then sorts
 * its collections by ascending priority. These numbers therefore fix the update order, from
 * delayed effects at 0 to the mandatory shuffle at 100.
 */
using System;

public class ActorCollectionFactory {
	/// <summary>
	/// Builders that set onComplete capture `field` in the lambda, so the callback acts on the
	/// field that was passed when the collection was first built. Supporting a new actor type needs
	/// both a check here and a builder; without them, Add reaches the exception below.
	/// </summary>
	public static ActorCollection GetCollection(IActor actor, FieldData field) {
		if (actor is DelayedEffect) {
			return GetDelayedEffectsCollection();
		}
		
		if (actor is TimerBombBrickState) {
			return GetTimerBombsCollection(field);
		}

		if (actor is ChameleonCED) {
			return GetChameleonCollection(field);
		}
		
		if (actor is RotatorCED) {
			return GetRotatorCollection(field);
		}

		if (actor is FogManager) {
			return GetFogCollection(field);
		}
		
		if (actor is LocustBrickState) {
			return GetLocustCollection(field);
		}
		
		if (actor is LocustGeneratorCED) {
			return GetLocustGeneratorsCollection(field);
		}

		if (actor is FlyCED) {
			return GetFlyCollection(field);
		}

		if (actor is FlyManager) {
			return GetFlyManagerCollection(field);
		}
		
		if (actor is StarManager) {
			return GetStarManagerCollection(field);
		}
		
		if (actor is StarBrickElement) {
			return GetStarElementCollection(field);
		}

		if (actor is MandatoryShuffle) {
			return GetMandatoryShuffleCollection(field);
		}

		throw new Exception("This actor type is not supported.");
	}

	private static ActorCollection GetDelayedEffectsCollection() {
		ActorCollection collection = new ActorCollection() {
			type = typeof(DelayedEffect),
			priority = 0,
			isOrdered = false,
			allowsConcurrency = false,
		};

		return collection;
	}

	/// <summary>
	/// Timer bombs allow concurrency inside their class and hand completion to the timer bomb
	/// manager through onComplete.
	/// </summary>
	private static ActorCollection GetTimerBombsCollection(FieldData field) {
		ActorCollection collection = new ActorCollection() {
			type = typeof(TimerBombBrickState),
			priority = 1,
			isOrdered = false,
			allowsConcurrency = true,
			allowsCrossClassConcurrency = true,
			onComplete = () => { field.timerBombManager.OnTimerBombUpdateComplete(); },
		};

		return collection;
	}

	/// <summary>
	/// Chameleons are shuffled before each update and take no concurrency inside the class.
	/// onComplete queues a full-board match on the level timeline with a delay of 400 instead of
	/// matching at once.
	/// </summary>
	private static ActorCollection GetChameleonCollection(FieldData field) {
		ActorCollection collection = new ActorCollection() {
			type = typeof(ChameleonCED),
			priority = 6,
			isOrdered = false,
			allowsConcurrency = false,
			onComplete = () => {
				field.level.timeLineManager.Add(400, (param) => {
					field.matchManager.MatchEverything();
				});
			},
			shuffleBeforeUpdate = true,
			allowsCrossClassConcurrency = true,
		};

		return collection;
	}

	/// <summary>
	/// Rotators use the chameleon setup, except that they allow concurrency and their onComplete
	/// runs the full-board match immediately.
	/// </summary>
	private static ActorCollection GetRotatorCollection(FieldData field) {
		ActorCollection collection = new ActorCollection() {
			type = typeof(RotatorCED),
			priority = 5,
			isOrdered = false,
			allowsConcurrency = true,
			onComplete = () => { field.matchManager.MatchEverything(); },
			shuffleBeforeUpdate = true,
			allowsCrossClassConcurrency = true,
		};

		return collection;
	}

	private static ActorCollection GetFogCollection(FieldData field) {
		ActorCollection collection = new ActorCollection() {
			type = typeof(FogManager),
			priority = 4,
			isOrdered = false,
			allowsConcurrency = false,
			allowsCrossClassConcurrency = true,
		};

		return collection;
	}

	/// <summary>
	/// This is the only collection here with isOrdered set. sortComparer casts both items to
	/// LocustBrickState and defers to LocustManager.LocustComparer, so the collection must hold
	/// only locusts, and shuffling is explicitly off.
	/// </summary>
	private static ActorCollection GetLocustCollection(FieldData field) {
		ActorCollection collection = new ActorCollection() {
			type = typeof(LocustBrickState),
			priority = 2,
			isOrdered = true,
			sortComparer = (x, y) =>
				LocustManager.LocustComparer((LocustBrickState) x, (LocustBrickState) y),
			allowsConcurrency = false,
			onComplete = () => { field.matchManager.MatchEverything(); },
			shuffleBeforeUpdate = false,
			allowsCrossClassConcurrency = true,
		};

		return collection;
	}

	/// <summary>
	/// Because allowsCrossClassConcurrency is false, ActorManager.Update stops after this
	/// collection while it is unstable, so fog and every later collection wait.
	/// </summary>
	private static ActorCollection GetLocustGeneratorsCollection(FieldData field) {
		ActorCollection collection = new ActorCollection() {
			type = typeof(LocustGeneratorCED),
			priority = 3,
			isOrdered = false,
			allowsConcurrency = false,
			shuffleBeforeUpdate = true,
			allowsCrossClassConcurrency = false,
		};

		return collection;
	}
	
	private static ActorCollection GetFlyCollection(FieldData field) {
		ActorCollection collection = new ActorCollection() {
			type = typeof(FlyCED),
			priority = 7,
			isOrdered = false,
			allowsConcurrency = true,
			shuffleBeforeUpdate = true,
			allowsCrossClassConcurrency = true,
		};

		return collection;
	}
	
	/// <summary>
	/// Unlike most builders here, this one leaves allowsCrossClassConcurrency at ActorCollection's
	/// own default.
	/// </summary>
	private static ActorCollection GetFlyManagerCollection(FieldData field) {
		ActorCollection collection = new ActorCollection() {
			type = typeof(FlyManager),
			priority = 8,
			isOrdered = false,
			allowsConcurrency = false,
			shuffleBeforeUpdate = false,
		};

		return collection;
	}

	private static ActorCollection GetStarManagerCollection(FieldData field) {
		ActorCollection collection = new ActorCollection() {
			type = typeof(StarManager),
			priority = 10,
			isOrdered = false,
			allowsConcurrency = true,
			allowsCrossClassConcurrency = true,
			shuffleBeforeUpdate = false,
		};

		return collection;
	}

	/// <summary>
	/// Star elements take priority 9 and the star manager 10, so the elements are updated before
	/// their manager.
	/// </summary>
	private static ActorCollection GetStarElementCollection(FieldData field) {
		ActorCollection collection = new ActorCollection() {
			type = typeof(StarBrickElement),
			priority = 9,
			isOrdered = false,
			allowsConcurrency = true,
			allowsCrossClassConcurrency = true,
			shuffleBeforeUpdate = false,
		};

		return collection;
	}

	/// <summary>
	/// Priority 100 puts the mandatory shuffle after every other collection built here.
	/// </summary>
	private static ActorCollection GetMandatoryShuffleCollection(FieldData field) {
		ActorCollection collection = new ActorCollection() {
			type = typeof(MandatoryShuffle),
			priority = 100,
			isOrdered = false,
			allowsConcurrency = false,
			allowsCrossClassConcurrency = false,
			shuffleBeforeUpdate = false,
		};

		return collection;
	}
}
