// Stand-in for the AppsFlyer Unity plugin's global AppsFlyer class (attribution is not rebuilt): every call only logs.
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Logs each call; nothing is sent. There is no install id, so getAppsFlyerId answers "".
/// </summary>
public class AppsFlyer
{
    public static void setIsDebug(bool shouldEnable)
    {
        Log("setIsDebug(" + shouldEnable + ")");
    }

    public static void setCustomerUserID(string id)
    {
        Log("setCustomerUserID(" + id + ")");
    }

    public static string getAppsFlyerId()
    {
        return string.Empty;
    }

    public static void init(string devKey, string callbackObject)
    {
        Log("init(" + callbackObject + ")");
    }

    public static void setAppID(string appleAppId)
    {
        Log("setAppID(" + appleAppId + ")");
    }

    public static void setGCMProjectNumber(string googleGCMNumber)
    {
        Log("setGCMProjectNumber(" + googleGCMNumber + ")");
    }

    public static void trackAppLaunch()
    {
        Log("trackAppLaunch()");
    }

    public static void trackRichEvent(string eventName, Dictionary<string, string> eventValues)
    {
        var values = new List<string>();
        if (eventValues != null)
        {
            foreach (var pair in eventValues)
                values.Add(pair.Key + "=" + pair.Value);
        }
        Log("trackRichEvent(" + eventName + ": " + string.Join(", ", values) + ")");
    }

    private static void Log(string call)
    {
        Debug.Log("AppsFlyer stand-in: " + call);
    }
}
