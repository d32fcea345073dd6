/*
 * Wraps the Facebook Unity SDK's login state, app-request invites, friend queries, purchase
 * logging and feed sharing in shared logic, and leaves login, player info, initialization and
 * buying to subclasses. Each asynchronous SDK call stores its caller's callbacks in fields, and
 * the matching result handler reads them, clears them and then invokes the success or failure one.
 * Invite callbacks are static and so shared by every instance, while feed callbacks belong to each
 * instance. Friend queries feed one cached Friends list through CacheFriends. Feed chains through
 * LogInWithReadPermissions when no user is logged in.
 */
using Facebook.Unity;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public abstract class BaseFacebookManager: IFacebookManager
{
    /// <summary>
    /// Sent as the only entry of the filter list in SimpleInvite.
    /// </summary>
    protected static readonly string APP_NON_USERS_FILTER = "app_non_users";
    protected readonly List<string> READ_PERMISSIONS = new List<string>(){ "public_profile", "user_birthday", "user_location"};

    public string UserId { get; protected set; }
    public string Username { get; protected set; }
    public string Gender { get; protected set; }
    public string Birthday { get; protected set; }
    public string Location { get; protected set; }
    public List<object> Friends {get; protected set; }

    /// <summary>
    /// Static, so every instance shares one pending invite: a second SimpleInvite before the first
    /// result arrives replaces these callbacks.
    /// </summary>
    protected static System.Action playerInfoCallback = null;
    protected static Action simpleInviteSuccessCallback = null;
    protected static Action simpleInviteFailCallback  = null;

    /// <summary>
    /// Held per instance between Feed and FeedCallback; a new Feed before the previous result
    /// arrives overwrites them.
    /// </summary>
    protected Action _feedSuccessCallback;
    protected Action _feedFailCallback;

    public abstract void LogInWithReadPermissions(System.Action onSuccess = null, Action onFail = null);
    /// <summary>
    /// Feed reads this to decide whether a login must come first.
    /// </summary>
    public virtual bool IsLoggedIn { get => FB.IsLoggedIn; }
    public abstract bool Buy(string storeId, int bankId);

    public virtual void Logout()
    {
        FB.LogOut();
    }

    public abstract void GetPlayerInfo(System.Action callback);
    protected abstract void GetPlayerInfoCallback(IGraphResult result);

    public abstract void Initialize(System.Action onInitDone);

    public virtual void SimpleInvite(Action successCallback = null, Action failCallback = null)
    {
        BaseFacebookManager.simpleInviteSuccessCallback = successCallback;
        BaseFacebookManager.simpleInviteFailCallback = failCallback;

        // The invite text comes from the current locale, and the callbacks are stored before the
        // request so OnSimpleInviteDone can find them.
        var message = Localization.Instance.locale.virality.invite.message;
        List<object> filters = new List<object>();
        filters.Add(BaseFacebookManager.APP_NON_USERS_FILTER);
        FB.AppRequest(message, null, filters, null, null, null, null, OnSimpleInviteDone);
    }

    protected virtual void OnSimpleInviteDone(IAppRequestResult result)
    {         
        bool success = false;
        // Counts as success only when the dialog was not cancelled and at least one recipient was
        // chosen, so a dialog closed with no recipients (To empty) reaches the fail callback.
        success = !result.Cancelled && result.To != null && result.To.Count() > 0;

        Debug.Log("FacebookManager -> OnSimpleInviteDone: " + success);

        // Both callbacks are cleared before either runs, so a callback that starts a new invite
        // keeps its own callbacks and a repeated result finds nothing to fire.
        var successCallback = BaseFacebookManager.simpleInviteSuccessCallback;
        BaseFacebookManager.simpleInviteSuccessCallback = null;
        var failCallback = BaseFacebookManager.simpleInviteFailCallback;
        BaseFacebookManager.simpleInviteFailCallback = null;

        if (success && successCallback != null)
        {
            successCallback();
        }
        else if (!success && failCallback != null)
        {
            failCallback();
        }
    }

    public virtual void ReportPurchase(decimal localizedPrice, string isoCode)
    {
        // LogPurchase takes a float, so the decimal price is converted, e.g. 4.99m becomes 4.99f.
        FB.LogPurchase(Convert.ToSingle(localizedPrice), isoCode);
    }

    public virtual void GetFriends()
    {
        var url = "/me/friends?fields=id,first_name,last_name,picture.height(128).width(128)";
        FB.API(url, HttpMethod.GET, GetFriendsCallback);
    }

    protected virtual void GetFriendsCallback(IGraphResult result)
    {
        Debug.Log("GetFriendsCallback");

        if (result.Error != null)
        {
            Debug.LogError(result.Error);
            return;
        }

        Debug.Log(result.RawResult);

        // When the response has no "data" key nothing is cached; the value is cast straight to
        // List<object>.
        if (result.ResultDictionary.TryGetValue("data", out object res))
        {
            var freshFriends = (List<object>)res;
            CacheFriends(freshFriends);
        }
    }

    public virtual void GetInvitableFriends()
    {
        var url = "/me/invitable_friends?fields=id,first_name,last_name,picture.height(128).width(128)";
        FB.API(url, HttpMethod.GET, GetInvitableFriendsCallback);
    }

    protected virtual void GetInvitableFriendsCallback(IGraphResult result)
    {
        Debug.Log("GetInvitableFriendsCallback");

        if (result.Error != null)
        {
            Debug.LogError(result.Error);
            return;
        }

        Debug.Log(result.RawResult);

        if (result.ResultDictionary.TryGetValue("data", out object res))
        {
            var freshFriends = (List<object>)res;
            CacheFriends(freshFriends);
        }
    }

    protected virtual void CacheFriends(List<object> freshFriends)
    {
        // A non-empty cache is extended, so two fetches of 3 friends give 6 entries; an empty or
        // null cache is replaced by the fresh list itself.
        if (Friends != null && Friends.Count > 0)
        {
            Friends.AddRange(freshFriends);
        }
        else
        {
            Friends = freshFriends;
        }
    }

    public virtual void Feed(string msg, string link, string source, Action onSuccess = null, Action onFail = null, Action onLoginSuccess = null)
    {
        // Stored before the share so FeedCallback can pick them up, even if a login has to happen
        // first.
        _feedSuccessCallback = onSuccess;
        _feedFailCallback = onFail;

        System.Action feed = () =>
        {
            if (onLoginSuccess != null)
            {
                onLoginSuccess();
            }
            // Built inside the action, so a malformed link throws only when the share is actually
            // attempted.
            Uri linkUri = new Uri(link);
            FB.FeedShare(string.Empty, linkUri, msg, string.Empty, string.Empty, null, source, FeedCallback);
        };

        if (IsLoggedIn)
        {
            feed();
        }
        else
        {
            // On login success the share runs and a completed-registration event is logged; on
            // login failure onFail runs directly and the stored feed callbacks stay set until the
            // next Feed.
            LogInWithReadPermissions(() =>
            {
                feed();
                FacebookEventManager.LogCompletedRegistrationEvent("Feed");
            },
            onFail);
        }
    }

    protected virtual void FeedCallback(IShareResult result)
    {
        // Cancelled or failed shares both count as failure.
        if (result.Cancelled || result.Error != null)
        {
            if (_feedFailCallback != null)
            {
                _feedFailCallback();
            }
        }
        else
        {
            if (_feedSuccessCallback != null)
            {
                _feedSuccessCallback();
            }
        }
        // Cleared after use so a later result cannot trigger callbacks from an earlier Feed.
        _feedSuccessCallback = null;
        _feedFailCallback = null;

        if (result.Error != null)
        {
            Debug.LogWarning(result.Error);
            Debug.LogWarning(result.RawResult);
        }
        else
        {
            Debug.Log(result.RawResult);
        }
    }
}
