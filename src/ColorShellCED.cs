/*
 * Layered shell that breaks only under certain hits: hit type 3, or hit type 1 in its own colour;
 * bombs never affect it. Each accepted hit removes one layer, and the last layer adds score, calls
 * CountByType(3) and removes the element from its cell.
 */
using System;

public sealed class ColorShellCED : BaseCellElementData
{
    public int level;
    public ColorLibItem color;

    public override void Init(CellData parentCell, FieldData field, CEDParamStruct param)
    {
        base.Init(parentCell, field, param);

        level = param.level;
        // A saved level of 0 or less starts at 1.
        level = Math.Max(level, 1);

        // Colour id 0 means no saved colour, so a random level colour is chosen.
        color = param.color != 0 ? ColorLibrary.Instance.GetItem(param.color) : field.level.GetRandomColor();

        _parentCell.hasColorShell = true;
    }
    
    public override bool TakeHit(int hitType, ColorLibItem hitColor)
    {
        if (hitType == HitType.BOMB)
        {
            return false;
        }

        // Example: at level 2, a matching type 1 hit leaves level 1 and returns true; the next
        // such hit destroys the shell. The sound plays in both cases.
        if (hitType == 3 || (hitType == 1 && hitColor == color))
        {
            if (level > 1)
            {
                level--;

                if (listener != null)
                {
                    listener.OnElementSpecificDataChanged();
                }
            }
            else
            {
                if (listener != null)
                {
                    listener.OnDestroyed();
                }

                _field.level.ChangeScore(_libItem.points);
                _field.level.conditionManager.CountByType(3);

                _parentCell.RemoveElement(this);
            }

            AudioManager.Instance.PlaySound("glassBreak", false, 0.05f);
            return true;
        }

        return false;
    }

    public override void OnRemovedFromCell()
    {
        _parentCell.hasColorShell = false;
    }

    public override CEDParamStruct SaveToObject()
    {
        CEDParamStruct param = new CEDParamStruct();
        param.id = _libItem.id;
        param.level = level;
        param.color = color.id;

        return param;
    }
}
