/*
 * Describes pets and reads their asset, color and feed settings. PetLibItem satisfies
 * IBundleLoadable with a prefab name built from its id, its asset link and a local flag.
 * PetLibrary returns all pets or one by id, and supplies defaults when an item or its arrays are
 * missing.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class PetLibItem : AssetLibItem, IBundleLoadable
{
    public string[] defaultNameList;
    public string defaultName;
    public int[] location;
    public int[] colors;
    public int[] feed;
    public bool isLocal;

    public override void Init()
    {

    }

    public string GetAssetName()
    {
        // Example: id 3 gives pet_3.prefab.
        return string.Format("pet_{0}.prefab", id);
    }

    public int GetID()
    { 
        return id;
    }

    public string GetLink()
    {
        return asset;
    }

    public bool IsLocal()
    {
        return isLocal;
    }
}

[Serializable]
public class PetLibrary : BaseLibrary
{
    public const int CAT = 2;
    public const int DOG = 3;
    public const int RABBIT = 4;

    public static readonly PetLibrary Instance = new PetLibrary();

    public List<PetLibItem> GetAll()
    {
        // Every stored item must be a PetLibItem, or Cast throws while the list is built.
        return itemsDict.Values.Cast<PetLibItem>().ToList();
    }

    public PetLibItem GetItem(int id)
    {
        return (PetLibItem)GetBaseItem(id);
    }

    public int GetPetColor(int petId)
    {
        PetLibItem petItem = GetItem(petId);

        if (petItem == null)
        {
            return 0;
        }

        // Only the first color counts; a missing pet or an empty array gives 0.
        if (petItem.colors == null || petItem.colors.Length == 0)
        {
            return 0;
        }
            
        int color = petItem.colors[0];
        return color;
    }

    public int GetPetFeed(int petId)
    {
        PetLibItem petItem = GetItem(petId);

        if (petItem == null)
        {
            return 1;
        }

        // Missing pet or feed data defaults to 1 rather than 0; otherwise the first entry is used.
        if (petItem.feed == null || petItem.feed.Length == 0)
        {
            return 1;
        }

        int maxFeedCount = petItem.feed[0];
        return maxFeedCount;
    }

    public int[] GetPetColors(int petId)
    {
        PetLibItem petItem = GetItem(petId); 
        if (petItem == null)
        {
            // Unlike GetPetColor, this returns null for an unknown pet, and otherwise the array
            // itself, which may be null.
            return null;
        }

        return petItem.colors;
    }
}
