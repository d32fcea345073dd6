/// <summary>
/// Holds one 2-by-2 square-match pattern as offsets from a scanned cell: two same-coloured corners,
/// the missing corner to fill, and that corner's candidate neighbours.
/// </summary>
public class TurnSquareCombinationShift
{
    public Cell mustHave1;
    public Cell mustHave2;
    public Cell swappingCell;
    public int[][] needOne;

    public TurnSquareCombinationShift(int mustHaveRow1, int mustHaveCol1, int mustHaveRow2, int mustHaveCol2, int swappingCellRow, int swappingCellCol, int[][] targetNeedOne)
    {
        mustHave1 = new Cell(mustHaveRow1, mustHaveCol1);
        mustHave2 = new Cell(mustHaveRow2, mustHaveCol2);
        swappingCell = new Cell(swappingCellRow, swappingCellCol);
        needOne = targetNeedOne;
    }
}
