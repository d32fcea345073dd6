/*
 * Runs the location's change-decor mode through a lazily created singleton that opens a
 * ChangeDecorWindow, highlights the decor being changed and saves each confirmed choice to
 * UserData. There are two ways in. Start handles a tap on decor in the Normal state.
 * StartAfterQuest steps through a given array of decor IDs in order after a short delay. Both go
 * through BasicInit, which hides the UI and the reminder bubble, pauses
 * AfterQuestChangeDecorCollection tracking, opens the window and subscribes to the window's static
 * events. When the window finishes closing, the state returns to Normal and Clear unsubscribes
 * every handler and resets the fields.
 */
using System;
using UnityEngine;

public class ChangeDecorModeController {
    private static ChangeDecorModeController _instance;

    private LocationUI _ui;
    private ChangeDecorWindow _window;

    /// <summary>
    /// Non-null only in the after-quest flow; OnInteract uses this to ignore taps on other decor
    /// while a quest sequence is running.
    /// </summary>
    private int[] _questDecorIDs;
    private int _currentDecorIndex;

    private Transform _currentTransform;

    /// <summary>
    /// Records that tracking was paused here, so the window's callback restarts it only in that
    /// case.
    /// </summary>
    private bool _collectionWasTracking;

    /// <summary>
    /// Captured when the bubble is hidden so the same toy can be shown again after Clear.
    /// </summary>
    private ToyController _bubbleToy;

    public static ChangeDecorModeController Instance {
        get {
            if (_instance == null) {
                ChangeDecorModeController._instance = new ChangeDecorModeController();
            }

            return ChangeDecorModeController._instance;
        }
    }

    public void OnInteract(LocationUI ui, int decorID, Transform decorTransform) {
        // Stored before the switch so that BasicInit, reached through Start, can highlight this
        // transform.
        _currentTransform = decorTransform;
        switch (ui.CurrentLocationState) {
            case LocationUI.LocationState.Normal:
                Start(ui, decorID);
                break;
            case LocationUI.LocationState.ChangeDecor:
                // In free change mode, tapping another decor moves the window and the highlight to
                // it without reopening the window.
                if (_questDecorIDs == null) {
                    ChangeDecorModeController.Instance._window.OnDecorToChangeSwitched(decorID);

                    ChangeDecorAnimationController.Stop();
                    ChangeDecorAnimationController.Animate(_currentTransform);
                }
                break;
        }
    }

    public LocationUI UI {
        get { return _ui; }
    }

    #region Dft
    private void OnChangeDecorWindowClosed(WindowController window) {
        ChangeDecorModeController.Instance._ui.CurrentLocationState = LocationUI.LocationState.Normal;
        ChangeDecorAnimationController.Stop();

        Clear();
    }

    public void Start(LocationUI ui, int decorID, Action callback = null) {
        ChangeDecorModeController.Instance.BasicInit(ui, decorID, false, callback);

        // The free flow confirms through HandleConfirmDecor, and the quest flow through
        // HandleConfirmDecorWithQuest; Clear removes both.
        ChangeDecorWindow.OnItemConfirmed += HandleConfirmDecor;
    }

    private void BasicInit(LocationUI ui, int decorID, bool isFirstTimeShow, Action callback = null) {
        ChangeDecorModeController.Instance._ui = ui;

        // Only one change-decor window may exist; a second start before Clear has reset _window
        // throws here.
        if (_window != null) {
            throw new System.MemberAccessException("_window is not null, there can be only one change decor window opened");
        }

        ChangeDecorModeController.Instance._ui.HideChangeLocation();
        // Collection tracking is paused while choosing, and the flag lets the window callback
        // resume it.
        if (AfterQuestChangeDecorCollection.IsTracking()) {
            AfterQuestChangeDecorCollection.StopDecorAddTracking();
            ChangeDecorModeController.Instance._collectionWasTracking = true;
        }
        if (ChangeDecorModeController.Instance._currentTransform != null) {
            ChangeDecorAnimationController.Animate(_currentTransform);
        }

        TryHideBubble();
        ChangeDecorModeController.Instance._ui.HideUI();

        // StartAfterQuest locks input before its delay, and this is where input is unlocked again
        // for the window.
        InputUtility.UnlockInput(WindowsManager.Instance.GetCurrentCanvas());
        // The callback passed to the window shows the UI again, resumes paused tracking and then
        // calls the caller's callback.
        _window = WindowsManager.Instance.ShowChangeDecorWindow(decorID, isFirstTimeShow, delegate {
            ui.ShowUI();
            if (ChangeDecorModeController.Instance._collectionWasTracking) {
                ChangeDecorModeController.Instance._collectionWasTracking = false;
                AfterQuestChangeDecorCollection.StartDecorAddTracking();
            }
            if (callback != null) {
                callback();
            }
        });
        _window.OnCloseDone += OnChangeDecorWindowClosed;

        ChangeDecorWindow.OnItemSelected += HandleChangeDecor;

        // Set last, so taps go through OnInteract's ChangeDecor branch only once the window and
        // handlers are in place.
        ChangeDecorModeController.Instance._ui.CurrentLocationState = LocationUI.LocationState.ChangeDecor;
    }

    private void TryHideBubble() {
        _bubbleToy = FeedBubbleController.ReminderToy;
        if (_bubbleToy) {
            _bubbleToy.HideBubble();
        }
    }

    private void TryShowBubble() {
        if (_bubbleToy) {
            _bubbleToy.ShowBubble();
        }
    }

