/*
 * Decides when a decor toy interaction may give rewards and which toy comes next.
 * _lastPlayDecorList holds a timestamp per decor, and LastPlayTime is the newest of them.
 * IsPlayReady is the time since that newest play divided by the cooldown, forced to zero once the
 * daily crystal or key cap is reached. UpdatePlayTime records a play and its reward, and
 * GetNextToy picks the tutorial toy, the toy remembered for the current location, or the least
 * recently played toy.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZalmeNex;
using UnityEngine;

public class UserFeedTimingsData
{
    /// <summary>
    /// 86400 seconds, used to turn a timestamp into a day index.
    /// </summary>
    private const int dayInSeconds = 60 * 60 * 24;

    public int CurrentDecorId;

    /// <summary>
    /// Maps decor id to the timestamp, in seconds, of its last play or skip.
    /// </summary>
    private readonly Dictionary<int, int> _lastPlayDecorList = new Dictionary<int, int>();
    /// <summary>
    /// Day index, equal to timestamp / dayInSeconds, of the day the reward totals belong to.
    /// </summary>
    int DayBegin;
    int HardRewardPerDay;
    int KeysRewardPerDay;
    int LastShowedGardenToyReminder;

    int LastShowedHouseToyReminder;

    public void LoadFromSave(SimpleFeedTimings save)
    {
        // Dictionary.Add throws on a duplicate id, including one already present from an earlier
        // load.
        if (save.LastPlayDecorList != null)
            for (int i = 0; i < save.LastPlayDecorList.Length; i++)
                _lastPlayDecorList.Add(save.LastPlayDecorList[i].id, save.LastPlayDecorList[i].time);


        CurrentDecorId = save.CurrentDecorId;
        DayBegin = save.DayBegin;
        HardRewardPerDay = save.HardRewardPerDay;
        KeysRewardPerDay = save.KeysRewardPerDay;
        LastShowedGardenToyReminder = save.LastShowedGardenToyReminder;
        LastShowedHouseToyReminder = save.LastShowedHouseToyReminder;
    }

    public SimpleFeedTimings CreateSave()
    {
        var lastPlayDecorList = new List<SimpleFeedTimings.TimeData>(_lastPlayDecorList.Count);
        foreach (var kvp in _lastPlayDecorList)
            lastPlayDecorList.Add(new SimpleFeedTimings.TimeData {id = kvp.Key, time = kvp.Value});

        var save = new SimpleFeedTimings {LastPlayDecorList = lastPlayDecorList.ToArray()};
        save.CurrentDecorId = CurrentDecorId;
        save.DayBegin = DayBegin;
        save.HardRewardPerDay = HardRewardPerDay;
        save.KeysRewardPerDay = KeysRewardPerDay;
        save.LastShowedGardenToyReminder = LastShowedGardenToyReminder;
        save.LastShowedHouseToyReminder = LastShowedHouseToyReminder;

        return save;
    }

    /// <summary>
    /// Sets this decor's time to now, then adds the crystal or key amount to that day's total;
    /// other drop types add nothing.
    /// </summary>
    public void UpdatePlayTime(DecorController decor, CurrencyDrop currency, QuestDropController.ETYPE type)
    {
        SkipDecor(decor, true);

        switch (type)
        {
            case QuestDropController.ETYPE.Crystal:
                HardRewardPerDay += currency.crystal;
                break;
            case QuestDropController.ETYPE.Key:
                KeysRewardPerDay += currency.key;
                break;
        }
    }

    public void SkipDecor(DecorController decor, bool resetTime)
    {
        int currentStamp = ZalmeNex.DorbeVan.GetTimestamp();
        // int.MinValue means nothing has been played, which is treated as time 0.
        int lastPlayTime = LastPlayTime > int.MinValue ? LastPlayTime : 0;
        // Without resetTime, the decor moves to just past the newest entry. Example: a newest of
        // 1000 stores 1001, which makes it the last pick in GetNextToy.
        int delayToAdd = resetTime ? currentStamp : lastPlayTime + 1;
        if (_lastPlayDecorList.ContainsKey(decor.DecorId))
            _lastPlayDecorList[decor.DecorId] = delayToAdd;
        else
            _lastPlayDecorList.Add(decor.DecorId, delayToAdd);

        // Dropping the reminder stops GetNextToy from offering this decor again.
        if (decor.DecorId == LastShowedGardenToyReminder)
            LastShowedGardenToyReminder = 0;
        if (decor.DecorId == LastShowedHouseToyReminder)
            LastShowedHouseToyReminder = 0;
        UserData.Instance.Save();
    }

    /// <summary>
    /// Returns int.MinValue when there are no entries.
    /// </summary>
    public int LastPlayTime
    {
        get
        {
            if (_lastPlayDecorList == null)
                return int.MinValue;
            if (_lastPlayDecorList.Count <= 0)
                return int.MinValue;
            return _lastPlayDecorList.Values.Max();
        }
    }

    public bool IsDecorReady(int decorId)
    {
        // While a current decor is set, no other decor counts as ready.
        if (CurrentDecorId > 0 && CurrentDecorId != decorId)
        {
            return false;
        }

        return IsPlayReady >= 1;
    }

    /// <summary>
    /// Example: a cooldown of 3600, a last play at 1000 and now at 2800 gives 0.5, and readiness
    /// needs at least 1. The getter also resets the day totals without saving.
    /// </summary>
    public float IsPlayReady
    {
        get
        {
            int currentStamp = ZalmeNex.DorbeVan.GetTimestamp();

            int day = currentStamp / dayInSeconds;
            // On a new day the totals reset and the cap check is skipped, so the caps only apply
            // to later calls on that day.
            if (day > DayBegin)
            {
                DayBegin = day;
                HardRewardPerDay = 0;
                KeysRewardPerDay = 0;
            }
            else if (HardRewardPerDay >= SettingsLibrary.Instance.client.InteractionHardPerDay ||
                     KeysRewardPerDay >= SettingsLibrary.Instance.client.interactionKeysPerDay)
            {
                return 0;
            }

            int lastPlayTime = LastPlayTime > int.MinValue ? LastPlayTime : 0;
            // With no plays this uses 0, so the ratio is large and the decor reads as ready.
            return (currentStamp - lastPlayTime) / (float) SettingsLibrary.Instance.client.InteractionDropCooldown;
        }
    }

    /// <summary>
    /// A decor that was never played gives int.MinValue, which sorts before every real time.
    /// </summary>
    private int GetPlayTime(ToyController toy)
    {
        if (_lastPlayDecorList == null)
            return int.MinValue;

        if (_lastPlayDecorList.TryGetValue(toy.DecorId, out int result))
            return result;

        return int.MinValue;
    }

    public ToyController GetNextToy(List<ToyController> toyRndList)
    {
        // The tutorial case fixes CurrentDecorId to 36 and returns the matching toy, or null if
        // that toy is absent.
        if (UserTutorialData.IsCreateAdditionalCompote)
        {
            CurrentDecorId = 36;
            return toyRndList.Find(o => o.DecorId == 36);
        }
        int lastToySaved = GetCurrentLastToyReminder();
        // A toy remembered for this location is returned without changing CurrentDecorId.
        if (lastToySaved > 0)
        {
            for (int rt = 1; rt < toyRndList.Count; rt++)
                if (toyRndList[rt].DecorId == lastToySaved)
                {
                    var lastToy = toyRndList[rt];
                    return lastToy;
                }
        }

        // With no play history, the first toy is taken and remembered for the location.
        if (_lastPlayDecorList == null || _lastPlayDecorList.Count <= 0)
        {
            if (toyRndList.Count > 0)
            {
                SetCurrentLastToy(toyRndList[0].DecorId);
                return toyRndList[0];
            }

            return null;
        }

        if (toyRndList.Count == 0)
            return null;

        // Picks the smallest stored time. When the first toy was never played, it is returned
        // directly. The scan also stops at the first never-played toy after selecting it. Example:
        // times [500, 300, MinValue, 100] give index 2.
        ToyController result = toyRndList[0];
        int resultTime = GetPlayTime(result);
        if (resultTime > int.MinValue)
        {
            for (int i = 1; i < toyRndList.Count; i++)
            {
                int t = GetPlayTime(toyRndList[i]);
                if (t < resultTime)
                {
                    result = toyRndList[i];
                    resultTime = t;
                }

                if (t == int.MinValue)
                    break;
            }
        }

        // Setting CurrentDecorId restricts IsDecorReady to this toy's decor.
        CurrentDecorId = result.DecorId;
        SetCurrentLastToy(CurrentDecorId);
        return result;
    }

    /// <summary>
    /// In a location that is neither garden nor house, nothing is remembered.
    /// </summary>
    private void SetCurrentLastToy(int decorID)
    {
        if (ScenesInfo.CurrentScene.IsLocationGarden)
        {
            LastShowedGardenToyReminder = decorID;
        }
        else if (ScenesInfo.CurrentScene.IsLocationHouse)
        {
            LastShowedHouseToyReminder = decorID;
        }
    }

    private int GetCurrentLastToyReminder()
    {
        int lastToySaved = 0;
        if (ScenesInfo.CurrentScene.IsLocationGarden)
        {
            lastToySaved = LastShowedGardenToyReminder;
        }
        else if (ScenesInfo.CurrentScene.IsLocationHouse)
        {
            lastToySaved = LastShowedHouseToyReminder;
        }

        return lastToySaved;
    }


    /// <summary>
    /// Gives the seconds left on the cooldown after the newest play, clamped so neither elapsed
    /// time nor the result goes below 0.
    /// </summary>
    public int GetTimeToNextAutoIncrement()
    {
        int lastPlayTime = LastPlayTime > int.MinValue ? LastPlayTime : 0;
        int elapsedTime = Mathf.Max(0, ZalmeNex.DorbeVan.GetTimestamp() - lastPlayTime);

        return Mathf.Max(0, SettingsLibrary.Instance.client.InteractionDropCooldown - elapsedTime);
    }

    public void Clear()
    {
        DayBegin = 0;
        HardRewardPerDay = 0;
        LastShowedHouseToyReminder = 0;
        LastShowedGardenToyReminder = 0;
        _lastPlayDecorList.Clear();
    }
}
