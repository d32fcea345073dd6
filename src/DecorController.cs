/*
 * Turns a decor object in a location scene into a tap and long-press target. Awake subscribes each
 * instance to the location tap and finger-held events and to the window finger-up event, and every
 * instance checks whether the touched object belongs to it. A tap raises OnTap in the Normal
 * location state and the long-tap event in any other state. A held finger first records its world
 * position and raises OnFingerUpEvent with true. Moving more than 3 units along x cancels the
 * hold, while holding past 1.2 seconds fires the long tap and stops hold handling until the
 * location state returns to Normal.
 */
using Lean;
using System;
using UnityEngine;

public class DecorController : MonoBehaviour {
    /// <summary>
    /// Receives the DecorId when this decor is tapped in the Normal location state.
    /// </summary>
    public static Action<int> OnTap;
    [SerializeField]
    protected int _decorId;
    /// <summary>
    /// Receives the library item and this decor's transform when a long tap fires.
    /// </summary>
    public static Action<DecorLibItem, Transform> OnLongTapEvent;

    [Header("ForPetPanel")]
    [SerializeField]
    protected bool _notMovable;

    [SerializeField]
    protected bool _useFade;
    [SerializeField]
    protected bool _disableGameObject;
    //fingerUp events
    public static Action<Vector3, bool, bool> OnFingerUpEvent;

    public int DecorId {
        get { return _decorId; }
    }
    public bool NotMovable {
        get { return _notMovable; }
    }
    public bool UseFade {
        get { return _useFade; }
    }
    public bool DisableGameObject {
        get { return _disableGameObject; }
    }
    /// <summary>
    /// Searches the child path on every read and gives null when that child is absent.
    /// </summary>
    public virtual Transform PointForLook {
        get { return transform.Find("decor/PointForLook"); }
    }

    private DecorLibItem _libItem;
    /// <summary>
    /// Fetched from DecorLibrary once, on first read, so a later change to _decorId is not picked
    /// up.
    /// </summary>
    public DecorLibItem LibItem {
        get {
            if (_libItem == null) {
                _libItem = DecorLibrary.Instance.GetItem(DecorId);
            }
            return _libItem;
        }
    }

    private LocationUI _locationUI;
    /// <summary>
    /// Finds and caches the scene's LocationUI on first read; with no LocationUI in the scene,
    /// reading this throws.
    /// </summary>
    protected LocationUI.LocationState State {
        get {
            if (_locationUI == null) {
                _locationUI = FindObjectOfType<LocationUI>();
            }
            return _locationUI.CurrentLocationState;
        }
    }

    /// <summary>
    /// Requires the library flag, at least one child, and an active first child, which holds the
    /// decor's visual.
    /// </summary>
    public bool CanInteract {
        get {
            return LibItem.canInteract && transform.childCount > 0 && transform.GetChild(0).gameObject.activeSelf;
        }
    }

    protected virtual void Awake() {
        LocationInputManager.OnLocationTap += OnTapDone;
        LocationInputManager.OnFingerHeldSet += OnHoldTap;
        // WindowsManager.Instance must already exist here; OnDestroy checks it for null because it
        // may be gone by then.
        WindowsManager.Instance.OnFingerUp += OnFingerUp;
    }

    protected virtual void Start() {
    }

    protected virtual void OnDestroy() {
        LocationInputManager.OnLocationTap -= OnTapDone;
        LocationInputManager.OnFingerHeldSet -= OnHoldTap;
        if (WindowsManager.Instance != null) {
            WindowsManager.Instance.OnFingerUp -= OnFingerUp;
        }
        if (_locationUI != null) {
            // Only set once a long tap has fired, so this removes a subscription still waiting for
            // the Normal state.
            _locationUI.OnLocationStateChanged -= ActivateSign;
        }
    }

    /// <summary>
    /// Undoes the hold pause from TryHideLoaderAndShowChangeDecorWindow once the state is Normal.
    /// It unsubscribes itself so it runs once per long tap, and clears the flag so the next hold
    /// records a fresh position.
    /// </summary>
    private void ActivateSign(LocationUI.LocationState state) {
        if (state == LocationUI.LocationState.Normal) {
            LocationInputManager.OnFingerHeldSet += OnHoldTap;
            _locationUI.OnLocationStateChanged -= ActivateSign;
            ResetWorldPosState();
        }
    }

    public virtual void Activate() {
    }

    public virtual void SetSkin(int skinId) {
    }

    public virtual void RemoveSkin(int skinId) {
    }

    /// <summary>
    /// Every instance receives every tap, so each one filters for its own object or for a child
    /// whose nearest DecorController is this one.
    /// </summary>
    protected void OnTapDone(GameObject tappedObject) {
        if (tappedObject == gameObject) {
            TapHandler();
            return;
        }
        // GetComponentInParent also checks the tapped object itself, so a child of a nested decor
        // resolves to the innermost decor.
        DecorController decorController = tappedObject.transform.GetComponentInParent<DecorController>();
        if (decorController != null && decorController.gameObject == gameObject) {
            TapHandler();
            return;
        }
    }

