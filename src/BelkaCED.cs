/*
 * Anchor of a 3 by 3 body. Init spawns a body element in each cell of the square whose top-left is
 * the parent cell, rebuilds fall links and installs itself as the field's belkaManager. Feed locks
 * the source cell, tells the field listener about the middle cell and schedules a condition count
 * after CONDITION_TIME.
 */
using System.Collections.Generic;
using UnityEngine;

public class BelkaCED : BaseCellElementData
{
	private List<BelkaBodyCED> _bodies;

	private const int SIZE_ROWS = 3;
	private const int SIZE_COLS = 3;

	private const int LOCK_TIME = 450;
	private const int CONDITION_TIME = 1000;

	public override void Init(CellData parentCell, FieldData field, CEDParamStruct param)
	{
		base.Init(parentCell, field, param);

		_bodies = new List<BelkaBodyCED>();

		for (int i = 0; i < SIZE_ROWS * SIZE_COLS; i++)
		{
			// Index i walks the square row by row; for example, i = 5 gives row offset 1 and
			// column offset 2.
			int r = i / SIZE_COLS + _parentCell.row;
			int c = i % SIZE_COLS + _parentCell.col;
			CellData cell = _field.GetCell(r, c);
			BaseCellElementData bko = _field.SpawnCellElement(cell, new CEDParamStruct { id = CellElementLibrary.ID_BELKA_BODY });
			_bodies.Add((BelkaBodyCED)bko);
		}

		_field.fallManager.UpdateCellsFallLinks();

		_field.belkaManager = this;
	}

	public CellData MiddleBody
	{
		get
		{
			return _field.GetCell(_parentCell.row + 1, _parentCell.col + 1);
		}
	}

	public CellData Cell
	{
		get
		{
			return _parentCell;
		}
	}

	public void Feed(CellData fromCell)
	{
		_field.fallManager.SetCellLockTimeout(fromCell, LOCK_TIME, "nut spawn");
		_field.level.timeLineManager.Add(CONDITION_TIME, param => ExecCondition(), null, "count belka condition");

		if (_field.listener != null)
		{
			_field.listener.OnFeedBelka(fromCell, MiddleBody, CONDITION_TIME);
		}
	}

	private void ExecCondition()
	{
		_field.level.conditionManager.CountByType(10000);

		if (listener != null)
			listener.OnElementSpecificDataChanged();
	}

	public override CEDParamStruct SaveToObject()
	{
		return new CEDParamStruct { id = _libItem.id };
	}
}
