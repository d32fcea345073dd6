/*
 * Tracks which pet skins the player has acquired and which of them are still flagged as not
 * applied, both as sets of skin ids. Library skins marked default are acquired from construction
 * on, and loading from save or sync adds ids to both sets without removing any. A new acquisition
 * raises an event once per skin; applying a flagged skin removes the flag, then saves and requests
 * a sync.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Garmerel.Server;
using UnityEngine;
using static PetSkinLibrary;

public class UserPetSkinData
{
    /// <summary>
    /// Raised with the skin id only when AddSkin adds a skin not yet held.
    /// </summary>
    public event Action<int> OnSkinAquired;
    private HashSet<int> _aquiredSkins = new HashSet<int>();
    private HashSet<int> _notAppliedSkins = new HashSet<int>();

    public UserPetSkinData()
    {
        //Default skins
        List<PetSkinLibItem> allDefaults = PetSkinLibrary.Instance.GetItems().FindAll(o => o.isDefault == true);
        foreach(PetSkinLibItem skin in allDefaults)
        {
            _aquiredSkins.Add(skin.id);
        }
    }

    public PetSkinSaveData CreateSave()
    {
        return new PetSkinSaveData()
        {
            aquiredIds = _aquiredSkins.ToArray(),
            notAppliedIds = _notAppliedSkins.ToArray()
        };
    }

    /// <summary>
    /// Save data and sync share the same merging path.
    /// </summary>
    public void LoadFromSave(PetSkinSaveData data)
    {
        LoadFromSync(data.aquiredIds, data.notAppliedIds);
    }

    public void LoadFromSync(int[] aquiredSkins, int[] notAppliedSkins)
    {
        AddSkinsToList(_aquiredSkins, aquiredSkins);
        AddSkinsToList(_notAppliedSkins, notAppliedSkins);
    }

    private void AddSkinsToList(HashSet<int> fillList, int[] sourceList)
    {
        // A null array is treated as empty.
        if (sourceList == null)
            return;

        foreach (int skinID in sourceList)
        {
            fillList.Add(skinID);
        }
    }

    public bool TestSkinIsAquired(int skinID)
    {
        return _aquiredSkins.Contains(skinID);
    }

    #region AddSkin
    public void AddSkin(int id)
    {
        if (_aquiredSkins.Contains(id))
        {
            return;
        }
        _aquiredSkins.Add(id);

        if (OnSkinAquired != null)
            OnSkinAquired.Invoke(id);
    }
    #endregion

    #region IsAquired
    public bool IsAquired(int id)
    {
        return _aquiredSkins.Contains(id);
    }
    #endregion

    #region IsAllAquiredByType
    /// <summary>
    /// Removes acquired skins from the rarity's list and reports whether none remain; a rarity with
    /// no skins counts as fully acquired.
    /// </summary>
    public bool IsAllAquiredByType(Rarity rarity)
    {
        List<PetSkinLibItem> allFreeItems = PetSkinLibrary.Instance.GetItemsByRarity(rarity);
        allFreeItems.RemoveAll(o => IsAquired(o.id));
        return allFreeItems.Count == 0;
    }
    #endregion

    #region get all skinids
    /// <summary>
    /// Returns the set held by this object, so changes made by the caller alter its state.
    /// </summary>
    public HashSet<int> GetSkinIds()
    {
        return _aquiredSkins;
    }
    #endregion

    #region Not Applied Skins
    public void AddNotAppliedSkin(int id)
    {
        _notAppliedSkins.Add(id);
    }
    public bool IsNotApplied(int id)
    {
        return _notAppliedSkins.Contains(id);
    }

    public bool IsNotAppliedExist()
    {
        return _notAppliedSkins != null && _notAppliedSkins.Count > 0;
    }

    /// <summary>
    /// Ids not flagged as not applied are ignored without saving or syncing.
    /// </summary>
    public void ApplySkin(int id)
    {
        if (!_notAppliedSkins.Contains(id))
            return;

        _notAppliedSkins.Remove(id);
        UserData.Instance.Save();
        RequestSync.Default();
    }

    public HashSet<int> GetNotAppliedSkins()
    {
        return _notAppliedSkins;
    }
    #endregion

    public Rarity GetSkinRarity(int id)
    {
        PetSkinLibItem lib = PetSkinLibrary.Instance.GetItem(id);

        // Unknown skin ids report Common.
        if (lib == null)
            return Rarity.Common;

        return lib.Rarity;
    }
}
