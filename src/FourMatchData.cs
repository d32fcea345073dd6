/*
 * Recognises a straight line of four around a main cell and keeps the main cell first in cells.
 * When blown, it animates fixed simple bricks toward the lead cell, then hits every cell.
 */
using System.Collections.Generic;
using UnityEngine;

public class FourMatchData : BaseMatchData
{
	public FourMatchData() : base(2)
	{
		_scoreCount = SettingsLibrary.Instance.client.fourMatchScore;
	}

	public static FourMatchData TryCreate(CellData mainCell, CellData leftCell1, CellData leftCell2, CellData rightCell1, CellData rightCell2, CellData topCell1, CellData topCell2, CellData bottomCell1, CellData bottomCell2)
	{
		// A row needs only leftCell1 and rightCell2 to be set, and a column only topCell1 and
		// bottomCell2; if both hold, the row wins.
		bool horizontalLine = leftCell1 != null && rightCell2 != null;
		bool verticalLine = topCell1 != null && bottomCell2 != null;
		FourMatchData result = null;
		if (horizontalLine || verticalLine)
		{
			result = new FourMatchData();
			List<CellData> cells = result.cells;
			result.mainCell = mainCell;
			cells.Insert(0, mainCell);
			int num = 1;
			if (horizontalLine)
			{
				cells.Insert(num++, leftCell1);
				cells.Insert(num++, rightCell1);
				cells.Insert(num, rightCell2);
			}
			else
			{
				cells.Insert(num++, topCell1);
				cells.Insert(num++, bottomCell1);
				cells.Insert(num, bottomCell2);
			}
		}
		return result;
	}

	protected override void BlowCells()
	{
		if(leadCell!=null)
		{
			foreach (var cell in cells)
			{
				if(cell.fixedBrick==null) continue;
				
				var state = cell.fixedBrick.State as SimpleBrickState;
				state?.TransformAnimation(leadCell);
			}
		}
		foreach (var cell in cells)
		{
			cell.TakeHit(4, color);
		}
	}

	protected override BrickParams GetTransformBrickParameterObject()
	{
		// For a row, cells[1] is leftCell1, so the flag is true whenever that cell's column
		// differs from the main cell's.
		return new BrickParams() {id = 12, color = color.id, isVertical = cells[0].col != cells[1].col}; //row - true
	}
}
