/*
 * Recognises a T shape of five cells: a two-cell stem leaving the main cell on one side, plus one
 * cell on each side across it, so the main cell sits where the stem and crossbar meet. It shares
 * its score setting and transform brick id with the L match and blows its cells the same way.
 */
using System.Collections.Generic;
using UnityEngine;

public class TTypeMatchData : BaseMatchData
{
	public TTypeMatchData() : base(3)
	{
		_scoreCount = SettingsLibrary.Instance.client.typeTLMatchScore;
	}
	public static TTypeMatchData TryCreate(CellData mainCell, CellData leftCell1, CellData leftCell2, CellData rightCell1, CellData rightCell2, CellData topCell1, CellData topCell2, CellData bottomCell1, CellData bottomCell2)
	{
		// Each stem checks only its outer cell together with both inner crossbar neighbours. Stems
		// are tried left, right, top, bottom, and the first match wins.
		bool leftStem = leftCell2 != null && topCell1 != null && bottomCell1 != null;
		bool rightStem= rightCell2 != null && topCell1 != null && bottomCell1 != null;
		bool topStem = topCell2 != null && leftCell1 != null && rightCell1 != null;
		bool bottomStem = bottomCell2 != null && leftCell1 != null && rightCell1 != null;
		TTypeMatchData result = null;
		if (leftStem || rightStem || topStem || bottomStem)
		{
			result = new TTypeMatchData();
			List<CellData> cells = result.cells;
			result.mainCell = mainCell;
			cells.Insert(0, mainCell);
			int num = 1;
			if (leftStem)
			{
				// The order is main, inner stem cell, the two crossbar cells, then the outer stem
				// cell, which differs from the L layout.
				cells.Insert(num++, leftCell1);
				cells.Insert(num++, topCell1);
				cells.Insert(num++, bottomCell1);
				cells.Insert(num, leftCell2);
			}
			else if(rightStem)
			{
				cells.Insert(num++, rightCell1);
				cells.Insert(num++, topCell1);
				cells.Insert(num++, bottomCell1);
				cells.Insert(num, rightCell2);
			}
			else if (topStem)
			{
				cells.Insert(num++, topCell1);
				cells.Insert(num++, leftCell1);
				cells.Insert(num++, rightCell1);
				cells.Insert(num, topCell2);
			}
			else
			{
				cells.Insert(num++, bottomCell1);
				cells.Insert(num++, leftCell1);
				cells.Insert(num++, rightCell1);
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
