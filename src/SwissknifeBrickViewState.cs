using System.Collections;
using UnityEngine;
using QuickPool;

/// <summary>
/// Swiss knife special: the pooled "swissknife" sprite. It fires only on cannon hits, and its
/// effect is drawn by the field, so the view just shows the knife and leaves on the blow. A knife
/// placed by a start boost appears without the transform effect.
/// </summary>
public class SwissknifeBrickViewState : BaseBrickViewState
{
    public SwissknifeBrickViewState() { }

    public override void Load(BrickData brick, BrickView view)
    {
        base.Load(brick, view);
        SpawnKnife(view);

        SwissknifeBrickState knifeState = brick.State as SwissknifeBrickState;
        if (knifeState == null || !knifeState.IsStartBoost)
        {
            AddTransformEffect();
        }
    }

    private void SpawnKnife(BrickView view)
    {
        DespawnStateObject();
        _anim = PFPoolManager.Instance.Spawn("swissknife", false);
        if (_anim != null)
        {
            _anim.transform.SetParent(view.brickLayer.transform, false);
        }
    }

    private void AddTransformEffect()
    {
        var anim = PFPoolManager.Instance.Spawn("transform_effect", false);
        if (anim == null)
        {
            return;
        }

        anim.transform.SetParent(_view.transform, false);
        MainBehavior.Instance.StartCoroutine(OnTransformAnimEnd(anim));
    }

    private IEnumerator OnTransformAnimEnd(GameObject anim)
    {
        yield return new WaitForSeconds(1f);
        anim.Despawn();
    }

    public override void DespawnStateObject()
    {
        DespawnKnife();
    }

    private void DespawnKnife()
    {
        if (_view != null)
        {
            _view.SetDefaultState();
        }
        if (_anim != null)
        {
            _anim.Despawn();
            _anim = null;
        }
    }

    public override void Clear()
    {
        DespawnKnife();
        base.Clear();
    }

    public override void OnBrickBlow(bool isForcedSimple)
    {
        DespawnKnife();
        _brick = null;
        if (_view != null)
        {
            _view.fieldView.RemoveBrickView(_view);
        }
    }
}
