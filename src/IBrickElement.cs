/// <summary>
/// Something carried by a brick (star, marker, additional time) that goes wherever the brick falls.
/// </summary>
public interface IBrickElement
{
    void Init(BrickData parentBrick, FieldData field, BrickParams param);
    void Blow();
    void Clear();
    void OnRemovedFromCell();
    BrickParams SaveToObject();
    CellElementLibItem LibItem { get; }
}
