using System;
using ZalmeNex;

/// <summary>
/// When to ask for a rating: after a won level from the level the settings name, never again once
/// rated five stars, and not before the close interval (the low-rating interval after a low
/// rating) has passed since the window was last shown.
/// </summary>
public static class RateManager
{
    public static bool lastLevelEndedWin;

    /// <summary>
    /// onDone is called in every case: at once when the window is not shown, else when it closes.
    /// </summary>
    public static void TryShowRateWindow(Action onDone)
    {
        if (!IsTimeToRate())
        {
            onDone?.Invoke();
            return;
        }

        ShowRateWindow(onDone);
    }

    public static void ShowRateWindow(Action onClose)
    {
        UserData.Instance.rate.LastRateTime = PFExtension.GetTimestamp();
        WindowsManager.Instance.ShowRateWindow(onClose);
    }

    private static bool IsTimeToRate()
    {
        var settings = SettingsLibrary.Instance.client.rate;
        var rate = UserData.Instance.rate;
        if (!lastLevelEndedWin || rate.Rated5Stars)
        {
            return false;
        }

        if (UserData.Instance.levelProgress.GetCurrentLevelOrder() < settings.level)
        {
            return false;
        }

        int interval = rate.CloseWithLowRating ? settings.lowRatingInterval : settings.closeInterval;
        return PFExtension.GetTimestamp() - rate.LastRateTime >= interval;
    }
}
