/*
 * Opens the mobile versions of game popups. Each method passes an inspector-assigned prefab to
 * WindowsManager.Instance.Show and casts the result to the expected mobile window type. If the
 * cast succeeds, the method hands the caller's data and callback to that window's Open. If the
 * cast fails, the call does nothing and the callback is never passed on.
 */
using System;
using UnityEngine;

public class MobilePlatformWindowsManager : MonoBehaviour, IPlatformWindowsManager
{
    [Header("Mobile")]
    [SerializeField] private Transform _GetLives;
    [SerializeField] private Transform _OutTurns;
    [SerializeField] private Transform _BombExplosion;
    [SerializeField] private Transform _LocustFail;
    [SerializeField] private Transform _LevelWin;
    [SerializeField] private Transform _Settings;
    [SerializeField] private Transform _LevelMenu;
    public void GetLivesWindow(Action onClose = null)
    {
        var window = WindowsManager.Instance.Show(_GetLives) as MobileGetLivesWindow;
        if (window != null)
        {
            // Local function that wraps the caller's callback so animal event sounds are amplified
            // again before onClose runs; onClose may be null.
            void OnClose()
            {
                AnimalAnimationEventSoundPlayer.Amplify();
                if (onClose != null)
                    onClose();
            }

            // Mute here is paired with the Amplify call in OnClose, so the sounds come back only
            // when the window invokes that callback.
            AnimalAnimationEventSoundPlayer.Mute();
            window.Open((Action)OnClose);
        }
    }

    public void ShowOutTurnsWindow(LevelData levelData, Action<bool, int> callback)
    {
       
       var window = WindowsManager.Instance.Show(_OutTurns) as MobileOutTurnsWindow;
        if(window != null)
            window.Open(levelData, callback);
    }

    public void ShowBombExplosionWindow(LevelData levelData, Action<bool, int> callback)
    {
        var window = WindowsManager.Instance.Show(_BombExplosion) as MobileBombExplosionWindow;
        if(window != null)
            window.Open(levelData, callback);
    }

    

    public void ShowLocustFailWindow(LevelData levelData, Action<bool, int> callback)
    {
        var window = WindowsManager.Instance.Show(_LocustFail) as MobileLocustFailWindow;
        if(window != null)
            window.Open(levelData, callback);
    }

    public void ShowLevelWinWindow(LevelResultStruct result, int crystalCount, Action<bool> callback)
    {
        var window = WindowsManager.Instance.Show(_LevelWin) as MobileLevelWinWindow;
        if(window != null)
        window.Open(result, callback, crystalCount);
    }

    public void ShowSettingsWindow(Action onClose = null)
    {
        var window = WindowsManager.Instance.Show(_Settings) as MobileSettingsWindow;
        if(window != null)
            window.Open(onClose);
    }

    public void ShowLevelMenu(Action<bool> callback)
    {
        var window = WindowsManager.Instance.Show(_LevelMenu) as MobileLevelMenuWindow;
        if(window != null)
            window.Open(callback);
    }
}
