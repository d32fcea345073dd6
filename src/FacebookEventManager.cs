/*
 * Sends analytics app events to the Facebook SDK. Each logging method builds a parameter
 * dictionary, calls FB.LogAppEvent and then writes a Debug.Log line. Every method first checks
 * IsLoggingAvailable, so calls made before the SDK is initialized are dropped with no queueing or
 * retry. Event and parameter names mix the SDK's AppEventName and AppEventParameterName constants
 * with custom string keys. The bank, offer and ads methods read the current level order and hard
 * currency count from UserData.Instance at call time, so that data must be loaded when they run.
 */
using Facebook.Unity;
using System.Collections.Generic;
using UnityEngine;

public static class FacebookEventManager
{
    /// <summary>
    /// Reports app activation to the SDK. Like every method here, a call made before initialization
    /// does nothing.
    /// </summary>
    public static void ActivateApp()
    {
        if (!IsLoggingAvailable)
            return;

        FB.ActivateApp();
        Debug.Log("FB log event: Activate App");
    }

    public static void LogCompletedRegistrationEvent(string registrationMethod)
    {
        if (!IsLoggingAvailable)
            return;

        // The registration method string goes into the dictionary exactly as given, with no check
        // for null or empty.
        var parameters = new Dictionary<string, object> { { AppEventParameterName.RegistrationMethod, registrationMethod } };

        FB.LogAppEvent(AppEventName.CompletedRegistration, parameters: parameters);
        Debug.Log("FB log event: LogCompletedRegistrationEvent");
    }

    public static void LogFirstTutorStepFinished()
    {
        if (!IsLoggingAvailable)
            return;

        FB.LogAppEvent("fb_mobile_fist_tutor_step_finished");
        Debug.Log("FB log event: LogFirstTutorStepFinished");
    }

    public static void LogTutorialCompleted(bool isSuccess, int levelOrder)
    {
        if (!IsLoggingAvailable)
            return;

        // Success is sent as text ("True" or "False") while ContentID carries the level order as
        // an int, so the two parameters arrive with different value types.
        var parameters = new Dictionary<string, object>
        {
            {AppEventParameterName.Success, isSuccess.ToString()},
            {AppEventParameterName.ContentID, levelOrder}
        };

        FB.LogAppEvent(AppEventName.CompletedTutorial, parameters: parameters);
        Debug.Log(string.Format("FB log event: Completed Tutorial: is successful = {0}, level order = {1}", isSuccess, levelOrder));
    }

    public static void LogLevelAchieved(int levelOrder, int leftMoves, int totalHardSpend)
    {
        if (!IsLoggingAvailable)
            return;

        var parameters = new Dictionary<string, object>
        {
            {AppEventParameterName.Level, levelOrder},
            {"leftMoves", leftMoves},
            {"totalHardSpend", totalHardSpend}
        };

        FB.LogAppEvent(AppEventName.AchievedLevel, parameters: parameters);

        // Finishing level 1 logs two events, AchievedLevel and this extra one. For example,
        // levelOrder 1 sends both, while levelOrder 2 sends only AchievedLevel.
        if (levelOrder == 1)
            FB.LogAppEvent("fb_mobile_first_level_finished");

        Debug.Log(string.Format("FB log event: Achieved Level: level order = {0}",
            levelOrder));
    }

    public static void LogUnlockedAchievementEvent(string description)
    {
        if (!IsLoggingAvailable)
            return;

        var parameters = new Dictionary<string, object> { { "fb_description", description } };

        FB.LogAppEvent("fb_mobile_achievement_unlocked", parameters: parameters);
        Debug.Log("FB log event: LogUnlockedAchievementEvent");
    }

    public static void LogSoftMoneySpent(int itemId, string itemType, float moneyAmount)
    {
        if (!IsLoggingAvailable)
            return;

        var parameters = new Dictionary<string, object>
        {
            {AppEventParameterName.ContentID, itemId},
            {"itemType", itemType}
        };

        // moneyAmount goes in the SDK's numeric value-to-sum slot rather than into the parameter
        // dictionary. The item id and type travel as parameters.
        FB.LogAppEvent("fb_mobile_spent_credits", moneyAmount, parameters);

        Debug.Log(string.Format("FB event: Spent Credits: id = {0}", itemId));
    }

