/*
 * Singleton catalog of animation entries. GetAnimIdsForPet picks out a pet's entries up to a given
 * id, and GetBoosts feeds those ids back through GetItem to gather all their boost records into
 * one list.
 */
using System;
using System.Collections.Generic;
[Serializable]
public class AnimationLibrary : BaseLibrary
{
    public static readonly AnimationLibrary Instance = new AnimationLibrary();

    /// <summary>
    /// Animation ids the dog plays by id (DogController); the animation data must keep them.
    /// </summary>
    public const int ANIMATION_6 = 6;
    public const int ANIMATION_7 = 7;
    public const int ANIMATION_8 = 8;
    public const int ANIMATION_9 = 9;
    public const int ANIMATION_10 = 10;

    public AnimationLibrary()
    {
    }

    public AnimationLibItem GetItem(int id)
    {
        return (AnimationLibItem)GetBaseItem(id);
    }

    public List<int> GetAnimIdsForPet(int petId, int animId)
    {
        var result = new List<int>();
        var items = GetItems<AnimationLibItem>();
        {
            foreach (var o in items)
            {
                // Keeps entries of the given pet whose id is at most animId: items 3, 5 and 8 for
                // pet 2 with animId 6 give [3, 5], in GetItems order.
                if (o.pet == petId && o.id <= animId)
                {
                    result.Add(o.id);
                }
            }
        }

        return result;
    }

    public List<BoostData> GetBoosts(int petId, int animId)
    {
        var result = new List<BoostData>();
        var animIdsForPet = GetAnimIdsForPet(petId, animId);

        if (animIdsForPet.Count == 0)
        {
            return result;
        }

        // Boosts from every matching entry are appended as they are, so the same boost id can
        // appear several times.
        for (var i = 0; i < animIdsForPet.Count; i++)
        {
            var item = GetItem(animIdsForPet[i]);

            if (item == null)
            {
                continue;
            }
            // Entries with null or empty boosts add nothing.
            if (item.boosts == null || item.boosts.Length == 0)
            {
                continue;
            }
            foreach (var boostData in item.boosts)
            {
                result.Add(boostData); 
            }
        }

        return result;
    }
}
