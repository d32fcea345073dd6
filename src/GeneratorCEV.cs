/*
 * Shows a generator by instantiating "Level/generator" in the cell's front layer and moving it to
 * the field's boss layer. No visual is created when the cell also has a locust receiver, so Clear
 * destroys only an instance that exists.
 */
using UnityEngine;

public class GeneratorCEV : BaseCellElementView
{
    private GameObject _anim;

    public GeneratorCEV()
    { }

    public override void Load(CellView cellView, BaseCellElementData element)
    {
        base.Load(cellView, element);

        if (cellView != null && cellView.data != null
                             && cellView.data.hasLocustReceiver)
        {
            return;
        }

        GameObject prefab = Resources.Load<GameObject>("Level/generator");
        _anim = UnityEngine.Object.Instantiate(prefab);
        _anim.transform.SetParent(_view.frontLayer, false);
        _view.fieldView.AddFromCellToBossLayer(_anim);
    }

    public override void Clear()
    {
        if (_anim != null)
        {
            _anim.transform.parent = null;
            Object.Destroy(_anim);
        }
        
        base.Clear();
    }
}
