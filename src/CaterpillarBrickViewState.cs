/*
 * Drives the animated caterpillar model on a caterpillar brick and reacts to the brick logic
 * through the ICaterpillarListener callbacks. Load registers this object as the state's listener,
 * instantiates the model under the brick layer and starts a looping idle coroutine on the shared
 * MainBehavior. OnMoveStart picks an animator flag and a facing angle from the target cell's
 * position and tweens the model there. A delayed coroutine then tells the road element on that
 * cell that its grain was eaten. OnMoveEnd clears the flags and snaps the model back to the layer
 * origin. OnWin plays the exit animation, detaches the listener and destroys the model two seconds
 * later.
 */
using DG.Tweening;
using UnityEngine;

public class CaterpillarBrickViewState : BaseBrickViewState, ICaterpillarListener
{
    /// <summary>
    /// Length of the linear move to the next cell. OnGrainEat fires its callback at 0.46 s, about
    /// two thirds of the way through this move.
    /// </summary>
    public const float MOVEMENT_SEQUENCE_DURATION = 0.69f;
    /// <summary>
    /// Used for facing rotations and for the drop into the hole in OnWin.
    /// </summary>
    public const float ROTATE_SEQUENCE_DURATION = 0.25f;

    private Animator _animator;
    /// <summary>
    /// Kept so Clear and OnWin can stop the idle loop, which runs on MainBehavior rather than on
    /// this plain object.
    /// </summary>
    private Coroutine _idleAnimsCoroutine;
    /// <summary>
    /// Target cell of the latest move, read by ChangeBlinkStartCell and OnGrainEat.
    /// </summary>
    private CellData _currentCell;
    /// <summary>
    /// True during a move, so IdleAnimations skips its random looks.
    /// </summary>
    private bool _moving;

    public CaterpillarBrickViewState() { }

    public override void Load(BrickData brick, BrickView view)
    {
        base.Load(brick, view);

        ((CaterpillarBrickState)_brick.State).caterpillarListener = this;
        AddIdleState(view);
    }

    private void AddIdleState(BrickView view)
    {
        var go = Resources.Load<GameObject>("Caterpillar");
        _anim = Object.Instantiate(go);
        _anim.transform.parent = view.brickLayer.transform;
        _anim.transform.localPosition = Vector3.zero;
        _animator = _anim.GetComponentInChildren<Animator>();

        // The coroutine belongs to MainBehavior, so it keeps running until it is stopped
        // explicitly or the animator is gone.
        _idleAnimsCoroutine = MainBehavior.Instance.StartCoroutine(IdleAnimations());
    }

    public override void Clear()
    {
        if (_idleAnimsCoroutine != null)
            MainBehavior.Instance.StopCoroutine(_idleAnimsCoroutine);

        base.Clear();
        Object.Destroy(_anim);
    }


    public void OnMoveStart(CellData targetCell)
    {
        AudioManager.Instance.PlaySound("hamster_goes", false);
        // Stored first because both ChangeBlinkStartCell and OnGrainEat, called below, read it.
        _currentCell = targetCell;

        _moving = true;
        _animator.SetBool("idle", false);

        // Direction comes from comparing world positions. A higher target gives go_up at 0 degrees
        // and a lower one gives go_down at 180. On the same row the flag is run, turned 90 degrees
        // for a target to the right and -90 for one to the left.
        var angle = 0f;
        var newPosition = LevelScreen.Instance.GetFieldView().GetCellView(targetCell).backLayer.position;
        if (newPosition.y > _anim.transform.position.y)
        {
            _animator.SetBool("go_up", true);
            angle = 0;
        }
        else if (newPosition.y < _anim.transform.position.y)
        {
            _animator.SetBool("go_down", true);
            angle = 180;
        }
        else
        {
            _animator.SetBool("run", true);
            angle = (newPosition.x > _anim.transform.position.x) ? 90 : -90;
        }

        // Cancels an unfinished move tween on the transform so the new DOMove does not compete
        // with it.
        _anim.transform.DOKill();
        _anim.transform.GetChild(0).DORotate(new Vector3(0, angle, 0), ROTATE_SEQUENCE_DURATION);
        // Keeps the model's own z so that only x and y change.
        _anim.transform.DOMove(new Vector3(newPosition.x, newPosition.y, _anim.transform.position.z), MOVEMENT_SEQUENCE_DURATION).SetEase(Ease.Linear);

        MainBehavior.Instance.StartCoroutine(OnGrainEat());

        ChangeBlinkStartCell();
    }

