/*
 * Each instance draws one sprawler brick in three steps: Load spawns the pooled sprite for the
 * brick's colour and shows its growth layers; level and colour changes update or respawn that
 * sprite; a blow shows the splash, then returns the sprite and removes the view after 0.5 s. _anim
 * holds the one sprite this state owns, and every spawn path releases the previous one first.
 */
using System.Collections;
using UnityEngine;
using QuickPool;

/// <summary>
/// Sprawler brick: the pooled "sprawler_{color}" sprite, with children "l1".."l{MAX_LEVEL}" for its
/// growth. Level n enables layers l1 to ln, and each level up plays "grow".
/// </summary>
public class SprawlerBrickViewState : BaseBrickViewState
{
    public SprawlerBrickViewState() { }

    public override void Load(BrickData brick, BrickView view)
    {
        base.Load(brick, view);
        SpawnSprawler(view);
    }

    private void SpawnSprawler(BrickView view)
    {
        // Releasing first means a respawn on colour change returns the old sprite to the pool
        // instead of leaving it under the brick layer, and it also resets the view's default
        // state.
        DespawnStateObject();
        _anim = PFPoolManager.Instance.Spawn("sprawler_" + _brick.color.id, false);
        if (_anim == null)
        {
            return;
        }

        _anim.transform.SetParent(view.brickLayer.transform, false);
        ShowLevel();
    }

    private void ShowLevel()
    {
        // If the state is not a SprawlerBrickState, the layers stay as the pool handed them back.
        SprawlerBrickState state = _brick.State as SprawlerBrickState;
        if (state == null)
        {
            return;
        }

        for (int i = 1; i <= SprawlerBrickState.MAX_LEVEL; i++)
        {
            Transform layer = _anim.transform.Find("l" + i);
            if (layer != null)
            {
                // Level 2 turns on l1 and l2 and turns off every higher layer up to MAX_LEVEL. Any
                // missing child is skipped.
                layer.gameObject.SetActive(i <= state.Level);
            }
        }
    }

    public override void OnStateSpecificDataChanged()
    {
        if (_anim == null || _brick == null)
        {
            return;
        }

        // The layers are set before "grow" is played, so the clip runs on the new level's layer
        // set.
        ShowLevel();
        Animator animator = _anim.GetComponent<Animator>();
        if (animator != null)
        {
            animator.Play("grow");
        }
    }

    public override void OnColorChanged()
    {
        if (_view == null || _brick == null)
        {
            return;
        }

        SpawnSprawler(_view);
    }

    public override void DespawnStateObject()
    {
        DespawnSprawler();
    }

    private void DespawnSprawler()
    {
        if (_view != null)
        {
            _view.SetDefaultState();
        }
        if (_anim != null)
        {
            // The splash is switched off on despawn so the next spawn of this pooled object does
            // not start with it showing.
            _anim.Despawn();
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
        DespawnSprawler();
        base.Clear();
    }

    public override void OnBrickBlow(bool isForcedSimple)
    {
        base.OnBrickBlow(isForcedSimple);
        if (_anim != null)
        {
            Transform splash = _anim.transform.Find("splash");
            if (splash != null)
            {
                splash.gameObject.SetActive(true);
            }
        }

        // Clearing _brick makes the level and colour handlers return early during the splash.
        // _view is kept, because OnBlow still needs it to remove the view.
        _brick = null;
        MainBehavior.Instance.StartCoroutine(OnBlow());
    }

    private IEnumerator OnBlow()
    {
        // The splash stays on screen for these 0.5 s before the sprite is returned and the brick
        // view is removed.
        yield return new WaitForSeconds(0.5f);
        DespawnSprawler();
        if (_view != null)
        {
            _view.fieldView.RemoveBrickView(_view);
        }
    }
}
