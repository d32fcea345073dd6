/*
 * Keeps one ActorCollection per exact actor type, created on demand through ActorCollectionFactory
 * and kept sorted by ascending priority. Update walks the collections in that order and updates
 * each unstable one, stopping after an unstable collection that disallows cross-class concurrency.
 * The manager counts as stable only when every collection is stable. Init must run before the
 * first Add, because each new collection is built with the stored field.
 */
using System;
using System.Collections.Generic;

public class ActorManager {
	private FieldData _field;

	private readonly List<ActorCollection> _collections = new List<ActorCollection>();

	public void Init(FieldData field) {
		_field = field;
	}

	public void Update(int timePassed) {
		for (int i = 0; i < _collections.Count; i++) {
			if (!_collections[i].IsStable) {
				_collections[i].Update();

				if (!_collections[i].allowsCrossClassConcurrency) {
					break;
				}
			}
		}
	}

	public void Clear() {
		for (int i = 0; i < _collections.Count; i++) {
			_collections[i].Clear();
		}

		_collections.Clear();
	}

	public bool IsStable {
		get {
			for (int i = 0; i < _collections.Count; i++) {
				if (!_collections[i].IsStable) {
					return false;
				}
			}

			return true;
		}
	}

	public void Add(IActor actor) {
		actor.Manager = this;
		GetCollectionByActor(actor).Add(actor);
	}

	public void Remove(IActor actor) {
		GetCollectionByActor(actor).Remove(actor);
	}

	private ActorCollection GetCollectionByActor(IActor actor) {
		for (int i = 0; i < _collections.Count; i++) {
			if (actor.GetType() == _collections[i].type) {
				return _collections[i];
			}
		}

		ActorCollection collection = ActorCollectionFactory.GetCollection(actor, _field);
		_collections.Add(collection);
		collection.Init(_field);
		// Re-sorting after each insertion keeps lower priority numbers first, and equal priorities
		// compare as 0.
		_collections.Sort((a, b) => {
			if (a.priority == b.priority) {
				return 0;
			}

			return a.priority > b.priority ? 1 : -1;
		});

		return collection;
	}

	public void OnEndTurnAfterSwap() {
		for (int i = 0; i < _collections.Count; i++) {
			_collections[i].OnStartNewTurn();
		}
	}
}
