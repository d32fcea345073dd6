/*
 * Keeps the pets the player owns, keyed by pet id, with each pet's name and chosen skin. Save data
 * and server sync both go through the same private add routine, which ignores ids already held, so
 * loading merges into the current set instead of replacing it. Skin changes raise an event, then
 * save and request a sync, while name changes only save. Clear can keep the donat pets and drop
 * the rest.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Garmerel.Server;
using UnityEngine;

public class UserPetData
{
    /// <summary>
    /// Arguments are pet id, previous skin id and new skin id.
    /// </summary>
    public event Action<int, int, int> OnActiveSkinChanged;
    private readonly Dictionary<int, SinglePetData> _enabled = new Dictionary<int, SinglePetData>();

    public class SinglePetData
    {
        public int id;
        public string name;
        public int skinId;

        public SinglePetData(int id, string name, int skinId)
        {
            this.id = id;
            this.name = name;
            this.skinId = skinId;
        }
    }

    public UserPetData()
    {
    }

    public void LoadFromSave(List<PetSaveData> list)
    {
        foreach (var petSaveData in list)
        {
            TryAdd(petSaveData.id, petSaveData.name, petSaveData.skinId);
        }
    }

    public void LoadFromSync(SyncResponse.SyncGame.SyncGamePets[] list)
    {
        foreach (var item in list)
        {
            TryAdd(item.id, item.petName, item.skinId);
        }
    }

    /// <summary>
    /// Returns false and changes nothing when the id is already held. The first pet added while
    /// PetForLevel is below 1 becomes PetForLevel. A skinId of 0 is replaced with the pet's default
    /// skin.
    /// </summary>
    private bool TryAdd(int id, string name = "Default", int skinId = 0)
    {
        if (IsEnabled(id))
        {
            return false;
        }

        if (UserData.Instance.PetForLevel < 1)
        {
            UserData.Instance.PetForLevel = id;
        }

        if(skinId == 0)
        {
            skinId = PetSkinHelper.GetDefaultSkinID(id);
        }

        _enabled.Add(id, new SinglePetData(id, name, skinId));

        return true;
    }

    #region Skins
    /// <summary>
    /// Only an owned pet's skin is changed and announced; the save and sync request run even when
    /// the pet is not held.
    /// </summary>
    public void SetSkin(PetSkinLibItem libItem)
    {
        if (IsEnabled(libItem.pet))
        {
            int oldSkin = _enabled[libItem.pet].skinId;
            _enabled[libItem.pet].skinId = libItem.id;
            if (OnActiveSkinChanged != null)
                OnActiveSkinChanged.Invoke(libItem.pet, oldSkin, libItem.id);
        }
        UserData.Instance.Save();
        RequestSync.Default();
    }
    #endregion

    #region IsEnabled

    public bool IsEnabled(int id)
    {
        return _enabled.ContainsKey(id);
    }
    #endregion

    #region Is Donat Pet
    /// <summary>
    /// Only ids 5, 7 and 9 count; every other id returns false.
    /// </summary>
    public bool IsDonatPet(int id)
    {
        switch (id)
        {
            case 5:
            case 7:
            case 9:
                {
                    return true;
                }
            default :
            {
                return false;
            }
        }
    }
    #endregion

    #region Add
    /// <summary>
    /// No skin id is passed, so the pet gets its default skin; saving happens only when the pet was
    /// really added and needSave is true.
    /// </summary>
    public void Add(int id, string name = "Default", bool needSave = true)
    {
        if (TryAdd(id, name) && needSave)
        {
            UserData.Instance.Save();
        }
    }
    #endregion

    #region GetAllEnabled
    public List<int> GetAllEnabled()
    {
        return _enabled.Keys.ToList();
    }
    #endregion

    #region GetName

    public string GetName(int id)
    {
        SinglePetData p = null;
        _enabled.TryGetValue(id, out p);

        if (p != null)
        {
            return p.name;
        }

        return string.Empty;
    }
    #endregion

    #region Set Name
    public void SetName(int id, string name)
    {
        if (IsEnabled(id))
        {
            _enabled[id].name = name;
        }
        UserData.Instance.Save();
    }
    #endregion

    #region Get skin
    public int GetSkin(int id)
    {
        SinglePetData p = null;
        _enabled.TryGetValue(id, out p);

        if (p == null)
            return PetSkinHelper.GetDefaultSkinID(id);

        return p.skinId;
    }
    #endregion

    #region GetPetIdByPhrase
    /// <summary>
    /// Returns the phrase's pet id when that pet is owned, otherwise 0.
    /// </summary>
    public int GetPetIdByPhrase(PhraseLibItem phrase)
    {
        return _enabled.Keys.FirstOrDefault(o => o == phrase.pet);
    }
    #endregion

    #region RemovePet
    public void RemovePet(int petId)
    {
        _enabled.Remove(petId);
    }
    #endregion

    #region Clear
    /// <summary>
    /// With false, only ids that IsDonatPet rejects are removed; the pairs are copied to an array
    /// first because removing from a dictionary while enumerating it throws.
    /// </summary>
    public void Clear(bool clearDonatPets = true)
    {
        
        if (clearDonatPets)
            _enabled.Clear();
        else
        {
            var petIdsForRemove = _enabled.Where(o => !IsDonatPet(o.Key)).ToArray();
            foreach (var valuePair in petIdsForRemove)
            {
                _enabled.Remove(valuePair.Key);
            }
        }
    }
    #endregion
}
