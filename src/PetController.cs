using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using Random = UnityEngine.Random;

/// <summary>
/// Base of the location pets. It owns the idle loop (weighted random actions picked from the ids
/// the subclass registers with AddAnimation), walking, toy interaction, wishes, skins and the
/// visibility events. Subclasses map action ids to their animator states.
/// Every callback handed to GoTo, MoveTo, RotateTo, DoAction and DoActionWithObject fires once:
/// the animator state events end an action early, and a timer ends it when no state event comes.
/// </summary>
public abstract class PetController : MonoBehaviour
{
    /// <summary>
    /// Pet ids of the catalogue: the value is the pet id of PetLibrary.
    /// </summary>
    public enum EPetID
    {
        Cat = 2,
        Dog = 3,
        Rabbit = 4,
        CatBlue = 5,
        DogPink = 7,
        RabbitRoyal = 9,
        Hamster = 11
    }

    public static event Action<PetController> OnPetBecameVisible;
    public static event Action<PetController> OnPetBecameInvisible;

    public event Action OnPetDisable;

    private const int STAY_ID = -1;
    private const float RANDOM_ACTION_INTERVAL = 4f;
    private const float TRICK_WEIGHT = 0.1f;
    private const float ACTION_LOOP_TIME = 1.5f;
    private const float OBJECT_ACTION_START_TIME = 0.5f;
    private const float OBJECT_ACTION_TIME = 6f;
    private const float VISIBILITY_CHECK_TIME = 0.5f;

    /// <summary>
    /// 0 reads the id from the object name ("pet_3" gives 3).
    /// </summary>
    [SerializeField] protected int _petId;
    [SerializeField] protected float _walkSpeed = 3f;
    public float runSpeed = 7f;

    [SerializeField] protected float _minValueToWalkX = -20f;
    [SerializeField] protected float _maxValueToWalkX = 30f;

    protected Animator animator;
    protected AnimatorStateEvent stateEvent;
    protected Animators animators;
    protected PetWishes _wishes;

    protected Transform _body;
    protected Transform bubblePoint;
    protected GameObject headBone;
    protected Transform _cup;
    protected Transform _cookie;
    protected PetBathBubbles _bathBubbles;
    protected Material _questMaterial;

    /// <summary>
    /// The last walk coroutine a subclass started (on this pet or on MainBehavior).
    /// </summary>
    protected Coroutine coroutine;

    /// <summary>
    /// Set by a subclass when it starts a random walk; cleared when the move ends.
    /// </summary>
    protected bool isRun;

    /// <summary>
    /// Fired by the subclass when the toy animation state is entered (the toy plays along).
    /// </summary>
    protected Action onToyActionStart;

    /// <summary>
    /// The toy's callback for the running object action; ActionWithObjectDone fires and clears it.
    /// </summary>
    public Action onToyActionDone;

    public ToyController currentToy { get; set; }

    private class AnimationWeight
    {
        public int id;
        public float weight;
        public bool canRepeat;
    }

    private readonly List<AnimationWeight> _animations = new List<AnimationWeight>();
    private readonly List<Transform> _skinParts = new List<Transform>();

    private Action _moveCallback;
    private Action _rotateCallback;
    private Tween _rotateTween;
    private Action _actionCallback;
    private int _moveId;
    private int _rotateId;
    private int _actionToken;
    private int _objectActionToken;
    private bool _isMoving;
    private bool _isActive;
    private bool _ignoreRandom;
    private bool _interactingWithDecor;
    private bool _started;
    private bool _isVisible;
    private int _lastAnimation;
    private float _currentSpeed;
    private float _nextRandomTime;
    private float _nextVisibilityCheck;
    private bool _hasSavedDestination;
    private Vector3 _savedPosition;
    private Quaternion _savedRotation;

    public int PetId
    {
        get
        {
            if (_petId == 0)
            {
                int id;
                string objectName = gameObject.name;
                if (objectName.StartsWith("pet_") && int.TryParse(objectName.Substring(4), out id))
                {
                    _petId = id;
                }
            }
            return _petId;
        }
    }

    /// <summary>
    /// True while the pet runs about on its own (a random walk, no caller waiting for it).
    /// </summary>
    public bool RandomRun
    {
        get { return isRun && _isMoving && _moveCallback == null; }
    }

