/*
 * Drives the cat pet on top of PetController. It wires animator state-enter callbacks, turns
 * action ids and object ids into animator calls, and swaps skins. Most calls go through animators,
 * the group that CustomStart adds the hat animator to. Object interactions follow one pattern:
 * DoActionWithObject sets a trigger, the start state's callback runs onToyActionStart once and
 * clears ignoreRandom, and the stay or end state calls ActionWithObjectDone. DoActionAfter runs
 * built-in actions one frame late.
 */
using System;
using System.Collections;
using UnityEngine;
using Random = UnityEngine.Random;

public class CatController : PetController
{
    /// <summary>
    /// Two butterfly animators, each with its own state-event component, play alongside the cat
    /// during the butterfly action.
    /// </summary>
    [SerializeField] private Animator _butterfly1;
    [SerializeField] private AnimatorStateEvent _butterfly1_stateEvent;

    [SerializeField] private Animator _butterfly2;
    [SerializeField] private AnimatorStateEvent _butterfly2_stateEvent;

    [SerializeField] private Animator _hat;

    [Header("Materials")]
    [SerializeField] private Material _sootMaterial;
    /// <summary>
    /// FillReferences writes indices 0 to 7, so the serialized array needs at least eight slots.
    /// SetSkin switches all of them together.
    /// </summary>
    [SerializeField] private GameObject[] _wetMaterial;

    /// <summary>
    /// Built-in states use negative ids so they stay apart from the positive library action ids 1
    /// to 5 handled in DoActionAfter.
    /// </summary>
    private const int STAY = -1;
    private const int IDLE = -2;
    private const int DISCONTENT = -3;
    private const int WALK = -4;

    /// <summary>
    /// This is the only public id. DoActionAfter maps it to AskForSleep with no callback.
    /// </summary>
    public const int ASK_FOR_SLEEP = -5;

    private Vector3 _walkPosition;

    public override void CustomStart()
    {
        base.CustomStart();

        _hat.gameObject.SetActive(SettingsLibrary.Instance.client.showNewYear);
        animators.AddAnimator(_hat);

        AddAnimation(STAY, 0.5f, true);
        stateEvent.statesEnterActions.Add("beg_start", OnBegEnter);
        stateEvent.statesEnterActions.Add("hunt_stay", OnHuntEnd);
        stateEvent.statesEnterActions.Add("scratch_end", OnScratchEnd);
        stateEvent.statesEnterActions.Add("tumbler", OnTumblerEnter);
        stateEvent.statesEnterActions.Add("tumbler_end", OnTumblerEnd);
        stateEvent.statesEnterActions.Add("clew_anim", OnClewEnter);
        stateEvent.statesEnterActions.Add("clew_stay", OnClewEnd);
        stateEvent.statesEnterActions.Add("pointer_anim", OnPointerEnter);
        stateEvent.statesEnterActions.Add("pointer_stay", OnPointerEnd);
        stateEvent.statesEnterActions.Add("pillow_start", OnPillowEnter);
        stateEvent.statesEnterActions.Add("pillow_stay", OnPillowEnd);
        stateEvent.statesEnterActions.Add("vacuum_start", OnVacuumEnter);
        stateEvent.statesEnterActions.Add("vacuum_stay", OnVacuumEnd);
        // The house pillow states reuse the plain pillow callbacks.
        stateEvent.statesEnterActions.Add("pillow_house_start", OnPillowEnter);
        stateEvent.statesEnterActions.Add("pillow_house_stay", OnPillowEnd);
        stateEvent.statesEnterActions.Add("fridge_house_start", OnFridgeEnter);
        stateEvent.statesEnterActions.Add("fridge_house_stay", OnFridgeEnd);
        stateEvent.statesEnterActions.Add("butterfly_end", OnButterflyEnd);
        
        // Only butterfly 1 reacts to "buttfly", which reveals its butterfly_1 child. Each
        // butterfly hides itself on butterfly_end.
        if (_butterfly1 != null)
        {
            _butterfly1_stateEvent.statesEnterActions.Add("buttfly", OnButterfly1_Start);
            _butterfly1_stateEvent.statesEnterActions.Add("butterfly_end", OnButterfly1_End);
        }

        if (_butterfly2 != null)
        {
            _butterfly2_stateEvent.statesEnterActions.Add("butterfly_end", OnButterfly2_End);
        }

        // Entering any of these states calls OnAnimStart from the base class.
        stateEvent.statesEnterActions.Add("backroll", OnAnimStart);
        stateEvent.statesEnterActions.Add("hunt", OnAnimStart);
        stateEvent.statesEnterActions.Add("tail", OnAnimStart);
        stateEvent.statesEnterActions.Add("beg", OnAnimStart);
        stateEvent.statesEnterActions.Add("butterfly", OnAnimStart);
        stateEvent.statesEnterActions.Add("asksSleep", OnAnimStart);

        // Stay runs before Activate, so the cat begins in the stay clip with repeatCount 4.
        Stay();

        Activate();
    }

