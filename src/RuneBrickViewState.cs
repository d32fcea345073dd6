using System.Collections;
using UnityEngine;
using QuickPool;

/// <summary>
/// Rune: the pooled "rune" sprite. Runes ignore hits and only leave when they come to rest on a
/// rune receiver, where they splash.
/// </summary>
public class RuneBrickViewState : BaseBrickViewState
{
    public RuneBrickViewState() { }

    public override void Load(BrickData brick, BrickView view)
    {
        base.Load(brick, view);
        SpawnRune(view);
    }

    private void SpawnRune(BrickView view)
    {
        DespawnStateObject();
        _anim = PFPoolManager.Instance.Spawn("rune", false);
        if (_anim != null)
        {
            _anim.transform.SetParent(view.brickLayer.transform, false);
        }
    }

    public override void DespawnStateObject()
    {
        DespawnRune();
    }

    /// <summary>
    /// The sprite is re-enabled and the splash turned off, so the next spawn starts idle.
    /// </summary>
    private void DespawnRune()
    {
        if (_view != null)
        {
            _view.SetDefaultState();
        }
        if (_anim != null)
        {
            _anim.Despawn();
            SpriteRenderer sprite = _anim.GetComponent<SpriteRenderer>();
            if (sprite != null)
            {
                sprite.enabled = true;
            }
            Transform splash = _anim.transform.Find("splash");
            if (splash != null)
            {
                splash.gameObject.SetActive(false);
            }
            _anim = null;
        }
    }

    public override void Clear()
    {
        DespawnRune();
        base.Clear();
    }

    /// <summary>
    /// Hits have no visual effect on a rune.
    /// </summary>
    public override void OnBrickHit()
    {
    }

    public override void OnBrickBlow(bool isForcedSimple)
    {
        if (_anim != null)
        {
            SpriteRenderer sprite = _anim.GetComponent<SpriteRenderer>();
            if (sprite != null)
            {
                sprite.enabled = false;
            }
            Transform splash = _anim.transform.Find("splash");
            if (splash != null)
            {
                splash.gameObject.SetActive(true);
            }
        }

        _brick = null;
        MainBehavior.Instance.StartCoroutine(OnBlow());
    }

    private IEnumerator OnBlow()
    {
        yield return new WaitForSeconds(0.5f);
        DespawnRune();
        if (_view != null)
        {
            _view.fieldView.RemoveBrickView(_view);
        }
    }
}
