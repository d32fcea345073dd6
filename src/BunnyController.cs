/*
 * Animates and moves a rabbit pet on top of PetController. DoActionAfter dispatches each action id
 * one frame late. Negative constants select built-in states such as stay, idle and run. Ids 11 to
 * 15 play library actions, and each of those takes its animator integer "repeatCount" from
 * AnimationLibrary before it plays. CustomStart registers the stay animation and state-enter
 * callbacks. Activate and Deactivate register further animations through AddAnimation.
 */
using System;
using System.Collections;
using UnityEngine;
using Random = UnityEngine.Random;

public class BunnyController : PetController
{
    /// <summary>
    /// Built-in states use negative ids so they never collide with the positive library action ids
    /// 11 to 15 handled in DoActionAfter.
    /// </summary>
    private const int STAY = -1;
    private const int IDLE_1 = -2;
    private const int IDLE_2 = -3;
    private const int DISCONTENT = -4;
    private const int RUN = -5;
    
    [SerializeField] private GameObject _hat;

    private Vector3 _walkPosition;

    public override void CustomStart()
    {
        base.CustomStart();

        ReminderPoint = transform.Find("ReminderPoint");

        _hat.gameObject.SetActive(SettingsLibrary.Instance.client.showNewYear);

        AddAnimation(STAY, 0.5f, true);
        // Entering any of these library action states calls OnAnimStart from the base class.
        stateEvent.statesEnterActions.Add("fly", OnAnimStart);
        stateEvent.statesEnterActions.Add("headSpin", OnAnimStart);
        stateEvent.statesEnterActions.Add("hunt", OnAnimStart);
        stateEvent.statesEnterActions.Add("tumble", OnAnimStart);
        stateEvent.statesEnterActions.Add("spin", OnAnimStart);
        
        Stay();

        Activate();
    }

    protected override void FillReferences()
    {
        base.FillReferences();

        //anim
        var bunnyTransform = transform.Find("rabbit");
        animator = bunnyTransform.GetComponent<Animator>();
        stateEvent = bunnyTransform.GetComponent<AnimatorStateEvent>();

        // These hierarchy paths must exist in the rabbit rig. Transform.Find returns null for a
        // missing path, and the .gameObject access that follows then throws.
        headBone = bunnyTransform.transform.Find(
            "CATRigHub004/CATRigSpine1/CATRigSpine2/CATRigSpine3/CATRigSpine4/CATRigSpine5/CATRigHub005/CATRigSpine1 1/CATRigSpine2 1/CATRigHub006")
            .gameObject;
        _body = bunnyTransform.transform.Find("CATRigHub004/CATRigSpine1");
        // This replaces the serialized _hat with the hat object found under the head bone.
        _hat = bunnyTransform.transform.Find(
            "CATRigHub004/CATRigSpine1/CATRigSpine2/CATRigSpine3/CATRigSpine4/CATRigSpine5/CATRigHub005/CATRigSpine1 1/CATRigSpine2 1/CATRigHub006/rabbit_hat")
            .gameObject;
    }

    protected override Transform DefineSkinTransform()
    {
        return transform.Find("rabbit");
    }

    private void Stay()
    {
        // The step is skipped when the animator has no controller or is disabled, because
        // SetInteger and Play would then have nothing to drive.
        if (animator.runtimeAnimatorController != null && animator.isActiveAndEnabled)
        {
            animator.SetInteger("repeatCount", 4);
            animator.Play("stay");
        }
    }

    private void Run()
    {
        // Picks a random ground point with x in -20 to 30 and z in -4 to 9. y stays 0.
        _walkPosition = new Vector3(Random.Range(-20f, 30f), 0,
            Random.Range(-4f, 9f));
        // If CheckWalkPosition rejects the point, the rabbit chooses another animation instead of
        // walking.
        if (!CheckWalkPosition(_walkPosition))
        {
            DoAction(GetNextAnimation());
            return;
        }

        animator.SetInteger("repeatCount", 1);
        StartCoroutine(MoveToPosition(_walkPosition));
    }

    private void Idle_1()
    {
        animator.SetInteger("repeatCount", 2);
        animator.Play("idle_1");
    }

    private void Idle_2()
    {
        animator.SetInteger("repeatCount", 2);
        animator.Play("idle_2");
    }

    private void Discontent()
    {
        animator.SetInteger("repeatCount", 0);
        animator.Play("discontent");
    }

    private void Fly()
    {
        // The loop count comes from the library entry whose id matches the DoActionAfter case that
        // calls this method (11 for fly, 12 for tumble, 13 for hunt, 14 for headSpin, 15 for
        // spin).
        animator.SetInteger("repeatCount", AnimationLibrary.Instance.GetItem(11).animationLoops);
        animator.Play("fly");
    }

    private void HeadSpin()
    {
        animator.SetInteger("repeatCount", AnimationLibrary.Instance.GetItem(14).animationLoops);
        animator.Play("headSpin");
    }

    private void Hunt()
    {
        animator.SetInteger("repeatCount", AnimationLibrary.Instance.GetItem(13).animationLoops);
        animator.Play("hunt");
    }

    private void Tumble()
    {
        animator.SetInteger("repeatCount", AnimationLibrary.Instance.GetItem(12).animationLoops);
        animator.Play("tumble");
    }

    private void Spin()
    {
        animator.SetInteger("repeatCount", AnimationLibrary.Instance.GetItem(15).animationLoops);
        animator.Play("spin");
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
        // The switch runs at the end of the frame, after base.DoAction and the rest of this
        // frame's work.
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
            case IDLE_1:
                Idle_1();
                break;
            case IDLE_2:
                Idle_2();
                break;
            case DISCONTENT:
                Discontent();
                break;
            case RUN:
                Run();
                break;

            //actions
            case 11:
                Fly();
                break;
            case 12:
                Tumble();
                break;
            case 13:
                Hunt();
                break;
            case 14:
                HeadSpin();
                break;
            case 15:
                Spin();
                break;
            default:
                Stay();
                break;
        }
    }

    protected override void GoToObject(Vector3 position)
    {
        _walkPosition = position;
        animator.SetInteger("repeatCount", 0);
        animator.SetTrigger("stay");
        // The walk coroutine runs on MainBehavior.Instance, so disabling the rabbit does not stop
        // it. Its handle is kept in coroutine.
        coroutine = MainBehavior.Instance.StartCoroutine(MoveToPosition(_walkPosition));
    }

    public override void DoActionWithObject(int objectId, Action onDone)
    {
        base.DoActionWithObject(objectId, onDone);
        switch (objectId)
        {
            // Object 111 makes the rabbit eat. Any other id does only what the base method does.
            case 111:
                Eat();
                break;
        }
    }

    protected override void OnMoveEnd()
    {
        // This uses Unity's null check, so it also returns early when the animator has been
        // destroyed.
        if (!animator)
            return;
        animator.SetInteger("repeatCount", 0);
        base.OnMoveEnd();
    }

    public override void Activate()
    {
        base.Activate();

        AddAnimation(IDLE_1);
        AddAnimation(IDLE_2);
        AddAnimation(DISCONTENT, 0, true);
        AddAnimation(RUN, 0.4f, true);
    }

    public override void Deactivate()
    {
        base.Deactivate();

        // After deactivation only STAY is added back, with the same arguments used in CustomStart.
        AddAnimation(STAY, 0.5f, true);
    }

    public override void PlayIdle()
    {
        base.PlayIdle();
        Idle_1();
    }
}