    private void ChangeBlinkStartCell()
    {
        if (_currentCell != null)
        {
            var element = _currentCell.GetElementData(typeof(CaterpillarRoadCED)) as CaterpillarRoadCED;
            if (element != null && element.roadListener != null)
            {
                element.roadListener.SetBlinkStartCell();
            }
        }
    }

    private System.Collections.IEnumerator OnGrainEat()
    {
        if (_currentCell != null)
        {
            // The element is read before the wait, so the callback reaches the road element of the
            // move's target even if _currentCell changes during the 0.46 s.
            var element = _currentCell.GetElementData(typeof(CaterpillarRoadCED)) as CaterpillarRoadCED;
            yield return new WaitForSeconds(0.46f);
            if (element != null && element.roadListener != null)
            {
                element.roadListener.OnGrainEat();
            }
        }
    }

    public void OnMoveEnd()
    {
        _moving = false;
        _animator.SetBool("go_up", false);
        _animator.SetBool("go_down", false);
        _animator.SetBool("run", false);
        _animator.SetBool("idle", true);

        _anim.transform.DOKill();
        // Undoes the world-space move by putting the model back at the brick layer origin, and
        // turns it to the 180-degree facing.
        _anim.transform.localPosition = Vector2.zero;
        _anim.transform.GetChild(0).DORotate(new Vector3(0, 180, 0), ROTATE_SEQUENCE_DURATION);
    }

    /// <summary>
    /// Every 2 s, unless moving, draws a value from 0 to 100. Up to 50 does nothing, above 50 up to
    /// 65 plays look_up, and above 65 plays look_left, so about 35% of ticks look left and 15% look
    /// up. The loop ends once the animator is destroyed.
    /// </summary>
    private System.Collections.IEnumerator IdleAnimations()
    {
        while (true)
        {
            // Unity's overloaded null check is also true for a destroyed Animator.
            if (_animator == null) {
                yield break;
            }

            yield return new WaitForSeconds(2f);
            
            if (_moving)
                continue;
            
            var randValue = Random.Range(0f, 100f);
            if (randValue > 50f && _animator != null)
            {
                _animator.SetTrigger((randValue > 65f) ? "look_left" : "look_up");
            }
        }
    }

    public void OnWin()
    {
        _animator.StopPlayback();
        _animator.Play("jump_to_hole");
        MainBehavior.Instance.StartCoroutine(PlayCompletionSound());
        // After 1.4 s the model drops one scaled cell over 0.25 s. When the drop starts, its x
        // scale collapses to zero in 0.05 s after a 0.05 s delay.
        _anim.transform.DOMoveY(_anim.transform.position.y - BaseFieldView.CellSizeScaledByMultipiler, ROTATE_SEQUENCE_DURATION).SetDelay(1.4f).SetEase(Ease.Linear).OnStart(() => {
            _anim.transform.DOScaleX(0, 0.05f).SetDelay(0.05f);
        });

        if (_idleAnimsCoroutine != null)
            MainBehavior.Instance.StopCoroutine(_idleAnimsCoroutine);

        // Detaching the listener and clearing _brick stop further state callbacks from reaching
        // this view.
        if (_brick != null)
            ((CaterpillarBrickState)_brick.State).caterpillarListener = null;

        _brick = null;

        // The delayed coroutine still reads _view and _anim, which stay set after _brick is
        // cleared.
        MainBehavior.Instance.StartCoroutine(DestroyAfterWait());
    }

    System.Collections.IEnumerator PlayCompletionSound()
    {
        yield return new WaitForSeconds(0.5f);
        AudioManager.Instance.PlaySound("hamster_mink", false);
    }

    System.Collections.IEnumerator DestroyAfterWait()
    {
        yield return new WaitForSeconds(2f);
        
        if (_view == null)
        {
            yield break;
        }

        // Shows the caterpillar condition bubble at the view's position before the model is
        // removed.
        ConditionBubble.Create(_view.transform.position, (int)ElementsType.Caterpillar, -1);

        if (_anim == null) {
            yield break;
        }
        Object.Destroy(_anim);
    }
}
