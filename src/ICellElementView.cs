/// <summary>
/// View of a cell element (BaseCellElementData.listener), created by CellElementViewFactory and
/// owned by its CellView.
/// </summary>
public interface ICellElementView
{
    void Load(CellView cellView, BaseCellElementData element);
    void Clear();
    void OnChangeParentCell(CellView newCell);
    void OnDestroyed();
    void OnElementSpecificDataChanged();
    void OnUpdate();
}
