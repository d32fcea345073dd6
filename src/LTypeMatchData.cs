/*
 * Recognises an L shape with its corner at the main cell, made of two cells on the left or right
 * arm and two on the top or bottom arm, and builds a five-cell match from it. Blowing works as in
 * the four-in-line match, and the score comes from the shared T/L setting.
 */
using System.Collections.Generic;
using UnityEngine;

public class LTypeMatchData : BaseMatchData
{
	public LTypeMatchData() : base(3)
	{
		_scoreCount = SettingsLibrary.Instance.client.typeTLMatchScore;
	}
	public static LTypeMatchData TryCreate(CellData mainCell, CellData leftCell1, CellData leftCell2, CellData rightCell1, CellData rightCell2, CellData topCell1, CellData topCell2, CellData bottomCell1, CellData bottomCell2)
	{
		// Only the outer cell of each arm is tested. Corners are tried in the order left-top,
		// left-bottom, right-top, right-bottom, and the first that holds decides the layout.
		bool leftTopCorner = leftCell2 != null && topCell2 != null;
		bool leftBottomCorner= leftCell2 != null && bottomCell2 != null;
		bool rightTopCorner = rightCell2 != null && topCell2 != null;
		bool rightBottomCorner = rightCell2 != null && bottomCell2 != null;
		LTypeMatchData result = null;
		if (leftTopCorner || leftBottomCorner || rightTopCorner || rightBottomCorner)
		{
			result = new LTypeMatchData();
			List<CellData> cells = result.cells;
			result.mainCell = mainCell;
			cells.Insert(0, mainCell);
			int num = 1;
			if (leftTopCorner)
			{
				// The layout is the main cell, both inner arm cells, then both outer ones; for
				// example: main, leftCell1, topCell1, leftCell2, topCell2.
				cells.Insert(num++, leftCell1);
				cells.Insert(num++, topCell1);
				cells.Insert(num++, leftCell2);
				cells.Insert(num, topCell2);
			}
			else if(leftBottomCorner)
			{
				cells.Insert(num++, leftCell1);
				cells.Insert(num++, bottomCell1);
				cells.Insert(num++, leftCell2);
				cells.Insert(num, bottomCell2);
			}
			else if (rightTopCorner)
			{
				cells.Insert(num++, rightCell1);
				cells.Insert(num++, topCell1);
				cells.Insert(num++, rightCell2);
				cells.Insert(num, topCell2);
			}
			else
			{
				cells.Insert(num++, rightCell1);
				cells.Insert(num++, bottomCell1);
				cells.Insert(num++, rightCell2);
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
		return new BrickParams(){id = 5, color = color.id};
	}
}
