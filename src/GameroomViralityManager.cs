/*
 * Virality rules for the Gameroom build: virality is always enabled and login rewards are off.
 * Free boosts and free lives are limited by counters in UserData, compared against limits from
 * client settings. Asking for one logs in through FacebookManager and sends an invite; the counter
 * rises only when the invite's success callback runs.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class GameroomViralityManager : IViralityManager
{
	public List<DropData> LoginRewardDrop
	{
		get { return null; }
	}

	public bool IsViralityEnabled
    {
        get { return true; }
    }

    public int LoginRewardCurrencyCount
    {
        get
        {
			// Sums the counts of the currency entries in the first drop that has currency, or
			// gives 0 if there is none. Example: drops [no currency, currency 10 and 5] give 15.
			var loginDrop = SettingsLibrary.Instance.client.fbLoginRewardDrop.ToList();
			return loginDrop != null ? loginDrop.Find(o => o.data.currency != null)?.data.currency.Sum(o => o.count) ?? 0 : 0;
        }
    }

    public bool HasFreeBoosts
    {
        get { return IsViralityEnabled && UserData.Instance.facebookRewards.FreeBoostsUsedCount < SettingsLibrary.Instance.client.askInvitationsPerDay; }
    }

    public bool HasFreeLives
    {
        get { return IsViralityEnabled && UserData.Instance.facebookRewards.FreeLivesAskedCount < SettingsLibrary.Instance.client.livesWindowAskInvitationsPerDay; }
    }

    public bool HasLoginRewards
    {
        get { return false; }
    }

    public void AskFreeBoost(System.Action onSuccess)
    {
        // When the limit is reached, nothing happens and onSuccess is not called.
        if (HasFreeBoosts)
        {
            FacebookManager.Instance.LogInWithReadPermissions(() => {
                FacebookManager.Instance.SimpleInvite(() =>
                {
                    UserData.Instance.facebookRewards.IncrementFreeBoostsUsed();
                    if (onSuccess != null) onSuccess();
                });
                FacebookEventManager.LogCompletedRegistrationEvent("AskFreeBoost");
            });
        }
    }

    public void AskFreeLive(System.Action onSuccess, System.Action onFail = null, System.Action onLoginSuccess = null)
    {
        if (HasFreeLives)
        {
            FacebookManager.Instance.LogInWithReadPermissions(() =>
            {
				// onLoginSuccess runs after login and before the invite; onFail is passed only to
				// the invite.
				if (onLoginSuccess != null) onLoginSuccess();
				FacebookManager.Instance.SimpleInvite(() =>
                {
                    UserData.Instance.facebookRewards.IncrementFreeLivesAsked();
                    if (onSuccess != null) onSuccess();
                }, onFail);
                FacebookEventManager.LogCompletedRegistrationEvent("AskFreeLive"); 
            });
        }
    }

    public void MarkRewardsAsReceived()
    {
        UserData.Instance.facebookRewards.MarkLoginRewardAsReceived();
    }
}
