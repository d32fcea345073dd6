/*
 * Describes pet skins with their owner pet, rarity, order and default and local flags, and groups
 * them by rarity. PetSkinLibItem satisfies IBundleLoadable with its id, asset link and local flag,
 * but returns an empty asset name. PetSkinLibrary is created lazily through Instance and answers
 * queries by id, by rarity, or by whether a skin has one of the event rarities.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class PetSkinLibItem : BaseLibItem, IBundleLoadable
{
    public int pet;
    public int rarity;
    public string asset;
    public bool isDefault;
    public bool isLocal;
    public int order;

    public override void Init()
    {
    }

    public string GetAssetName()
    {
        return string.Empty;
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

    /// <summary>
    /// Casts the stored int to the enum; a value outside the enum still casts but matches no named
    /// member.
    /// </summary>
    public PetSkinLibrary.Rarity Rarity { get { return (PetSkinLibrary.Rarity)rarity; } }
}

[Serializable]
public class PetSkinLibrary : BaseLibrary
{
    public enum Rarity
    {
        None = 0,
        Simple = 1,
        /// <summary>
        /// Common is another name for Simple; both are 1.
        /// </summary>
        Common = Simple,
        Rare = 2,
        Great = 3,
        Legendary = 4,
        HalloweenEvent = 5,
        HalloweenChest = 6,
    }
    
    private static PetSkinLibrary _instance;

    /// <summary>
    /// The private constructor records itself, so Instance creates the object only on first access.
    /// </summary>
    private PetSkinLibrary()
    {
        _instance = this;
    }

    public PetSkinLibItem GetItem(int id)
    {
        return (PetSkinLibItem)GetBaseItem(id);
    }

    public List<PetSkinLibItem> GetItemsByRarity(Rarity rarity)
    {
        List<PetSkinLibItem> skinsByRarity = new List<PetSkinLibItem>();
        foreach (KeyValuePair<int, BaseLibItem> item in itemsDict)
        {
            PetSkinLibItem libItem = (PetSkinLibItem) item.Value;
            // The raw int is compared, so Common and Simple select the same skins.
            if (libItem.rarity == (int) rarity)
            {
                skinsByRarity.Add(libItem);
            }            
        }

        return skinsByRarity;
    }

    public static PetSkinLibrary Instance
    {
        get
        {
            // Lazy creation relies on the constructor setting _instance.
            return _instance ?? (new PetSkinLibrary());
        }
        
    }

    public List<PetSkinLibItem> GetItems()
    {
        return GetItems<PetSkinLibItem>();
    }

    public bool IsEventSkin(int id)
    {
        // Unknown ids return false; only the two Halloween rarities count as event skins, the same
        // rule that IsEventRarity applies.
        PetSkinLibItem skin = GetItem(id);
        if (skin == null)
        {
            return false;
        }

        switch (skin.Rarity)
        {
            case Rarity.HalloweenEvent:
            case Rarity.HalloweenChest:
                return true;
        }

        return false;
    }

    public bool IsEventRarity(Rarity r)
    {
        switch (r)
        {
            case Rarity.HalloweenEvent:
            case Rarity.HalloweenChest:
                return true;
        }

        return false;
    }
}