    public static void LogLevelFail(int levelOrder, int leftMoves, int totalHardSpend)
    {
        if (!IsLoggingAvailable)
            return;

        // The level is stored under the custom "levelOrder" key here, whereas LogLevelAchieved
        // uses the SDK's Level parameter name.
        var parameters = new Dictionary<string, object>
        {
            {"levelOrder", levelOrder},
            {"leftMoves", leftMoves},
            {"totalHardSpend", totalHardSpend}
        };

        FB.LogAppEvent("LevelFail", parameters: parameters);
        Debug.Log("FB log event: LogLevelFail");
    }

    public static void LogLevelCompletePublish(int levelOrder)
    {
        if (!IsLoggingAvailable)
            return;

        var parameters = new Dictionary<string, object>
        {
            {"levelOrder", levelOrder}
        };

        FB.LogAppEvent("LevelCompletePublish", parameters: parameters);
        Debug.Log("FB log event: LogLevelCompletePublish");
    }

    public static void LogBankOpen(bool manual)
    {
        if (!IsLoggingAvailable)
            return;

        // Level and currency are read at the moment of logging, not passed in by the caller. The
        // result of GetCurrentLevel is used directly, so it must return a level here.
        int levelOrder = UserData.Instance.levelProgress.GetCurrentLevel().order;
        int hard = UserData.Instance.money.GetCount(MoneyType.Hard);

        var parameters = new Dictionary<string, object>
        {
            {"levelOrder", levelOrder},
            {"hard", hard},
            {"manual", manual}
        };

        // manual is stored as a bool value, unlike the Success flag in LogTutorialCompleted, which
        // is converted to a string.
        FB.LogAppEvent("BankOpen", parameters: parameters);
        Debug.Log("FB log event: LogBankOpen");
    }

    public static void LogSpecialOfferOpen(string offerType, bool manual)
    {
        if (!IsLoggingAvailable)
            return;

        // This method records the same level and currency snapshot as LogBankOpen, plus the
        // caller's offer type.
        int levelOrder = UserData.Instance.levelProgress.GetCurrentLevel().order;
        int hard = UserData.Instance.money.GetCount(MoneyType.Hard);

        var parameters = new Dictionary<string, object>
        {
            {"offerType", offerType},
            {"levelOrder", levelOrder},
            {"hard", hard},
            {"manual", manual}
        };

        FB.LogAppEvent("SpecialOfferOpen", parameters: parameters);
        Debug.Log("FB log event: LogSpecialOfferOpen");
    }

    public static void LogAdsOpen()
    {
        if (!IsLoggingAvailable)
            return;

        // This snapshot has no manual flag, unlike the bank and offer events.
        int levelOrder = UserData.Instance.levelProgress.GetCurrentLevel().order;
        int hard = UserData.Instance.money.GetCount(MoneyType.Hard);

        var parameters = new Dictionary<string, object>
        {
            {"levelOrder", levelOrder},
            {"hard", hard}
        };

        FB.LogAppEvent("AdsOpen", parameters: parameters);
        Debug.Log("FB log event: LogAdsOpen");
    }

    public static void LogAdsView(string status)
    {
        if (!IsLoggingAvailable)
            return;

        // The status string is sent as given, with no check on its value.
        int levelOrder = UserData.Instance.levelProgress.GetCurrentLevel().order;
        int hard = UserData.Instance.money.GetCount(MoneyType.Hard);

        var parameters = new Dictionary<string, object>
        {
            {"status", status},
            {"levelOrder", levelOrder},
            {"hard", hard}
        };

        FB.LogAppEvent("AdsView", parameters: parameters);
        Debug.Log("FB log event: LogAdsView");
    }

    /// <summary>
    /// The single gate for all logging: it simply mirrors FB.IsInitialized and holds no state of
    /// its own.
    /// </summary>
    public static bool IsLoggingAvailable
    {
        get
        {
            return FB.IsInitialized;
        }
    }
}
