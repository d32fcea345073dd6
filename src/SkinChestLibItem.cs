/*
 * Skin chest entry that, right after Unity deserializes it, merges its list of drops into the
 * single allDrop summary that SkinChestLibrary searches by skin and rarity.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


[System.Serializable]
public class SkinChestLibItem : BaseLibItem, ISerializationCallbackReceiver
{
    public int type;
    public List<DropData> drop;
    public DropData allDrop;

    public SkinChestLibItem()
    {
        allDrop = new DropData();
    }

    public override void Init()
    {
        
    }

    public void OnAfterDeserialize()
    {
        // For each of skin, skinRarity, currency and boost, the last drop with a non-empty array
        // wins, and its array is assigned by reference: if drop[0] has two skins and drop[1] has
        // three, allDrop ends with drop[1]'s three.
        foreach (var dropItem in drop)
        {
            if (dropItem.data.skin != null && dropItem.data.skin.Length != 0)
            {
                allDrop.data.skin = dropItem.data.skin;
            }
            if (dropItem.data.skinRarity != null && dropItem.data.skinRarity.Length != 0)
            {
                allDrop.data.skinRarity = dropItem.data.skinRarity;
            }
            if (dropItem.data.currency != null && dropItem.data.currency.Length != 0)
            {
                allDrop.data.currency = dropItem.data.currency;
            }
            if (dropItem.data.boost != null && dropItem.data.boost.Length != 0)
            {
                allDrop.data.boost = dropItem.data.boost;
            }
        }
    }

    public void OnBeforeSerialize()
    {
    }
}
