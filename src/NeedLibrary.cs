/*
 * Reads level, decor and pet requirements from serialized NeedData entries and merges them into
 * one Needs object. Each NeedData exposes its decor and pet ids as new lists. Needs collects the
 * ids from all entries, and its level check compares the required level with the player's current
 * level.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class NeedData
{
    [SerializeField]
    Data data;

    [SerializeField]
    int _id;

    public int LevelId { get { return data.levelId; } }

    public List<int> Decors()
    {
        List<int> decors = new List<int>(); 
        // A missing array yields an empty list rather than an exception.
        if (data.decor != null)
        {
            foreach (Data.NeedDecor item in data.decor)
            {
                decors.Add(item.id);
            }
        }

        return decors;
    }

    public List<int> Pets()
    {
        List<int> pets = new List<int>(); 
        if (data.pet != null)
        {
            foreach(Data.NeedPet item in data.pet)
            {
                pets.Add(item.petID);
            }
        }

        return pets;
    }

    [Serializable]
    struct Data
    {
        public int levelId;
        public NeedDecor[] decor;
        public NeedPet[] pet;

        [Serializable]
        public struct NeedDecor
        {
            public int id;
        }

        [Serializable]
        public struct NeedPet
        {
            public int petID;
        }
    }
}

public class Needs
{
    public int levelId;
    public List<int> decors = new List<int>();
    public List<int> pets = new List<int>();

    public Needs(NeedData[] data)
    {
        foreach(NeedData need in data)
        {
            // Only positive level ids count, and a later entry overwrites an earlier one; for
            // example, levels 3 then 5 leave levelId 5, and with no positive level it stays 0.
            if (need.LevelId > 0)
            {
                levelId = need.LevelId;
            }

            // Ids from all entries are appended in order, and duplicates are kept.
            foreach (int decorId in need.Decors())
            {
                decors.Add(decorId);
            }

            foreach (int petId in need.Pets())
            {
                pets.Add(petId);
            }
        }
    }

    public bool CheckLevel()
    {
        // True when the required level id is at most the current level's id, so a levelId of 0
        // passes for any current level id of 0 or more.
        return levelId <= UserData.Instance.levelProgress.GetCurrentLevel().id;
    }

    public bool CheckDecor()
    {
        return true;
    }

    public bool CheckPets()
    {
        return true;
    }

    public bool Check()
    {
        bool found = CheckLevel();
        found |= CheckDecor();
        found |= CheckPets();
        return found;
    }
}
