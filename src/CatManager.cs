/*
 * Keeps registered cats in order. A triggered fish brick feeds the first cat that is not full and
 * passes that cat to the fish state, or passes null when none can eat.
 */
using System.Collections.Generic;
using UnityEngine;

public class CatManager
{
	private List<CatCED> _cats;

	public void Init(FieldData field)
	{
		_cats = new List<CatCED>();
	}

	public void Clear()
	{
		_cats.Clear();
	}

	public void Register(CatCED cat)
	{
		_cats.Add(cat);
	}

	public void Trigger(BrickData brick)
	{
		if (brick.State is FishBrickState)
			FeedCat(brick);
	}

	private void FeedCat(BrickData brick)
	{
		for (int i = 0; i < _cats.Count; i++)
		{
			if (_cats[i].IsFull)
				continue;

			_cats[i].Feed();
			((FishBrickState)brick.State).OnEatenByCat(_cats[i]);

			return;
		}

		((FishBrickState)brick.State).OnEatenByCat(null);
	}
}
