/*
 * Shows a garbage brick as a pooled garbage object under the brick layer. When the brick is blown,
 * the object's garbage child is swapped for a splash child. Half a second later the object is
 * reset and despawned and the brick view is removed from the field. Hits have no visual effect.
 */
using QuickPool;
using System.Collections;

public class GarbageBrickViewState : BaseBrickViewState
{
    public GarbageBrickViewState() { }

    public override void Load(BrickData brick, BrickView view)
    {
        base.Load(brick, view);
        SpawnBrick(view);
    }

    private void SpawnBrick(BrickView view) {
        // Despawns any object left from an earlier Load, so a reload does not attach a second
        // pooled object.
        DespawnStateObject();
        _anim = PFPoolManager.Instance.Spawn("garbage");
        _anim.transform.SetParent(view.brickLayer.transform, false);
    }

    public override void DespawnStateObject()
    {
        DespawnBrick();
    }

    private void DespawnBrick()
    {
        if (_anim != null)
        {
            _anim.Despawn();
            // Children are reset after despawn so the next spawn shows garbage, not splash.
            _anim.transform.Find("garbage").gameObject.SetActive(true);
            _anim.transform.Find("splash").gameObject.SetActive(false);
            _view.SetDefaultState();
            // Nulling _anim makes repeat calls from Clear, DespawnStateObject and OnBlow do
            // nothing.
            _anim = null;
        }
    }

    public override void Clear()
    {
        DespawnBrick();
        base.Clear();
    }

    public override void OnBrickHit()
    {
        
    }

    public override void OnBrickBlow(bool isForcedSimple)
    {
        base.OnBrickBlow(isForcedSimple);
        _anim.transform.Find("garbage").gameObject.SetActive(false);
        _anim.transform.Find("splash").gameObject.SetActive(true);

        MainBehavior.Instance.StartCoroutine(OnBlow());
    }

    private IEnumerator OnBlow()
    {
        yield return new UnityEngine.WaitForSeconds(0.5f);
        DespawnBrick();
        if (_view != null) {
            _view.fieldView.RemoveBrickView(_view);
        }
    }
}
