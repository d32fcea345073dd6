/// <summary>
/// A cell element that can stop bricks falling into or out of its cell
/// (CellData.UpdateModifiersCache ANDs every modifier of the cell).
/// </summary>
public interface ICellFallModifier
{
    bool TestIsAllowsBrickFallIn(bool diagonalMode);
    bool TestIsAllowsBrickFallOut(bool diagonalMode);
}
