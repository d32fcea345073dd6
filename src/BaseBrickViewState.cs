/*
 * Base view state for a brick. Load stores the brick, its view and the view's Animator, and Clear
 * drops the brick and view. Most hooks are empty. Hint start plays the "blink" state and landing
 * plays "drop". Subclasses override the hooks and keep the object they show in _anim.
 */
using UnityEngine;

/// <summary>
/// View для анимации
/// </summary>
public class BaseBrickViewState : IBrickViewState
{
    protected BrickView _view;
    protected BrickData _brick;
    protected Animator animator;
    protected GameObject _anim;


    public virtual void Load(BrickData brick, BrickView view)
    {
        _view = view;
        _brick = brick;
        animator = view.GetComponent<Animator>();
    }

    public virtual void Clear()
    {
        _view = null;
        _brick = null;
    }

    /// <summary>
    /// Returning null means BrickView.Clear drops its reference to this state after clearing it.
    /// </summary>
    public virtual IBrickViewState PushToPool()
    {
        return null;
    }

    public virtual void OnBrickBlow(bool isForcedSimple)
    {

    }

    public virtual void OnBrickHit()
    {

    }

    public virtual void Update(int timePassed)
    {

    }

    public virtual void OnStateSpecificDataChanged()
    {
    }

    public virtual void OnColorChanged()
    {

    }

    public virtual void OnHintStart()
    {
        if (_view == null)
        {
            return;
        }
        // The Animator is looked up again when Load found none, and the blink is skipped if there
        // still is none.
        if (animator == null)
        {
            animator = _view.GetComponent<Animator>();
        }
        if (animator != null)
        {
            animator.Play("blink");
        }
    }

    public virtual void OnHintEnd()
    {

    }

    public virtual void OnBrickLand()
    {
        // Unlike OnHintStart there is no null check, so landing needs Load to have found an
        // Animator.
        animator.Play("drop");
    }

    public virtual void DespawnStateObject()
    {
    }

    public virtual Transform GetAnim()
    {
        // Throws when a subclass has not set _anim; BrickView.GetCurrentBrick depends on this.
        return _anim.transform;
    }
}
