/*
 * Drives an animated pet cat. DoAction takes an action id, waits until the end of the frame in
 * DoActionAfter, then calls one method that sets the "repeatCount" integer and plays or triggers a
 * state on the shared animators collection. Negative ids are built-in states, and ids 1 to 5 take
 * their loop counts from the AnimationLibrary entries of the same number. Activate and Deactivate
 * pass different ids to AddAnimation, and moves run through the MoveToPosition coroutine. Two
 * butterfly animators and a hat animator come along with the cat, and state-enter callbacks show
 * and hide the butterflies.
 */
using System.Collections;
using UnityEngine;

public class KittyController : PetController
{
    [SerializeField]
    private Animator _butterfly1;
    [SerializeField]
    private AnimatorStateEvent _butterfly1_stateEvent;
    [SerializeField]
    private Animator _butterfly2;
    [SerializeField]
    private AnimatorStateEvent _butterfly2_stateEvent;
    [SerializeField]
    private Animator _hat;

    /// <summary>
    /// Negative ids keep the built-in states apart from the positive ids 1 to 5, which
    /// DoActionAfter maps to AnimationLibrary entries.
    /// </summary>
    private const int STAY = -1;
    private const int IDLE = -2;
    private const int DISCONTENT = -3;
    private const int WALK = -4;

    /// <summary>
    /// Last move target, set by Walk, MoveTo and GoToObject just before each MoveToPosition
    /// coroutine starts.
    /// </summary>
    private Vector3 _walkPosition;

    public override void CustomStart()
    {
        base.CustomStart();

        // The client's showNewYear setting decides whether the hat is visible, and the hat is
        // registered with animators either way.
        _hat.gameObject.SetActive(SettingsLibrary.Instance.client.showNewYear);
        animators.AddAnimator(_hat);

        ReminderPoint = transform.Find("ReminderPoint");

        AddAnimation(STAY, 0.5f, true);

        // The butterfly handlers are wired only when the butterfly references are set; "buttfly"
        // and "butterfly_end" are state names on the butterfly animators.
        if (_butterfly1 != null)
        {
            _butterfly1_stateEvent.statesEnterActions.Add("buttfly", OnButterfly1_Start);
            _butterfly1_stateEvent.statesEnterActions.Add("butterfly_end", OnButterfly1_End);
        }

        if (_butterfly2 != null)
        {
            _butterfly2_stateEvent.statesEnterActions.Add("butterfly_end", OnButterfly2_End);
        }

        // Each of these cat states runs OnAnimStart when it is entered.
        stateEvent.statesEnterActions.Add("backroll", OnAnimStart);
        stateEvent.statesEnterActions.Add("hunt", OnAnimStart);
        stateEvent.statesEnterActions.Add("tail", OnAnimStart);
        stateEvent.statesEnterActions.Add("beg", OnAnimStart);
        stateEvent.statesEnterActions.Add("butterfly", OnAnimStart);

        // Stay runs before Activate, so the cat starts in the stay loop.
        Stay();
        Activate();
    }

    protected override void FillReferences()
    {
        base.FillReferences();

        // Every Find below must succeed, because a missing path returns null and the chained
        // GetComponent or gameObject access then throws.
        Transform kitty = transform.Find("cat_anim");
        animator = kitty.GetComponent<Animator>();
        stateEvent = kitty.GetComponent<AnimatorStateEvent>();

        headBone = kitty.transform.Find("CATRigHub001/CATRigSpine1/CATRigSpine2/CATRigHub002/CATRigSpine1 1/CATRigSpine2 1/CATRigHub003").gameObject;

        _body = kitty.transform.Find("CATRigHub001/CATRigSpine1");

        _bathBubbles = kitty.GetComponentInChildren<PetBathBubbles>(true);

        bubblePoint = transform.Find("BubblePoint");

        _butterfly1 = transform.Find("Butterflyes (1)/bf_1_anim").GetComponent<Animator>();
        _butterfly1_stateEvent = transform.Find("Butterflyes (1)/bf_1_anim").GetComponent<AnimatorStateEvent>();
        _butterfly2 = transform.Find("Butterflyes (1)/bf_2_anim").GetComponent<Animator>();
        _butterfly2_stateEvent = transform.Find("Butterflyes (1)/bf_2_anim").GetComponent<AnimatorStateEvent>();

        _hat = kitty.Find("cat_hat_and_dones").GetComponent<Animator>();
    }

    private void Stay()
    {
        // Without a controller, or with the animator inactive, nothing is set and the cat keeps
        // its current state.
        if (animator.runtimeAnimatorController != null && animator.isActiveAndEnabled)
        {
            animators.SetInteger("repeatCount", 4);
            animators.Play("stay");
        }
    }

    protected override Transform DefineSkinTransform()
    {
        return transform.Find("cat_anim");
    }

