/*
 * Opens each gameroom popup by handing a serialized prefab Transform to
 * WindowsManager.Instance.Show with a second argument of true. It then casts the returned window
 * to its concrete type and forwards the caller's data and callbacks to that window's Open. If the
 * cast fails, the window is not opened and the caller's callback is never run. The lives window
 * also mutes animal animation sounds while it is open and restores them through a wrapped close
 * callback.
 */
using System;
using UnityEngine;

public class GameroomPlatformWindowsManager : MonoBehaviour, IPlatformWindowsManager
{
    /// <summary>
    /// Each Transform is the template given to WindowsManager.Show; its window component must match
    /// the type cast in the matching method.
    /// </summary>
    [Header("Gameroom")] [SerializeField] private Transform _GetLives;
    [SerializeField] private Transform _OutTurns;
    [SerializeField] private Transform _BombExplosion;
    [SerializeField] private Transform _LocustFail;
    [SerializeField] private Transform _LevelWin;
    [SerializeField] private Transform _Settings;
    [SerializeField] private Transform _LevelMenu;
    public void GetLivesWindow(Action onClose = null)
    {
        // The `as` cast yields null when the shown object is not a GameroomGetLivesWindow; in that
        // case nothing is muted and onClose never fires.
        var window = WindowsManager.Instance.Show(_GetLives, true) as GameroomGetLivesWindow;
        if (window != null)
        {
            // Wraps the caller's onClose so sounds are amplified back before it runs. Sound
            // returns only if the window invokes this callback when it closes.
            Action onCloseCallback = () =>
            {
                AnimalAnimationEventSoundPlayer.Amplify();
                onClose?.Invoke();
            };
            // Mute happens just before Open, so it is paired with the Amplify in the wrapper
            // above.
            AnimalAnimationEventSoundPlayer.Mute();
            window.Open(onCloseCallback);
        }
    }

    /// <summary>
    /// The bool/int callback is passed straight to the window; what values it gets is up to
    /// GameroomOutTurnsWindow.
    /// </summary>
    public void ShowOutTurnsWindow(LevelData levelData, Action<bool, int> callback)
    {
        GameroomOutTurnsWindow window = WindowsManager.Instance.Show(_OutTurns, true) as GameroomOutTurnsWindow;
        if (window != null) window.Open(levelData, callback);
    }

    public void ShowBombExplosionWindow(LevelData levelData, Action<bool, int> callback)
    {
        GameroomBombExplosionWindow window =
            WindowsManager.Instance.Show(_BombExplosion, true) as GameroomBombExplosionWindow;
        if (window != null) window.Open(levelData, callback);
    }

    public void ShowLocustFailWindow(LevelData levelData, Action<bool, int> callback)
    {
        GameroomLocustFailWindow window = WindowsManager.Instance.Show(_LocustFail, true) as GameroomLocustFailWindow;
        if (window != null) window.Open(levelData, callback);
    }

    /// <summary>
    /// The argument order changes here: crystalCount goes last to Open, after the callback.
    /// </summary>
    public void ShowLevelWinWindow(LevelResultStruct result, int crystalCount, Action<bool> callback)
    {
        GameroomLevelWinWindow window = WindowsManager.Instance.Show(_LevelWin, true) as GameroomLevelWinWindow;
        if (window != null) window.Open(result, callback, crystalCount);
    }

    public void ShowSettingsWindow(Action onClose = null)
    {
        GameroomSettingsWindow window = WindowsManager.Instance.Show(_Settings, true) as GameroomSettingsWindow;
        if (window != null)
        {
            window.Open(onClose);
        }
    }

    public void ShowLevelMenu(Action<bool> callback)
    {
        GameroomLevelMenuWindow window = WindowsManager.Instance.Show(_LevelMenu, true) as GameroomLevelMenuWindow;
        if (window != null)
        {
            window.Open(callback);
        }
    }
}
