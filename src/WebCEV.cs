/*
 * Shows chain layers over a cell, with children "l1" to "l<level>" active for the remaining
 * levels. Each level loss plays "drop" on the topmost shown layer, then records the new level.
 * Destruction drops the last layer and removes the object one second later.
 */
using System.Collections;
using UnityEngine;

public sealed class WebCEV : BaseCellElementView
{
    private WebCED _webElement;
    private int _shownLevel;

    public override void Load(CellView cellView, BaseCellElementData element)
    {
        base.Load(cellView, element);
        _webElement = (WebCED)element;
        _shownLevel = _webElement.level;

        GameObject baseResource = Resources.Load<GameObject>("Level/chains");
        _baseAnim = Object.Instantiate(baseResource, _view.frontLayer);
        _baseAnim.transform.localPosition = Vector3.zero;

        InitNextAnim();
    }

    private void InitNextAnim()
    {
        for (int i = 1; i <= _shownLevel; i++)
        {
            _baseAnim.transform.Find("l" + i).gameObject.SetActive(true);
        }
    }

    private void SyncLevel()
    {
        _baseAnim.transform.Find("l" + _shownLevel).GetComponent<Animator>().Play("drop");
    }

    public override void Clear()
    {
        _webElement = null;
        Object.Destroy(_baseAnim);
        base.Clear();
    }

    public override void OnElementSpecificDataChanged()
    {
        // There is no "l0" child, so nothing drops at level 0.
        if (_shownLevel > 0)
        {
            SyncLevel();
        }
        // For example, with shown 2 and data 1, "l2" drops and then shown becomes 1.
        _shownLevel = _webElement.level;
    }

    public override void OnDestroyed()
    {
        // Drops the layer for the last shown level before that level is reset to 0.
        SyncLevel();
        _view.UnlinkCellElementView(this, _element);
        _shownLevel = 0;
        _webElement = null;

        SingletonBehavior<MainBehavior>.Instance.StartCoroutine(OnDestroy());
    }


    private IEnumerator OnDestroy()
    {
        yield return new WaitForSeconds(1f);
        Destroy(_baseAnim);
    }

    public override bool IsStatic => true;
}
