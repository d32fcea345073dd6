/*
 * Keeps an open counter per chest and the time of the last drop. Save data and sync are read the
 * same way: the drop time is overwritten and each listed chest's counter replaces or adds to the
 * stored one, while chests absent from the data keep their counts. CreateSave writes every counter
 * back as a list of chest entries.
 */
using System.Collections.Generic;
using ZalmeNex;
using UnityEngine;

public class UserSkinChestData
{
    private int _lastDropTime;
    private Dictionary<int, int> chestCounter = new Dictionary<int, int>();

    public UserSkinChestData()
    {
    }

    /// <summary>
    /// A chest with no entry or a zero count counts as a first open.
    /// </summary>
    public bool IsFirstOpen(int chestId)
    {
        if(chestCounter.ContainsKey(chestId))
        {
            return chestCounter[chestId] == 0;
        }
        return true;
    }

    public int GetLastDropTime()
    {
        return _lastDropTime;
    }

    /// <summary>
    /// Throws for a chest id that was never counted or loaded.
    /// </summary>
    public int GetCounter(int chestId)
    {
        return chestCounter[chestId];
    }

    public void UpdateTime()
    {
        _lastDropTime = PFExtension.GetTimestamp();
    }

    /// <summary>
    /// The first update for a chest stores 1; later ones add 1.
    /// </summary>
    public void UpdateCounter(int chestId)
    {
        if (!chestCounter.ContainsKey(chestId))
        {
            chestCounter.Add(chestId, 1);
        }
        else
        {
            chestCounter[chestId]++;
        }
    }

    public void LoadFromSave(SkinChestSaveData data)
    {
        _lastDropTime = data.lastDropTime;
        // A null chest list leaves counters unchanged.
        if (data.chestInfo != null)
        {
            foreach (var chest in data.chestInfo)
            {
                if (!chestCounter.ContainsKey(chest.chestId))
                {
                    chestCounter.Add(chest.chestId, chest.chestCounter);
                }
                else
                {
                    chestCounter[chest.chestId] = chest.chestCounter;
                }
            }
        }
    }

    public void LoadFromSync(SkinChestSaveData data)
    {
        _lastDropTime = data.lastDropTime;
        if (data.chestInfo != null)
        {
            foreach (var chest in data.chestInfo)
            {
                if (!chestCounter.ContainsKey(chest.chestId))
                {
                    chestCounter.Add(chest.chestId, chest.chestCounter);
                }
                else
                {
                    chestCounter[chest.chestId] = chest.chestCounter;
                }
            }
        }
    }

    public SkinChestSaveData CreateSave()
    {
        List<SkinChestSaveData.ChestInfo> infoArr = new List<SkinChestSaveData.ChestInfo>();
        foreach (var info in chestCounter)
        {
            infoArr.Add(
                new SkinChestSaveData.ChestInfo
                {
                    chestId = info.Key,
                    chestCounter = info.Value
                }
            );
        }
        return new SkinChestSaveData()
        {
            lastDropTime = _lastDropTime,
            chestInfo = infoArr.ToArray()
        };
    }

    /// <summary>
    /// Only the drop time is cleared; chest counters stay.
    /// </summary>
    public void Reset()
    {
        _lastDropTime = 0;
    }
}
