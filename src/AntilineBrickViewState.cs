/*
 * Draws a brick as a pooled "antiline" object under the brick layer. On blow it hides the sprite
 * and shows the child named splash. Half a second later it returns the object to the pool and asks
 * the field view to remove this brick view. Despawning resets the pooled object so the next spawn
 * starts with its sprite shown and splash hidden.
 */
using System.Collections;
using UnityEngine;
using QuickPool;

public class AntilineBrickViewState : BaseBrickViewState
{
    public override void Load(BrickData brick, BrickView view)
    {
        base.Load(brick, view);
        SpawnBrick(view);
    }

    private void SpawnBrick(BrickView view)
    {
        // Any object from an earlier Load is returned first, so a reload leaves one object under
        // the brick.
        DespawnStateObject();
        _anim = PFPoolManager.Instance.Spawn("antiline", false);
        _anim.transform.SetParent(view.brickLayer.transform, false);
    }

    public override void DespawnStateObject()
    {
        DespawnBrick();
    }

    private void DespawnBrick()
    {
        if (_view != null)
        {
            _view.SetDefaultState();
        }

        if (_anim != null)
        {
            _anim.Despawn();
            // The object is reset after Despawn so the pool keeps it in its idle look.
            _anim.GetComponent<SpriteRenderer>().enabled = true;
            _anim.transform.Find("splash").gameObject.SetActive(false);
            _anim = null;
        }
    }

    public override void Clear()
    {
        DespawnBrick();
        base.Clear();
    }

    public override void OnBrickBlow(bool isForcedSimple)
    {
        _anim.GetComponent<SpriteRenderer>().enabled = false;
        _anim.transform.Find("splash").gameObject.SetActive(true);
        MainBehavior.Instance.StartCoroutine(OnBlow());
        base.OnBrickBlow(isForcedSimple);
    }

    IEnumerator OnBlow()
    {
        yield return new WaitForSeconds(0.5f);
        // The field view's RemoveBrickView calls DespawnStateObject again, which then finds _anim
        // null and only resets the view's scale.
        DespawnBrick();
        _view.fieldView.RemoveBrickView(_view);
    }
}
