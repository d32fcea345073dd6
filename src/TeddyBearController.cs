/*
 * Drives the teddy bear's animator through one integer parameter, random. An index is queued,
 * applied when the breathing wait ends, and reset to -1 as soon as any tracked state is entered,
 * so each index triggers once. Update waits for the bear model to appear under this object, then
 * subscribes to state-enter events. Idle picks come from 0 to 3 and taps queue 4 to 8, so a tap
 * changes the animation that follows the breathing pause rather than interrupting the current one.
 */
using System.Collections;
using UnityEngine;
using Random = UnityEngine.Random;

class TeddyBearController : DecorController
{
    const float BREATH_DURATION = 4f;

    AnimatorStateEvent _listener;
    Animator _animator;
    Transform _book;
    bool _updateComplete;
    Coroutine _waitBreathCoroutine;
    int _pendingAnimationIndex = -1;

    void Update()
    {
        // Runs only until the bear is found; the flag also keeps the Add calls below from running
        // twice, which would throw on duplicate state keys.
        if (_updateComplete) return;

        // The model may not be present yet, so the lookup is retried each frame until it exists.
        if (transform.childCount == 0) return;

        var bear = transform.Find("decor/fbx/chair/bear");

        if (!bear)
        {
            return;
        }
        
        _updateComplete = true;
        
        _listener = bear.GetComponent<AnimatorStateEvent>();
        _animator = bear.GetComponent<Animator>();

        _listener.statesEnterActions.Add("bear_book", OnBookAnimationStarted);
        _listener.statesEnterActions.Add("bear_breath", OnBreathAnimationStarted);

        _listener.statesEnterActions.Add("bear_idle", OnAnyAnimationStarted);
        
        _listener.statesEnterActions.Add("bear_right", OnAnyAnimationStarted);
        _listener.statesEnterActions.Add("bear_left", OnAnyAnimationStarted);
        _listener.statesEnterActions.Add("bear_nose", OnAnyAnimationStarted);
        _listener.statesEnterActions.Add("bear_eyes", OnAnyAnimationStarted);
        _listener.statesEnterActions.Add("bear_hand", OnAnyAnimationStarted);
        _listener.statesEnterActions.Add("bear_sleep", OnAnyAnimationStarted);
        _listener.statesEnterActions.Add("bear_kiss", OnAnyAnimationStarted);

        _book = transform.Find("decor/fbx/chair/book");

        QueueNextIdleAnimation();
    }

    private void OnBreathAnimationStarted()
    {
        // The book is hidden while breathing and shown again only when the book state starts.
        _book.gameObject.SetActive(false);
        _waitBreathCoroutine = StartCoroutine(WaitBreathAnimation());
    }

    /// <summary>
    /// After 4 seconds of breathing, an idle index is chosen unless a tap already queued one, and
    /// then it is applied.
    /// </summary>
    IEnumerator WaitBreathAnimation()
    {
        yield return new WaitForSeconds(BREATH_DURATION);
        if (_pendingAnimationIndex == -1)
        {
            QueueNextIdleAnimation();
        }
        PlayNextAnimation();
        _waitBreathCoroutine = null;
    }

    void PlayNextAnimation()
    {
        if (_animator == null)
        {
            return;
        }

        // Stops a pending breath wait so an index applied early is not applied again when that
        // wait ends.
        if (_waitBreathCoroutine != null)
        {
            StopCoroutine(_waitBreathCoroutine);
        }

        _waitBreathCoroutine = null;

        _animator.SetInteger("random", _pendingAnimationIndex);
    }

    void OnBookAnimationStarted()
    {
        _book.gameObject.SetActive(true);
        OnAnyAnimationStarted();
    }

    void OnAnyAnimationStarted()
    {
        if (_animator == null)
        {
           return;
        }

        // Resetting to -1 on entry uses up the trigger, so the animator is not sent back into the
        // same state.
        _pendingAnimationIndex = -1;
        _animator.SetInteger("random", _pendingAnimationIndex);
    }

    void QueueNextIdleAnimation()
    {
        // Integer Range excludes its maximum, giving 0 to 3.
        _pendingAnimationIndex = Random.Range(0, 4);
    }

    void QueueNextTapAnimation()
    {
        // Gives 4 to 8, kept apart from the idle indices.
        _pendingAnimationIndex = Random.Range(4, 9);
    }

    public override void TapHandler()
    {
        base.TapHandler();
        if (!_animator || !_listener)
        {
            return;
        }
    }

    protected override void TapEventStart()
    {
        base.TapEventStart();
        // A tap replaces any queued idle index; it plays after the current breath wait.
        QueueNextTapAnimation();
    }
}
