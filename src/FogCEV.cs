/*
 * Shows fog as a "level/grass" prefab placed in the field's trash layer at the cell's position,
 * not in the cell's own layers, and OnChangeParentCell moves it with the cell. Half a second after
 * the show animation starts, any fixed brick on the cell is removed from the field. Destruction
 * plays "hide" and destroys the object one second later, and Clear takes the same path.
 */
using System;
using System.Collections;
using UnityEngine;
using Random = UnityEngine.Random;

public class FogCEV : BaseCellElementView
{
    private GameObject _anim;

    public FogCEV()
    {}

    public override void Load(CellView cellView, BaseCellElementData element)
    {
        base.Load(cellView, element);

        GameObject prefab = Resources.Load<GameObject>("level/grass");
        _anim = UnityEngine.Object.Instantiate(prefab);
        _anim.transform.SetParent(_view.fieldView.trashView, false);
        SetPosition();

        SingletonBehavior<MainBehavior>.Instance.StartCoroutine(Show());
    }

    private void SetPosition()
    {
        Vector3 position = _view.frontLayer.position;
        
        // z is lowered by row/100 (row 3 gives −0.03), so each row gets its own depth.
        position.z -= _view.data.row / 100.0f;
        _anim.transform.position = position;
    }

    private IEnumerator Show()
    {
        _anim.GetComponent<Animator>().Play("show");
        yield return new WaitForSeconds(0.5f);
        // Checked after the wait, because the view or the brick may have changed in the meantime.
        if (_view != null && _view.data.fixedBrick != null)
        {
            _element.Field.SimpleRemoveBrick(_view.data.fixedBrick, true);
        }
    }

    public override void OnChangeParentCell(CellView newCell)
    {
        _view = newCell;
        if (_anim != null)
        {
            _anim.transform.SetParent(_view.fieldView.trashView, false);
            SetPosition();
        }
    }

    public override void OnDestroyed()
    {
        if (_anim != null)
        {
            _anim.GetComponent<Animator>().Play("hide");
        }

        SingletonBehavior<MainBehavior>.Instance.StartCoroutine(OnHide());
        
        base.OnDestroyed();
    }

    private IEnumerator OnHide()
    {
        yield return new WaitForSeconds(1.0f);
        // The one-second delay lets the "hide" animation play before the object goes.
        UnityEngine.Object.Destroy(_anim);
    }

    public override void Clear()
    {
        OnDestroyed();
        base.Clear();
    }

    public GameObject GetSpriteForRotationAnimation()
    {
        return _anim;
    }
}
