/*
 * Holds the user's boost counts by boost id. Save and sync loads and AddBoost all add through
 * TryAdd, and DecrementBoost removes one at a time. Both changing methods raise onBoostChange;
 * AddBoost always saves, while DecrementBoost saves and syncs only on request.
 */
using System.Collections.Generic;
using Garmerel.Server;

public class UserBoostData
{
    public delegate void BoostChangeDelegate();
    public BoostChangeDelegate onBoostChange;
    
    private readonly Dictionary<int, int> _boosts = new Dictionary<int, int>();
	
    public UserBoostData()
    {
	}
	
    public void LoadFromSave(List<BoostSaveData> list)
    {
        foreach (var boostSave in list)
        {
            TryAdd(boostSave.id, boostSave.count);
        }
    }
    
    public void LoadFromSync(SyncResponse.SyncGame.SyncGameBoost[] list)
    {

        foreach (var boostLite in list)
        {
            TryAdd(boostLite.id, boostLite.count);
        }
    }

    /// <summary>
    /// Adds onto an existing count rather than replacing it, so loading onto filled data, or a list
    /// with a repeated id, sums the counts.
    /// </summary>
    private void TryAdd(int boostId, int count)
    {
        if (_boosts.ContainsKey(boostId))
        {
            _boosts[boostId] += count;
        }
        else
        {
            _boosts.Add(boostId, count);
        }
    }
	
    public void AddBoost(int boostId, int count, bool needCallAction = true)
    {
        TryAdd(boostId, count);  
        
        if(needCallAction)
            onBoostChange?.Invoke();
        
        UserData.Instance.Save();
    }

    public bool DecrementBoost(int boostId, bool isNeedSave)
    {
        // A missing id or a count of 0 returns false with no event or save.
        if (_boosts.ContainsKey(boostId) && _boosts[boostId] > 0)
        {
            _boosts[boostId]--;
            onBoostChange?.Invoke();
            
            if (isNeedSave)
            {
                UserData.Instance.Save();
                RequestSync.Default();
            }
            
            return true;
        }
        return false;
    }
    
    public int GetCount(int boostId)
    {
        return _boosts.ContainsKey(boostId) ? _boosts[boostId] : 0;
    }

    public Dictionary<int,int> GetAll()
    {
        // The live dictionary, not a copy.
        return _boosts;
    }

    public void Clear()
    {
        _boosts.Clear();
    }
}