    /// <summary>
    /// Outside the Normal state, for example while decor is being changed, a plain tap goes
    /// straight to the long-tap event.
    /// </summary>
    public virtual void TapHandler() {
        if (State == LocationUI.LocationState.Normal) {
            Debug.Log("Simple tap " + transform.name);
            TapEventStart();
        } else {
            Debug.Log("Long tap " + transform.name);
            LongTapEventStart();
        }
    }

    protected virtual void TapEventStart() {
        if (OnTap != null) {
            OnTap(DecorId);
        }
    }

    // long tap
    static bool _diff;
    protected virtual void OnHoldTap(LeanFinger finger, GameObject go) {
        // Holds are ignored while a quest-complete notice is pending, when the decor has no visual
        // child, after a move, or while decor is being changed.
        if (UserData.Instance.needShowQuestComplete || transform.childCount == 0 || _diff || State == LocationUI.LocationState.ChangeDecor) {
            return;
        }
        if (go == gameObject) {
            TryShowLoader(finger);
            if (CheckFingerMoved(finger)) {
                return;
            }
            // Age is the number of seconds since the finger went down; for example, a finger held
            // 1.3 s exceeds 1.2 and opens the long tap.
            if (finger.Age > TAP_MAX_LIMIT_SEC) {
                TryHideLoaderAndShowChangeDecorWindow();
                return;
            }
        }
        DecorController decorController = go.transform.GetComponentInParent<DecorController>();
        if (decorController != null && decorController.gameObject == gameObject) {
            TryShowLoader(finger);
            if (CheckFingerMoved(finger)) {
                return;
            }
            if (finger.Age > TAP_MAX_LIMIT_SEC) {
                TryHideLoaderAndShowChangeDecorWindow();
                return;
            }
        }
    }

    bool isNeedFindWorldPos = false;
    Vector3 _worldPos;
    /// <summary>
    /// Acts only on the first held event of a hold. It samples the world point 50 units from the
    /// camera along the finger ray as the reference for the move check.
    /// </summary>
    private void TryShowLoader(LeanFinger finger) {
        if (!isNeedFindWorldPos) {
            _worldPos = finger.GetWorldPosition(50);
            Action callback = null;
            if (!LibItem.decorSelect) {
                callback = () => ResetWorldPosState();
            }
            OnFingerUpHandler(true, callback);
            isNeedFindWorldPos = true;
        }
    }

    /// <summary>
    /// Order matters here: the long tap fires first, then the loader is hidden, then held events
    /// stay off until ActivateSign sees the Normal state. _locationUI is already set because
    /// OnHoldTap read State before reaching this point.
    /// </summary>
    private void TryHideLoaderAndShowChangeDecorWindow() {
        OnLongTap();
        OnFingerUpHandler(false);
        LocationInputManager.OnFingerHeldSet -= OnHoldTap;
        _locationUI.OnLocationStateChanged += ActivateSign;
    }

    protected virtual void OnLongTap() {
        // A long tap only fires in Normal, even though the held handler also runs in other states.
        if (State == LocationUI.LocationState.Normal) {
            Debug.Log("Long tap " + transform.name);
            LongTapEventStart();
        }
    }

    protected virtual void LongTapEventStart() {
        if (OnLongTapEvent != null) {
            OnLongTapEvent(LibItem, gameObject.transform);
        }
    }

    private void ResetWorldPosState() {
        isNeedFindWorldPos = false;
    }

    /// <summary>
    /// Compares only the x coordinate: a hold that started at x = 1.0 and is now at x = 4.5 differs
    /// by 3.5, which is more than 3, so the loader is hidden and the hold is treated as moved.
    /// </summary>
    private bool CheckFingerMoved(LeanFinger finger) {
        _diff = Mathf.Abs(_worldPos.x - finger.GetWorldPosition(50).x) > 3;
        if (_diff) {
            OnFingerUpHandler(false);
            return true;
        }
        return false;
    }

    /// <summary>
    /// Only an instance with a hold in progress responds; it ends the hold, hides the loader and
    /// clears the shared move flag.
    /// </summary>
    protected virtual void OnFingerUp() {
        if (isNeedFindWorldPos) {
            ResetWorldPosState();
            OnFingerUpHandler(false);
            _diff = false;
        }
    }

    /// <summary>
    /// Hold duration, in seconds, after which a press counts as a long tap.
    /// </summary>
    const float TAP_MAX_LIMIT_SEC = 1.2f;

    /// <summary>
    /// The callback runs synchronously, right after listeners have been notified.
    /// </summary>
    protected virtual void OnFingerUpHandler(bool state, Action callback = null) {
        if (OnFingerUpEvent != null) {
            OnFingerUpEvent(_worldPos, state, LibItem.decorSelect);
        }
        if (callback != null) {
            callback();
        }
    }
}
