/*
 * Plain row and column pair; ToString prints it as [row col].
 */
using UnityEngine;

public sealed class Cell
{
	public int row;
	public int col;

	public Cell(int row = 0, int col = 0)
	{
		this.row = row;
		this.col = col;
	}

	public int GetIndex(int colIndex)
	{
		return col + colIndex * row;
	}

	public override string ToString()
	{
		return "[" + row + " " + col + "]";
	}
}
