/// <summary>
/// Floor fall modifier that sets hasFloor while it is in the cell. It always lets a brick fall in,
/// but lets a brick fall out only diagonally, because TestIsAllowsBrickFallOut returns
/// diagonalMode. Only the id is saved.
/// </summary>
public sealed class FloorCED : BaseCellElementData, ICellFallModifier
{
    public override void Init(CellData parentCell, FieldData field, CEDParamStruct param)
    {
        base.Init(parentCell, field, param);

        _parentCell.hasFloor = true;
    }

    public override void OnRemovedFromCell()
    {
        _parentCell.hasFloor = false;
    }

    public bool TestIsAllowsBrickFallOut(bool diagonalMode)
    {
        return diagonalMode;
    }

    public bool TestIsAllowsBrickFallIn(bool diagonalMode)
    {
        return true;
    }

    public override CEDParamStruct SaveToObject()
    {
        CEDParamStruct param = new CEDParamStruct();
        param.id = _libItem.id;

        return param;
    }
}
