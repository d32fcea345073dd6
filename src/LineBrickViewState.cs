/*
 * Shows a line brick as three pieces: a pooled colored brick object under the brick layer, a
 * pooled line overlay rotated by orientation, and a one-second transform effect. It listens to the
 * LineBrickState through ITransformableBrickListener. Only a transform to bomb does anything; it
 * hands the same brick and view to a new BombBrickViewState. Removal of the brick object is
 * animated: the object shrinks over 0.2 s and is reset and despawned when the tween completes. For
 * that reason OnColorChanged waits 0.2 s before spawning the new object.
 */
using UnityEngine;
using DG.Tweening;
using QuickPool;
using System.Collections;

public class LineBrickViewState : BaseBrickViewState, ITransformableBrickListener
{
    private GameObject _line;

    public LineBrickViewState() { }

    public override void Load(BrickData brick, BrickView view)
    {
        base.Load(brick, view);

        (brick.State as LineBrickState).listener = this;
        Spawn(brick, view);
        AddTransformEffect();
        AddIdleState(view);
    }

    private void Spawn(BrickData brick, BrickView view) {
        // Clears any previous brick object first; nothing is spawned once _brick is null after a
        // blow or transform.
        DespawnBrick();
        
        if (_brick != null) {
            // The pool key comes from the color id, so id 2 spawns brick_2.
            _anim = PFPoolManager.Instance.Spawn("brick_" + brick.color.id);
            _anim.transform.SetParent(view.brickLayer.transform, false);
        }
    }

    public override void DespawnStateObject()
    {
        DespawnBrick();
        DespawnLine();
    }

    private void DespawnLine() {
        if (_line != null)
        {
            _line.Despawn();
            _line = null;
        }
    }

    private void DespawnBrick()
    {
        if (_anim != null)
        {
            // Locals are captured because _anim is cleared at once and _view may change before the
            // 0.2 s tween completes.
            var go = _anim;
            var v = _view;
            _anim.transform.DOScale(Vector3.zero, 0.2f).OnComplete(() =>
            {
                go.Despawn();
                go.transform.Find("gem").gameObject.SetActive(true);
                go.transform.Find("blow").gameObject.SetActive(false);
                go.transform.localScale = Vector3.one;
                v.SetDefaultState();
            });
            // Nulling at once keeps a second call from starting another shrink on the same object.
            _anim = null;
        } else if (_view != null) {
            _view.SetDefaultState();
        }
    }

    private void AddTransformEffect() {
        var anim = PFPoolManager.Instance.Spawn("transform_effect");
        anim.transform.SetParent(_view.transform, false);
        MainBehavior.Instance.StartCoroutine(OnTransformAnimEnd(anim));
    }

    private IEnumerator OnTransformAnimEnd(GameObject anim) {
        yield return new WaitForSeconds(1f);
        anim.Despawn();
    }

    private void AddIdleState(BrickView view)
    {
        _line = PFPoolManager.Instance.Spawn("line");
        _line.transform.SetParent(view.transform, false);
        // The line stays as spawned for vertical bricks; horizontal ones are turned 90 degrees
        // about z.
        var isVertical = (_brick.State as LineBrickState).isVertical;
        if (!isVertical) {
            _line.transform.rotation = Quaternion.Euler(0, 0, 90);
        }
    }

    public override void OnBrickBlow(bool isForcedSimple)
    {
        // A blow drops the brick, removes the view and despawns only the line overlay.
        _brick = null;
        _view.fieldView.RemoveBrickView(_view);
        DespawnLine();
    }

    public void OnBrickStateTransformedToLine() {
        
    }

    public void OnBrickStateTransformedToBomb()
    {
        // The bomb view must load with _brick before this object drops its reference, and only
        // then does the view switch to the new state.
        DespawnStateObject();
        var v = _view;

        var bombState = new BombBrickViewState();
        bombState.LoadTransformFromSimple(_brick, _view);
        _brick = null;
        v.SwitchState(bombState);
    }

    public void OnBrickStateTransformedToColorBomb()
    {
    }

    public void LoadTransformFromSimple(BrickData brick, BrickView view)
    {
         Load(brick, view);
    }

    public override void OnColorChanged()
    {
        DespawnBrick();
        // Waits the same 0.2 s as the shrink tween, then spawns the object for the new color with
        // the current _brick and _view.
        MainBehavior.Instance.Invoke(0.2f, Spawn, _brick, _view);
    }

    public void OnTransformAnimation(CellData cell)
    {
        
    }

    public void OnBrickStateTransformedToBoomerang() {}

    public void OnBrickStateTransformedToPie() {}
}
