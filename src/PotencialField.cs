using System.Collections.Generic;

/// <summary>
/// An integer weight per field cell for the bots (BotAI2Logic). Cells never written read as 0.
/// </summary>
public class PotencialField
{
    private readonly Dictionary<int, int> _values = new Dictionary<int, int>();

    public int this[CellData cell]
    {
        get { return this[cell.row, cell.col]; }
        set { this[cell.row, cell.col] = value; }
    }

    public int this[int row, int col]
    {
        get
        {
            int value;
            return _values.TryGetValue(Key(row, col), out value) ? value : 0;
        }
        set { _values[Key(row, col)] = value; }
    }

    /// <summary>
    /// Adds the increment to every enabled cell of the cell's row and column, the cell itself
    /// excluded.
    /// </summary>
    public void AddCross(CellData cell, int increment)
    {
        foreach (CellData other in cell.GetCross())
        {
            if (other.isEnabled)
                this[other] += increment;
        }
    }

    private static int Key(int row, int col)
    {
        return (row << 16) | (col & 0xFFFF);
    }
}
