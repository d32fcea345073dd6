/// <summary>
/// Marks its cell as a colour portal and records which end it is: the entry if the cell already has
/// a bottom portal at Init, otherwise the exit. Only the id is saved, and color is not set here.
/// </summary>
public class ColorPortalCED : BaseCellElementData
{
    public ColorLibItem color;
    public bool isPortalIn;
    public bool isPortalOut;

    public override void Init(CellData parentCell, FieldData field, CEDParamStruct param)
    {
        base.Init(parentCell, field, param);

        parentCell.isColorPortal = true;

        if (parentCell.bottomPortal != null)
        {
            isPortalIn = true;
        }
        else
        {
            isPortalOut = true;
        }
    }

    public override CEDParamStruct SaveToObject()
    {
        CEDParamStruct param = new CEDParamStruct();
        param.id = _libItem.id;

        return param;
    }
}
