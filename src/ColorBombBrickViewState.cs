/*
 * Shows a color bomb brick with pooled objects from PFPoolManager. Load spawns two one-shot
 * transform effects, which a coroutine returns to the pool after one second. It then spawns the
 * idle color_bomb object under the brick layer. On blow the object's gem child is hidden and its
 * blow child shown; one second later the brick view is removed from the field and the object is
 * reset and despawned.
 */
using DG.Tweening;
using QuickPool;
using System.Collections;
using UnityEngine;

public class ColorBombBrickViewState : BaseBrickViewState
{
    public ColorBombBrickViewState() { }

    public override void Load(BrickData brick, BrickView view)
    {
        base.Load(brick, view);
        AddTransformEffect();
        AddIdleState(view);
    }

    /// <summary>
    /// Entry point with the same behavior as Load, for a brick that turns into a color bomb.
    /// </summary>
    public void LoadTransformFromSimple(BrickData brick, BrickView view) {
        Load(brick, view);
    }

    private void AddTransformEffect() {
        var anim = PFPoolManager.Instance.Spawn("transform_effect");
        anim.transform.SetParent(_view.transform, false);
        var anim2 = PFPoolManager.Instance.Spawn("color_transform");
        anim2.transform.SetParent(_view.transform, false);
        MainBehavior.Instance.StartCoroutine(OnTransformAnimEnd(anim, anim2));
    }

    public override void DespawnStateObject()
    {
        DespawnColorBomb();
    }

    private void DespawnColorBomb()
    {
        if (_view != null) {
            _view.SetDefaultState();
        }
        if (_anim != null)
        {
            // Children are reset after despawn so the pooled object shows the gem, not the blow
            // effect, the next time it is spawned.
            _anim.Despawn();
            _anim.transform.Find("gem").gameObject.SetActive(true);
            _anim.transform.Find("blow").gameObject.SetActive(false);
            // With _anim null, a later call from DespawnStateObject after OnBlow does nothing.
            _anim = null;
        }
    }

    private IEnumerator OnTransformAnimEnd(GameObject anim, GameObject anim2) {
        yield return new WaitForSeconds(1f);
        anim.Despawn();
        anim2.Despawn();
    }
    private void AddIdleState(BrickView view) {
        _anim = PFPoolManager.Instance.Spawn("color_bomb");
        _anim.transform.SetParent(view.brickLayer.transform, false);
    }

    public override void OnBrickBlow(bool isForcedSimple)
    {
        var gem = _anim.transform.Find("gem");
        gem.gameObject.SetActive(false);
        var blow = _anim.transform.Find("blow");
        blow.gameObject.SetActive(true);
        
        // The delayed removal in OnBlow uses only _view and _anim, so the brick reference can be
        // dropped now.
        _brick = null;
        MainBehavior.Instance.StartCoroutine(OnBlow());
    }

    private IEnumerator OnBlow() {
        yield return new WaitForSeconds(1f);
        if (_view != null) {
            _view.fieldView.RemoveBrickView(_view);
        }
        DespawnColorBomb();
    }
}
