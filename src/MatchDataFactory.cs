/// <summary>
/// Builds the match, if any, centred on one cell. It checks the centre brick and scans up to two
/// same-colored cells in each of the four directions. It then offers the findings to each match
/// type's TryCreate, largest shape first. The first shape accepted gets the centre color and is
/// returned; if none fits, null is returned.
/// </summary>
public sealed class MatchDataFactory
{
    /// <summary>
    /// Создает матч, вращенный в сторону указанной ячейки
    /// </summary>
    public static BaseMatchData CreateFromCell(CellData targetCell, bool allowIncomingBricks = false, bool ignoreFlies = false, bool allowSquares = false)
    {
        // With allowIncomingBricks, a brick still moving into an empty cell counts as that cell's
        // content, both for the centre and for every neighbour checked.
        BrickData centerBrick;
        if (allowIncomingBricks)
            centerBrick = targetCell.fixedBrick != null ? targetCell.fixedBrick : targetCell.incomingBrick;
        else
            centerBrick = targetCell.fixedBrick;
        if (centerBrick == null || centerBrick.unmatchable || !centerBrick.isColored || targetCell.isUnmatchable || (targetCell.hasFly && !ignoreFlies))
        {
            return null;
        }
        // Only the nearest neighbour on each side is counted, and a second cell is looked for only
        // beyond a matched first one. Fewer than two near neighbours cannot form any shape, so
        // null is returned early; a single matching cell to the left gives a count of 1.
        var matchedCellsCount = 0;
        var matchColor = centerBrick.color;
        var matchedLeftCell1 = GetMatchedCell(targetCell.leftCell, matchColor, allowIncomingBricks, ignoreFlies);
        CellData matchedLeftCell2 = null;
        if (matchedLeftCell1 != null)
        {
            matchedCellsCount++;
            matchedLeftCell2 = GetMatchedCell(matchedLeftCell1.leftCell, matchColor, allowIncomingBricks, ignoreFlies);
        }
        var matchedRightCell1 = GetMatchedCell(targetCell.rightCell, matchColor, allowIncomingBricks, ignoreFlies);
        CellData matchedRightCell2 = null;
        if (matchedRightCell1 != null)
        {
            matchedCellsCount++;
            matchedRightCell2 = GetMatchedCell(matchedRightCell1.rightCell, matchColor, allowIncomingBricks, ignoreFlies);
        }
        var matchedTopCell1 = GetMatchedCell(targetCell.topCell, matchColor, allowIncomingBricks, ignoreFlies);
        CellData matchedTopCell2 = null;
        if (matchedTopCell1 != null)
        {
            matchedCellsCount++;
            matchedTopCell2 = GetMatchedCell(matchedTopCell1.topCell, matchColor, allowIncomingBricks, ignoreFlies);
        }
        var matchedBottomCell1 = GetMatchedCell(targetCell.bottomCell, matchColor, allowIncomingBricks, ignoreFlies);
        CellData matchedBottomCell2 = null;
        if (matchedBottomCell1 != null)
        {
            matchedCellsCount++;
            matchedBottomCell2 = GetMatchedCell(matchedBottomCell1.bottomCell, matchColor, allowIncomingBricks, ignoreFlies);
        }
        if (matchedCellsCount < 2)
        {
            return null;
        }
        // The order sets priority: five, L, T, four, three. A cell set that fits several shapes
        // becomes the first one, and color is assigned only to the returned match.
        BaseMatchData md = FiveMatchData.TryCreate(targetCell, matchedLeftCell1, matchedLeftCell2, matchedRightCell1, matchedRightCell2,
                                                   matchedTopCell1, matchedTopCell2, matchedBottomCell1, matchedBottomCell2);
        if (md != null)
        {
            md.color = matchColor;
            return md;
        }
        md = LTypeMatchData.TryCreate(targetCell, matchedLeftCell1, matchedLeftCell2, matchedRightCell1, matchedRightCell2,
                                      matchedTopCell1, matchedTopCell2, matchedBottomCell1, matchedBottomCell2);
        if (md != null)
        {
            md.color = matchColor;
            return md;
        }
        md = TTypeMatchData.TryCreate(targetCell, matchedLeftCell1, matchedLeftCell2, matchedRightCell1, matchedRightCell2,
                                      matchedTopCell1, matchedTopCell2, matchedBottomCell1, matchedBottomCell2);
        if (md != null)
        {
            md.color = matchColor;
            return md;
        }
        md = FourMatchData.TryCreate(targetCell, matchedLeftCell1, matchedLeftCell2, matchedRightCell1, matchedRightCell2,
                                     matchedTopCell1, matchedTopCell2, matchedBottomCell1, matchedBottomCell2);
        if (md != null)
        {
            md.color = matchColor;
            return md;
        }
        md = ThreeMatchData.TryCreate(targetCell, matchedLeftCell1, matchedLeftCell2, matchedRightCell1, matchedRightCell2,
                                      matchedTopCell1, matchedTopCell2, matchedBottomCell1, matchedBottomCell2);
        if (md != null)
        {
            md.color = matchColor;
            return md;
        }

        return null;
    }

    /// <summary>
    /// A neighbour matches when it exists, has no fly unless flies are ignored, and is not marked
    /// unmatchable. It must also hold a colored, matchable brick whose color id equals the match
    /// color id, so colors are compared by id, not by reference.
    /// </summary>
    private static CellData GetMatchedCell(CellData cellToTest, ColorLibItem matchColor, bool allowIncomingBricks, bool ignoreFlies)
    {
        if (cellToTest == null)
        {
            return null;
        }

        BrickData brickData;

        if (allowIncomingBricks)
        {
            brickData = cellToTest.fixedBrick ?? cellToTest.incomingBrick;
        }
        else
        {
            brickData = cellToTest.fixedBrick;
        }

        return (!cellToTest.hasFly || ignoreFlies)
            && !cellToTest.isUnmatchable
            && brickData != null && brickData.isColored && !brickData.unmatchable && brickData.color.id == matchColor.id
            ? cellToTest
            : null;
    }
}
