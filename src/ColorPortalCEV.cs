/*
 * Shows a colour portal: Load picks the "ColorPortalIn" or "ColorPortalOut" prefab from the
 * element's isPortalIn flag and instantiates it in the cell's back layer, and Clear destroys it.
 */
using UnityEngine;

public class ColorPortalCEV : BaseCellElementView
{
    private ColorPortalCED _portalElement;
    private GameObject _anim;

    public ColorPortalCEV()
    { }

    public override void Load(CellView cellView, BaseCellElementData element)
    {
        base.Load(cellView, element);

        _portalElement = element as ColorPortalCED;
        GameObject prefab;
        
        if (_portalElement.isPortalIn)
        {
            prefab = Resources.Load<GameObject>("ColorPortalIn");
        }
        else
        {
            prefab = Resources.Load<GameObject>("ColorPortalOut");
        }

        _anim = Object.Instantiate(prefab);
        _anim.transform.SetParent(_view.backLayer, false);     
        // In-portals sit 30 units below the cell origin, and out-portals 30 units above it.
        _anim.transform.localPosition = new Vector3(0.0f, _portalElement.isPortalIn ? -30.0f : 30.0f, 0.0f);
    }

    public override void Clear()
    {
        _view = null;
        _portalElement = null;
        Object.Destroy(_anim);
        base.Clear();
    }
}
