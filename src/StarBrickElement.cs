/*
 * Star on a brick that counts down turns as an actor. Each Play takes one turn off, and at zero it
 * reports a blown star and removes itself from the brick. Blow notifies its listener, reports the
 * star and adds score, and Clear unregisters it from the actor manager.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class StarBrickElement : IBrickElement, IActor
{
	private BrickData _parentBrick;

	private int _turnsLeft;

	private CellElementLibItem _libItem;

	public IBrickElementListener listener;

	public void Init(BrickData parentBrick, FieldData field, BrickParams param)
	{
		_parentBrick = parentBrick;
		_parentBrick.hasStar = true;
		field.actorManager.Add(this);

		if (param.id > 0)
			_libItem = CellElementLibrary.Instance.GetItem(param.id);

		// With no saved lifetime the start is random; Range on ints excludes its upper bound, so
		// the result lies from minStartLife + 1 to maxStartLife + 1.
		_turnsLeft = param.lifeTime > 0 ?
			param.lifeTime :
			UnityEngine.Random.Range(SettingsLibrary.Instance.client.minStartLife + 1, SettingsLibrary.Instance.client.maxStartLife + 2);
	}

	public void OnRemovedFromCell()
	{
		_parentBrick.hasStar = false;
	}

	public ActorManager Manager {
		get;
		set;
	}

	public void Play()
	{
		_turnsLeft--;

		if (_turnsLeft <= 0)
		{
			_parentBrick.field.starManager.OnStarBlown();
			_parentBrick.RemoveBrickElement(this);
		}
	}

	public void Clear()
	{
		_parentBrick.field.actorManager.Remove(this);
		_parentBrick = null;
	}

	public void Blow()
	{
		if (listener != null)
			listener.OnDestroyed();

		_parentBrick.field.starManager.OnStarBlown();
		_parentBrick.field.level.ChangeScore(CellElementLibrary.Instance.GetItem(4).points);
	}

	public BrickParams SaveToObject()
	{
		return new BrickParams {
			lifeTime = _turnsLeft
		};
	}

	public BrickData ParentBrick {
		get {
			return _parentBrick;
		}
	}

	public CellElementLibItem LibItem {
		get {
			return _libItem;
		}
	}
}
