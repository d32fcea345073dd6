/*
 * Shows a brick as a pooled "bird" object under the brick layer. On load it plays two pooled
 * effects on the view, which go back to the pool after one second. Blowing despawns the bird and
 * asks the field view to remove this brick view at once, with no delay.
 */
using System.Collections;
using UnityEngine;
using QuickPool;

public class BoomerangBrickViewState : BaseBrickViewState
{
    public override void Load(BrickData brick, BrickView view)
    {
        base.Load(brick, view);
        SpawnBird(view);
        AddTransformEffect();
    }

    private void SpawnBird(BrickView view)
    {
        // Any earlier bird is returned first, so a reload leaves one object.
        DespawnStateObject();
        _anim = PFPoolManager.Instance.Spawn("bird", false);
        _anim.transform.SetParent(view.brickLayer.transform, false);
    }

    public override void DespawnStateObject()
    {
        DespawnBird();
    }

    private void DespawnBird()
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
        DespawnBird();
        _brick = null;
        _view = null;
        base.Clear();
    }

    public override void OnBrickBlow(bool isForcedSimple)
    {
        // The bird goes back to the pool before removal, so RemoveBrickView's DespawnStateObject
        // call finds _anim null and only resets the view's scale; _view must still be set.
        DespawnBird();
        _brick = null;
        _view.fieldView.RemoveBrickView(_view);
    }

    public void LoadTransformFromSimple(BrickData brick, BrickView view)
    {
        Load(brick, view);
    }

    private void AddTransformEffect()
    {
        var transformEffect = PFPoolManager.Instance.Spawn("transform_effect", false);
        // SetParent without a second argument keeps the world transform, so scale and position are
        // set to local one and zero right after.
        transformEffect.transform.SetParent(_view.transform);
        transformEffect.transform.localScale = Vector3.one;
        transformEffect.transform.localPosition = Vector3.zero;

        var colorTransform = PFPoolManager.Instance.Spawn("color_transform", false);
        colorTransform.transform.SetParent(_view.transform);
        colorTransform.transform.localScale = Vector3.one;
        colorTransform.transform.localPosition = Vector3.zero;

        MainBehavior.Instance.StartCoroutine(OnTransformAnimEnd(transformEffect, colorTransform));
    }

    private IEnumerator OnTransformAnimEnd(GameObject anim, GameObject anim2)
    {
        // Both effects are returned together after one second, regardless of the brick's state.
        yield return new WaitForSeconds(1);
        anim.Despawn();
        anim2.Despawn();
    }
}
