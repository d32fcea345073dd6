/*
 * Holds pet phrases keyed by trigger and picks the pet that should speak. PhraseLibItem maps a
 * trigger to text from the matching phrase, passed through Macros.Pet. PhraseLibrary walks the
 * player's enabled pets in order and returns the first whose phrase item has non-empty text for
 * the trigger.
 */
using System;
using System.Collections.Generic;
using ZalmeNex;


[Serializable]
public class PhraseLibItem : BaseLibItem
{
    public int pet;
    public PetPhrase[] petPhrases;


    public override void Init()
    {

    }

    public string GetTextByTrigger(int trigger)
    {
        // No phrases at all yields an empty string, which GetItemByTriggerId treats as no match.
        if (petPhrases == null || petPhrases.Length == 0)
        {
            return string.Empty;
        }

        PetPhrase phrase = Array.Find(petPhrases, (p) =>
        {
            return p.phraseTrigger == trigger;
        });

        if (phrase.texts == null)
        {
            return string.Empty;
        }

        string txt = Macros.Pet(phrase.texts.GetRandomElement());
        return txt;
    }

}

[Serializable]
public class PhraseLibrary : BaseLibrary
{
    public static readonly PhraseLibrary Instance = new PhraseLibrary();

    public PhraseLibItem GetItem(int id)
    {
        return (PhraseLibItem)GetBaseItem(id);
    }

    public PhraseLibItem GetItemByTriggerId(int id)
    {
        // The order of enabled pets decides which pet wins when several have text for the trigger.
        List<int> petIds = UserData.Instance.pets.GetAllEnabled();
        for (int i = 0; i < petIds.Count; ++i)
        {
            var item = GetItemByPetId(petIds[i]);
            if (item == null)
            {
                continue;
            }
            if (item.GetTextByTrigger(id) != string.Empty)
            {
                return item;
            }
        }
        return null;
    }

    public PhraseLibItem GetItemByPetId(int petId)
    {
        // Returns the first phrase item for the pet; any others for the same pet are ignored.
        var phrases = GetItems<PhraseLibItem>();
        if (phrases == null || phrases.Count == 0)
        {
            return null;
        }
        var t = phrases.Find((p) => p.pet == petId);
        return t;
    }
}
