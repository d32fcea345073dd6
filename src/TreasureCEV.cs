/*
 * Shows a treasure chest in the cell's front layer, with chain overlays for its level, and opens
 * it on release. Load registers the view as the element's treasure listener and turns on the chain
 * child for the starting level. On each data change it plays the Animator state for the stored
 * level, then updates that level. OnTreasureRelease hides all chains, raises the chest sprites to
 * sorting order 10, and plays "open". OnDestroyed then sends a type-8 condition bubble after 0.75s
 * and destroys the chest 0.25s later.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TreasureCEV : BaseCellElementView, ITreasureListener
{
    private TreasureCED _treasureElement;
    private int _currentLevel;
    SpriteRenderer[] spriteRenders;

    public override void Load(CellView cellView, BaseCellElementData element)
    {
        base.Load(cellView, element);
        _treasureElement = (TreasureCED)element;
        _treasureElement.treasureListener = this;

        GameObject baseResource = Resources.Load<GameObject>("Level/treasure");
        _baseAnim = Instantiate(baseResource, _view.frontLayer);
        _baseAnim.transform.localPosition = Vector3.zero;

        _currentLevel = _treasureElement.Level;
        InitNextAnim();
    }

    private void InitNextAnim()
    {
        if (_currentLevel > 1)
        {
            Debug.Log("_currentLevel: " + _currentLevel);
            // Level n shows chain child "l<n-1>", e.g. level 3 turns on "chains/l2". Level 1 or
            // less shows no chain.
            _baseAnim.transform.Find("chains").Find("l" + (_currentLevel - 1)).gameObject.SetActive(true);
        }
    }

    private void SyncLevel()
    {
        // Runs before _currentLevel is updated, so it uses the old level. Going from 3 to 2 plays
        // state "l2".
        _baseAnim.transform.GetComponent<Animator>().Play("l" + (_currentLevel - 1));
    }

    public override void OnElementSpecificDataChanged()
    {
        SyncLevel();
        _currentLevel = _treasureElement.Level;
    }

    public override void Clear()
    {
        _treasureElement.treasureListener = null;
        _treasureElement = null;
        Destroy(_baseAnim);
        base.Clear();
    }

    public override void OnDestroyed()
    {
        _view.UnlinkCellElementView(this, _element);
        SingletonBehavior<MainBehavior>.Instance.StartCoroutine(OnRelease());
    }

    private IEnumerator OnRelease()
    {
        yield return new WaitForSeconds(0.75f);
        // Skips the bubble if the cell's front layer was destroyed during the wait.
        if (_view.frontLayer != null)
        {
            ConditionBubble.Create(_view.frontLayer.position, 8);
        }

        yield return new WaitForSeconds(0.25f);
        Destroy(_baseAnim);
    }

    public void OnTreasureRelease(List<int> delays)
    {
        for (int i = 0; i < _baseAnim.transform.Find("chains").childCount; i++)
        {
            _baseAnim.transform.Find("chains").GetChild(i).gameObject.SetActive(false);
        }

        spriteRenders = _baseAnim.transform.Find("chest").GetComponentsInChildren<SpriteRenderer>();
        for (int i = 0; i < spriteRenders.Length; i++)
        {
            spriteRenders[i].sortingOrder = 10;
        }

        _baseAnim.transform.GetComponent<Animator>().Play("open");
    }
}
