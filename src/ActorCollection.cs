/*
 * Holds a list of actors and plays them over a turn: one actor per Update call, or all remaining
 * ones in a single call when concurrency is allowed. OnStartNewTurn resets the cursor and the
 * once-per-turn shuffle and sort flags. Init must run before Add, Remove or Update, because it
 * creates the list. When the cursor reaches the end, onComplete fires once and that Update returns
 * without playing anything.
 */
using System;
using System.Collections.Generic;
using ZalmeNex;

public class ActorCollection 
{
	public Type type;
	public int priority;
	public Action onComplete;
	public bool isOrdered;
	public bool allowsConcurrency;
	public bool allowsCrossClassConcurrency;
	public bool shuffleBeforeUpdate;
	public Func<IActor, IActor, int> sortComparer;

	private bool _onCompleteWasFired;
	private List<IActor> _list;
	private int _nextToUpdateIndex;
	private bool _shuffleDone;
	private bool _sortIsDone;

	public bool IsStable
	{
		get
		{
			// Stable only when every actor has been played this turn and the completion callback,
			// if set, has fired.
			return (onComplete == null || _onCompleteWasFired) && _list.Count == _nextToUpdateIndex;
		}
	}

	public void OnStartNewTurn()
	{
		_onCompleteWasFired = false;
		_sortIsDone = false;
		_shuffleDone = false;
		_nextToUpdateIndex = 0;
	}

	public void Init(FieldData field)
	{
		_list = new List<IActor>();
	}

	public void Add(IActor actor)
	{
		_list.Add(actor);
	}

	public void Remove(IActor actor)
	{
		int index = _list.IndexOf(actor);
		if (index == -1)
			return;

		// Removing an already-played actor shifts later ones down, so the cursor steps back to
		// keep the next actor. For example, with 4 actors and the cursor at 2, removing index 0
		// leaves the cursor at 1, still on the same actor.
		if (index < _nextToUpdateIndex && _nextToUpdateIndex > 0)
			_nextToUpdateIndex--;

		_list.RemoveAt(index);
	}

	public void Update()
	{
		if (shuffleBeforeUpdate && !_shuffleDone)
		{
			_shuffleDone = true;
			_list.Shuffle();
		}

		if (isOrdered && !_sortIsDone)
		{
			_sortIsDone = true;
			Sort();
		}

		// With an empty list, this fires onComplete on the first Update of the turn.
		if (!_onCompleteWasFired && _list.Count == _nextToUpdateIndex)
		{
			if (onComplete != null)
			{
				_onCompleteWasFired = true;
				onComplete();
				return;
			}
		}

		if (_list.Count == 0)
			return;

		if (!allowsConcurrency)
		{
			_nextToUpdateIndex++;
			_list[_nextToUpdateIndex - 1].Play();
		}
		else
		{
			while(_nextToUpdateIndex < _list.Count)
			{
				_nextToUpdateIndex++;
				_list[_nextToUpdateIndex  - 1].Play();
			}
		}
	}

	private void Sort()
	{
		_list.Sort((IActor x, IActor y) => { return sortComparer(x, y); });
	}

	public void Clear()
	{
		onComplete = null;
		_list = null;
	}
}
