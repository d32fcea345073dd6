/*
 * Shows a marker brick element as a randomly chosen Marker prefab. When the element is destroyed,
 * a copy of that object flies to the condition panel's butterfly item. Init registers this object
 * as the element's listener, instantiates the prefab under the brick element layer and turns on
 * its Animator after a random delay of up to one second, which staggers the markers. Clear
 * destroys the object and detaches the listener.
 */
using UnityEngine;
using DG.Tweening;

public class MarkerBrickElementView : IBrickElementListener
{
    private BrickView _view;
    private IBrickElement _element;
    private GameObject _anim;

    public MarkerBrickElementView() { }

    public void OnDestroyed()
    {
        var panelItem = LevelScreen.conditionPanel.GetItem((int)ElementsType.Butterfly);
        // With no butterfly item, or one already done, nothing flies and the marker object is
        // kept.
        if (panelItem == null || panelItem.IsDone)
            return;

        AudioManager.Instance.PlaySound("butterfly_fly", false, 0.05f);

        // The copy is created under the panel and then placed at the original's world position.
        var newAnim = Object.Instantiate(_anim, Object.FindObjectOfType<ConditionPanel>().transform);

        foreach (var sr in newAnim.GetComponentsInChildren<SpriteRenderer>())
        {
            sr.sortingLayerName = "UI";
        }

        newAnim.transform.position = _anim.transform.position;
        newAnim.transform.localScale = new Vector3(2.5f, 2.5f);
        newAnim.GetComponent<Animator>().Play("play");
        // The copy grows from 2.5 to 4 in the first 0.5 s and moves to the item over 2 s,
        // reloading the item on arrival. From 1 s it shrinks toward 2 over 1 s, and it is
        // destroyed when the sequence ends at 2 s.
        var sequence = DOTween.Sequence();
        sequence.Insert(0, newAnim.transform.DOScale(new Vector3(4f, 4f), 0.5f));
        sequence.Insert(0, newAnim.transform.DOMove(panelItem.BubblePosition(), 2f).OnComplete(() =>
        {
            panelItem.Reload();
        }));
        sequence.Insert(1, newAnim.transform.DOScale(new Vector3(2f, 2f, 2f), 1f));
        sequence.OnComplete(() =>
        {
            Object.Destroy(newAnim);
        });

        // The original is destroyed at once; only the copy flies.
        Object.Destroy(_anim);
    }

    public void Init(BrickView view, IBrickElement element)
    {
        _element = element;
        _view = view;
        ((MarkerBrickElement)element).listener = this;

        // The int overload excludes the upper bound, so the draw is 1 to 6; a missing prefab falls
        // back to Marker 1.
        var rand = Random.Range(1, 7);
        var prefab = Resources.Load<GameObject>("level/Marker " + rand);
        if (prefab == null)
            prefab = Resources.Load<GameObject>("level/Marker 1");

        _anim = Object.Instantiate(prefab);
        _anim.transform.parent = _view.brickElementLayer.transform;
        _anim.transform.localPosition = Vector3.zero;

        // The null check covers an element cleared before the delay ends.
        MainBehavior.Instance.Invoke(Random.Range(0f, 1f), () => { if (_anim != null) { _anim.GetComponent<Animator>().enabled = true; } });
    }

    public void Clear()
    {
        Object.Destroy(_anim);
        ((MarkerBrickElement)_element).listener = null;
        _view = null;
    }
}
