/*
 * Draws a fish brick as an instantiated FishView prefab whose sprite depends on the brick color,
 * and reacts to fish events through IFishListener. Load registers this object as the listener,
 * makes the brick layer's sprite fully transparent and then adds the fish object under the view.
 */
using UnityEngine;

public class FishBrickViewState : BaseBrickViewState, IFishListener
{
    public FishBrickViewState() { }

    public override void Load(BrickData brick, BrickView view)
    {
        base.Load(brick, view);
        ((FishBrickState)brick.State).fishListener = this;
        // Alpha zero hides the standard brick sprite, so only the fish shows.
        view.brickLayer.transform.GetComponent<SpriteRenderer>().color = new Color(0, 0, 0, 0);

        AddIdleState(view);
    }

    private void AddIdleState(BrickView view)
    {
        var go = Resources.Load<GameObject>("FishView");
        _anim = Object.Instantiate(go);
        _anim.transform.SetParent(view.transform, false);
        _anim.transform.localPosition = Vector3.zero;
        // The path is built from the color id, so id 3 loads Pictures/fish_3; OnColorChanged
        // repeats this lookup.
        _anim.GetComponentInChildren<SpriteRenderer>().sprite = Resources.Load<Sprite>("Pictures/fish_" + _brick.color.id);
    }

    public override void Clear()
    {
        if (_brick != null)
            ((FishBrickState)_brick.State).fishListener = null;

        base.Clear();
    }

    public override void OnBrickBlow(bool isForcedSimple)
    {
        // A blow leaves the fish view untouched; OnEatenByCat is where it is removed.
        return;
    }

    public void OnEatenByCat(CatCED cat) {
        // With no cat, only the view is removed from the field; the listener, the brick reference
        // and the fish object stay.
        if (cat == null) {
            _view.fieldView.RemoveBrickView(_view);
            return;
        }

        ((FishBrickState)_brick.State).fishListener = null;
        // The listener is detached and the brick dropped before the view is removed and the fish
        // object destroyed.
        _brick = null;

        _view.fieldView.RemoveBrickView(_view);
        _view.SetDefaultState();
        Object.Destroy(_anim);
    }

    public override void OnColorChanged()
    {
        _anim.GetComponentInChildren<SpriteRenderer>().sprite = Resources.Load<Sprite>("Pictures/fish_" + _brick.color.id);
    }
}
