using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The input locks of windows, cutscenes and tutorials. Every lock is a flag, not a count: locking
/// twice and unlocking once releases it (the level locks input again on every final-effects frame).
/// - UI: LockUi blocks the raycasts of the canvas the windows live on; LockInput does that and also
///   locks the world (the fruit field and the location pan). UnlockUi releases only the UI part,
///   UnlockInput both.
/// - Special: the same pair for tutorials and cutscenes, kept apart from the window locks so the
///   two do not release each other. The UI part applies to the current window canvas.
/// - Fruit field: the tutorial lock of the level's field, and LockFruitFieldRect, which keeps taps
///   to one area of it (field pixels, y pointing down) until UnlockFruitField.
/// The canvas locks are also extension methods (canvas.LockInput()).
/// - Lean touch and swipe: the camera pan of the location (SimplePanClamp on the "LeanTouch"
///   object). WindowsManager turns the pan back on at the next finger down outside the UI unless
///   SwipeLocked is set, so LockLeanTouch holds only until then and LockSwipe holds until
///   UnlockSwipe.
/// </summary>
public static class InputUtility
{
    private static bool _uiLocked;
    private static bool _inputLocked;
    private static bool _specialUiLocked;
    private static bool _specialInputLocked;
    private static bool _fruitFieldLocked;
    private static bool _leanTouchLocked;
    private static bool _swipeLocked;

    /// <summary>
    /// Canvases whose raycasts the locks have touched; destroyed ones are dropped.
    /// </summary>
    private static readonly List<Canvas> _canvases = new List<Canvas>();

    /// <summary>
    /// The hit area that holds this utility's one Lock, so it is unlocked exactly once.
    /// </summary>
    private static FieldViewHitArea _lockedHitArea;

    /// <summary>
    /// True while any UI lock, window or special, is held. The back key is ignored then.
    /// </summary>
    public static bool IsUILocked
    {
        get { return _uiLocked || _specialUiLocked; }
    }

    public static bool SwipeLocked
    {
        get { return _swipeLocked; }
    }

    private static bool IsWorldLocked
    {
        get { return _inputLocked || _specialInputLocked; }
    }

    public static void LockInput(this Canvas canvas)
    {
        _uiLocked = true;
        _inputLocked = true;
        Remember(canvas);
        Apply();
    }

    public static void UnlockInput(this Canvas canvas)
    {
        _uiLocked = false;
        _inputLocked = false;
        Remember(canvas);
        Apply();
    }

    public static void LockUi(this Canvas canvas)
    {
        _uiLocked = true;
        Remember(canvas);
        Apply();
    }

    public static void UnlockUi(this Canvas canvas)
    {
        _uiLocked = false;
        Remember(canvas);
        Apply();
    }

    public static void LockSpecialUi()
    {
        _specialUiLocked = true;
        Remember(GetCurrentCanvas());
        Apply();
    }

    public static void UnlockSpecialUi()
    {
        _specialUiLocked = false;
        Remember(GetCurrentCanvas());
        Apply();
    }

    public static void LockSpecialInput()
    {
        _specialUiLocked = true;
        _specialInputLocked = true;
        Remember(GetCurrentCanvas());
        Apply();
    }

    public static void UnlockSpecialInput()
    {
        _specialUiLocked = false;
        _specialInputLocked = false;
        Remember(GetCurrentCanvas());
        Apply();
    }

    public static void LockFruitField()
    {
        _fruitFieldLocked = true;
        ApplyFieldLock();
    }

    /// <summary>
    /// Also clears the tap area set by LockFruitFieldRect.
    /// </summary>
    public static void UnlockFruitField()
    {
        _fruitFieldLocked = false;
        FieldViewHitArea hitArea = Object.FindObjectOfType<FieldViewHitArea>();
        if (hitArea != null)
        {
            hitArea.inputRect = Rect.zero;
        }
        ApplyFieldLock();
    }

    /// <summary>
    /// Taps outside the rect are ignored; the field itself is not locked by this.
    /// </summary>
    public static void LockFruitFieldRect(Rect rect)
    {
        FieldViewHitArea hitArea = Object.FindObjectOfType<FieldViewHitArea>();
        if (hitArea != null)
        {
            hitArea.inputRect = rect;
        }
    }

    public static void LockLeanTouch()
    {
        _leanTouchLocked = true;
        SetPanEnabled(false);
    }

    public static void UnlockLeanTouch()
    {
        _leanTouchLocked = false;
        ApplyPanLock();
    }

    /// <summary>
    /// Releases the touch lock left by a cutscene or tutorial window when it goes away.
    /// </summary>
    public static void UnlockSpecialLeanTouch()
    {
        _leanTouchLocked = false;
        ApplyPanLock();
    }

    public static void LockSwipe()
    {
        _swipeLocked = true;
        SetPanEnabled(false);
    }

    public static void UnlockSwipe()
    {
        _swipeLocked = false;
        ApplyPanLock();
    }

    private static Canvas GetCurrentCanvas()
    {
        WindowsManager windowsManager = WindowsManager.Instance;
        return windowsManager != null ? windowsManager.GetCurrentCanvas() : null;
    }

    private static void Remember(Canvas canvas)
    {
        if (canvas != null && !_canvases.Contains(canvas))
        {
            _canvases.Add(canvas);
        }
    }

    private static void Apply()
    {
        ApplyCanvasLock();
        ApplyFieldLock();
        ApplyPanLock();
    }

    /// <summary>
    /// A locked canvas gets a CanvasGroup that stops its raycasts, as the tutorials do for single
    /// buttons.
    /// </summary>
    private static void ApplyCanvasLock()
    {
        _canvases.RemoveAll(canvas => canvas == null);

        bool blocked = IsUILocked;
        foreach (Canvas canvas in _canvases)
        {
            CanvasGroup group = canvas.GetComponent<CanvasGroup>();
            if (group == null)
            {
                if (!blocked)
                {
                    continue;
                }
                group = canvas.gameObject.AddComponent<CanvasGroup>();
            }
            group.blocksRaycasts = !blocked;
        }
    }

    private static void ApplyFieldLock()
    {
        bool locked = _fruitFieldLocked || IsWorldLocked;
        FieldViewHitArea hitArea = Object.FindObjectOfType<FieldViewHitArea>();

        // A new level brings a new hit area: the lock moves to it.
        if (_lockedHitArea != null && _lockedHitArea != hitArea)
        {
            _lockedHitArea.Unlock();
            _lockedHitArea = null;
        }

        if (locked && _lockedHitArea == null && hitArea != null)
        {
            hitArea.Lock();
            _lockedHitArea = hitArea;
        }
        else if (!locked && _lockedHitArea != null)
        {
            _lockedHitArea.Unlock();
            _lockedHitArea = null;
        }
    }

    private static void ApplyPanLock()
    {
        SetPanEnabled(!(IsWorldLocked || _leanTouchLocked || _swipeLocked));
    }

    private static void SetPanEnabled(bool enabled)
    {
        GameObject leanTouch = GameObject.Find("LeanTouch");
        if (leanTouch == null)
        {
            return;
        }

        SimplePanClamp pan = leanTouch.GetComponent<SimplePanClamp>();
        if (pan != null)
        {
            pan.enabled = enabled;
        }
    }
}
