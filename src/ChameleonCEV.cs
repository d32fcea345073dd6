/*
 * Shows a chameleon element. Load registers the view as the chameleon listener and instantiates
 * the "level/chameleon" prefab in the cell's back layer. On OnColorize it raises the sorting order
 * of the sprites tagged "colored" (to a higher value when the cell's fixed brick is a locust),
 * plays the sound and the "play" animation, and after one second recolours every tagged descendant
 * to the data's nextColor. A separate one-second timer then resets the sorting order. Clear
 * destroys the instance and unregisters the listener.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

public class ChameleonCEV : BaseCellElementView, IChameleonListener
{
    private CellView _cellView;
    /// <summary>
    /// Marks the sprite renderers whose colour and sorting order are changed.
    /// </summary>
    private const string COLORED_TAG = "colored";

    public ChameleonCEV()
    {
    }

    public override void Load(CellView cellView, BaseCellElementData element)
    {
        base.Load(cellView, element);
        ((ChameleonCED) element).chameleonListener = this;
        
        List<CellData> toCheck = new List<CellData>()
        {
            cellView.data.topCell,
            cellView.data.topLeftCell,
            cellView.data.topRightCell,
            cellView.data.leftCell,
            cellView.data.rightCell,
            cellView.data.bottomCell,
            cellView.data.bottomLeftCell,
            cellView.data.bottomRightCell
        };

        for (int i = 0; i < toCheck.Count; i++)
        {
            if (toCheck[i] != null && toCheck[i].hasRotator)
            {
                break;
            }
        }

        _cellView = cellView;
        
        GameObject prefab = Resources.Load<GameObject>("level/chameleon");
        // Instantiated directly rather than taken from the pool, so Clear destroys it.
        _baseAnim = UnityEngine.Object.Instantiate(prefab);
        _baseAnim.transform.SetParent(_view.backLayer, false);
        _baseAnim.transform.localPosition = Vector3.zero;
    }

    public override void Clear()
    {
        UnityEngine.Object.Destroy(_baseAnim);
        ((ChameleonCED) _element).chameleonListener = null;
        base.Clear();
    }

    public void OnColorize()
    {
        ChangeSortingOrder();
        
        AudioManager.Instance.PlaySound("chameleon_changes_color", false, 0.05f);
        _baseAnim.GetComponent<Animator>().Play("play");
        // The recolour runs one second after the animation starts, with _baseAnim passed as the
        // root to walk.
        SingletonBehavior<MainBehavior>.Instance.Invoke(1.0f, ChangeColor, _baseAnim);
    }

    private void ChangeSortingOrder()
    {
        if (_baseAnim == null)
        {
            return;
        }
        
        // Example: with a locust brick on this cell, the "colored" sprites get order 9 instead of
        // 0 for one second.
        int systemOrder = (int)SortMode.Default;

        if (_cellView != null
            && _cellView.data != null
            && _cellView.data.fixedBrick != null
            && _cellView.data.fixedBrick.isLocust)
        {
            systemOrder = (int)SortMode.Ballon;
        }
        
        // Passing true includes inactive children.
        SpriteRenderer[] childsRenderer = _baseAnim.GetComponentsInChildren<SpriteRenderer>(true);
        foreach (SpriteRenderer childRenderer in childsRenderer)
        {
            if (childRenderer.tag != COLORED_TAG)
            {
                continue;
            }
            
            childRenderer.sortingOrder = systemOrder;
        }
        SingletonBehavior<MainBehavior>.Instance.Invoke(1.0f, ResetSortingOrder);
    }

    private void ResetSortingOrder()
    {
        // If Clear has destroyed the prefab in the meantime, Unity's overloaded null check makes
        // this return early.
        if (_baseAnim == null)
        {
            return;
        }

        SpriteRenderer[] childsRenderer = _baseAnim.GetComponentsInChildren<SpriteRenderer>(true);
        foreach (SpriteRenderer childRenderer in childsRenderer)
        {
            if (childRenderer.tag != COLORED_TAG)
            {
                continue;
            }

            childRenderer.sortingOrder = (int)SortMode.Default;
        }
    }

    /// <summary>
    /// Walks the children depth-first and recursively: tagged children get the colour, and any
    /// child that has children of its own is searched as well. nextColor is read when the timer
    /// fires, not when OnColorize was called.
    /// </summary>
    public void ChangeColor(GameObject go)
    {
        foreach (Transform child in go.transform)
        {
            if (child.tag == COLORED_TAG)
            {
                child.GetComponent<SpriteRenderer>().color = ((ChameleonCED) _element).nextColor.GetColor();
            }

            if (child.childCount > 0)
            {
                ChangeColor(child.gameObject);
            }
        }
    }

    /// <summary>
    /// Default (0) is the normal order; Ballon (9) is used while colorizing over a locust brick.
    /// </summary>
    private enum SortMode
    {
        Default = 0,
        Ballon = 9
    }
}
