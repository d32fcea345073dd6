/*
 * Shows a locust brick as a pooled balloon whose sprite follows the brick color, and plays its win
 * and blow effects. Load registers this object as the brick's airborne listener and as the state's
 * locust and feedback listener, then spawns the balloon and caches its child Animator. On blow it
 * sets a fall lock timeout on the brick's fixed cell and detaches itself. After 0.1 s it sends a
 * copy of the balloon flying to the condition panel's balloon item, then despawns the balloon and
 * removes the view. Several listener callbacks here are empty.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using QuickPool;

public class LocustBrickViewState : BaseBrickViewState, ILocustListener, IFeedbacker, IBrickAirborneListener
{
    private bool _isWinning = false;
    private Animator _animator;
    /// <summary>
    /// Passed to fallManager.SetCellLockTimeout for the blown brick's fixed cell.
    /// </summary>
    private const int DESTROYBALL_FALLLOCK_TIMEOUT = 600;

    public LocustBrickViewState() { }

    /// <summary>
    /// Fly time grows linearly as 1.5 + 0.1 × xIndex. For example, xIndex 3 gives 1.8 s and xIndex
    /// -5 gives 1.0 s.
    /// </summary>
    public static float getFlyTime(float xIndex)
    {
        var maxFlyTime = 1.5f;
        var k = 0.1f;
        var result = maxFlyTime + xIndex * k;
        return result;
    }

    public override void Load(BrickData brick, BrickView view)
    {
        base.Load(brick, view);

        _brick.airborneListener = this;
        
        (brick.State as LocustBrickState).locustListener = this;
        (brick.State as LocustBrickState).feedbackListener = this;

        SpawnBrick(view);
    }

    private void SpawnBrick(BrickView view) {
        // Despawns any earlier balloon first, so reloading keeps a single one.
        DespawnStateObject();
        _anim = PFPoolManager.Instance.Spawn("balloon_anim");
        _anim.transform.SetParent(view.brickLayer.transform, false);
        // The sprite is picked by color id, so id 4 loads Pictures/Balloon/balloon_4.
        _anim.transform.GetComponentInChildren<SpriteRenderer>().sprite = Resources.Load<Sprite>("Pictures/Balloon/balloon_" + _brick.color.id);
        _animator = _anim.transform.GetChild(0).GetComponent<Animator>();

        AudioManager.Instance.PlaySound("balloon_inflation1", false);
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

            // The animator is off while the first child's position and the children's active flags
            // are reset, so the next spawn starts with the first child shown at the origin and the
            // second hidden.
            _animator.enabled = false;
            _anim.transform.GetChild(0).GetChild(0).transform.localPosition = Vector3.zero;
            _anim.transform.GetChild(0).GetChild(0).gameObject.SetActive(true);
            _anim.transform.GetChild(0).GetChild(1).gameObject.SetActive(false);
            _animator.enabled = true;
            _anim = null;
        }
    }

    private void AddIdleAnim(BrickView view)
    {
        var go = Resources.Load<GameObject>("Locust");
        _anim = Object.Instantiate(go);
        _anim.transform.SetParent(view.transform, false);
        _anim.transform.localPosition = Vector3.zero;
        _anim.transform.GetComponentInChildren<SpriteRenderer>().sprite = Resources.Load<Sprite>("Pictures/Balloon/balloon_" + _brick.color.id);
    }

    public override void OnColorChanged()
    {
        // While winning, color changes leave the sprite alone.
        if (_isWinning)
            return;

        _anim.transform.GetComponentInChildren<SpriteRenderer>().sprite = Resources.Load<Sprite>("Pictures/Balloon/balloon_" + _brick.color.id);
    }

    public override void Clear()
    {
        if (_brick != null)
        {
            ((LocustBrickState)_brick.State).locustListener = null;
            ((LocustBrickState)_brick.State).feedbackListener = null;
            _brick.airborneListener = null;
        }
        _isWinning = false;
        base.Clear();
    }

    public override void OnBrickBlow(bool isForcedSimple)
    {
        if (_brick != null)
        {
            // The fall lock is set only when the brick occupies a fixed cell.
            if (_brick.FixedCell != null)
                _brick.field.fallManager.SetCellLockTimeout(_brick.FixedCell, DESTROYBALL_FALLLOCK_TIMEOUT);
        }

        ((LocustBrickState)_brick.State).locustListener = null;
        _brick.airborneListener = null;
        _brick = null;
        MainBehavior.Instance.StartCoroutine(OnBlow());
    }

    private IEnumerator OnBlow()
    {
        yield return new WaitForSeconds(0.1f);
        // Runs before DespawnBrick because SpawnNewConditionBubbleAnim copies sprite and position
        // from _anim, which DespawnBrick nulls.
        TryCreateConditionBubble();
        DespawnBrick();
        _view.fieldView.RemoveBrickView(_view);
    }

    public void OnClimb()
    {
    }

    public void OnWin()
    {
        _animator.SetTrigger("Die");

        AudioManager.Instance.PlaySound("balloon_bursts", false);

        _isWinning = false;
    }

    /// <summary>
    /// Each branch resets the opposite trigger, so only the latest of Idle and OnTop stays pending
    /// on the animator.
    /// </summary>
    public void ToggleAlmostWin(bool value){
        if(value){
            _animator.ResetTrigger("Idle");
            _animator.SetTrigger("OnTop");
        }
        else{
            _animator.ResetTrigger("OnTop");
            _animator.SetTrigger("Idle");
        }
    }

    public void FeedbackOn()
    {
    }

    public void FeedbackOff()
    {
    }

    public void FeedbackImpulse()
    {
    }

    public void OnAirborne()
    {
    }

    public void TryCreateConditionBubble() {
        var panelItem = LevelScreen.conditionPanel.GetItem((int)ElementsType.Balloon);
        
        // There is no flight if the panel has no balloon item or that item is already done.
        if (panelItem == null || panelItem.IsDone)
            return;

        var newAnim = SpawnNewConditionBubbleAnim();
        if (newAnim == null)
            return;
        // The copy's x position divided by 60 is the index; at x = 120 the index is 2 and the
        // flight takes 1.7 s.
        var flyTime = getFlyTime(newAnim.transform.position.x / 60f);
        AudioManager.Instance.PlaySound("balloon_flight_part1", false);

        newAnim.transform.DOMove(new Vector3(panelItem.BubblePosition().x, panelItem.BubblePosition().y, newAnim.transform.position.z), flyTime).SetEase(Ease.Linear).OnComplete(() => {
            panelItem.Reload();
            newAnim.Despawn();
        });
        // With a 1.5 s flight, scaling runs from 0.375 s to 1.425 s and fading from 1.35 s to 1.8
        // s, while the copy is despawned on arrival at 1.5 s.
        newAnim.transform.DOScale(new Vector3(50f, 50f, 50f), flyTime * 0.7f).SetDelay(flyTime * 0.25f);

        foreach (var sr in newAnim.GetComponentsInChildren<SpriteRenderer>())
        {
            sr.DOFade(0, flyTime * 0.3f).SetDelay(flyTime * 0.9f);
        }
    }

    private GameObject SpawnNewConditionBubbleAnim()
    {
        var newAnim = PFPoolManager.Instance.Spawn("balloon_anim_bubble");
        if (newAnim != null) {
            // The copy is parented to the panel, and its world position is set afterwards.
            newAnim.transform.SetParent(Object.FindObjectOfType<ConditionPanel>().transform);

            newAnim.transform.GetChild(0).GetChild(0).GetChild(0).GetComponent<SpriteRenderer>().sprite = _anim.transform.GetChild(0).GetChild(0).GetChild(0).GetComponent<SpriteRenderer>().sprite;

            foreach (var sr in newAnim.GetComponentsInChildren<SpriteRenderer>())
            {
                // A zero-length fade to 1 restores full alpha on a pooled copy that may come back
                // faded.
                sr.DOFade(1, 0f);
            }

            foreach (var sr in newAnim.GetComponentsInChildren<SpriteRenderer>())
            {
                // The UI sorting layer makes the copy draw with the panel.
                sr.sortingLayerName = "UI";
            }

            newAnim.transform.position = _anim.transform.position;
            newAnim.transform.localScale = new Vector3(111, 111);

        }
        return newAnim;
    }
}
