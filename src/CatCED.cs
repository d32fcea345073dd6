/*
 * Cat anchor that spawns body elements over the 3 by 3 square starting at its cell and registers
 * with the field's cat manager. It counts feeds toward a target loaded from conditionCount, and
 * SaveToObject writes both numbers back.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class CatCED : BaseCellElementData
{
	private List<CatBodyCED> _bodies;

	private int _count;
	private int _targetCount;

	public override void Init(CellData parentCell, FieldData field, CEDParamStruct param)
	{
		base.Init(parentCell, field, param);

		_bodies = new List<CatBodyCED>();

		_targetCount = param.conditionCount;
		// A zero target becomes 1, so FedRatio never divides by zero.
		_targetCount = _targetCount == 0 ? 1 : _targetCount;
		_count = param.count;

		for (int i = 0; i < 9; i++)
		{
			int r = i / 3 + _parentCell.row;
			int c = i % 3 + _parentCell.col;
			CellData cell = _field.GetCell(r, c);
			CatBodyCED bko = (CatBodyCED)_field.SpawnCellElement(cell, new CEDParamStruct { id = 1003 });
			_bodies.Add(bko);
		}

		_field.fallManager.UpdateCellsFallLinks();

		_field.catManager.Register(this);
	}

	public Action InteractionHandler
	{
		set
		{
			foreach (var b in _bodies)
				b.InteractionHandler = value;
		}
	}

	public void Feed()
	{
		_count++;

		if (listener != null)
			listener.OnElementSpecificDataChanged();
	}

	public bool IsFull
	{
		get
		{
			return _count >= _targetCount;
		}
	}

	public float FedRatio
	{
		get
		{
			// For example, a count of 2 with a target of 4 gives 0.5.
			return (float)_count / (float)_targetCount;
		}
	}

	public CellData Cell
	{
		get
		{
			return _parentCell;
		}
	}

	public override CEDParamStruct SaveToObject()
	{
		return new CEDParamStruct {
			id = _libItem.id,
			conditionCount = _targetCount,
			count = _count
		};
	}
}