    public PetWishes Wishes
    {
        get { return _wishes; }
    }

    public Material SkinMaterial { get; private set; }

    public Material defaultMaterial { get; private set; }

    public Transform SkinTransform { get; private set; }

    public Transform Cookie
    {
        get { return _cookie != null ? _cookie : transform; }
    }

    public Transform Cup
    {
        get { return _cup != null ? _cup : transform; }
    }

    public Transform ReminderPoint { get; protected set; }

    #region Unity

    protected virtual void Awake()
    {
        FillReferences();
        animators = new Animators();
        if (animator != null)
        {
            animators.AddAnimator(animator);
        }
        _wishes = new PetWishes(this, animators);

        SkinTransform = DefineSkinTransform();
        if (SkinTransform == null)
        {
            SkinTransform = transform;
        }

        SkinnedMeshRenderer meshRenderer = GetComponentInChildren<SkinnedMeshRenderer>();
        if (meshRenderer != null)
        {
            defaultMaterial = meshRenderer.material;
        }
    }

    protected virtual void Start()
    {
        ToyController.OnAreaEnter += OnToyAreaEnter;
        UpdateWalkPositions();
        CustomStart();
        _started = true;
        _nextRandomTime = Time.time + RANDOM_ACTION_INTERVAL;
    }

    protected virtual void OnDestroy()
    {
        ToyController.OnAreaEnter -= OnToyAreaEnter;
    }

    protected virtual void OnDisable()
    {
        if (_isVisible)
        {
            _isVisible = false;
            if (OnPetBecameInvisible != null)
            {
                OnPetBecameInvisible(this);
            }
        }
        if (OnPetDisable != null)
        {
            OnPetDisable();
        }
    }

    protected virtual void Update()
    {
        if (!_started)
        {
            return;
        }

        UpdateVisibility();

        if (_ignoreRandom || _isMoving || _interactingWithDecor || currentToy != null || onToyActionDone != null || _actionCallback != null)
        {
            return;
        }
        if (Time.time < _nextRandomTime)
        {
            return;
        }

        _nextRandomTime = Time.time + RANDOM_ACTION_INTERVAL;
        DoAction(GetNextAnimation());
    }

    #endregion

    #region Virtuals

    /// <summary>
    /// The pet joins the idle loop again; the subclass adds its free moves after this.
    /// </summary>
    public virtual void Activate()
    {
        _animations.Clear();
        _isActive = true;
        _ignoreRandom = false;
        if (_wishes != null)
        {
            _wishes.IsLocked = false;
        }
        if (animators != null)
        {
            animators.SetBool("ignoreRandom", false);
        }
        _nextRandomTime = Time.time + RANDOM_ACTION_INTERVAL;
    }

    /// <summary>
    /// The pet only stands; a random walk stops, a move somebody waits for goes on.
    /// </summary>
    public virtual void Deactivate()
    {
        _animations.Clear();
        _isActive = false;
        if (_isMoving && _moveCallback == null)
        {
            StopMoving();
        }
    }

    public virtual void PlayIdle()
    {
        if (_isMoving && _moveCallback == null)
        {
            StopMoving();
        }
        _nextRandomTime = Time.time + RANDOM_ACTION_INTERVAL;
    }

    public virtual void CustomStart()
    {
        if (stateEvent == null)
        {
            return;
        }

        stateEvent.statesEnterActions["wishEat"] = _wishes.OnWishEnd;
        stateEvent.statesEnterActions["wishSleep"] = _wishes.OnWishEnd;
        stateEvent.statesEnterActions["wishPlay"] = _wishes.OnWishEnd;
        stateEvent.statesEnterActions["stay"] = OnStayEnter;
        stateEvent.statesEnterActions["eat_end"] = OnEatEnd;
    }

    public virtual void MoveTo(Vector3 position, bool ignoreBlocks = false, Action callback = null)
    {
        StopMoving();
        isRun = false;
        _moveCallback = callback;
        _currentSpeed = _walkSpeed;
    }

