/*
 * Drives a dog pet on top of PetController. It finds the rig parts under "dog_anim", maps numeric
 * action ids to animator calls, and registers handlers for animator state entries. DoAction defers
 * the matching animation by one frame. Negative ids select built-in behaviours, and
 * AnimationLibrary ids select trick animations with looping counts. DoActionWithObject maps toy
 * decor ids to animator triggers. The toy's "start" or "anim" state then fires onToyActionStart
 * once, and its "stay" state reports the action done, so the toy flow depends on these animator
 * state names.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class DogController : PetController {

    /// <summary>
    /// Negative action ids that DoActionAfter handles directly; running uses the literal -10
    /// instead of a named constant.
    /// </summary>
    const int STAY = -1;
    const int IDLE = -2;
    const int DISCONTENT = -3;
    const int WALK = -4;

    [SerializeField]
    private GameObject _hat;
    private Vector3 _walkPosition;
    private Vector3 _runPosition; 

    /// <summary>
    /// Registers handlers by animator state name. The "_start", "_anim" and plain states hand over
    /// to the toy, and the "_stay" states finish the action.
    /// </summary>
    public override void CustomStart() {
        base.CustomStart();
        _hat.gameObject.SetActive(SettingsLibrary.Instance.client.showNewYear);
        // add animations range
        AddAnimation(STAY, 0.5f, true);

        stateEvent.statesEnterActions.Add("rope_start", OnRopeEnter);
        stateEvent.statesEnterActions.Add("rope_stay", OnRopeEnd);
        stateEvent.statesEnterActions.Add("bone_anim", OnBoneEnter);
        stateEvent.statesEnterActions.Add("bone_stay", OnBoneEnd);
        stateEvent.statesEnterActions.Add("crossbow", OnCrossbowEnter);
        stateEvent.statesEnterActions.Add("crossbow_stay", OnCrossbowEnd);
        stateEvent.statesEnterActions.Add("sleep_stay", OnSleepEnd);
        stateEvent.statesEnterActions.Add("backPaws_stay", OnBackPawsEnd);
        stateEvent.statesEnterActions.Add("sleepHouse_start", OnSleepHouseEnter);
        stateEvent.statesEnterActions.Add("sleepHouse_stay", OnSleepHouseEnd);
        stateEvent.statesEnterActions.Add("backPaws", OnAnimStart);
        stateEvent.statesEnterActions.Add("dance", OnAnimStart);
        stateEvent.statesEnterActions.Add("die", OnAnimStart);
        stateEvent.statesEnterActions.Add("frontPaws", OnAnimStart);
        stateEvent.statesEnterActions.Add("runInCircle", OnAnimStart);
        stateEvent.statesEnterActions.Add("ballHouse_anim", OnBallHouseEnter);
        stateEvent.statesEnterActions.Add("ballHouse_stay", OnBallHouseEnd);
        stateEvent.statesEnterActions.Add("twister", OnTwisterEnter);
        stateEvent.statesEnterActions.Add("twister_stay", OnTwisterEnd);

        Stay();
        Activate();
    }

    /// <summary>
    /// Every path is fixed to the rig hierarchy; if the head or hat bone is renamed, Find returns
    /// null and reading .gameObject throws.
    /// </summary>
    override protected void FillReferences() {
        base.FillReferences();
        Transform anim = transform.Find("dog_anim");
        animator = anim.GetComponent<Animator>();
        stateEvent = anim.GetComponent<AnimatorStateEvent>();
        headBone = anim.transform.Find("CATRigHub001/CATRigSpine1/CATRigSpine2/CATRigHub002/CATRigSpine/CATRigHub003").gameObject;
        _body = anim.transform.Find("CATRigHub001/CATRigSpine1");
        _bathBubbles = anim.GetComponentInChildren<PetBathBubbles>(true);
        bubblePoint = transform.Find("BubblePoint");
        _cup = anim.Find("CATRigHub001/CATRigSpine1/CATRigSpine2/CATRigHub002/CATRigRLegCollarbone 1/CATRigRLeg1 1/CATRigRLeg2 1/cup");
        _cookie = anim.Find("CATRigHub001/CATRigSpine1/CATRigSpine2/CATRigHub002/CATRigRLegCollarbone 1/CATRigRLeg1 1/CATRigRLeg2 1/cookie");
        _hat = anim.transform.Find("CATRigHub001/CATRigSpine1/CATRigSpine2/CATRigHub002/CATRigSpine/CATRigHub003/dog_hat").gameObject;
    }

    protected override Transform DefineSkinTransform() {
        return transform.Find("dog_anim");
    }

    #region Animations

    /// <summary>
    /// Skips the call when no controller is assigned or the animator is inactive, because playing a
    /// state would then fail.
    /// </summary>
    private void Stay() {
        if (animator.runtimeAnimatorController != null && animator.isActiveAndEnabled) {
            animator.SetInteger("repeatCount", 4);
            animator.Play("stay");
        }
    }

    /// <summary>
    /// Picks a random target, with x between the walk bounds and z between -4 and 9. If
    /// CheckWalkPosition rejects it, the dog falls back to the next random animation through
    /// DoAction, so the retry happens a frame later.
    /// </summary>
    private void Walk() {
        _walkPosition = new Vector3(Random.Range(_minValueToWalkX,_maxValueToWalkX), 0, Random.Range(-4f, 9f));
        bool isNavMeshRayToSupport = CheckWalkPosition(_walkPosition);
        if (!isNavMeshRayToSupport) {
            DoAction(GetNextAnimation());
            return;
        }

        animator.SetInteger("repeatCount", 1);
        StartCoroutine(MoveToPosition(_walkPosition));
    }

    /// <summary>
    /// Same target picking and fallback as Walk, but it moves with GoTo at runSpeed and clears
    /// ignoreRandom on arrival.
    /// </summary>
    private void Run() {
        _runPosition = new Vector3(Random.Range(_minValueToWalkX, _maxValueToWalkX), 0, Random.Range(-4f, 9f));
        bool isNavMeshRayToSupport = CheckWalkPosition(_runPosition);
        if (!isNavMeshRayToSupport) {
            DoAction(GetNextAnimation());
            return;
        }
        GoTo(_runPosition, ()=> 
        {
            animator.SetBool("ignoreRandom", false);
        }
        ,null, runSpeed);
    }

    /// <summary>
    /// The only behaviour that checks animator for null, so it is safe to call from PlayIdle before
    /// references are filled.
    /// </summary>
    private void Idle() {
        if (animator != null)
        {
            if (animator.isActiveAndEnabled)
            {
                animator.SetInteger("repeatCount", 0);
                animator.Play("idle");
            }
        }
    }

    private void Discontent() {
        animator.SetInteger("repeatCount", 0);
        animator.Play("discontent");
    }

    private void Sleep() {
        animator.SetTrigger("sleep");
        animator.SetBool("ignoreRandom", false);
    }

    private void Rope() {
        animator.SetTrigger("rope");
    }

    /// <summary>
    /// onToyActionStart is cleared after its call, so entering the state again does not start the
    /// toy action twice.
    /// </summary>
    private void OnRopeEnter() {
        if (onToyActionStart != null) {
            onToyActionStart();
            onToyActionStart = null;
        }
        animator.SetBool("ignoreRandom", false);
        animator.SetInteger("repeatCount", 0);
    }

    /// <summary>
    /// The "stay" state ends the rope action and reports success to the base class.
    /// </summary>
    private void OnRopeEnd() {
        ActionWithObjectDone(true);
    }

    private void Ring() {
        animator.SetTrigger("ring");
        animator.SetBool("ignoreRandom", false);
    }

    private void FenceJump()
    {
        animator.SetTrigger("fenceJump");
        animator.SetBool("ignoreRandom", false);
    }

    private void MiceJump()
    {
        animator.SetTrigger("miceJump");
        animator.SetBool("ignoreRandom", false);
    }

    private void Bone() {
        animator.SetTrigger("bone");
    }

    private void OnBoneEnter() {
        animator.SetBool("ignoreRandom", false);
        if (onToyActionStart != null) {
            onToyActionStart();
            onToyActionStart = null;
        }
    }

    private void OnBoneEnd() {
        ActionWithObjectDone(true);
    }

    private void Crossbow() {
        animator.SetTrigger("crossbow");
    }

    private void OnCrossbowEnter() {
        animator.SetBool("ignoreRandom", false);
        if (onToyActionStart != null) {
            onToyActionStart();
            onToyActionStart = null;
        }
    }

    private void OnCrossbowEnd() {
        ActionWithObjectDone(true);
    }

    /// <summary>
    /// Sleep has no enter handler, so onToyActionStart is not called for this toy.
    /// </summary>
    private void OnSleepEnd() {
        animator.SetBool("ignoreRandom", false);
        ActionWithObjectDone(true);
    }

    private void OnBackPawsEnd() {
        animator.SetBool("ignoreRandom", false);
        ActionWithObjectDone(true);
    }

    private void SleepHouse() {
        animator.SetTrigger("sleepHouse");
        animator.SetBool("ignoreRandom", false);
    }

    /// <summary>
    /// Sets repeatCount to 3 for the sleeping-house state, unlike the other toy enter handlers.
    /// </summary>
    private void OnSleepHouseEnter() {
        animator.SetBool("ignoreRandom", false);
        animator.SetInteger("repeatCount", 3);
        if (onToyActionStart != null) {
            onToyActionStart();
            onToyActionStart = null;
        }
    }

    private void OnSleepHouseEnd() {
        animator.SetBool("ignoreRandom", false);
        ActionWithObjectDone(true);
    }

    private void BallHouse() {
        animator.SetTrigger("ballHouse");
        animator.SetBool("ignoreRandom", false);
    }

    private void OnBallHouseEnter() {
        animator.SetBool("ignoreRandom", false);
        if (onToyActionStart != null) {
            onToyActionStart();
            onToyActionStart = null;
        } 
    }

    private void OnBallHouseEnd() {
        ActionWithObjectDone(true);
    }

    private void Twister()
    {
        animator.SetTrigger("twister");
    }

    private void OnTwisterEnter() {
        animator.SetBool("ignoreRandom", false);
        if (onToyActionStart != null) {
            onToyActionStart();
            onToyActionStart = null;
        }
    }

    private void OnTwisterEnd() { 
        ActionWithObjectDone(true);
    }

    /// <summary>
    /// Loop counts for the trick animations come from AnimationLibrary, so they can be tuned
    /// without code changes.
    /// </summary>
    private void BackPaws() {
        animator.SetInteger("repeatCount", AnimationLibrary.Instance.GetItem(AnimationLibrary.ANIMATION_8).animationLoops);
        animator.Play("backPaws");
    }

    private void Dance()
    {
        animator.SetInteger("repeatCount", AnimationLibrary.Instance.GetItem(AnimationLibrary.ANIMATION_9).animationLoops);
        animator.Play("dance");
    }

    private void Die()
    {
        animator.SetInteger("repeatCount", AnimationLibrary.Instance.GetItem(AnimationLibrary.ANIMATION_10).animationLoops);
        animator.Play("die");
    }

    private void FrontPaws()
    { 
        animator.SetInteger("repeatCount", AnimationLibrary.Instance.GetItem(AnimationLibrary.ANIMATION_7).animationLoops);
        animator.Play("frontPaws");
    }

    private void RunInCircle()
    {
        animator.SetInteger("repeatCount", AnimationLibrary.Instance.GetItem(AnimationLibrary.ANIMATION_6).animationLoops);
        animator.Play("runInCircle");
    }

    /// <summary>
    /// Runs the base bookkeeping first, then starts the movement coroutine on this object.
    /// </summary>
    public override void MoveTo(Vector3 position,bool ignoreBlocks = false, System.Action callback = null) {
        base.MoveTo(position, ignoreBlocks, callback);
        _walkPosition = position;
        StartCoroutine(MoveToPosition(_walkPosition, ignoreBlocks));
    }

    public override void DoAction(int id, bool ignoreRandom = false, System.Action callback = null)
    {
        base.DoAction(id, ignoreRandom, callback);
        StartCoroutine(DoActionAfter(id));
    }

    /// <summary>
    /// Waits until the end of the frame, so the state set by base.DoAction is in place before the
    /// animator is driven. For example, DoAction(WALK) reaches case -4 and calls Walk, while -10
    /// runs. Any id not listed plays Stay.
    /// </summary>
    IEnumerator DoActionAfter(int id)
    {
        yield return new WaitForEndOfFrame();
        switch (id)
        {
            case AnimationLibrary.ANIMATION_6:
                RunInCircle();
                break;
            case AnimationLibrary.ANIMATION_7:
                FrontPaws();
                break;
            case AnimationLibrary.ANIMATION_8:
                BackPaws();
                break;
            case AnimationLibrary.ANIMATION_9:
                Dance();
                break;
            case AnimationLibrary.ANIMATION_10:
                Die();
                break;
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
            case -10:
                Run();
                break;
            default:
                Stay();
                break;
        }
    }

    /// <summary>
    /// The coroutine runs on MainBehavior.Instance, not on this component, so it is stored in
    /// coroutine and has to be stopped through that same host.
    /// </summary>
    protected override void GoToObject(Vector3 position) {
        if (!gameObject.activeSelf)
        {
            return;
        }
        _walkPosition = position;
        animator.SetInteger("repeatCount", 0);
        animator.SetTrigger("stay");
        coroutine = MainBehavior.Instance.StartCoroutine(MoveToPosition(_walkPosition));
    }

    /// <summary>
    /// Object ids not listed here get only the base handling and trigger no animation.
    /// </summary>
    public override void DoActionWithObject(int objectId, System.Action onDone) {
        base.DoActionWithObject(objectId, onDone);
        switch (objectId) {
            case 22:
                Rope();
                break;
            case 24:
                Bone();
                break;
            case 28:
                Ring();
                break;
            case 31:
                Sleep();
                break;
            case 32:
                Crossbow();
                break;
            case 37:
                Eat();
                break;
            case 79:
                MiceJump();
                break;
            case 78:
                FenceJump();
                break;
            case 169:
                SleepHouse();
                break;
            case 178:
                BallHouse();
                break;
            case 230:
                Twister();
                break;
        }
    }

    /// <summary>
    /// Returning early also skips base.OnMoveEnd when the animator is missing.
    /// </summary>
    protected override void OnMoveEnd() {
        if (animator == null) {
            return;
        }
        animator.SetInteger("repeatCount", 0);
        base.OnMoveEnd();
    }

    #endregion

    /// <summary>
    /// Adds the active behaviours on top of STAY, which was registered in CustomStart.
    /// </summary>
    public override void Activate() {
        base.Activate();
        AddAnimation(IDLE, 0.1f, false);
        AddAnimation(DISCONTENT, 0, true);
        AddAnimation(WALK, 0.4f, true);
        AddAnimation(-10, 0, false);

    }

    /// <summary>
    /// Registers STAY again after the base deactivation.
    /// </summary>
    public override void Deactivate() {
        base.Deactivate();
        AddAnimation(STAY, 0.5f, true);
    }

    public override void PlayIdle() {
        base.PlayIdle();
        Idle();
    }
}
