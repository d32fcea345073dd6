/*
 * Singleton skin library with a typed lookup by id; three of its constants are used in
 * QuestLibrary.QUESTS_NOT_REMOVE_SKIN.
 */
using UnityEngine;

[System.Serializable]
public class SkinLibrary : BaseLibrary
{
    public readonly static SkinLibrary Instance = new SkinLibrary();
    
	public SkinLibItem GetItem(int id) {
	  	return (SkinLibItem)GetBaseItem(id);
	}


    public const int STORM = 19;

    public const int CAT_SMOKE = 22;
    public const int DOG_SMOKE = 23;
    public const int RABBIT_SMOKE = 24;
}