    public virtual void DoAction(int id, bool ignoreRandom = false, Action callback = null)
    {
        // A callback still waiting is carried over to this action, so it is never lost.
        if (callback == null)
        {
            callback = _actionCallback;
        }

        _ignoreRandom = ignoreRandom;
        if (animators != null)
        {
            animators.SetBool("ignoreRandom", ignoreRandom);
        }
        _lastAnimation = id;
        _nextRandomTime = Time.time + RANDOM_ACTION_INTERVAL;

        int token = ++_actionToken;
        _actionCallback = callback;
        if (callback != null)
        {
            MainBehavior.Instance.StartCoroutine(ActionTimeout(token, GetActionDuration(id)));
        }
    }

    public virtual void DoActionWithObject(int objectId, Action onDone = null)
    {
        _ignoreRandom = true;
        animators.SetBool("ignoreRandom", true);
        onToyActionDone = onDone;

        if (currentToy is BathController)
        {
            animators.SetTrigger("swims");
        }

        int token = ++_objectActionToken;
        MainBehavior.Instance.StartCoroutine(ObjectActionTimeout(token));
    }

    public virtual void SetSkin(int skinId)
    {
    }

    protected virtual void OnMoveEnd()
    {
        isRun = false;
        _currentSpeed = 0f;
        if (animators != null)
        {
            animators.SetBool("walk", false);
        }

        Action callback = _moveCallback;
        _moveCallback = null;
        if (callback != null)
        {
            callback();
        }
        else
        {
            _ignoreRandom = false;
            _nextRandomTime = Time.time + 1f;
        }
    }

    /// <summary>
    /// Starts the walk to a toy or a point; the subclass starts MoveToPosition.
    /// </summary>
    protected virtual void GoToObject(Vector3 position)
    {
        coroutine = MainBehavior.Instance.StartCoroutine(MoveToPosition(position));
    }

    protected virtual Transform DefineSkinTransform()
    {
        return transform;
    }

    protected virtual void FillReferences()
    {
    }

    #endregion

    #region Moving

    /// <summary>
    /// Walks to target (speed 0 walks, a larger one runs), calls onArrive there. onToyAction is the
    /// toy's own animation, started when the pet's toy animation starts.
    /// </summary>
    public void GoTo(Vector3 target, Action onArrive, Action onToyAction = null, float speed = 0f)
    {
        StopMoving();
        isRun = false;
        onToyActionStart = onToyAction;
        _moveCallback = onArrive;
        _currentSpeed = speed > 0f ? speed : _walkSpeed;
        _ignoreRandom = true;
        if (animators != null)
        {
            animators.SetBool("ignoreRandom", true);
        }

        GoToObject(target);
    }

    protected IEnumerator MoveToPosition(Vector3 position, bool ignoreBlocks = false)
    {
        int moveId = ++_moveId;
        _isMoving = true;

        float speed = _currentSpeed > 0f ? _currentSpeed : _walkSpeed;
        if (isRun && speed < runSpeed && _moveCallback == null)
        {
            speed = runSpeed;
        }

        animators.SetBool("walk", true);
        LookAtPosition(position);

        while ((transform.position - position).sqrMagnitude > 0.0025f)
        {
            if (moveId != _moveId || this == null)
            {
                yield break;
            }
            transform.position = Vector3.MoveTowards(transform.position, position, speed * Time.deltaTime);
            yield return null;
        }

        if (moveId != _moveId || this == null)
        {
            yield break;
        }

        transform.position = position;
        _isMoving = false;
        OnMoveEnd();
    }

    private void StopMoving()
    {
        _moveId++;
        _isMoving = false;
    }

    /// <summary>
    /// Turns the pet to the given euler angles over time seconds, then calls onDone.
    /// </summary>
    public void RotateTo(Vector3 euler, Action onDone = null, float time = 0.3f)
    {
        int rotateId = ++_rotateId;
        Action previous = _rotateCallback;
        _rotateCallback = onDone;
        // A turn cut short by a new one still reports.
        if (previous != null)
        {
            previous();
        }

        // The cut-short turn's tween stops too, or it would turn the pet back to its old target.
        if (_rotateTween != null)
        {
            _rotateTween.Kill();
        }
        _rotateTween = time > 0f ? transform.DORotate(euler, time) : null;
        MainBehavior.Instance.StartCoroutine(RotateEnumerator(rotateId, euler, time));
    }

