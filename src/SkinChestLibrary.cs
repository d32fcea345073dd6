/*
 * Singleton library of skin chests that answers which chest types can yield a given skin.
 * GetChestTypes joins the rarity-based and skin-id-based searches, both of which scan each chest's
 * merged allDrop and skip chests whose type is 0.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class SkinChestLibrary : BaseLibrary
{
    public static SkinChestLibrary Instance = new SkinChestLibrary();

    public enum ChestType
    {
        Simple = 1,
        Rare = 2,
        Great = 3,
    }

    public SkinChestLibItem GetItem(int id)
    {
        return (SkinChestLibItem)GetBaseItem(id);
    }

    /// <summary>
    /// Returns the first chest in dictionary enumeration order whose type matches, or null when
    /// none does; if several chests share a type, which one comes back depends on that order.
    /// </summary>
    public SkinChestLibItem GetItemByType(ChestType type)
    {
        int typeIndex = (int)type;
        foreach (var item in itemsDict)
        {
            var chest = (SkinChestLibItem)item.Value;
            if (chest.type == typeIndex)
            {
                return chest;
            }
        }
        return null;
    }

    public List<SkinChestLibItem> GetItems()
    {
        return GetItems<SkinChestLibItem>();
    }

    public List<ChestType> GetChestTypes(PetSkinLibrary.Rarity skinRarity, int skinId)
    {
        // Rarity matches come first in the result, and skin-id matches are appended only if not
        // already present: with rarity giving [Rare] and skin id giving [Rare, Great], the result
        // is [Rare, Great].
        List<ChestType> chestTypes = GetChestTypesForSkinRarity(skinRarity);
        var chestTypesForSkin = GetChestTypesForSkin(skinId);
        foreach (var chest in chestTypesForSkin)
        {
            if(!chestTypes.Contains(chest))
            chestTypes.Add(chest);
        }
        return chestTypes;
    }

    public List<ChestType> GetChestTypesForSkinRarity(PetSkinLibrary.Rarity skinRarity)
    {
        var types = new List<ChestType>();
        foreach (SkinChestLibItem item in GetItems())
        {
            var data = item.allDrop.data;
            if (data.skinRarity != null && data.skinRarity.Length > 0)
            {
                foreach (DropData.Data.DropDataSkin skin in data.skinRarity)
                {
                    var r = (PetSkinLibrary.Rarity)skin.skinRarity;
                    // Type 0 has no ChestType member, so such chests never enter the result.
                    if (item.type == 0)
                    {
                        continue;
                    }
                    if (!types.Contains((ChestType)item.type) && r == skinRarity)
                    {
                        types.Add((ChestType)item.type);
                    }
                }
            }
        }
        return types;
    }

    public List<ChestType> GetChestTypesForSkin(int skinId)
    {
        var types = new List<ChestType>();
        foreach (SkinChestLibItem item in GetItems())
        {
            var data = item.allDrop.data;
            if (data.skin != null && data.skin.Length > 0)
            {
                foreach (DropData.Data.DropDataSkinPet skin in data.skin)
                {
                    if (item.type == 0)
                    {
                        continue;
                    }
                    // A chest type is added once, the first time any of its listed skins has the
                    // requested id.
                    if (!types.Contains((ChestType)item.type) && skin.id == skinId)
                    {
                        types.Add((ChestType)item.type);
                    }
                }
            }
        }
        return types;
    }
}
