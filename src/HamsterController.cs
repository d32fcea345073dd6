/*
 * Drives the house hamster pet on top of PetController by mapping action ids to animator states
 * and movement. CustomStart and Deactivate register only STAY with the base animation list, and
 * Activate adds IDLE, DISCONTENT and RUN. DoAction lets the base run first, then plays the chosen
 * move on a later point of the same frame. Running walks to a random spot through MoveToPosition,
 * and toy actions pick eating, nothing for a bath, or a decor trigger.
 */
using System;
using System.Collections;
using UnityEngine;
using Random = UnityEngine.Random;

/// <summary>
/// House hamster (pet 11). Negative ids are its built-in moves; positive ids are the tricks of
/// AnimationLibrary, played by their state name. A feeder makes it eat.
/// </summary>
public class HamsterController : PetController
{
    /// <summary>
    /// The four negative ids are dispatched in DoActionAfter; any other id of zero or below falls
    /// back to Stay, so -7 plays "stay".
    /// </summary>
    private const int STAY = -1;
    private const int IDLE = -2;
    private const int DISCONTENT = -3;
    private const int RUN = -4;

    private Vector3 _walkPosition;

    public override void CustomStart()
    {
        base.CustomStart();

        ReminderPoint = transform.Find("ReminderPoint");

        AddAnimation(STAY, 0.5f, true);
        // stateEvent is null when the rig has no AnimatorStateEvent. Entering the "jump" or "hunt"
        // state calls OnAnimStart.
        if (stateEvent != null)
        {
            stateEvent.statesEnterActions["jump"] = OnAnimStart;
            stateEvent.statesEnterActions["hunt"] = OnAnimStart;
        }

        Stay();
        Activate();
    }

    protected override void FillReferences()
    {
        base.FillReferences();

        // The rig is the "hamster" child, or the first animated one.
        Transform hamster = transform.Find("hamster");
        // Without a "hamster" child, the first animated child is used and _body stays null.
        animator = hamster != null ? hamster.GetComponent<Animator>() : GetComponentInChildren<Animator>();
        stateEvent = hamster != null ? hamster.GetComponent<AnimatorStateEvent>() : GetComponentInChildren<AnimatorStateEvent>();
        _bathBubbles = GetComponentInChildren<PetBathBubbles>(true);
        bubblePoint = transform.Find("BubblePoint");
        _body = hamster;
    }

    protected override Transform DefineSkinTransform()
    {
        Transform hamster = transform.Find("hamster");
        return hamster != null ? hamster : transform;
    }

    private void Stay()
    {
        // Only Stay checks that the animator is usable, because CustomStart calls it directly; the
        // other moves play without this check.
        if (animator != null && animator.runtimeAnimatorController != null && animator.isActiveAndEnabled)
        {
            animators.SetInteger("repeatCount", 4);
            animators.Play("stay");
        }
    }

    private void Idle()
    {
        animators.SetInteger("repeatCount", 2);
        animators.Play("idle");
    }

    private void Discontent()
    {
        animators.SetInteger("repeatCount", 0);
        animators.Play("discontent");
    }

    private void Run()
    {
        isRun = true;
        // x is drawn between the base's walk bounds and z between -4 and 9. A spot that
        // CheckWalkPosition rejects starts the next animation instead, so no walk begins toward
        // it.
        _walkPosition = new Vector3(Random.Range(_minValueToWalkX, _maxValueToWalkX), 0, Random.Range(-4f, 9f));
        if (!CheckWalkPosition(_walkPosition))
        {
            DoAction(GetNextAnimation());
            return;
        }

        animators.SetInteger("repeatCount", 1);
        StartCoroutine(MoveToPosition(_walkPosition));
    }

    private void Trick(int id)
    {
        AnimationLibItem item = AnimationLibrary.Instance.GetItem(id);
        // An id missing from the library loops once. The state name is built from the id, so id 7
        // plays "trick_7".
        animators.SetInteger("repeatCount", item != null ? item.animationLoops : 1);
        animators.Play("trick_" + id);
    }

    public override void MoveTo(Vector3 position, bool ignoreBlocks = false, Action callback = null)
    {
        base.MoveTo(position, ignoreBlocks, callback);
        _walkPosition = position;
        StartCoroutine(MoveToPosition(_walkPosition, ignoreBlocks));
    }

    public override void DoAction(int id, bool ignoreRandom = false, Action callback = null)
    {
        base.DoAction(id, ignoreRandom, callback);
        // The base handling runs now; the move itself waits for the end of the frame.
        StartCoroutine(DoActionAfter(id));
    }

    private IEnumerator DoActionAfter(int id)
    {
        yield return new WaitForEndOfFrame();

        switch (id)
        {
            case STAY:
                Stay();
                break;
            case IDLE:
                Idle();
                break;
            case DISCONTENT:
                Discontent();
                break;
            case RUN:
                Run();
                break;
            default:
                if (id > 0)
                {
                    Trick(id);
                }
                else
                {
                    Stay();
                }
                break;
        }
    }

    protected override void GoToObject(Vector3 position)
    {
        _walkPosition = position;
        animators.SetInteger("repeatCount", 0);
        animators.SetTrigger("stay");
        // This walk runs on MainBehavior and is kept in coroutine, whereas MoveTo and Run start
        // theirs on this component.
        coroutine = MainBehavior.Instance.StartCoroutine(MoveToPosition(_walkPosition));
    }

    public override void DoActionWithObject(int objectId, Action onDone = null)
    {
        base.DoActionWithObject(objectId, onDone);
        // A feeder makes it eat, a bath adds nothing here, and any other toy fires "decor_" plus
        // the object id.
        if (currentToy is FeederController)
        {
            Eat();
        }
        else if (!(currentToy is BathController))
        {
            animators.SetTrigger("decor_" + objectId);
        }
    }

    protected override void OnMoveEnd()
    {
        // Without an animator, the base OnMoveEnd is skipped as well.
        if (!animator)
        {
            return;
        }
        animators.SetInteger("repeatCount", 0);
        base.OnMoveEnd();
    }

    public override void Activate()
    {
        base.Activate();

        AddAnimation(IDLE, 0.2f);
        AddAnimation(DISCONTENT, 0, true);
        AddAnimation(RUN, 0.4f, true);
    }

    public override void Deactivate()
    {
        base.Deactivate();

        AddAnimation(STAY, 0.5f, true);
    }

    public override void PlayIdle()
    {
        base.PlayIdle();
        Idle();
    }
}
