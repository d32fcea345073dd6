/*
 * Gates Facebook-based virality rewards on the player's level progress and on counters in user
 * data, compared against limits from client settings. Each Ask method first logs in with read
 * permissions, then sends an invite. Only when the invite succeeds does it increment the matching
 * counter and run the caller's success callback. The login reward amount is the currency total of
 * the first reward drop that carries currency.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class MobileViralityManager : IViralityManager
{
	public List<DropData> LoginRewardDrop
	{
		get
		{
			return SettingsLibrary.Instance.client.fbLoginRewardDrop.ToList();
		}
	}

	public bool IsViralityEnabled
	{
		get
		{
		    // Virality unlocks once the current level order reaches fbViralityActivateLevel; with
		    // an activate level of 10, level 10 and above qualify.
		    return UserData.Instance.levelProgress.GetCurrentLevelOrder() >= SettingsLibrary.Instance.client.fbViralityActivateLevel;
		}
	}

	public int LoginRewardCurrencyCount
	{
		get
		{
			var count = 0;
			var rewardsList = SettingsLibrary.Instance.client.fbLoginRewardDrop.ToList();
			if(rewardsList != null)
			{
				// Only the first drop with non-null currency is summed, so currency in later drops
				// is ignored; entries with counts 50 and 25 give 75.
				var currencyDrop = rewardsList.Find(o => o.data.currency != null);
				if(currencyDrop != null)
				{
					count = currencyDrop.data.currency.Sum(o => o.count);
				}
			}
			return count;
		}
	}

	public bool HasFreeBoosts
	{
		get
		{
		    // A free boost needs virality unlocked and the used count still below
		    // askInvitationsPerDay.
		    return IsViralityEnabled && UserData.Instance.facebookRewards.FreeBoostsUsedCount < SettingsLibrary.Instance.client.askInvitationsPerDay;
		}
	}

	public bool HasFreeLives
	{
		get
		{
		    return IsViralityEnabled && UserData.Instance.facebookRewards.FreeLivesAskedCount < SettingsLibrary.Instance.client.livesWindowAskInvitationsPerDay;
		}
	}

	public bool HasLoginRewards
	{
	    // A reward that is not yet received still reports false when its currency total is zero.
	    get { return !UserData.Instance.facebookRewards.IsLoginRewardReceived && LoginRewardCurrencyCount != 0; }
	}

	public void AskFreeBoost(System.Action onSuccess)
	{
		if(HasFreeBoosts)
		{
			FacebookManager.Instance.LogInWithReadPermissions(() => 
			{
				FacebookManager.Instance.SimpleInvite(() =>
				{
					UserData.Instance.facebookRewards.IncrementFreeBoostsUsed();
					if(onSuccess != null)
					{
						onSuccess();
					}
				}, null);
				// Runs right after SimpleInvite is called, whether or not the invite's success
				// callback has run.
				FacebookEventManager.LogCompletedRegistrationEvent("AskFreeBoost");
			}, null);
		}
	}

	/// <summary>
	/// onLoginSuccess runs before the invite is sent, and onFail is handed only to the invite; a
	/// failed login calls none of the callbacks.
	/// </summary>
	public void AskFreeLive(System.Action onSuccess, System.Action onFail = null, System.Action onLoginSuccess = null)
	{
		if(HasFreeLives)
		{
			FacebookManager.Instance.LogInWithReadPermissions(() => 
			{
				if(onLoginSuccess != null)
				{
					onLoginSuccess();
				}
				FacebookManager.Instance.SimpleInvite(() =>
				{
					UserData.Instance.facebookRewards.IncrementFreeLivesAsked();
					if(onSuccess != null)
					{
						onSuccess();
					}
				}, onFail);
				FacebookEventManager.LogCompletedRegistrationEvent("AskFreeLive");
			}, null);
		}
	}

    public void MarkRewardsAsReceived()
    {
        UserData.Instance.facebookRewards.MarkLoginRewardAsReceived();
    }
}