    private IEnumerator RotateEnumerator(int rotateId, Vector3 euler, float time)
    {
        if (time > 0f)
        {
            yield return new WaitForSeconds(time);
        }
        if (rotateId != _rotateId)
        {
            yield break;
        }
        if (this != null)
        {
            transform.rotation = Quaternion.Euler(euler);
        }

        Action callback = _rotateCallback;
        _rotateCallback = null;
        if (callback != null)
        {
            callback();
        }
    }

    /// <summary>
    /// Turns the pet at once to face the point (on the ground plane).
    /// </summary>
    public void LookAtPosition(Vector3 position)
    {
        Vector3 direction = position - transform.position;
        direction.y = 0f;
        if (direction.sqrMagnitude < 0.0001f)
        {
            return;
        }

        float angle = Mathf.Atan2(direction.x, direction.z) * Mathf.Rad2Deg;
        transform.rotation = Quaternion.Euler(0f, angle, 0f);
    }

    protected bool CheckWalkPosition(Vector3 position)
    {
        if (position.x < _minValueToWalkX || position.x > _maxValueToWalkX)
        {
            return false;
        }

        // A target right under the pet is no walk.
        return (position - transform.position).sqrMagnitude > 1f;
    }

    /// <summary>
    /// The walk area follows the decor placed in the location.
    /// </summary>
    public void UpdateWalkPositions()
    {
        if (LocationScene.Instance == null)
        {
            return;
        }

        float min;
        float max;
        if (LocationScene.Instance.GetWalkBounds(out min, out max))
        {
            _minValueToWalkX = Mathf.Min(_minValueToWalkX, min);
            _maxValueToWalkX = Mathf.Max(_maxValueToWalkX, max);
        }
    }

    public void SaveDestination()
    {
        _hasSavedDestination = true;
        _savedPosition = transform.position;
        _savedRotation = transform.rotation;
    }

    /// <summary>
    /// Puts the pet back where SaveDestination found it.
    /// </summary>
    public void SetDestination()
    {
        if (!_hasSavedDestination)
        {
            return;
        }

        _hasSavedDestination = false;
        StopMoving();
        transform.position = _savedPosition;
        transform.rotation = _savedRotation;
    }

    /// <summary>
    /// The pet leaves the location (it was not there before the pets panel showed it).
    /// </summary>
    public void SimpleLeave()
    {
        StopInteraction();
        SetDestination();
        gameObject.SetActive(false);
    }

    #endregion

    #region Actions

    /// <summary>
    /// Registers a move of the idle loop. weight is its chance against the others; a move that
    /// cannot repeat is not picked twice in a row.
    /// </summary>
    protected void AddAnimation(int id, float weight = 0.2f, bool canRepeat = false)
    {
        AnimationWeight item = _animations.Find(o => o.id == id);
        if (item == null)
        {
            item = new AnimationWeight { id = id };
            _animations.Add(item);
        }
        item.weight = weight;
        item.canRepeat = canRepeat;
    }

    /// <summary>
    /// Weighted pick among the registered moves and, while active, the tricks the player unlocked
    /// for this pet.
    /// </summary>
    protected int GetNextAnimation()
    {
        var candidates = new List<AnimationWeight>();
        foreach (AnimationWeight item in _animations)
        {
            if (item.weight <= 0f)
            {
                continue;
            }
            if (!item.canRepeat && item.id == _lastAnimation)
            {
                continue;
            }
            candidates.Add(item);
        }

        if (_isActive && UserData.Instance != null)
        {
            foreach (int animId in UserData.Instance.GetAnimEnabledForPet(PetId))
            {
                if (animId != _lastAnimation)
                {
                    candidates.Add(new AnimationWeight { id = animId, weight = TRICK_WEIGHT });
                }
            }
        }

        float total = 0f;
        foreach (AnimationWeight item in candidates)
        {
            total += item.weight;
        }
        if (total <= 0f)
        {
            return STAY_ID;
        }

        float value = Random.value * total;
        foreach (AnimationWeight item in candidates)
        {
            value -= item.weight;
            if (value <= 0f)
            {
                return item.id;
            }
        }
        return candidates[candidates.Count - 1].id;
    }

    /// <summary>
    /// A state of a trick was entered.
    /// </summary>
    protected void OnAnimStart()
    {
        _nextRandomTime = Time.time + RANDOM_ACTION_INTERVAL;
    }

