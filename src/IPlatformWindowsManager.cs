/*
 * Opens platform pop-up windows: the out-of-turns, bomb-explosion and locust-fail windows answer
 * through Action<bool, int>, while the win window and level menu answer through Action<bool>; the
 * others take an optional close callback.
 */
using System;

/// <summary>
///  Pop-up windows interface.
/// </summary>
public interface IPlatformWindowsManager {

    void GetLivesWindow(Action onClose = null);
    void ShowOutTurnsWindow(LevelData levelData, Action<bool, int> callback);
    void ShowBombExplosionWindow(LevelData levelData, Action<bool, int> callback);
    void ShowLocustFailWindow(LevelData levelData, Action<bool, int> callback);
    void ShowLevelWinWindow(LevelResultStruct result, int crystalCount, Action<bool> callback);
    void ShowSettingsWindow(Action onClose = null);
    void ShowLevelMenu(Action<bool> callback);
}
