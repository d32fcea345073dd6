using System;
using Garmerel.Native;
using UnityEngine;

/// <summary>
/// Google Play Games for the loader and SharedPrefs: sign-in at start and the player's id kept in
/// the cloud. Every callback fires exactly once.
/// </summary>
public static class GPGSWrapper
{
    /// <summary>
    /// Signs in through PFGooglePlayAuthenticator (silent first, then the prompt unless the player
    /// declined it before) and reports the result once.
    /// </summary>
    public static void Init(Action<bool> onDone)
    {
        var authenticator = PFGooglePlayAuthenticator.Instance ?? new PFGooglePlayAuthenticator();
        var isDone = false;
        authenticator.TryAuthenticateOnGameStart(success =>
        {
            // The authenticator keeps this callback and calls it again on later sign-ins; the
            // loader continues only once.
            if (isDone)
                return;
            isDone = true;

            Debug.LogFormat("GPGSWrapper: signed in {0}", success);
            if (onDone != null)
                onDone(success);
        });
    }

    public static bool IsAuthenticated
    {
        get { return PFGooglePlayAuthenticator.Instance != null && PFGooglePlayAuthenticator.Instance.IsAuthenticated; }
    }

    /// <summary>
    /// Answers the id stored in the cloud, or an empty string when there is none. The Play Games
    /// SDK here has no saved games, so nothing is ever stored and the answer is empty.
    /// </summary>
    public static void LoadUniqueIdFromCloud(Action<string> onLoaded)
    {
        Debug.LogFormat("GPGSWrapper: no cloud copy of the id (signed in {0})", IsAuthenticated);
        if (onLoaded != null)
            onLoaded(string.Empty);
    }

    /// <summary>
    /// An empty id clears the cloud copy. Without saved games there is nothing to write.
    /// </summary>
    public static void SaveUniqueIdToCloud(string uniqueId)
    {
        Debug.LogFormat("GPGSWrapper: cloud save of the id skipped (no saved games), id \"{0}\"", uniqueId);
    }
}