    private void OnStayEnter()
    {
        // Back to standing: the action has ended.
        if (_actionCallback != null && _lastAnimation != STAY_ID)
        {
            ActionDone();
        }
    }

    private IEnumerator ActionTimeout(int token, float duration)
    {
        yield return new WaitForSeconds(duration);
        if (token == _actionToken && _actionCallback != null)
        {
            ActionDone();
        }
    }

    private void ActionDone()
    {
        _actionToken++;
        _ignoreRandom = false;
        if (animators != null)
        {
            animators.SetBool("ignoreRandom", false);
        }
        _nextRandomTime = Time.time + RANDOM_ACTION_INTERVAL;

        Action callback = _actionCallback;
        _actionCallback = null;
        if (callback != null)
        {
            callback();
        }
    }

    private float GetActionDuration(int id)
    {
        if (id > 0)
        {
            AnimationLibItem item = AnimationLibrary.Instance.GetItem(id);
            int loops = item != null && item.animationLoops > 0 ? item.animationLoops : 1;
            return loops * ACTION_LOOP_TIME + 1f;
        }
        return 2f;
    }

    private IEnumerator ObjectActionTimeout(int token)
    {
        yield return new WaitForSeconds(OBJECT_ACTION_START_TIME);
        if (token != _objectActionToken)
        {
            yield break;
        }
        // The toy animation goes along once the pet's own has started.
        if (onToyActionStart != null)
        {
            Action start = onToyActionStart;
            onToyActionStart = null;
            start();
        }

        yield return new WaitForSeconds(OBJECT_ACTION_TIME);
        if (token == _objectActionToken)
        {
            ActionWithObjectDone();
        }
    }

    /// <summary>
    /// The object action ended: the toy's callback runs once. playStay sends the animator back to
    /// standing.
    /// </summary>
    protected void ActionWithObjectDone(bool playStay = false)
    {
        _objectActionToken++;
        _ignoreRandom = false;
        animators.SetBool("ignoreRandom", false);
        if (playStay)
        {
            animators.SetTrigger("stay");
        }
        if (_bathBubbles != null && _bathBubbles.gameObject.activeSelf && currentToy is BathController)
        {
            _bathBubbles.WashBubbles();
        }
        _nextRandomTime = Time.time + RANDOM_ACTION_INTERVAL;

        Action callback = onToyActionDone;
        onToyActionDone = null;
        if (callback != null)
        {
            callback();
        }
    }

    protected void Eat()
    {
        animators.SetTrigger("eat");
    }

    private void OnEatEnd()
    {
        ActionWithObjectDone();
    }

    /// <summary>
    /// Drops the walk and the toy action in progress before a new one starts.
    /// </summary>
    public void StopInteraction()
    {
        StopMoving();
        _moveCallback = null;
        onToyActionStart = null;
        _objectActionToken++;
        onToyActionDone = null;
        // The toy's done never comes now, so its interaction ends here (else the idle loop stays off).
        InteractionWithDecorsEnd();
        if (_wishes != null)
        {
            _wishes.EndWish();
        }
    }

    /// <summary>
    /// Stops whatever the pet does and sends it back to standing.
    /// </summary>
    public void DeactivateAction()
    {
        StopInteraction();
        _ignoreRandom = false;
        animators.SetBool("ignoreRandom", false);
        animators.SetTrigger("stay");
    }

    public void InteractionWithDecorsStart()
    {
        _interactingWithDecor = true;
        if (_wishes != null)
        {
            _wishes.EndWish();
            _wishes.WishesInterrupt = true;
        }
    }

    public void InteractionWithDecorsEnd()
    {
        _interactingWithDecor = false;
        if (_wishes != null)
        {
            _wishes.WishesInterrupt = false;
        }
        _nextRandomTime = Time.time + RANDOM_ACTION_INTERVAL;
    }

    /// <summary>
    /// No wish until the pet is activated again.
    /// </summary>
    public void LockWish()
    {
        if (_wishes != null)
        {
            _wishes.EndWish();
            _wishes.IsLocked = true;
        }
    }

