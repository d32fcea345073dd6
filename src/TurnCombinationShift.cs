/// <summary>
/// Holds one line-match pattern as offsets from a scanned cell: a same-coloured partner, the gap to
/// fill, and the gap's candidate neighbours.
/// </summary>
public class TurnCombinationShift
{
    public Cell mustHave;
    public Cell swappingCell;
    public int[][] needOne;

    public TurnCombinationShift(int mustHaveRow, int mustHaveCol, int swappingCellRow, int swappingCellCol, int[][] targerNeedOne)
    {
        mustHave = new Cell(mustHaveRow, mustHaveCol);
        swappingCell = new Cell(swappingCellRow, swappingCellCol);
        needOne = targerNeedOne;
    }
}
