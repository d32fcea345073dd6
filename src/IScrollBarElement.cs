/// <summary>
/// Card held by a ScrollbarElementMain slot. The scroll bar shows it while its slot is near the
/// centre and hides it otherwise.
/// </summary>
public interface IScrollBarElement
{
    void Show(bool visibleState);
}
