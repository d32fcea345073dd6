/*
 * Places a "Sprawler" prefab 30 units below centre in the cell's back layer and reports the view
 * as static. OnDestroyed unlinks the view from its cell first, then destroys the prefab at once
 * through Clear, with no exit animation.
 */
using UnityEngine;

public class SprawlerCEV : BaseCellElementView
{
    private GameObject _anim;

    public override void Load(CellView cellView, BaseCellElementData element)
    {
        base.Load(cellView, element);
        GameObject sprawlerResource = Resources.Load<GameObject>("Sprawler");
        _anim = Object.Instantiate(sprawlerResource);
        _anim.transform.SetParent(_view.backLayer, false);
        _anim.transform.localPosition = new Vector3(0f, -30f, 0f);
    }

    public override void Clear()
    {
        Object.Destroy(_anim);
        base.Clear();
    }

    public override void OnDestroyed()
    {
        _view.UnlinkCellElementView(this, _element);
        Clear();
    }

    public override bool IsStatic => true;
}