    private void Walk()
    {
        isRun = true;

        // Picks a random ground target with x between -20 and 30 and z between -4 and 9.
        _walkPosition = new Vector3(Random.Range(-20f, 30f), 0, Random.Range(-4f, 9f));

        // If the target fails the check, DoAction runs the next animation in place of the walk.
        if (!CheckWalkPosition(_walkPosition))
        {
            DoAction(GetNextAnimation());
            return;
        }

        // Walking sets repeatCount to 1, stay to 4, idle to 2 and discontent to 0.
        animators.SetInteger("repeatCount", 1);
        StartCoroutine(MoveToPosition(_walkPosition));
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

    private void Backroll()
    {
        animators.SetInteger("repeatCount", AnimationLibrary.Instance.GetItem(4).animationLoops);
        animators.Play("backroll");
    }

    private void Hunt()
    {
        animators.SetInteger("repeatCount", AnimationLibrary.Instance.GetItem(3).animationLoops);
        animators.Play("hunt");
    }

    private void Tail()
    {
        animators.SetInteger("repeatCount", AnimationLibrary.Instance.GetItem(1).animationLoops);
        animators.Play("tail");
    }

    private void Butterfly()
    {
        // The cat turns toward Vector3.zero over 0.2 before the butterfly play starts.
        RotateTo(Vector3.zero, null, 0.2f);
        animators.SetInteger("repeatCount", AnimationLibrary.Instance.GetItem(2).animationLoops);
        animators.Play("butterfly");
        // The first butterfly's sprite starts hidden and OnButterfly1_Start shows it when its
        // animator enters "buttfly"; each butterfly object hides again when it enters
        // "butterfly_end".
        _butterfly1.transform.Find("butterfly_1").gameObject.SetActive(false);
        _butterfly1.gameObject.SetActive(true);
        _butterfly2.gameObject.SetActive(true);
    }

    private void OnButterfly1_Start()
    {
        _butterfly1.transform.Find("butterfly_1").gameObject.SetActive(true);
    }

    private void OnButterfly1_End()
    {
        _butterfly1.gameObject.SetActive(false);
    }

    private void OnButterfly2_End()
    {
        _butterfly2.gameObject.SetActive(false);
    }

    private void Beg()
    {
        // Faces a ground point 15 units left of the camera's x, at z 23.
        LookAtPosition(new Vector3(Camera.main.transform.position.x - 15, 0, 23));
        animators.Play("beg");
    }

    private void OnBegEnter()
    {
        animators.SetInteger("repeatCount", AnimationLibrary.Instance.GetItem(5).animationLoops);
    }

    public override void MoveTo(Vector3 position, bool ignoreBlocks = false, System.Action callback = null)
    {
        // base.MoveTo runs first, then the walk coroutine starts with the same ignoreBlocks flag.
        base.MoveTo(position, ignoreBlocks, callback);
        _walkPosition = position;
        StartCoroutine(MoveToPosition(_walkPosition, ignoreBlocks));
    }

    public override void DoAction(int id, bool ignoreRandom = false, System.Action callback = null)
    {
        base.DoAction(id, ignoreRandom, callback);
        // A coroutine defers the dispatch, so the animation starts after the current frame ends
        // rather than inside this call.
        StartCoroutine(DoActionAfter(id));
    }

    private IEnumerator DoActionAfter(int id)
    {
        yield return new WaitForEndOfFrame();

        // Unknown ids fall back to Stay; for example, id 0 or 6 plays "stay".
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
            case WALK:
                Walk();
                break;
            case 1:
                Tail();
                break;
            case 2:
                Butterfly();
                break;
            case 3:
                Hunt();
                break;
            case 4:
                Backroll();
                break;
            case 5:
                Beg();
                break;
            default:
                Stay();
                break;
        }
    }

    protected override void GoToObject(Vector3 position)
    {
        _walkPosition = position;
        // Sets repeatCount to 0 and fires "stay" as a trigger before moving; the coroutine handle
        // goes into the inherited coroutine field.
        animators.SetInteger("repeatCount", 0);
        animators.SetTrigger("stay");
        coroutine = StartCoroutine(MoveToPosition(_walkPosition));
    }

    public override void DoActionWithObject(int objectId, System.Action onDone = null)
    {
        base.DoActionWithObject(objectId, onDone);

        switch (objectId)
        {
            // Only object id 108 gets a cat-specific reaction, Eat; other ids get just the base
            // handling.
            case 108:
                {
                    Eat();
                    break;
                }
        }
    }

    protected override void OnMoveEnd()
    {
        // repeatCount is cleared before the base end-of-move handling runs.
        animators.SetInteger("repeatCount", 0);
        base.OnMoveEnd();
    }

    public override void Activate()
    {
        base.Activate();

        // Activate adds walk, idle and discontent through AddAnimation, while Deactivate adds only
        // stay.
        AddAnimation(WALK, 0.3f, true);

        AddAnimation(IDLE, 0.2f, false);

        AddAnimation(DISCONTENT, 0, true);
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
