/*
 * Decides whether the installed app version (bundle version, a dot, then version code) is at least
 * a required version. The required version comes from a server request, from the settings library
 * or from the caller, and all three paths go through Compare. A true result means the client
 * passes or the check could not be made: a failed request, a null response and an empty string all
 * give true.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Garmerel.Native.Crossplatform;
using Garmerel.Server;


public class AppVersionChecker 
{
	public static void CheckVersion(Action<bool, LibraryData> callback)
    {
        Garmerel.Server.RequestLib.AppVersion((status, response) =>
        {
            if (status != Request.ResponseStatus.OK)
            {
                callback(true, null);
                return;
            }

            if (response == null)
            {
                callback(true, null);
                return;
            }

            string serverString = response.GetAppVersion();
            string clientString = DeviceInfo.BundleVersion + "." + DeviceInfo.VersionCode;

            callback(Compare(serverString, clientString), response);
            return; 
        });
    }

    public static void CheckFromLib(Action<bool> callback)
    {
        string serverString = SettingsLibrary.Instance.client.app_version;
        string clientString = DeviceInfo.BundleVersion + "." + DeviceInfo.VersionCode;
        callback(Compare(serverString, clientString));
    }

    public static bool CheckManually(string versionToCompare, bool includeEqualValue = true)
    {
        string cientString = DeviceInfo.BundleVersion + "." + DeviceInfo.VersionCode;
        return Compare(versionToCompare, cientString, includeEqualValue);
    }

    static bool Compare(string serverString, string clientString, bool includeEqualValue = true)
    {
        if (string.IsNullOrEmpty(serverString) || string.IsNullOrEmpty(clientString)) return true;

        Debug.Log("APP VERSION CHECKER: current=" + clientString + " ;server=" + serverString);

        List<int> serverVersion = ParseVersionString(serverString);
        List<int> currentVersion = ParseVersionString(clientString);

        if (serverVersion.Count == 0 || currentVersion.Count == 0) return true;

        for (int i = 0; i < currentVersion.Count; i++)
        {
            if (serverVersion.Count <= i) return true;
            if (currentVersion[i] < serverVersion[i]) return false;
            if (currentVersion[i] > serverVersion[i]) return true;
        }

        return includeEqualValue;
    }

    /// <summary>
    /// int.Parse throws on any part that is not a whole number, such as an empty part from "1..2".
    /// </summary>
    static List<int> ParseVersionString(string version)
    {
        var split = version.Split('.');
        return split.Select(s => int.Parse(s)).ToList();
     
    }
}
