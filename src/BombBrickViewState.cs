/*
 * Shows a bomb brick as a pooled object named "bomb_" plus the colour id, e.g. colour 2 spawns
 * "bomb_2". On load it also plays a transform effect that goes back to the pool after one second.
 * Hits show the splash and start the object's Animator. A blow shows the splash and hides the
 * sprite and fruit, then after half a second despawns the object and removes the brick view.
 * Despawning restores the idle look before the object returns to the pool, and a colour change
 * respawns it with the new colour.
 */
using System.Collections;
using UnityEngine;
using QuickPool;

public class BombBrickViewState : BaseBrickViewState
{
    public int ColorId { get; private set; }

    public override void Load(BrickData brick, BrickView view)
    {
        base.Load(brick, view);

        if (brick.color != null)
        {
            // ColorId is only set here, not when the colour changes.
            ColorId = brick.color.id;
        }

        AddTransformEffect();
        AddIdleState(view);
    }

    private void AddTransformEffect()
    {
        var transformEffect = PFPoolManager.Instance.Spawn("transform_effect", false);
        // The effect hangs on the view itself and is returned by its own coroutine, whatever
        // happens to the brick meanwhile.
        transformEffect.transform.SetParent(_view.transform, false);
        MainBehavior.Instance.StartCoroutine(OnTransformAnimEnd(transformEffect));
    }

    public override void DespawnStateObject()
    {
        DespawnBomb();
    }

    private void DespawnBomb()
    {
        if (_view != null)
        {
            _view.SetDefaultState();
        }
        if (_anim == null)
        {
            return;
        }
        _anim.Despawn();
        // After Despawn the pooled object gets its idle look back: splash hidden, Animator off,
        // sprite and fruit shown.
        _anim.transform.Find("splash").gameObject.SetActive(false);
        _anim.GetComponent<Animator>().enabled = false;
        _anim.GetComponent<SpriteRenderer>().enabled = true;
        _anim.transform.Find("fruit").gameObject.SetActive(true);
        _anim = null;
    }

    private IEnumerator OnTransformAnimEnd(GameObject anim)
    {
        yield return new WaitForSeconds(1);

        anim.Despawn();
    }

    private void AddIdleState(BrickView view)
    {
        // Any earlier bomb object is returned first, so a reload or colour change leaves one
        // object.
        DespawnBomb();
        _anim = PFPoolManager.Instance.Spawn("bomb_" + _brick.color.id, false);
        _anim.transform.SetParent(view.brickLayer.transform, false);
    }

    public void LoadTransformFromSimple(BrickData brick, BrickView view)
    {
        // Same as Load, including the transform effect.
        Load(brick, view);
    }

    public override void OnBrickBlow(bool isForcedSimple)
    {
        base.OnBrickBlow(isForcedSimple);
        _anim.transform.Find("splash").gameObject.SetActive(true);
        _anim.GetComponent<SpriteRenderer>().enabled = false;
        _anim.transform.Find("fruit").gameObject.SetActive(false);
        // _brick is dropped at once; OnBlow only needs _view.
        _brick = null;
        MainBehavior.Instance.StartCoroutine(OnBlow());
    }

    IEnumerator OnBlow()
    {
        yield return new WaitForSeconds(0.5f);
        DespawnBomb();
        // The view may have been cleared during the wait.
        if (_view != null)
        {
            _view.fieldView.RemoveBrickView(_view);
        }
    }

    public override void OnBrickHit()
    {
        base.OnBrickHit();
        _anim.transform.Find("splash").gameObject.SetActive(true);
        // The Animator stays on after a hit until DespawnBomb turns it off.
        _anim.GetComponent<Animator>().enabled = true;
        MainBehavior.Instance.StartCoroutine(OnHit());
    }

    IEnumerator OnHit()
    {
        yield return new WaitForSeconds(1);
        // If the object was despawned during the second, _anim is null and nothing is hidden.
        if (_anim != null && _anim.transform.Find("splash"))
        {
            _anim.transform.Find("splash").gameObject.SetActive(false);
        }
    }


    public override void OnColorChanged()
    {
        DespawnBomb();
        // Respawns the object from the brick's current colour id.
        AddIdleState(_view);
    }
}