    private void OnToyAreaEnter(int decorId, int petId)
    {
        if (petId != PetId || _wishes == null || !gameObject.activeInHierarchy)
        {
            return;
        }
        if (!UserData.Instance.feedTimings.IsDecorReady(decorId))
        {
            return;
        }

        GameObject decorTop = GameObject.Find("Decor");
        if (decorTop == null)
        {
            return;
        }
        Transform decor = decorTop.transform.Find("decor_" + decorId);
        ToyController toy = decor != null ? decor.GetComponent<ToyController>() : null;
        if (toy != null && toy.CanShowPetReminder())
        {
            _wishes.TryUseDecor(toy);
        }
    }

    #endregion

    #region Skins and materials

    public void SetMaterial(Material material)
    {
        if (material == null)
        {
            return;
        }

        SkinnedMeshRenderer[] childRenderers = GetComponentsInChildren<SkinnedMeshRenderer>();
        foreach (SkinnedMeshRenderer item in childRenderers)
        {
            // Renderers tagged "skin" or "skinChild" keep their own materials.
            if (item.tag.Equals(PetSkinData.SKIN_TAG) || item.tag.Equals(PetSkinData.SKIN_CHILD_TAG))
            {
                continue;
            }
            item.material = material;
        }
    }

    /// <summary>
    /// Applies the quest material (soot and the like) again, e.g. over a new skin.
    /// </summary>
    public void RetrieveQuestMaterial()
    {
        if (_questMaterial != null)
        {
            SetMaterial(_questMaterial);
        }
    }

    public void CleanQuestMaterial()
    {
        _questMaterial = null;
    }

    /// <summary>
    /// Replaces the parts of the previous skin, then applies the new material and parts.
    /// </summary>
    public void SetPetSkin(PetSkinData data)
    {
        foreach (Transform part in _skinParts)
        {
            if (part != null)
            {
                Destroy(part.gameObject);
            }
        }
        _skinParts.Clear();

        if (data == null)
        {
            return;
        }

        Material material = data.GetSkinMaterial();
        SkinMaterial = material ? new Material(material) : null;
        SetMaterial(SkinMaterial ? SkinMaterial : defaultMaterial);
        data.ApplyAssetsToPet(this);
    }

    public void AddSkinAssetPart(Transform part)
    {
        _skinParts.Add(part);
    }

    #endregion

    #region Effects

    public void ShowSpray(int id)
    {
        ShowEffect("spray_" + id, "spray");
    }

    public void ShowSmokeSpray()
    {
        ShowEffect("smoke_spray", "smokeSpray");
    }

    public void ShowFen(int id)
    {
        ShowEffect("fen_" + id, "fen");
    }

    public void ShowBathBubbles()
    {
        if (_bathBubbles != null)
        {
            _bathBubbles.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Plays the pet's trigger and shows the effect object of that name under the pet for a while.
    /// </summary>
    private void ShowEffect(string effectName, string trigger)
    {
        animators.SetTrigger(trigger);
        Transform effect = transform.Find(effectName);
        if (effect == null)
        {
            Debug.LogFormat("Pet {0}: no effect {1}", PetId, effectName);
            return;
        }
        effect.gameObject.SetActive(true);
        MainBehavior.Instance.StartCoroutine(HideEffect(effect.gameObject, 3f));
    }

    private IEnumerator HideEffect(GameObject effect, float delay)
    {
        yield return new WaitForSeconds(delay);
        if (effect != null)
        {
            effect.SetActive(false);
        }
    }

    #endregion

    private void UpdateVisibility()
    {
        if (Time.time < _nextVisibilityCheck)
        {
            return;
        }
        _nextVisibilityCheck = Time.time + VISIBILITY_CHECK_TIME;

        Camera cam = Camera.main;
        if (cam == null)
        {
            return;
        }

        Vector3 screenPoint = cam.WorldToScreenPoint(transform.position);
        bool visible = screenPoint.z > 0 && screenPoint.x > 0 && screenPoint.x < cam.pixelWidth && screenPoint.y > 0 && screenPoint.y < cam.pixelHeight;
        if (visible == _isVisible)
        {
            return;
        }

        _isVisible = visible;
        if (visible)
        {
            if (OnPetBecameVisible != null)
            {
                OnPetBecameVisible(this);
            }
        }
        else if (OnPetBecameInvisible != null)
        {
            OnPetBecameInvisible(this);
        }
    }
}
