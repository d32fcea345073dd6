/// <summary>
/// View side of a cell (CellView), set as CellData.listener.
/// </summary>
public interface ICellDataListener
{
    void OnCellElementAdded(BaseCellElementData element);
    void OnCellElementRemoved(BaseCellElementData element);
}
