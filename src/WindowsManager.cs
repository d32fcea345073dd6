/*
 * Opens, stacks and closes the game's UI windows on whichever scene canvas it finds. Show is the
 * shared entry point. It takes a curtain reference for every type except Panel, clones the prefab
 * inactive under the canvas, hides the top of the matching stack, pushes the new window and plays
 * the open sounds. RemoveOpened and ShowLastOpened undo that bookkeeping when a window closes:
 * they pop the window, give back the curtain reference, raise the close events and re-show
 * whatever was hidden beneath it. The many Show* wrappers pair Show with a serialized prefab and
 * call the typed controller's Open. Some wrappers hand off to the platform manager that Instance
 * creates on first access, and others bypass the stacks entirely. Changing the active scene clears
 * the two stacks and the curtain count.
 */
using DG.Tweening;
using Lean;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class WindowsManager : MonoBehaviour
{
    /// <summary>
    /// Popup windows go to _openedPopups and every other type goes to _openedWindows. Panel is the
    /// only type that neither adds nor removes a curtain reference.
    /// </summary>
    public enum WindowType
    {
        FullScreen,
        Window,
        Panel,
        Popup,
    }

    /// <summary>
    /// A single clone of this Image is the shared dim backdrop while _curtainCounter is above zero.
    /// </summary>
    [SerializeField]
    Image _curtainPrefab = null;
    /// <summary>
    /// Each serialized Transform from here down is the prefab for one of the Show* methods. Show
    /// reads WindowController.windowType from the prefab before cloning it, so any prefab passed to
    /// Show needs a WindowController-derived component.
    /// </summary>
    [SerializeField]
    private Transform _alert;
    [SerializeField]
    private Transform _confirm;
    [SerializeField]
    private Transform _bank;
    [SerializeField]
    private Transform _rate;
    [SerializeField]
    private Transform _levelStart;
    [SerializeField]
    private Transform _levelFail;
    [SerializeField]
    private Transform _petPanel;
    [SerializeField]
    private Transform _language;
    [SerializeField]
    private Transform _boostBuy;
    [SerializeField]
    private Transform _petRename;
    [SerializeField]
    private Transform _petTextBubble;
    [SerializeField]
    private Transform _petHearts;
    [SerializeField]
    private Transform _tutorialLetter;
    [SerializeField]
    private Transform _tutorialBubble;
    [SerializeField]
    private Transform _quest;
    [SerializeField]
    private Transform _questConfirm;
    [SerializeField]
    private Transform _letsPlay;
    [SerializeField]
    private Transform _lestPlayPanel;
    [SerializeField]
    private Transform _myPets;
    [SerializeField]
    private Transform _countdownPanel;
    [SerializeField]
    private Transform _feederChargePanel;
    [SerializeField]
    private Transform _toyBubble;
    [SerializeField]
    private Transform _gameUpdate;
    [SerializeField]
    private Transform _updateDrop;
    [SerializeField]
    private Transform _specialOffer;
    [SerializeField]
    private Transform _failSpecialOffer;
    [SerializeField]
    private Transform _firstPaySpecialOffer;
    [SerializeField]
    private Transform _updateQuest;
    [SerializeField]
    private Transform _facebookReward;
    [SerializeField]
    private Transform _achievements;
    [SerializeField]
    private Transform _autoQuestCompensation;
    [SerializeField]
    private Transform _levelCondition;
    [SerializeField]
    private Transform _eventLevelDrop;
    [SerializeField]
    private Transform _assetDownload;
    [SerializeField]
    private Transform _superLevelStart;
    [SerializeField]
    private Transform _exitLevel;
    [SerializeField]
    private Transform _superLevelTurns;
    [SerializeField]
    private Transform _boostDrop;
    [SerializeField]
    private Transform _superLevelComplete;
    [SerializeField]
    private Transform _autoEvent;
    [SerializeField]
    private Transform _bulbulator;
    [SerializeField]
    private Transform _bulbulatorDrop;
    [SerializeField]
    private Transform _checkInternet;
    [SerializeField]
    private Transform _changeDecor;
    [SerializeField]
    private Transform _loaderHider;
    [SerializeField]
    private Transform _hardLevelStart;
    [SerializeField]
    private Transform _moneyBoxTurns;
    [SerializeField]
    private Transform _moneyBox;
    [SerializeField]
    private Transform _newFailSpecialOffer;
    [SerializeField]
    private Transform _skinChests;
    [SerializeField]
    private Transform _skinChestAbout;
    [SerializeField]
    private Transform _adsWindow;
    [SerializeField]
    private Transform _adsDropWindow;
    [SerializeField]
    private Transform _keysWindow;
    [SerializeField]
    private Transform _firstWinWindow;
    [SerializeField]
    private Transform _eventChestDropInfo;
    [SerializeField]
    private Transform _eventSkinWindow;
    [SerializeField]
    private Transform _eventSkinOfferWindow;
    [SerializeField]
    private Transform _eventSkinOfferExtendedWindow;
    [SerializeField]
    private Transform _forceNoInternetWindow;
    [SerializeField]
    private Transform _completeWindow;

    /// <summary>
    /// InitializePlatform clones only _mobilePlatform. The clone receives the calls for settings,
    /// lives, level menu, out-of-turns, bomb, level-win and locust-fail windows.
    /// </summary>
    [Header("Platform implementation"), SerializeField]
    private MobilePlatformWindowsManager _mobilePlatform = null;
    [SerializeField]
    private GameroomPlatformWindowsManager _gameroomPlatform = null;

    /// <summary>
    /// Both fields are static. The platform manager created for the first instance found is shared
    /// by every later caller.
    /// </summary>
    protected static WindowsManager _instance;
    protected static IPlatformWindowsManager _platformInstance;
    /// <summary>
    /// This is a plain public delegate field rather than an event, so any caller can assign it
    /// directly as well as add handlers.
    /// </summary>
    public Action<WindowController> OnWindowBeginShow;
    /// <summary>
    /// Lock serialises the lazy lookup in Instance so that concurrent first accesses don't each run
    /// InitializePlatform.
    /// </summary>
    static readonly object Lock = new object();

    Canvas _canvas;
    Image _curtain;
    /// <summary>
    /// _curtainCounter counts the non-Panel windows and popups currently holding the curtain. The
    /// curtain fades out only when this count returns to zero.
    /// </summary>
    int _curtainCounter = 0;
    /// <summary>
    /// _leanTouch caches the scene object named "LeanTouch" so the finger-down handler doesn't
    /// search for it on every touch.
    /// </summary>
    GameObject _leanTouch = null;
    LoaderHider _loaderHiderGO;
    /// <summary>
    /// _currentForceNoInternetWindow is non-null while a force-no-internet window is open.
    /// ShowForceNoInternetWindow checks it to refuse a second one.
    /// </summary>
    ForceNoInternetWindow _currentForceNoInternetWindow;

    /// <summary>
    /// lastPetTextBubble is the most recent pooled pet bubble, and it is the only one
    /// HidePetTextBubble can reach.
    /// </summary>
    PetTextBubblePanel lastPetTextBubble = null;
    TutorialBubble _lastTutorialBubble;

    /// <summary>
    /// In both lists the last element is the topmost entry. Keeping popups apart lets a popup hide
    /// and restore only other popups, while the windows beneath it stay as they are.
    /// </summary>
    readonly List<WindowController>
        _openedWindows = new List<WindowController>(),
        _openedPopups = new List<WindowController>();
    /// <summary>
    /// _notHidesPrevious records windows shown with hides == false. When one of them closes,
    /// ShowLastOpened has nothing to restore and only drops it from this list.
    /// </summary>
    readonly List<WindowController> _notHidesPrevious = new List<WindowController>();

    /// <summary>
    /// On first use, Instance finds the scene's WindowsManager with FindObjectOfType and creates
    /// the platform manager for it. If none exists it returns null and searches again on the next
    /// access. Unity's overloaded == treats a destroyed manager as null, so access after the old
    /// object is gone repeats the search and creates a new platform instance.
    /// </summary>
    public static WindowsManager Instance
    {
        get
        {
            lock (Lock)
            {
                if (_instance != null)
                    return _instance;

                _instance = FindObjectOfType(typeof(WindowsManager)) as WindowsManager;
                if (_instance == null)
                {
                    return null;
                }

                _instance.InitializePlatform();
                return _instance;
            }
        }
    }

    /// <summary>
    /// The clone is parented to this manager's transform, so its lifetime follows this object.
    /// </summary>
    private void InitializePlatform()
    {
        _platformInstance = Instantiate(_mobilePlatform, this.transform) as MobilePlatformWindowsManager;
    }

    public event Action OnAllWindowsClose;
    public event Action<WindowController> OnWindowClosed;
    public event Action OnFingerUp;

    /// <summary>
    /// IsCurtainExist is true while at least one shown window or popup still holds a curtain
    /// reference.
    /// </summary>
    public bool IsCurtainExist
    {
        get
        {
            return _curtainCounter > 0;
        }
    }

    //---------------------------------------------------
    //Methods
    //---------------------------------------------------

    void Start()
    {
        // When a touch begins while the GUI is in use, SimplePanClamp is switched off and
        // LeanTouch values are reset, so the map pan doesn't move behind an open window. Otherwise
        // panning is switched back on unless InputUtility.SwipeLocked is set. Nothing happens when
        // the LeanTouch object or its SimplePanClamp component is absent.
        LeanTouch.OnFingerDown +=
            (finger) =>
            {
                if (_leanTouch == null)
                {
                    _leanTouch = GameObject.Find("LeanTouch");
                }
                if (_leanTouch != null && _leanTouch.GetComponent<SimplePanClamp>() != null)
                {
                    if (LeanTouch.GuiInUse)
                    {
                        if (_leanTouch != null)
                            _leanTouch.GetComponent<SimplePanClamp>().enabled = false;
                        _leanTouch.GetComponent<LeanTouch>().ResetValues(true);
                    }
                    else
                    {
                        if (_leanTouch != null && !InputUtility.SwipeLocked)
                            _leanTouch.GetComponent<SimplePanClamp>().enabled = true;
                    }
                }
            };

        // This relays every LeanTouch finger-up to the OnFingerUp event, firing only when
        // something is subscribed.
        LeanTouch.OnFingerUp += (finger) =>
        {
            if (OnFingerUp != null)
                OnFingerUp();
        };

        // OnSceneChanged is subscribed here so each newly activated scene starts with empty stacks
        // and a zero curtain count.
        SceneManager.activeSceneChanged += OnSceneChanged;
    }

    /// <summary>
    /// Only the bookkeeping is reset here; no window or curtain object is destroyed. The cached
    /// _canvas from the old scene compares as null once destroyed, so GetCurrentCanvas looks it up
    /// again.
    /// </summary>
    private void OnSceneChanged(Scene scene1, Scene scene2)
    {
        _curtainCounter = 0;
        _openedWindows.Clear();
        _openedPopups.Clear();
    }

    public int GetOpenWindowsCount()
    {
        return _openedWindows.Count;
    }

    public int GetOpenPopupsCount()
    {
        return _openedPopups.Count;
    }

    public bool OpenedWindowsExist
    {
        get
        {
            return GetOpenWindowsCount() > 0;
        }
    }

    public bool OpenedPopupsExist
    {
        get
        {
            return GetOpenPopupsCount() > 0;
        }
    }

    /// <summary>
    /// The helper returns null for a null prefab. Otherwise it clones the prefab, resets its local
    /// position and scale, deactivates it and parents it to the current canvas with
    /// worldPositionStays false, so the prefab's own layout is kept. Callers that need the object
    /// visible must activate it themselves, as ShowLoaderHider does.
    /// </summary>
    private GameObject Instantiate(Transform prefab)
    {
        if (prefab == null)
            return null;

        Transform t = UnityEngine.Object.Instantiate(prefab);
        t.localPosition = Vector3.zero;
        t.localScale = Vector3.one;
        t.gameObject.SetActive(false);
        t.SetParent(GetCurrentCanvas().transform, false);

        return t.gameObject;
    }

    /// <summary>
    /// The curtain is taken before cloning, and the previous top is hidden before AddOpened, so
    /// HideLastOpened sees the older window and not the new one. Example: with window A open,
    /// showing B gives a curtain count of 1→2, hides A and leaves the stack as [A, B]. With hides =
    /// false, A stays visible and B goes into _notHidesPrevious.
    /// </summary>
    public WindowController Show(Transform prefab, bool hides = true)
    {
        if (prefab.GetComponent<WindowController>().windowType != WindowType.Panel)
            AddCurtain();

        GameObject createdWindowGo = Instantiate(prefab);
        if (createdWindowGo == null)
            return null;

        WindowController controller = createdWindowGo.GetComponent<WindowController>();

        if (hides)
            HideLastOpened(controller);
        else
            _notHidesPrevious.Add(controller);

        AddOpened(controller);

        // The generic open sound plays for every window. The cases below add a second sound chosen
        // by the prefab's name.
        AudioManager.Instance.PlaySound("windowOpen", false, 0.05f);
        switch (prefab.name)
        {
            case "LevelFailWindow":
                AudioManager.Instance.PlaySound("level_lose", true, 0.05f);
                break;

            case "LevelWinWindow":
                AudioManager.Instance.PlaySound("level_win", true, 0.05f);
                break;

            case "OutTurnsWindow":
            case "BombExplosionWindow":
                AudioManager.Instance.PlaySound("Windows/cat_lose", true, 0.05f);
                break;
        }

        return controller;
    }

    /// <summary>
    /// HideLastOpened looks only at the stack for the new window's own type. A popup hides the
    /// previous popup, never a window, and a window or panel hides the previous non-popup entry.
    /// Nothing happens when that stack is empty.
    /// </summary>
    private void HideLastOpened(WindowController closedWindow)
    {
        WindowController lastOpened = null;
        if (closedWindow.windowType == WindowType.Popup)
        {
            if (_openedPopups.Count > 0)
                lastOpened = _openedPopups[_openedPopups.Count - 1];
        }
        else
        {
            if (_openedWindows.Count > 0)
                lastOpened = _openedWindows[_openedWindows.Count - 1];
        }
        if (lastOpened != null)
            lastOpened.Hide();
    }

    /// <summary>
    /// RemoveAllOpened clears only the lists. The curtain count, the curtain object and the window
    /// objects are left as they are.
    /// </summary>
    public void RemoveAllOpened()
    {
        _openedWindows.Clear();
        _openedPopups.Clear();
    }

    private void AddOpened(WindowController window)
    {
        if (window.windowType == WindowType.Popup)
        {
            _openedPopups.Add(window);
        }
        else
        {
            _openedWindows.Add(window);
        }
    }

    /// <summary>
    /// List.Remove drops the first matching entry and does nothing if the window isn't listed. The
    /// non-Panel curtain release, OnWindowClosed and the close sound follow either way. Example:
    /// window A and popup P are open with a count of 2. RemoveOpened(P) leaves the count at 1, so
    /// the curtain stays, and OnAllWindowsClose doesn't fire because A remains.
    /// </summary>
    public void RemoveOpened(WindowController window)
    {
        if (window.windowType == WindowType.Popup)
        {
            _openedPopups.Remove(window);
        }
        else
        {
            _openedWindows.Remove(window);
        }

        if (window.windowType != WindowType.Panel)
            RemoveCurtain();

        if (OnWindowClosed != null)
            OnWindowClosed(window);

        AudioManager.Instance.PlaySound("windowClose", false, 0.05f);

        if (_openedWindows.Count == 0
            && _openedPopups.Count == 0)
        {
            if (OnAllWindowsClose != null)
                OnAllWindowsClose();
        }
    }

    /// <summary>
    /// ShowLastOpened reads the current top of the stack. RemoveOpened must therefore run first for
    /// the closing window, or this would re-show the window that is closing. A window shown with
    /// hides = false hid nothing, so it is only removed from _notHidesPrevious and no other window
    /// is shown.
    /// </summary>
    public void ShowLastOpened(WindowController closedWindow)
    {
        int index = _notHidesPrevious.IndexOf(closedWindow);
        if (index >= 0)
        {
            _notHidesPrevious.Remove(closedWindow);
            return;
        }
        WindowController lastOpened = null;
        if (closedWindow.windowType == WindowType.Popup)
        {
            if (_openedPopups.Count > 0)
                lastOpened = _openedPopups[_openedPopups.Count - 1];
        }
        else
        {
            if (_openedWindows.Count > 0)
                lastOpened = _openedWindows[_openedWindows.Count - 1];
        }
        if (lastOpened != null)
            lastOpened.Show();
    }

    /// <summary>
    /// Only the first reference creates the curtain; later calls just raise the count. The new
    /// curtain starts fully transparent, is stretched over the whole canvas by zero offsets, and
    /// DOTween fades it to alpha 0.7 over one second.
    /// </summary>
    void AddCurtain()
    {
        _curtainCounter++;
        if (_curtain != null)
        {
            return;
        }
        _curtain = Instantiate(_curtainPrefab);
        var curtainTransparent = _curtain.color;
        curtainTransparent.a = 0;
        _curtain.color = curtainTransparent;
        _curtain.transform.localPosition = Vector3.zero;
        _curtain.transform.localScale = Vector3.one;
        _curtain.transform.SetParent(GetCurrentCanvas().transform, false);
        var curtainRect = _curtain.GetComponent<RectTransform>();
        curtainRect.offsetMax = Vector2.zero;
        curtainRect.offsetMin = Vector2.zero;
        _curtain.DOFade(0.7f, 1f);
    }

    /// <summary>
    /// The count never goes below zero. When it reaches zero the curtain fades out over 0.5 seconds
    /// and is then destroyed. The object is captured in curtainGo and _curtain is cleared at once,
    /// so an AddCurtain during the fade builds a new curtain instead of reusing the fading one.
    /// </summary>
    void RemoveCurtain()
    {
        if (_curtainCounter > 0)
            _curtainCounter--;
        if (_curtainCounter > 0)
        {
            return;
        }
        if (_curtain != null)
        {
            var curtainGo = _curtain.gameObject;
            _curtain.DOFade(0, 0.5f).OnComplete(delegate
            {
                Destroy(curtainGo);
            });
            _curtain = null;
        }
    }

    /// <summary>
    /// GetCurrentCanvas tries the names in a fixed order and caches the first canvas found until
    /// that object is destroyed. It returns null when none of the four names exists.
    /// </summary>
    public Canvas GetCurrentCanvas()
    {
        if (_canvas == null)
        {
            GameObject canvasGO = GameObject.Find("LocationCanvas");
            if (canvasGO == null)
            {
                canvasGO = GameObject.Find("LevelCanvas");
                if (canvasGO == null)
                {
                    canvasGO = GameObject.Find("Canvas");
                    if (canvasGO == null)
                    {
                        canvasGO = GameObject.Find("EventCanvas");
                        if (canvasGO == null)
                            return null;
                    }
                }
            }
            _canvas = canvasGO.GetComponent<Canvas>();
        }

        return _canvas;
    }

    /// <summary>
    /// Popups take priority over windows. The controller's Close or CloseImmediately does the
    /// closing, and the return value only reports whether a window was found.
    /// </summary>
    public bool CloseLastOpened(bool immediately = false)
    {
        WindowController lastOpened = null;
        if (_openedPopups.Count > 0)
            lastOpened = _openedPopups[_openedPopups.Count - 1];
        else if (_openedWindows.Count > 0)
            lastOpened = _openedWindows[_openedWindows.Count - 1];

        if (lastOpened != null)
        {
            if (immediately)
            {
                lastOpened.CloseImmediately();
            }
            else
            {
                lastOpened.Close();
            }
        }

        return lastOpened != null;
    }

    /// <summary>
    /// The loop stops only when both lists are empty. Each Close or CloseImmediately call must
    /// therefore remove its window from the lists, through RemoveOpened, before returning.
    /// </summary>
    public void CloseAll(bool immediately)
    {
        while (CloseLastOpened(immediately)) { }
    }

    /// <summary>
    /// Destroys the windows directly instead of going through RemoveOpened, so OnWindowClosed,
    /// OnAllWindowsClose and the close sound never fire here. Curtain counts are given back for
    /// every popup and for non-Panel entries of _openedWindows.
    /// </summary>
    public void DestroyAll()
    {
        foreach (var window in _openedPopups)
        {
            RemoveCurtain();
            Destroy(window.gameObject);
        }
        foreach (var window in _openedWindows)
        {
            if (window.windowType != WindowType.Panel)
                RemoveCurtain();
            Destroy(window.gameObject);
        }

        // The lists are cleared after both loops because removing entries inside a foreach over
        // the same List would throw.
        RemoveAllOpened();
    }

    /// <summary>
    /// This uses the same popup-first order as CloseLastOpened but changes nothing, and it returns
    /// null when both stacks are empty.
    /// </summary>
    public WindowController GetLasOpened()
    {
        WindowController lastOpened = null;
        if (_openedPopups.Count > 0)
            lastOpened = _openedPopups[_openedPopups.Count - 1];
        else if (_openedWindows.Count > 0)
            lastOpened = _openedWindows[_openedWindows.Count - 1];

        return lastOpened;
    }

    //---------------------------------------------------
    //Global methods
    //---------------------------------------------------
    public void ShowAlertWindow(string title, string description, Action callback = null)
    {
        // Show returns the base WindowController. The as cast yields null if the prefab's
        // controller isn't an AlertWindow, and Open is skipped in that case, as in the other typed
        // wrappers.
        AlertWindow alert = Show(_alert) as AlertWindow;
        if (alert != null)
        {
            alert.Open(title, description, callback);
        }
    }

    public void ShowAlertNoInternetWindow(Action callback = null)
    {
        // The title and description come from the current locale's noInternet alert entry.
        ShowAlertWindow(Localization.Instance.locale.alerts.noInternet.title, Localization.Instance.locale.alerts.noInternet.description, callback);
    }

    /// <summary>
    /// This window bypasses Show, so it takes no curtain, joins neither stack and plays no sound.
    /// The wrapped action clears the field before running the caller's callback, so the callback
    /// itself can open a new force-no-internet window.
    /// </summary>
    public void ShowForceNoInternetWindow(Action callback = null)
    {
        if (_currentForceNoInternetWindow != null)
            return;

        GameObject createdWindowGo = Instantiate(_forceNoInternetWindow);
        if (createdWindowGo == null)
            return;

        _currentForceNoInternetWindow = createdWindowGo.GetComponent<ForceNoInternetWindow>();
        if (_currentForceNoInternetWindow != null)
        {
            Action action = () => {
                _currentForceNoInternetWindow = null;
                if (callback != null)
                    callback();
            };
            _currentForceNoInternetWindow.Open(action);
        }
    }

    public void ShowConfirmWindow(string title, string description, Action<bool> callback = null)
    {
        ConfirmWindow confirm = Show(_confirm) as ConfirmWindow;
        if (confirm != null)
        {
            confirm.Open(title, description, callback);
        }
    }

    /// <summary>
    /// The settings window, like the other platform calls, relies on _platformInstance, which is
    /// set only after Instance has been read at least once.
    /// </summary>
    public void ShowSettingsWindow(Action onClose = null)
    {
        _platformInstance.ShowSettingsWindow(onClose);
    }

    public void GetLivesWindow(Action onClose = null)
    {
        _platformInstance.GetLivesWindow(onClose);
    }

    /// <summary>
    /// An empty place is filled in from the active scene's name: "Level" gives "level",
    /// "LocationUI" gives "map", and any other scene leaves it empty. Animal animation sounds are
    /// muted before the bank opens, and the wrapped close action amplifies them again before
    /// calling onClose.
    /// </summary>
    public void ShowBankWindow(Action onClose = null, string place = "", bool openByClick = false)
    {
        if(place == string.Empty)
        {
            switch (SceneManager.GetActiveScene().name)
            {
                case "Level":
                    place = "level";
                    break;

                case "LocationUI":
                    place = "map";
                    break;
            }
        }

        NewBankWindow bank = Show(_bank) as NewBankWindow;
        if (bank != null)
        {
            Action action = () =>
            {
                AnimalAnimationEventSoundPlayer.Amplify();
                if (onClose != null)
                    onClose();
            };

            AnimalAnimationEventSoundPlayer.Mute();
            bank.Open(action, place);

            int currentLevel = UserData.Instance.levelProgress.GetCurrentLevel().order;
            int coinsCount = UserData.Instance.money.GetCount(2);
            // Both analytics calls record whether the bank was opened by a click.
            FacebookEventManager.LogBankOpen(openByClick);
            AppsFlyerHelper.LogBankOpen(openByClick);
        }
    }

    public void ShowRateWindow(Action callback = null)
    {
        RateWindow rate = Show(_rate) as RateWindow;
        if (rate != null)
        {
            rate.Open(callback);
        }
    }

    /// <summary>
    /// The controller is returned so callers can keep a handle on it. It may be null when the
    /// prefab's component is not a LevelStartWindow.
    /// </summary>
    public LevelStartWindow ShowLevelStartWindow(int levelId, Action onClose = null, bool isEvent = false)
    {
        LevelStartWindow levelStart = Show(_levelStart) as LevelStartWindow;
        if (levelStart != null)
            levelStart.Open(levelId, onClose, isEvent);

        return levelStart;
    }

    public HardLevelStartWindow ShowHardLevelStartWindow(int levelId, Action onClose = null)
    {
        HardLevelStartWindow levelStart = Show(_hardLevelStart) as HardLevelStartWindow;
        if (levelStart != null)
            levelStart.Open(levelId, onClose);

        return levelStart;
    }

    public SuperLevelStartWindow ShowSuperLevelStartWindow(Action onClose = null)
    {
        SuperLevelStartWindow levelStart = Show(_superLevelStart) as SuperLevelStartWindow;
        if (levelStart != null)
            levelStart.Open(onClose);

        return levelStart;
    }

    /// <summary>
    /// The level menu, out-of-turns, bomb-explosion, level-win and locust-fail windows below are
    /// built by the platform manager, not by Show here.
    /// </summary>
    public void ShowLevelMenu(Action<bool> callback)
    {
        _platformInstance.ShowLevelMenu(callback);
    }

    public void ShowLevelExitWindow(LevelData levelData, Action<bool> callback)
    {
        ExitLevelWindow window = Show(_exitLevel) as ExitLevelWindow;
        if (window != null)
            window.Open(levelData, callback);
    }

    public void ShowOutTurnsWindow(LevelData levelData, Action<bool, int> callback)
    {
        _platformInstance.ShowOutTurnsWindow(levelData, callback);
    }

    public void ShowBombExplosionWindow(LevelData levelData, Action<bool, int> callback)
    {
        _platformInstance.ShowBombExplosionWindow(levelData, callback);
    }

    public void ShowLevelFailWindow(LevelData levelData, Action<bool> callback)
    {
        LevelFailWindow window = Show(_levelFail) as LevelFailWindow;
        if (window != null)
            window.Open(levelData, callback);
    }

    public void ShowLevelWinWindow(LevelResultStruct result, int crystalCount, Action<bool> callback)
    {
        _platformInstance.ShowLevelWinWindow(result, crystalCount, callback);
    }

    public void ShowSuperLevelCompleteWindow(LevelResultStruct result, int crystalCount, Action callback)
    {
        SuperLevelCompleteWindow window = Show(_superLevelComplete) as SuperLevelCompleteWindow;
        if (window != null)
            window.Open(result, callback, crystalCount);
    }

    /// <summary>
    /// Like the other typed Show wrappers, this returns the controller, or null when the cast
    /// fails.
    /// </summary>
    public PetPanel ShowPetPanel(Action onClose = null)
    {
        PetPanel petPanel = Show(_petPanel) as PetPanel;
        if (petPanel != null)
            petPanel.Open(onClose);

        return petPanel;
    }

    public void ShowLanguageWindow()
    {
        LanguageWindow languageWindow = Show(_language) as LanguageWindow;
        if (languageWindow != null)
            languageWindow.Open();
    }

    public void ShowBoostBuyWindow(BoostLibItem boost, Action callback = null)
    {
        BoostBuyWindow window = Show(_boostBuy) as BoostBuyWindow;
        if (window != null)
        {
            window.Open(boost, callback);
        }
    }

    /// <summary>
    /// hidePrevious is passed straight to Show, so false keeps the previous window visible and
    /// records the rename window in _notHidesPrevious.
    /// </summary>
    public void ShowPetRenameWindow(int petId, Action onClose = null, bool hidePrevious = true)
    {
        PetRenameWindow petRename = Show(_petRename, hidePrevious) as PetRenameWindow;
        if (petRename != null)
            petRename.Open(petId, onClose);
    }

    /// <summary>
    /// Pet bubbles come from the pool manager instead of Show, so they take no curtain and join no
    /// stack. The method returns null when the pool returns no object.
    /// </summary>
    public PetTextBubblePanel ShowPetTextBubble(string text, PetController petController, Action onClose)
    {
        GameObject petBubbleObject = PFPoolManager.Instance.Spawn("PetTextBubblePanel", false);
        if (petBubbleObject == null)
            return null;

        lastPetTextBubble = petBubbleObject.GetComponent<PetTextBubblePanel>();
        lastPetTextBubble.Load(text, petController, onClose);
        lastPetTextBubble.Show();

        return lastPetTextBubble;
    }

    /// <summary>
    /// Only the most recently shown bubble can be hidden here.
    /// </summary>
    public void HidePetTextBubble()
    {
        if (lastPetTextBubble != null)
            lastPetTextBubble.Hide();
    }

    /// <summary>
    /// The hearts are cloned with Unity's Instantiate rather than the private helper, so they stay
    /// active and unparented until PetHearts.Load receives the head transform and the canvas
    /// transform.
    /// </summary>
    public void ShowPetHearts(Transform headTransform, Action onClose)
    {
        var t = UnityEngine.Object.Instantiate(_petHearts);
        var heart = t.GetComponent<PetHearts>();
        heart.Load(headTransform, GetCurrentCanvas().transform);
    }

    /// <summary>
    /// Unlike most wrappers, this one returns early on a failed cast instead of returning the null
    /// result.
    /// </summary>
    public TutorialLetterWindow ShowTutorialLetterWindow(string title, string description, Action onClose = null)
    {
        TutorialLetterWindow tutorialLetter = Show(_tutorialLetter) as TutorialLetterWindow;
        if (tutorialLetter == null)
            return null;

        tutorialLetter.Open(title, description, onClose);

        return tutorialLetter;
    }

    /// <summary>
    /// Only one tutorial bubble is kept. A bubble still alive from the previous call is destroyed
    /// first. The new bubble is cloned through the helper, inactive and on the canvas, but Show is
    /// not used, so it takes no curtain and isn't stacked.
    /// </summary>
    public TutorialBubble ShowTutorialBubble(string text)
    {
        GameObject go = _lastTutorialBubble != null ? _lastTutorialBubble.gameObject : null;
        if (go != null)
        {
            Debug.LogWarning("Temporary hack: tutorial bubble ALREADY exist, delete it!");
            Destroy(go);
        }

        GameObject createdWindowGo = Instantiate(_tutorialBubble);
        if (createdWindowGo == null)
            return null;

        TutorialBubble bubble = createdWindowGo.GetComponent<TutorialBubble>();
        if (bubble == null)
            return null;

        _lastTutorialBubble = bubble;
        bubble.Open(text);

        return bubble;
    }

    public QuestWindow ShowQuestsWindow(QuestLibItem quest, bool completing = false, Action onClose = null)
    {
        QuestWindow window = Show(_quest) as QuestWindow;
        if (window != null)
            window.Open(quest, completing, onClose);

        return window;
    }

    public QuestConfirmPanel ShowQuestsConfirmPanel(QuestLibItem lib, Action onClose = null)
    {
        QuestConfirmPanel window = Show(_questConfirm) as QuestConfirmPanel;
        if (window != null)
            window.Open(lib, onClose);

        return window;
    }

    public void ShowLetsPlayWindow(Action onClose = null)
    {
        LetsPlayWindow window = Show(_letsPlay) as LetsPlayWindow;
        if (window != null)
            window.Open(onClose);
    }

    public void ShowLetsPlayPanel(string text, Action onClose = null)
    {
        LetsPlayPanel window = Show(_lestPlayPanel) as LetsPlayPanel;
        if (window != null)
            window.Open(text, onClose);
    }

    public MyPetsWindow ShowMyPetsWindow(Action onAccept = null, Action onClose = null)
    {
        MyPetsWindow window = Show(_myPets) as MyPetsWindow;
        if (window != null)
            window.Open(onAccept, onClose);

        return window;
    }

    public CountdownPanelController ShowCountdownPanel(CountdownPanelData data)
    {
        // Countdown panels skip Show and the stacks. After cloning, each panel is moved under the
        // canvas child "FeederPanels", keeping local layout.
        GameObject panel = Instantiate(_countdownPanel);

        CountdownPanelController controller = panel.GetComponent<CountdownPanelController>();
        controller.transform.SetParent(GetCurrentCanvas().transform.Find("FeederPanels"), false);
        controller.Load(data);

        return controller;
    }

    public FeederChargePanelController ShowFeederChargePanel(FeederChargePanelData data)
    {
        // This follows the same path as ShowCountdownPanel: it is cloned inactive, reparented
        // under "FeederPanels" and loaded, without any curtain or stack entry.
        GameObject panel = Instantiate(_feederChargePanel);

        FeederChargePanelController controller = panel.GetComponent<FeederChargePanelController>();
        controller.transform.SetParent(GetCurrentCanvas().transform.Find("FeederPanels"), false);
        controller.Load(data);

        return controller;
    }

    /// <summary>
    /// CurrentToyBubble holds the most recent toy bubble and is overwritten by every ShowToyBubble
    /// call.
    /// </summary>
    public FeedBubbleController CurrentToyBubble { get; private set; }

    public FeedBubbleController ShowToyBubble(string spritePath, ToyController toy, Action onClick = null)
    {
        var toysBubbles = GetCurrentCanvas().transform.Find("FeedReminders");
        // Unity's Instantiate with a parent and worldPositionStays false places the clone directly
        // under "FeedReminders" with its prefab's own active state.
        var t = Instantiate(_toyBubble, toysBubbles, false);
        CurrentToyBubble = t.GetComponent<FeedBubbleController>();

        CurrentToyBubble.Setup(0, spritePath, toy, onClick);

        return CurrentToyBubble;
    }

    public void ShowGameUpdateWindow(LocaleLibrary locale, Action callback)
    {
        Config.GameUpdateWindow window = Show(_gameUpdate) as Config.GameUpdateWindow;
        if (window != null)
        {
            window.Open(locale, callback);
        }
    }

    public void ShowUpdateDrop(Action callback)
    {
        UpdateDropWindow window = Show(_updateDrop) as UpdateDropWindow;
        if (window != null)
        {
            window.Open(callback);
        }
    }

    /// <summary>
    /// A single settings flag picks both the prefab and the bank type. When it is true the method
    /// uses _newFailSpecialOffer with NewSpecialOffer; otherwise it uses _failSpecialOffer with
    /// FailSpecialOffer. The three texts are built in title, description, completion order in both
    /// cases.
    /// </summary>
    public FailSpecialOfferWindow ShowSpecialOfferWindow(Action onClose = null, bool openByClick = false, string offerType = "simple")
    {
        Transform window = SettingsLibrary.Instance.client.newSpecialOffers.showNewWindow ? _newFailSpecialOffer : _failSpecialOffer;
        BankLibrary.Type bankType = SettingsLibrary.Instance.client.newSpecialOffers.showNewWindow ? BankLibrary.Type.NewSpecialOffer : BankLibrary.Type.FailSpecialOffer;
        FailSpecialOfferWindow specialOfferWindow = Show(window) as FailSpecialOfferWindow;
        var texts = new string[]
        {
            Localization.Instance.locale.windows.newSpecialOffer.title,
            Localization.Instance.locale.windows.newSpecialOffer.description,
            Localization.Instance.locale.windows.newSpecialOffer.complete,
        };
        if (specialOfferWindow != null)
        {
            specialOfferWindow.Open(UserData.Instance.specialOffer.OfferItem, onClose, texts, false, bankType);
            FacebookEventManager.LogSpecialOfferOpen(offerType, openByClick);
            AppsFlyerHelper.LogSpecialOfferOpen(offerType, openByClick);
        }

        return specialOfferWindow;
    }

    /// <summary>
    /// The eventSkinOffer.isExtended setting decides which of the two offer windows below opens.
    /// Every argument is forwarded unchanged.
    /// </summary>
    public void ShowEventSkinOfferWindowByExtended(Action onClose = null, bool openByClick = false, string offerType = "eventSkin", bool hidesPrev = true)
    {
        if (SettingsLibrary.Instance.client.eventSkinOffer.isExtended)
            ShowEventSkinsOfferExtendedWindow(onClose, openByClick, offerType, hidesPrev);
        else
            ShowEventSkinsOfferWindow(onClose, openByClick, offerType, hidesPrev);
    }

    /// <summary>
    /// The extended variant opens the item named by extendedBankItem and passes a text array
    /// together with true. The plain variant below passes bankItem, null texts and false.
    /// </summary>
    public FailSpecialOfferWindow ShowEventSkinsOfferExtendedWindow(Action onClose = null, bool openByClick = false, string offerType = "eventSkin", bool hidesPrev = true)
    {
        FailSpecialOfferWindow eventSkinWindow = Show(_eventSkinOfferExtendedWindow, hidesPrev) as FailSpecialOfferWindow;
        var texts = new string[]
        {
            Localization.Instance.locale.windows.eventSkinOffer.title,
            Localization.Instance.locale.windows.newSpecialOffer.description,
            Localization.Instance.locale.windows.failSpecialOffer.completeTitle,
        };
        if (eventSkinWindow != null)
        {
            eventSkinWindow.Open(BankLibrary.Instance.GetItem(SettingsLibrary.Instance.client.eventSkinOffer.extendedBankItem), onClose, texts, true, BankLibrary.Type.Skin);
            FacebookEventManager.LogSpecialOfferOpen(offerType, openByClick);
            AppsFlyerHelper.LogSpecialOfferOpen(offerType, openByClick);
        }

        return eventSkinWindow;
    }

    public EventSkinOfferWindow ShowEventSkinsOfferWindow(Action onClose = null, bool openByClick = false, string offerType = "eventSkin", bool hidesPrev = true)
    {
        EventSkinOfferWindow eventSkinWindow = Show(_eventSkinOfferWindow, hidesPrev) as EventSkinOfferWindow;
        if (eventSkinWindow != null)
        {
            eventSkinWindow.Open(BankLibrary.Instance.GetItem(SettingsLibrary.Instance.client.eventSkinOffer.bankItem), onClose, null, false, BankLibrary.Type.Skin);
            FacebookEventManager.LogSpecialOfferOpen(offerType, openByClick);
            AppsFlyerHelper.LogSpecialOfferOpen(offerType, openByClick);
        }

        return eventSkinWindow;
    }

    /// <summary>
    /// This method always uses _failSpecialOffer and the user's failSpecialOffer item, regardless
    /// of the newSpecialOffers setting.
    /// </summary>
    public FailSpecialOfferWindow ShowFailSpecialOfferWindow(Action onClose = null, bool openByClick = false, string offerType = "")
    {
        FailSpecialOfferWindow window = Show(_failSpecialOffer, true) as FailSpecialOfferWindow;
        if (window != null)
        {
            window.Open(UserData.Instance.failSpecialOffer.OfferItem, onClose, null, false, BankLibrary.Type.FailSpecialOffer);
            FacebookEventManager.LogSpecialOfferOpen(offerType, openByClick);
            AppsFlyerHelper.LogSpecialOfferOpen(offerType, openByClick);
        }
        return window;
    }

    /// <summary>
    /// The current offer item is preferred, and LastOfferItem is the fallback. If both are null the
    /// method returns before Show, so no curtain is taken and no window is created.
    /// </summary>
    public FirstPaySpecialOfferWindow ShowFirstPaySpecialOfferWindow(Action onClose = null, bool openByClick = false, string offerType = "firstpay")
    {
        BankLibItem item = UserData.Instance.firstPaySpecialOffer.OfferItem;
        if (item == null)
            item = UserData.Instance.firstPaySpecialOffer.LastOfferItem;
        if (item == null)
            return null;
        FirstPaySpecialOfferWindow window = Show(_firstPaySpecialOffer, true) as FirstPaySpecialOfferWindow;
        if (window != null)
        {
            window.Open(item, onClose);
            FacebookEventManager.LogSpecialOfferOpen(offerType, openByClick);
            AppsFlyerHelper.LogSpecialOfferOpen(offerType, openByClick);
        }
        return window;
    }

    /// <summary>
    /// Unlike the other offer wrappers, this one reads the money-box offer item only after the
    /// window exists.
    /// </summary>
    public void ShowMoneyBoxOfferWindow(Action callback = null, bool openByClick = false, string offerType = "moneybox")
    {
        MoneyBoxOfferWindow window = Show(_moneyBox, true) as MoneyBoxOfferWindow;
        if (window != null)
        {
            BankLibItem item = UserData.Instance.moneyBoxOffer.OfferItem;
            window.Open(item, callback);
            FacebookEventManager.LogSpecialOfferOpen(offerType, openByClick);
            AppsFlyerHelper.LogSpecialOfferOpen(offerType, openByClick);
        }
    }

    public void ShowUpdateQuestsCompatibility(Action callback = null)
    {
        UpdateQuestsCompatibilityWindow window = Show(_updateQuest) as UpdateQuestsCompatibilityWindow;
        if (window != null)
        {
            window.Open(callback);
        }
    }

    /// <summary>
    /// showRewardWindow is forwarded to the controller's Open along with the close callback.
    /// </summary>
    public void ShowFacebookRewardWindow(Action onClosedCallback = null, bool showRewardWindow = true)
    {
        FacebookRewardWindow window = Show(_facebookReward) as FacebookRewardWindow;
        if (window != null)
        {
            window.Open(onClosedCallback, showRewardWindow);
        }
    }

    public void ShowAchievementsWindow(Action callback = null)
    {
        PFAchievementsWindowController window = Show(_achievements) as PFAchievementsWindowController;
        if (window != null)
            window.Open(callback);
    }

    public void ShowAutoQuestsCompensation(Action callback = null)
    {
        AutoQuestsCompensationWindow window = Show(_autoQuestCompensation) as AutoQuestsCompensationWindow;
        if (window != null)
            window.Open(callback);
    }

    public void ShowLevelConditionWindow(LevelData data, Action callback)
    {
        LevelConditionWindow window = Show(_levelCondition) as LevelConditionWindow;
        if (window != null)
            window.Open(data, callback);
    }

    public void ShowSuperLevelTurnsWindow(Action callback = null)
    {
        SuperLevelTurnsWindow window = Show(_superLevelTurns) as SuperLevelTurnsWindow;
        if (window != null)
            window.Open(callback);
    }

    public void ShowMoneyBoxTurnsWindow(Action callback = null)
    {
        MoneyBoxTurnsWindow window = Show(_moneyBoxTurns) as MoneyBoxTurnsWindow;
        if (window != null)
            window.Open(callback);
    }

    public void ShowLocustFailWindow(LevelData levelData, Action<bool, int> callback)
    {
        _platformInstance.ShowLocustFailWindow(levelData, callback);
    }

    public void ShowEventLevelDropWindow(DropData[] drop, Action callback = null)
    {
        EventLevelDropWindow window = Show(_eventLevelDrop) as EventLevelDropWindow;
        if (window != null)
            window.Open(drop, callback);
    }

    /// <summary>
    /// The assets argument is passed through untyped. How it and the two flags are read depends on
    /// AssetDownloadWindow.Open.
    /// </summary>
    public AssetDownloadWindow ShowAssetDownloadWindow(object assets, Action callback = null, bool ignoreEmptyAsset = false, bool needWaitDLCManagerEndStep = false)
    {
        AssetDownloadWindow window = Show(_assetDownload) as AssetDownloadWindow;
        if (window != null)
            window.Open(assets, callback, ignoreEmptyAsset, needWaitDLCManagerEndStep);

        return window;
    }

    public BoostDropWindow ShowBoostDropWindow(LevelLibItem levelLib, Action callback = null)
    {
        BoostDropWindow window = Show(_boostDrop) as BoostDropWindow;
        if (window != null)
            window.Open(levelLib, callback);

        return window;
    }

    public void ShowAutoEventWindow()
    {
        AutoEventWindow window = Show(_autoEvent) as AutoEventWindow;
        if (window != null)
            window.Open();
    }

    public CheckInternetWindow ShowCheckInternet(Action callback = null)
    {
        CheckInternetWindow window = Show(_checkInternet) as CheckInternetWindow;
        if (window != null)
            window.Open(callback);

        return window;
    }

    /// <summary>
    /// LocationUI is looked up before the window opens. The wrapped close callback calls its ShowUI
    /// first and then the caller's onWindowClosed.
    /// </summary>
    public ChangeDecorWindow ShowChangeDecorWindow(int decorID, bool isFirstTime, Action onWindowClosed = null)
    {
        LocationUI ui = FindObjectOfType<LocationUI>();
        var callback = new Action(() => {
            ui.ShowUI();
            if (onWindowClosed != null)
                onWindowClosed();
        });
        ChangeDecorWindow window = Show(_changeDecor) as ChangeDecorWindow;
        if (window != null)
            window.Open(decorID, isFirstTime, callback);

        return window;
    }

    public SkinChestsWindow ShowSkinChestsPanel(Action onClose = null, bool hidesPrevious = true)
    {
        SkinChestsWindow skinChest = Show(_skinChests, hidesPrevious) as SkinChestsWindow;
        if (skinChest != null)
            skinChest.Open(onClose);

        return skinChest;
    }

    /// <summary>
    /// The two overloads share one prefab. This one passes a null chest with the purchasable item,
    /// and the next passes the chest with a null item.
    /// </summary>
    public SkinChestsAboutWindow ShowSkinChestAboutWindow(IPurchasable purchasableItem, bool hidesPrevious = true, System.Action onClose = null)
    {
        SkinChestsAboutWindow skinChest = Show(_skinChestAbout, hidesPrevious) as SkinChestsAboutWindow;
        if (skinChest != null)
            skinChest.Open(null, purchasableItem, onClose);

        return skinChest;
    }

    public SkinChestsAboutWindow ShowSkinChestAboutWindow(SkinChestController chest, bool hidesPrevious = true, System.Action onClose = null)
    {
        SkinChestsAboutWindow skinChest = Show(_skinChestAbout, hidesPrevious) as SkinChestsAboutWindow;
        if (skinChest != null)
            skinChest.Open(chest, null, onClose);

        return skinChest;
    }

    public EventChestDropInfo ShowEventChestDropInfoWindow(List<DropData> drop, string eventType, Action onClose = null)
    {
        EventChestDropInfo eventWindow = Show(_eventChestDropInfo) as EventChestDropInfo;
        if (eventWindow != null)
            eventWindow.Open(drop, eventType, onClose);

        return eventWindow;
    }

    public AdsWindow ShowAdsWindow()
    {
        AdsWindow eventWindow = Show(_adsWindow) as AdsWindow;
        if (eventWindow != null)
            eventWindow.Open();

        return eventWindow;
    }


    public AdsDropWindow ShowAdsDropWindow(Action onClose = null)
    {
        AdsDropWindow eventWindow = Show(_adsDropWindow) as AdsDropWindow;
        if (eventWindow != null)
            eventWindow.Open(onClose);

        return eventWindow;
    }

    public KeysWindow ShowKeysWindow(Action closeCallback = null)
    {
        KeysWindow keysWindow = Show(_keysWindow) as KeysWindow;
        if (keysWindow != null)
            keysWindow.Open(closeCallback);

        return keysWindow;
    }


    public FirstWinWindow ShowFirstWinWindow(Action closeCallback)
    {
        FirstWinWindow firstWinWindow = Show(_firstWinWindow) as FirstWinWindow;
        if (firstWinWindow != null)
            firstWinWindow.Open(closeCallback);

        return firstWinWindow;
    }


    public CompleteWindow ShowCompleteWindow(int bankId, Action closeCallback = null, bool forgottenPurchase = false)
    {
        CompleteWindow completeWindow = Show(_completeWindow) as CompleteWindow;
        if (completeWindow != null)
            completeWindow.Open(bankId, closeCallback, forgottenPurchase);

        return completeWindow;
    }

    /// <summary>
    /// A second call is ignored while the LoaderHider still exists. The helper leaves clones
    /// inactive, so this window is activated explicitly before its own Show. It takes no curtain
    /// and isn't stacked.
    /// </summary>
    public void ShowLoaderHider()
    {
        if (_loaderHiderGO != null)
            return;

        GameObject createdWindowGo = Instantiate(_loaderHider);
        createdWindowGo.SetActive(true);
        _loaderHiderGO = createdWindowGo.GetComponent<LoaderHider>();
        _loaderHiderGO.Show();
    }

    /// <summary>
    /// The reference is kept after hiding, so ShowLoaderHider stays a no-op until the LoaderHider
    /// object is destroyed.
    /// </summary>
    public void HideLoaderHider()
    {
        if (_loaderHiderGO != null)
            _loaderHiderGO.Hide();
    }


    /// <summary>
    /// This window is always shown with hides = false. It opens over the current window without
    /// hiding it, and closing it restores nothing.
    /// </summary>
    public EventSkinWindow ShowEventSkinWindow(PetSkinLibrary.Rarity skinRarity, bool needShowSkinPreview = false, Action callback = null)
    {
        EventSkinWindow window = Show(_eventSkinWindow, false) as EventSkinWindow;
        if (window != null)
        {
            window.Open(skinRarity, needShowSkinPreview, callback);
        }
        return window;
    }
}
