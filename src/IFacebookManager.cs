/*
 * Wraps a Facebook session for the game: Initialize reports back through its callback, while
 * login, invites and feed posts report their outcome through optional success and failure Actions,
 * and read-only properties expose the player's profile and friends.
 */
using System;
using System.Collections.Generic;

public interface IFacebookManager
{
    string UserId { get; }
    string Username { get; }
    string Gender { get; }
    string Birthday { get; }
    string Location { get; }
    List<object> Friends { get; }
    void Initialize(Action onInitDone);
    bool IsLoggedIn { get; }
    void SimpleInvite(Action successCallback = null, Action failCallback = null);
    void ReportPurchase(decimal localizedPrice, string isoCode);
    void GetPlayerInfo(Action callback);
    void GetFriends();
    void GetInvitableFriends();

    void Feed(string msg, string link, string source,
              Action onSuccess = null, Action onFail = null, Action onLoginSuccess = null);

    void LogInWithReadPermissions(Action onSuccess = null, Action onFail = null);
    bool Buy(string storeId, int bankId);
    void Logout();
}
