using System.Collections;
using UnityEngine;
using QuickPool;

/// <summary>
/// Pie, a pet-boost special like the boomerang bird: the pooled "pie" sprite. A pie made from a
/// match plays the transform effects; one placed by a start boost appears without them.
/// </summary>
public class PieBrickViewState : BaseBrickViewState
{
    public override void Load(BrickData brick, BrickView view)
    {
        base.Load(brick, view);
        SpawnPie(view);

        PieBrickState pieState = brick.State as PieBrickState;
        if (pieState == null || !pieState.IsStartBoost)
        {
            AddTransformEffect();
        }
    }

    private void SpawnPie(BrickView view)
    {
        DespawnStateObject();
        _anim = PFPoolManager.Instance.Spawn("pie", false);
        if (_anim != null)
        {
            _anim.transform.SetParent(view.brickLayer.transform, false);
        }
    }

    public override void DespawnStateObject()
    {
        DespawnPie();
    }

    private void DespawnPie()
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
        DespawnPie();
        base.Clear();
    }

    /// <summary>
    /// The pie's flight is drawn by the field effects, so the brick view goes at once.
    /// </summary>
    public override void OnBrickBlow(bool isForcedSimple)
    {
        DespawnPie();
        _brick = null;
        if (_view != null)
        {
            _view.fieldView.RemoveBrickView(_view);
        }
    }

    public void LoadTransformFromSimple(BrickData brick, BrickView view)
    {
        Load(brick, view);
    }

    /// <summary>
    /// Two pooled effects play over the brick and are despawned after 1 s.
    /// </summary>
    private void AddTransformEffect()
    {
        var transformEffect = PFPoolManager.Instance.Spawn("transform_effect", false);
        var colorTransform = PFPoolManager.Instance.Spawn("color_transform", false);
        if (transformEffect == null || colorTransform == null)
        {
            return;
        }

        transformEffect.transform.SetParent(_view.transform, false);
        colorTransform.transform.SetParent(_view.transform, false);

        MainBehavior.Instance.StartCoroutine(OnTransformAnimEnd(transformEffect, colorTransform));
    }

    private IEnumerator OnTransformAnimEnd(GameObject anim, GameObject anim2)
    {
        yield return new WaitForSeconds(1);
        anim.Despawn();
        anim2.Despawn();
    }
}