    /// <summary>
    /// decorIDs must contain at least one ID, because element 0 is read right away.
    /// </summary>
    public void StartAfterQuest(LocationUI ui, int[] decorIDs, Action callback = null) {
        Main.SetCloseOnBackKeyState(true);
        InputUtility.LockInput(WindowsManager.Instance.GetCurrentCanvas());
        InputUtility.LockSwipe();

        // The transform is found before the delay so that BasicInit can highlight the first quest
        // decor.
        DefineDecorTransform(decorIDs[0]);
        TryHideBubble();
        SingletonBehavior<MainBehavior>.Instance.Invoke(0.3f, delegate {
            ChangeDecorModeController.Instance.BasicInit(ui, decorIDs[0], true, callback);
            // The quest fields are set after BasicInit; BasicInit itself does not read them.
            ChangeDecorModeController.Instance._questDecorIDs = decorIDs;
            ChangeDecorModeController.Instance._currentDecorIndex = 0;
            UserData.Instance.decor.UpdateDecorChangeStatus(true, decorIDs[0]);
            ChangeDecorWindow.OnItemConfirmed += HandleConfirmDecorWithQuest;
        });
    }

    private void DefineDecorTransform(int id) {
        GameObject locationDecor = GameObject.Find("Decor");
        // Looks for the child path "decor_<id>/decor" under the object named "Decor". If that
        // child is missing, Find returns null and BasicInit skips the highlight.
        ChangeDecorModeController.Instance._currentTransform = locationDecor.transform.Find("decor_" + id + "/decor");
    }

    private void HandleConfirmDecorWithQuest(int decorID, int subID) {
        ChangeDecorAnimationController.Stop();

        // Logged with style and amount 0, unlike HandleConfirmDecor, which looks both up.
        LogManager.Instance.Table.AddDecor(decorID, 0, 0);
        ChangeDecorModeController.Instance.Save(decorID, subID);

        // With three IDs, the first two confirms move the highlight and the window to the next ID,
        // and the third makes the index 3, equal to Length, so the window is told the quest choice
        // is complete.
        ChangeDecorModeController.Instance._currentDecorIndex++;
        if (ChangeDecorModeController.Instance._questDecorIDs.Length == ChangeDecorModeController.Instance._currentDecorIndex) {
            ChangeDecorModeController.Instance._window.QuestDecorChoiceComplete();
        } else {
            ChangeDecorModeController.Instance.DefineDecorTransform(ChangeDecorModeController.Instance._questDecorIDs[_currentDecorIndex]);
            ChangeDecorAnimationController.Animate(ChangeDecorModeController.Instance._currentTransform);
            ChangeDecorModeController.Instance._window.OnDecorToChangeSwitched(ChangeDecorModeController.Instance._questDecorIDs[ChangeDecorModeController.Instance._currentDecorIndex]);
        }

        // Back-key closing and swiping, restricted in StartAfterQuest, are released after each
        // confirm.
        Main.SetCloseOnBackKeyState(false);
        InputUtility.UnlockSwipe();
    }

    private void Clear() {
        // Reads _window, so this must run before the field is nulled below.
        ChangeDecorModeController.Instance._window.OnCloseDone -= OnChangeDecorWindowClosed;
        ChangeDecorWindow.OnItemSelected -= HandleChangeDecor;
        ChangeDecorWindow.OnItemConfirmed -= HandleConfirmDecor;
        // Both confirm handlers are removed because which one was added depends on the entry
        // point; removing a handler that was never added does nothing.
        ChangeDecorWindow.OnItemConfirmed -= HandleConfirmDecorWithQuest;

        ChangeDecorAnimationController.Stop();

        ChangeDecorModeController.Instance._window = null;
        ChangeDecorModeController.Instance._ui = null;
        ChangeDecorModeController.Instance._currentDecorIndex = 0;
        ChangeDecorModeController.Instance._questDecorIDs = null;
        ChangeDecorModeController.Instance._currentTransform = null;

        // The bubble comes back after a 0.1 second delay rather than at once.
        SingletonBehavior<MainBehavior>.Instance.Invoke(0.1f, TryShowBubble);
    }

    private void HandleConfirmDecor(int decorID, int subID) {
        // The current style and the crystal price are logged with the confirmed decor.
        int changeType = UserData.Instance.decor.GetStyle(decorID);
        int amount = DecorLibrary.Instance.GetItem(decorID).Price.GetCrystals();
        LogManager.Instance.Table.AddDecor(decorID, changeType, amount);
        ChangeDecorModeController.Instance.Save(decorID, subID);
    }

    private void HandleChangeDecor(int id, int subId) {
        ChangeDecorAnimationController.Stop();
        // When ShowDecor hands back the new object, the highlight moves to it only if the mode is
        // still open (Clear nulls _ui) and a decor was being highlighted.
        LocationScene.Instance.ShowDecor(id, false, delegate(GameObject targetGo) {
            if (ChangeDecorModeController.Instance.UI != null) {
                if (ChangeDecorModeController.Instance._currentTransform == null || targetGo == null) {
                    return;
                }
                ChangeDecorModeController.Instance._currentTransform = targetGo.transform;

                ChangeDecorAnimationController.Animate(ChangeDecorModeController.Instance._currentTransform);
            }
        }, 0, true, subId);
    }

    private void Save(int id, int subId) {
        // Stores the decor with a single entry that maps subId to 0, then persists the decor data.
        UserData.Instance.decor.Add(id, new System.Collections.Generic.Dictionary<int, int>() { { subId, 0 } });
        UserData.Instance.decor.Save();
    }
    #endregion
}
