/// <summary>
/// Sets its cell's isEmpty flag on Init; neither CellData.Clear nor removing this element resets
/// it, and only the id is saved.
/// </summary>
public sealed class EmptyCED : BaseCellElementData
{
    public override void Init(CellData parentCell, FieldData field, CEDParamStruct param)
    {
        base.Init(parentCell, field, param);

        _parentCell.isEmpty = true;
    }

    public override CEDParamStruct SaveToObject()
    {
        CEDParamStruct param = new CEDParamStruct();
        param.id = _libItem.id;

        return param;
    }
}
