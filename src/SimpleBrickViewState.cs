using System.Collections;
using DG.Tweening;
using QuickPool;
using UnityEngine;

/// <summary>
/// Plain coloured brick: the pooled "brick_{color}" gem under the brick layer. A simple brick is
/// where the special bricks start, so this state listens to its brick state and hands the view on
/// to the special's view state when the brick is transformed.
/// </summary>
public class SimpleBrickViewState : BaseBrickViewState, ITransformableBrickListener
{
    /// <summary>
    /// Seconds the gem takes to slide into the cell where a match makes a special brick.
    /// </summary>
    private const float TRANSFORM_MOVE_DURATION = 0.15f;

    public SimpleBrickViewState() { }

    public override void Load(BrickData brick, BrickView view)
    {
        base.Load(brick, view);

        (brick.State as SimpleBrickState).listener = this;
        SpawnBrick(view);
    }

    private void SpawnBrick(BrickView view)
    {
        DespawnBrick();
        // The prefab key depends on colour, e.g. colour 2 spawns "brick_2".
        _anim = PFPoolManager.Instance.Spawn("brick_" + _brick.color.id, false);
        if (_anim != null)
        {
            _anim.transform.SetParent(view.brickLayer.transform, false);
        }
    }

    public override void DespawnStateObject()
    {
        DespawnBrick();
    }

    /// <summary>
    /// The pooled gem is put back in its idle look (gem on, blow off, no offset) for the next spawn.
    /// </summary>
    private void DespawnBrick()
    {
        if (_view != null)
        {
            _view.SetDefaultState();
        }

        if (_anim == null)
        {
            return;
        }

        _anim.transform.DOKill();
        _anim.Despawn();
        SetChildActive(_anim, "gem", true);
        SetChildActive(_anim, "blow", false);
        _anim.transform.localPosition = Vector3.zero;
        _anim = null;
    }

    private static void SetChildActive(GameObject anim, string child, bool active)
    {
        Transform found = anim.transform.Find(child);
        if (found != null)
        {
            found.gameObject.SetActive(active);
        }
    }

    public override void Clear()
    {
        if (_brick != null && _brick.State is SimpleBrickState simpleState && simpleState.listener == this)
        {
            simpleState.listener = null;
        }

        DespawnBrick();
        base.Clear();
    }

    /// <summary>
    /// Shows the "blow" child for 0.5 s, then despawns and removes the view.
    /// </summary>
    public override void OnBrickBlow(bool isForcedSimple)
    {
        base.OnBrickBlow(isForcedSimple);
        if (_anim != null)
        {
            SetChildActive(_anim, "gem", false);
            SetChildActive(_anim, "blow", true);
        }

        _brick = null;
        MainBehavior.Instance.StartCoroutine(OnBlow());
    }

    private IEnumerator OnBlow()
    {
        yield return new WaitForSeconds(0.5f);
        DespawnBrick();
        if (_view != null)
        {
            _view.fieldView.RemoveBrickView(_view);
        }
    }

    /// <summary>
    /// The gem is respawned in the new colour.
    /// </summary>
    public override void OnColorChanged()
    {
        if (_view == null || _brick == null)
        {
            return;
        }

        SpawnBrick(_view);
    }

    /* ITransformableBrickListener */

    public void OnBrickStateTransformedToLine()
    {
        var lineState = new LineBrickViewState();
        SwitchTo(() => lineState.LoadTransformFromSimple(_brick, _view), lineState);
    }

    public void OnBrickStateTransformedToBomb()
    {
        var bombState = new BombBrickViewState();
        SwitchTo(() => bombState.LoadTransformFromSimple(_brick, _view), bombState);
    }

    public void OnBrickStateTransformedToColorBomb()
    {
        var colorBombState = new ColorBombBrickViewState();
        SwitchTo(() => colorBombState.LoadTransformFromSimple(_brick, _view), colorBombState);
    }

    public void OnBrickStateTransformedToBoomerang()
    {
        var boomerangState = new BoomerangBrickViewState();
        SwitchTo(() => boomerangState.LoadTransformFromSimple(_brick, _view), boomerangState);
    }

    public void OnBrickStateTransformedToPie()
    {
        var pieState = new PieBrickViewState();
        SwitchTo(() => pieState.LoadTransformFromSimple(_brick, _view), pieState);
    }

    /// <summary>
    /// Same order as LineBrickViewState's bomb switch: release this state's gem, load the new state
    /// with the brick and view, drop the brick, then switch.
    /// </summary>
    private void SwitchTo(System.Action loadTarget, IBrickViewState target)
    {
        if (_brick == null || _view == null)
        {
            return;
        }

        DespawnStateObject();
        var v = _view;

        loadTarget();
        _brick = null;
        v.SwitchState(target);
    }

    /// <summary>
    /// A brick matched into a special slides towards the cell where the special appears.
    /// </summary>
    public void OnTransformAnimation(CellData cell)
    {
        if (_anim == null || _view == null || cell == null)
        {
            return;
        }

        Vector3 target = _view.fieldView.GetCellView(cell).frontLayer.position;
        _anim.transform.DOMove(new Vector3(target.x, target.y, _anim.transform.position.z), TRANSFORM_MOVE_DURATION);
    }
}
