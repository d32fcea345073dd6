/*
 * Wraps the Facebook SDK for phone builds. Initialize either reuses an already started SDK or
 * starts it, then activates the app and, when a token from an earlier session exists, reads the
 * profile before firing the init callback. Login asks for read permissions only when nobody is
 * logged in, and records the user id on success. The profile comes from one Graph API request
 * whose callback fills each player field only when the reply holds it. The init and profile
 * callbacks wait in fields and are cleared before being invoked, so each fires at most once per
 * request.
 */
using System.Collections.Generic;
using Facebook.Unity;
using UnityEngine;

/// <summary>
/// Facebook on phones. Unlike Gameroom, login is never forced: Initialize finishes once the SDK is
/// ready (after reading the player's info when already logged in), and purchases go through the
/// store, not Facebook.
/// </summary>
public sealed class MobileFacebookManager : BaseFacebookManager
{
    private System.Action _onInitDone;

    public override void LogInWithReadPermissions(System.Action onSuccess = null, System.Action onFail = null)
    {
        if (FB.IsLoggedIn)
        {
            if (onSuccess != null)
                onSuccess();
            return;
        }

        // The callback checks FB.IsLoggedIn and the token itself instead of trusting the result,
        // so a cancelled dialog and an error both end in onFail.
        FB.LogInWithReadPermissions(READ_PERMISSIONS, result =>
        {
            Debug.Log("LoginCallback");
            if (FB.IsLoggedIn && AccessToken.CurrentAccessToken != null)
            {
                UserId = AccessToken.CurrentAccessToken.UserId;
                Debug.Log("Logged in with ID: " + AccessToken.CurrentAccessToken.UserId +
                          "\nGranted Permissions: " + Facebook.Unity.Utilities.ToCommaSeparateList(AccessToken.CurrentAccessToken.Permissions));
                if (onSuccess != null)
                    onSuccess();
            }
            else
            {
                if (result != null && result.Error != null)
                {
                    Debug.LogWarning(result.Error);
                }
                Debug.Log("Not Logged In");
                if (onFail != null)
                    onFail();
            }
        });
    }

    /// <summary>
    /// Mobile purchases go through the store (IAPManager), so Facebook buys nothing.
    /// </summary>
    public override bool Buy(string storeId, int bankId)
    {
        Debug.LogWarning("MobileFacebookManager.Buy: purchases go through the store, storeId " + storeId + ", bankId " + bankId);
        return false;
    }

    public override void GetPlayerInfo(System.Action callback)
    {
        // The slot is static and shared, so a second request before the reply arrives replaces the
        // first caller's callback.
        playerInfoCallback = callback;
        FB.API("/me?fields=id,first_name,picture.width(128).height(128),gender,birthday,location", HttpMethod.GET, GetPlayerInfoCallback);
    }

    protected override void GetPlayerInfoCallback(IGraphResult result)
    {
        Debug.Log("GetPlayerInfoCallback");
        // The callback still runs on error, so Initialize finishes even when the profile cannot be
        // read; the player fields keep their earlier values.
        if (result.Error != null)
        {
            Debug.LogWarning(result.Error);
            CallPlayerInfoCallback();
            return;
        }

        Debug.Log(result.RawResult);
        if (Facebook.Unity.Utilities.TryGetValue(result.ResultDictionary, "first_name", out string name))
        {
            Username = name;
        }

        if (Facebook.Unity.Utilities.TryGetValue(result.ResultDictionary, "gender", out string gender))
        {
            Gender = gender;
        }

        if (Facebook.Unity.Utilities.TryGetValue(result.ResultDictionary, "birthday", out string birthday))
        {
            Birthday = birthday;
        }

        // The location is a nested object; its name is copied only when the value is a dictionary
        // holding a string name.
        if (result.ResultDictionary.TryGetValue("location", out object locationObj))
        {
            if (locationObj is Dictionary<string, object> &&
                Facebook.Unity.Utilities.TryGetValue((Dictionary<string, object>) locationObj, "name", out string location))
            {
                Location = location;
            }
        }

        CallPlayerInfoCallback();
    }

    private static void CallPlayerInfoCallback()
    {
        // The slot is emptied before the call, so a callback that starts a new request keeps its
        // own callback instead of having it wiped afterwards.
        var callback = playerInfoCallback;
        playerInfoCallback = null;
        if (callback != null)
            callback();
    }

    public override void Initialize(System.Action onInitDone)
    {
        _onInitDone = onInitDone;
        // When the SDK is already up, completion runs at once, inside this call, without calling
        // FB.Init again.
        if (FB.IsInitialized)
        {
            OnFbInitComplete();
        }
        else
        {
            FB.Init(OnFbInitComplete);
        }
    }

    private void OnFbInitComplete()
    {
        Debug.Log("FB.IsInitialized: " + FB.IsInitialized + ", FB.IsLoggedIn: " + FB.IsLoggedIn);
        if (FB.IsInitialized)
        {
            FB.ActivateApp();
        }

        // A player logged in on an earlier run gets the profile read; nobody is asked to log in
        // here.
        if (FB.IsLoggedIn && AccessToken.CurrentAccessToken != null)
        {
            UserId = AccessToken.CurrentAccessToken.UserId;
            GetPlayerInfo(InitDone);
        }
        else
        {
            InitDone();
        }
    }

    private void InitDone()
    {
        // Cleared first for the same reason as the profile callback, so a repeated Initialize from
        // inside onInitDone is not lost.
        var onInitDone = _onInitDone;
        _onInitDone = null;
        if (onInitDone != null)
            onInitDone();
    }
}
