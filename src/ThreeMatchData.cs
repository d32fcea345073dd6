/*
 * Recognises a three-cell line centred on the main cell, using only its inner neighbours, and
 * prefers a row over a column.
 */
using System.Collections.Generic;
public class ThreeMatchData : BaseMatchData
{
	/// <summary>
	/// Unlike the other matches, no score is read from settings here, and neither BlowCells nor the
	/// transform brick parameters are overridden.
	/// </summary>
	public ThreeMatchData() : base(0)
	{
	}
	public static ThreeMatchData TryCreate(CellData mainCell, CellData leftCell1, CellData leftCell2, CellData rightCell1, CellData rightCell2, CellData topCell1, CellData topCell2, CellData bottomCell1, CellData bottomCell2)
	{
		bool horizontalLine = leftCell1 != null && rightCell1 != null;
		bool verticalLine = topCell1 != null && bottomCell1 != null;
		ThreeMatchData result = null;
		if (horizontalLine || verticalLine)
		{
			result = new ThreeMatchData();
			List<CellData> cells = result.cells;
			result.mainCell = mainCell;
			cells.Insert(0, mainCell);
			int num = 1;
			if (horizontalLine)
			{
				cells.Insert(num++, leftCell1);
				cells.Insert(num, rightCell1);
			}
			else
			{
				cells.Insert(num++, topCell1);
				cells.Insert(num, bottomCell1);
			}
		}
		return result;
	}
}