    protected override void FillReferences()
    {
        base.FillReferences();

        //anim
        var catTransform = transform.Find("cat_anim");
        animator = catTransform.GetComponent<Animator>();
        stateEvent = catTransform.GetComponent<AnimatorStateEvent>();

        // Every path below must exist in the cat rig. Transform.Find returns null for a missing
        // child, and the .gameObject or GetComponent call after it then throws.
        headBone = catTransform.transform
            .Find("CATRigHub001/CATRigSpine1/CATRigSpine2/CATRigHub002/CATRigSpine1 1/CATRigSpine2 1/CATRigHub003")
            .gameObject;
        _body = catTransform.transform.Find("CATRigHub001/CATRigSpine1");
        _bathBubbles = catTransform.GetComponentInChildren<PetBathBubbles>(true);

        bubblePoint = transform.Find("BubblePoint");

        //butterfly
        _butterfly1 = transform.Find("Butterflyes/bf_1_anim").GetComponent<Animator>();
        // Each butterfly path is looked up twice: once for the Animator and once for its
        // AnimatorStateEvent.
        _butterfly1_stateEvent = transform.Find("Butterflyes/bf_1_anim").GetComponent<AnimatorStateEvent>();
        _butterfly2 = transform.Find("Butterflyes/bf_2_anim").GetComponent<Animator>();
        _butterfly2_stateEvent = transform.Find("Butterflyes/bf_2_anim").GetComponent<AnimatorStateEvent>();

        //toys
        _cup = catTransform.Find("CATRigHub001/CATRigSpine1/CATRigSpine2/CATRigHub002/CATRigRLegCollarbone 1/CATRigRLeg1 1/CATRigRLeg2 1/cup");
        // The cup and the cookie sit under the same leg bone, so both follow that bone's
        // animation.
        _cookie = catTransform.Find("CATRigHub001/CATRigSpine1/CATRigSpine2/CATRigHub002/CATRigRLegCollarbone 1/CATRigRLeg1 1/CATRigRLeg2 1/cookie");

        //skin
        _hat = catTransform.Find("cat_hat_and_dones").GetComponent<Animator>();
        _wetMaterial[0] = catTransform.Find("CATRigHub001/CATRigSpine1/wetSkin_1").gameObject;
        _wetMaterial[1] = catTransform.Find("CATRigHub001/CATRigSpine1/wetSkin_2").gameObject;
        _wetMaterial[2] = catTransform.Find("CATRigHub001/CATRigRLegCollarbone/wetSkin_3").gameObject;
        _wetMaterial[3] = catTransform.Find("CATRigHub001/CATRigSpine1/CATRigSpine2/CATRigHub002/CATRigSpine1 1/CATRigSpine2 1/wetSkin_4").gameObject;
        _wetMaterial[4] = catTransform.Find("CATRigHub001/CATRigSpine1/CATRigSpine2/CATRigHub002/CATRigSpine1 1/CATRigSpine2 1/wetSkin_5").gameObject;
        _wetMaterial[5] = catTransform.Find("CATRigHub001/CATRigSpine1/wetSkin_PS1").gameObject;
        _wetMaterial[6] = catTransform.Find("CATRigHub001/CATRigSpine1/wetSkin_PS2").gameObject;
        _wetMaterial[7] = catTransform.Find("CATRigHub001/CATRigSpine1/CATRigSpine2/CATRigHub002/CATRigSpine1 1/CATRigSpine2 1/wetSkin_PS3").gameObject;
    }

