/*
 * Decides when the daily bonus is available and picks its rewards from DailyBonusLibrary day
 * entries and DailyItemLibrary items. In the first round a guaranteed item is returned. Later
 * rounds use targeting: the main drop is a weighted random pick among eligible items, and the
 * additional drop is the first eligible pet the player does not own yet. GetDrop applies the
 * additional drop, logs the main one and advances the user's day counter.
 */
using System;
using System.Linq;
using ZalmeNex;
using Garmerel;
using UnityEngine;
using Random = UnityEngine.Random;

public class DailyBonusManager
{
	private static DailyBonusManager _instance;
	/// <summary>
	/// Created lazily on first access and kept for the lifetime of the process.
	/// </summary>
	public static DailyBonusManager Instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = new DailyBonusManager();
			}
			return _instance;
		}
	}
	
	public bool IsEnabled()
	{
		var lastStamp = UserData.Instance.chestSkin.GetLastDropTime();
		var lastDropTime = PFExtension.UNIX_EPOCH.AddSeconds(lastStamp);
		// Both times are cut down to whole UTC days since the epoch. Example: the last drop on day
		// 19000 and now on day 19001 enables the bonus, whatever the hour.
		var lastDaySinceEpoch = (int)(lastDropTime - PFExtension.UNIX_EPOCH).TotalDays;
		var daySinceEpoch = (int)(DateTime.UtcNow - PFExtension.UNIX_EPOCH).TotalDays;
		
		// Daily Bonus is enabled once per day!
		return daySinceEpoch > lastDaySinceEpoch;
	}

	public DailyItemLibItem GetDrop()
	{
		var dropItem = GetDropItem();
		var additionalDropItem = GetAdditionalDropItem();
		
		if (additionalDropItem != null)
		{
			// The additional reward is applied here, before the null checks below, so it is
			// granted even when no main item is returned.
			UserData.Instance.ApplyDrop(additionalDropItem.Drop, true);
		}
		
		if (UserData.Instance.dailyBonus == null)
		{
			return null;
		}

		if (dropItem == null)
		{
			Debug.LogError("Drop for daily bonus day " + (UserData.Instance.dailyBonus.GetLastDay()+1) + " is null!");
			return null;
		}

		// Logs under the current last day and only then advances it, so the next call reads the
		// following day's entry.
		LogManager.Instance.Table.AddDaily(UserData.Instance.dailyBonus.GetLastDay(), dropItem.id);

		UserData.Instance.dailyBonus.UpdateDay();
		return dropItem;
	}

	public int GetFinalDropPetId()
	{
		// Reads the fixed day-10 entry, whatever the current day, using the same selection as
		// GetAdditionalDropItem.
		var dropItem = DailyBonusLibrary.Instance.GetItemByDay(10);

		// if there not had a drop, then return Guaranteed
		if (UserData.Instance.dailyBonus.RoundCount() == 0)
		{
			// The guaranteed branch returns the first guaranteed item without checking whether the
			// pet is already owned.
			for (var i = 0; i < dropItem.additionalItems.Length ; i++)
			{
				if( dropItem.additionalItems[i].guaranteed )
					return DailyItemLibrary.Instance.GetItem(dropItem.additionalItems[i].itemId).Drop.petId;
			}
		}

		foreach (var drop in dropItem.additionalItems)
		{
			var itemDrop = DailyItemLibrary.Instance.GetItem(drop.itemId);
			
			// check if pets already dropped
			if( UserData.Instance.pets.IsEnabled(itemDrop.Drop.petId) )
				continue;
			
			if (UserData.Instance.CheckTargeting(itemDrop))
			{
				return itemDrop.Drop.petId;
			}
		}
		// 0 means no eligible pet was found.
		return 0;
	}

	public DailyItemLibItem GetAdditionalDropItem()
	{
		var dropItem = DailyBonusLibrary.Instance.GetItemByDay(UserData.Instance.dailyBonus.GetLastDay()+1);
		
		// if there not had a drop, then return Guaranteed
		if (UserData.Instance.dailyBonus.RoundCount() == 0)
		{
			for (var i = 0; i < dropItem.additionalItems.Length ; i++)
			{
				if( dropItem.additionalItems[i].guaranteed )
					return DailyItemLibrary.Instance.GetItem(dropItem.additionalItems[i].itemId);
			}
		}

		// Items are checked in array order and the first one that passes wins, so order sets
		// priority.
		foreach (var drop in dropItem.additionalItems)
		{
			var itemDrop = DailyItemLibrary.Instance.GetItem(drop.itemId);
			
			// check if pets already dropped
			if( UserData.Instance.pets.IsEnabled(itemDrop.Drop.petId) )
				continue;
			
			if (UserData.Instance.CheckTargeting(itemDrop))
			{
				return itemDrop;
			}
		}
		// null means no additional drop; GetDrop then grants only the main item.
		return null;
	}

	public DailyItemLibItem GetDropItem()
	{
		var dropItem = DailyBonusLibrary.Instance.GetItemByDay(UserData.Instance.dailyBonus.GetLastDay()+1);

		// if there not had a drop, then return Guaranteed
		if (UserData.Instance.dailyBonus.RoundCount() == 0)
		{
			// If no item is guaranteed, the code falls through to the weighted pick below.
			for (var i = 0; i < dropItem.items.Length ; i++)
			{
				if( dropItem.items[i].guaranteed )
					return DailyItemLibrary.Instance.GetItem(dropItem.items[i].itemId);
			}
		}

		var dropUnlocked = new System.Collections.Generic.List<DailyBonusLibItem.DropItem>();
		foreach (var drop in dropItem.items)
		{
			var itemDrop = DailyItemLibrary.Instance.GetItem(drop.itemId);
			if (UserData.Instance.CheckTargeting(itemDrop))
			{
				dropUnlocked.Add(drop);
			}
		}
		
		var resultItem = 0;

		// Each eligible item owns the range (previous sum, previous sum + weight]. Example:
		// weights 2 and 3 give a sum of 5; a draw of 3.5 misses (0,2], passes (2,5] and picks the
		// second item.
		var weightSum = dropUnlocked.Sum(pair => pair.weight);
		var randomDrop = Random.Range(0f, (float)weightSum);
		var currentWeightValue = 0f;
		foreach (var drop in dropUnlocked)
		{
			if (randomDrop > currentWeightValue && randomDrop <= currentWeightValue + drop.weight)
			{
				resultItem = drop.itemId;
				break;
			}
			currentWeightValue += drop.weight;
		}
		
		// When no range matched, resultItem is still 0 and id 0 is looked up.
		var resultValue = DailyItemLibrary.Instance.GetItem(resultItem);

		return resultValue;
	}

	public int GetSecondsForNextDrop()
	{
		var timestamp = PFExtension.GetTimestamp();
		var date = PFExtension.UNIX_EPOCH.AddSeconds(timestamp);
		
		var tomorrow = date.AddDays(1);
		// Truncates to midnight of the next calendar day. Example: at 22:30 the result is 5400
		// seconds.
		tomorrow = new DateTime(tomorrow.Year, tomorrow.Month, tomorrow.Day, 0, 0, 0, DateTimeKind.Utc);
		var diffSeconds = (int)(tomorrow - date).TotalSeconds;
		
		return diffSeconds;
	}

	public string GetTimeForNextDrop()
	{
		var ts = TimeSpan.FromSeconds(GetSecondsForNextDrop());
		// Hours are left out when zero. Example: 5400 seconds gives 1 hour, then 30 minutes, each
		// followed by its localized short unit.
		return
			(ts.Hours > 0 ? ts.Hours + Localization.Instance.locale.common.time.shortHour + " " : string.Empty) +
			ts.Minutes + Localization.Instance.locale.common.time.shortMinute;
	}
}
