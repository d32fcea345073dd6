/// <summary>
/// Marks the brick the player has picked for a swap (UserInputLogic).
/// </summary>
public interface IBrickHighlighter
{
    void Highlight(CellData cell);
    void Hide();
}