    private void Stay()
    {
        // The step is skipped when the main animator has no controller or is disabled. Otherwise
        // repeatCount 4 and the stay clip go to the whole animators group.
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
        // x is random within the base class's _minValueToWalkX to _maxValueToWalkX, and z is
        // random in -4 to 9. y is 0.
        _walkPosition = new Vector3(Random.Range(_minValueToWalkX, _maxValueToWalkX), 0,    
            Random.Range(-4f, 9f));

        // If CheckWalkPosition rejects the point, the cat chooses another animation instead of
        // walking.
        if (!CheckWalkPosition(_walkPosition))
        {
            DoAction(GetNextAnimation());
            return;
        }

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

    private void Scratch()
    {
        // Scratch sets its trigger and clears ignoreRandom at once. The other toys clear
        // ignoreRandom only when their start state is entered.
        animators.SetTrigger("scratch");
        animators.SetBool("ignoreRandom", false);
    }

    /// <summary>
    /// scratch_end is the state that ends a scratch interaction started by object 12.
    /// </summary>
    private void OnScratchEnd()
    {
        ActionWithObjectDone();
    }

    private void Tumbler()
    {
        animators.SetTrigger("tumbler");
    }

    private void OnTumblerEnter()
    {
        // The callback is invoked and then cleared, so onToyActionStart runs at most once per
        // assignment even if the state is entered again.
        onToyActionStart?.Invoke();
        onToyActionStart = null;
        animators.SetBool("ignoreRandom", false);
    }

    private void OnTumblerEnd()
    {
        ActionWithObjectDone();
    }

    private void Clew()
    {
        animators.SetTrigger("clew");
    }

    private void OnClewEnter()
    {
        onToyActionStart?.Invoke();
        onToyActionStart = null;
        animators.SetBool("ignoreRandom", false);
    }

    private void OnClewEnd()
    {
        ActionWithObjectDone();
    }

    private void Pointer()
    {
        animators.SetTrigger("pointer");
    }

    private void OnPointerEnter()
    {
        onToyActionStart?.Invoke();
        onToyActionStart = null;
        animators.SetBool("ignoreRandom", false);
    }

    private void OnPointerEnd()
    {
        ActionWithObjectDone();
    }

    private void Pillow()
    {
        animators.SetTrigger("pillow");
    }

    private void OnPillowEnter()
    {
        onToyActionStart?.Invoke();
        onToyActionStart = null;
        animators.SetBool("ignoreRandom", false);
        // Entering the pillow state also sets repeatCount to 1.
        animators.SetInteger("repeatCount", 1);
    }

    private void OnPillowEnd()
    {
        ActionWithObjectDone();
    }

    private void PillowHouse()
    {
        animators.SetTrigger("pillowHouse");
    }

    private void OnPillowHouseEnter()
    {
        onToyActionStart?.Invoke();
        onToyActionStart = null;
        animators.SetBool("ignoreRandom", false);
        animators.SetInteger("repeatCount", 1);
    }

    private void OnPillowHouseEnd()
    {
        ActionWithObjectDone();
    }
    private void Fridge()
    {
        animators.SetTrigger("fridge");
    }

    private void OnFridgeEnter()
    {
        onToyActionStart?.Invoke();
        onToyActionStart = null;
        animators.SetBool("ignoreRandom", false);
    }

    private void OnFridgeEnd()
    {
        ActionWithObjectDone();
    }

    private void Vacuum()
    {
        animators.SetTrigger("vacuum");
    }

    /// <summary>
    /// Logs a warning on each vacuum start, then performs the usual enter steps.
    /// </summary>
    private void OnVacuumEnter()
    {
        Debug.LogWarning("OnVacuumEnter ");
        onToyActionStart?.Invoke();
        onToyActionStart = null;
        animators.SetBool("ignoreRandom", false);
    }

    private void OnVacuumEnd()
    {
        ActionWithObjectDone();
    }

    private void Backroll()
    {
        // The loop counts for these actions come from the library entry with the same id as the
        // DoActionAfter case (4 for backroll, 3 for hunt).
        animators.SetInteger("repeatCount", AnimationLibrary.Instance.GetItem(4).animationLoops);
        animators.Play("backroll");
    }

    private void Hunt()
    {
        animators.SetInteger("repeatCount", AnimationLibrary.Instance.GetItem(3).animationLoops);
        animators.Play("hunt");
    }

    private void OnHuntEnd()
    {
        // The stay state after a hunt finishes the object interaction. Object 28 can also start a
        // hunt.
        animator.SetBool("ignoreRandom", false);
        ActionWithObjectDone();
    }

    private void Tail()
    {
        animators.SetInteger("repeatCount", 2);
        animators.Play("tail");
    }

    private void OnButterflyEnd()
    {
        animator.SetBool("ignoreRandom", false);
        ActionWithObjectDone();
    }

    private void Butterfly()
    {
        RotateTo(Vector3.zero);
        animators.SetInteger("repeatCount", AnimationLibrary.Instance.GetItem(AnimationLibItem.CAT_BUTTERFLY).animationLoops);
        animators.Play("butterfly");

        // butterfly_1 is hidden before its animator starts. OnButterfly1_Start shows it when the
        // "buttfly" state is entered, and each butterfly deactivates itself on butterfly_end.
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
        // The cat faces a point 15 units from the camera's x toward negative x, at z 23.
        LookAtPosition(new Vector3(Camera.main.transform.position.x - 15, 0, 23));
        animators.Play("beg");
    }

    /// <summary>
    /// The beg loop count is set on entering beg_start rather than in Beg. It comes from library
    /// entry 5.
    /// </summary>
    private void OnBegEnter()
    {
        animators.SetInteger("repeatCount", AnimationLibrary.Instance.GetItem(5).animationLoops);
    }

    public override void MoveTo(Vector3 position, bool ignoreBlocks = false, Action callback = null)
    {
        base.MoveTo(position, ignoreBlocks, callback);
        _walkPosition = position;
        // After base.MoveTo, the cat starts its own walk coroutine on this object and keeps
        // _walkPosition as the target.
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
            case IDLE:
                Idle();
                break;
            case DISCONTENT:
                Discontent();
                break;
            case WALK:
                Walk();
                break;
            // When DoAction starts AskForSleep, it passes no callback, so wishSleep keeps its
            // current handler.
            case ASK_FOR_SLEEP:
                AskForSleep();
                break;

            //actions
            case 1:
                Butterfly();
                break;
            case 2:
                Tail();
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
        animators.SetInteger("repeatCount", 0);
        animators.SetTrigger("stay");
        // The walk runs on MainBehavior.Instance, so disabling the cat does not stop it. Its
        // handle is kept in coroutine.
        coroutine = MainBehavior.Instance.StartCoroutine(MoveToPosition(_walkPosition));
    }

    /// <summary>
    /// Each listed object id maps to one trigger or action. Unlisted ids do only what the base
    /// method does.
    /// </summary>
    public override void DoActionWithObject(int objectId, Action onDone)
    {
        base.DoActionWithObject(objectId, onDone);
        switch (objectId)
        {
            case 12:
                Scratch();
                break;
            case 14:
                Pillow();
                break;
            case 16:
                Pointer();
                break;
            case 17:
                Clew();
                break;
            case 19:
                Tumbler();
                break;
            case 28:
                Hunt();
                break;
            case 36:
                Eat();
                break;
            case 125:
                PillowHouse();
                break;
            case 168:
                Fridge();
                break;
            case 196:
                Vacuum();
                break;
        }
    }

    /// <summary>
    /// Skin 1 hides all the wet objects and skin 30 shows them. Skin 27 stores the soot material as
    /// _questMaterial and applies it. Other ids get only the base handling.
    /// </summary>
    public override void SetSkin(int skinId)
    {
        base.SetSkin(skinId);
        switch (skinId)
        {
            case 1:
                foreach (var material in _wetMaterial)
                {
                    material.SetActive(false);
                }
                break;
            case 27: // soot
                _questMaterial = _sootMaterial;
                SetMaterial(_sootMaterial);
                break;
            case 30:
                foreach (var material in _wetMaterial)
                {
                    material.SetActive(true);
                }
                break;
        }
    }

    protected override void OnMoveEnd()
    {
        // Returns early when there is no animator, which also skips the repeatCount reset and the
        // base move-end handling.
        if (animator == null)
            return;
        animators.SetInteger("repeatCount", 0);
        base.OnMoveEnd();
    }

    public override void Activate()
    {
        base.Activate();

        // Activate adds walk, idle and discontent. Deactivate adds back only STAY, with the
        // CustomStart arguments.
        AddAnimation(WALK, 0.3f, true);
        AddAnimation(IDLE);
        AddAnimation(DISCONTENT, 0, true);
    }

    public override void Deactivate()
    {
        base.Deactivate();

        AddAnimation(STAY, 0.5f, true);
    }

    /// <summary>
    /// PlayIdle plays the idle clip with repeatCount 2 after the base handling.
    /// </summary>
    public override void PlayIdle()
    {
        base.PlayIdle();
        Idle();
    }

    public void AskForSleep(Action callback=null)
    {
        animators.SetBool("ignoreRandom", true);
        animators.SetTrigger("asksSleep");
        if (callback != null)
        {
            // This sets a one-shot hook. On the next wishSleep entry it restores _wishes.OnWishEnd
            // as the handler and then runs callback, so the callback fires once. Without a
            // callback, the existing handler is left as it is.
            stateEvent.statesEnterActions["wishSleep"] = () =>
            {
                stateEvent.statesEnterActions["wishSleep"] = _wishes.OnWishEnd;
                callback();
            };
        }
    }
}
