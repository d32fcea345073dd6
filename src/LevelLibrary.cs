/// <summary>
/// Keeps the level items in a single shared instance, along with the level type names and the
/// restriction, grading and field-size constants; a level is found by id, by order and type, or as
/// the last level.
/// </summary>
[System.Serializable]
public class LevelLibrary : BaseLibrary
{
	public static class LevelType
	{
		public const string UNDEFINED = "undefined";
		public const string SIMPLE = "simple";
		public const string EVENT = "event";
		public const string SUPER = "super";
	}

	public const int RESTRICTION_TYPE_TURN = 1;
	public const int GRADING_COUNT = 3;
	public const int FIELD_MAX_ROW_COUNT = 8;
	public const int FIELD_MAX_COL_COUNT = 10;

	public static readonly LevelLibrary Instance = new LevelLibrary();

	public LevelLibItem GetItem(int id)
	{
		return (LevelLibItem) GetBaseItem(id);
	}

	public LevelLibItem GetItemByOrder(int order, string type = LevelType.SIMPLE)
	{
		if (itemsDict == null)
		{
			UnityEngine.Debug.LogWarning("current level order: " + order + " lib levels null!");
		}

		foreach (System.Collections.Generic.KeyValuePair<int, BaseLibItem> kvp in itemsDict)
		{
			LevelLibItem it = kvp.Value as LevelLibItem;
			// Because Type turns undefined into simple, levels whose stored type is undefined
			// match the default SIMPLE lookup.
			if (it.order == order && it.Type == type)
			{
				return it;
			}
		}

		return null;
	}

	public System.Collections.Generic.List<LevelLibItem> Items
	{
		get
		{
			return GetItems<LevelLibItem>();
		}
	}

	public LevelLibItem GetLastLevel()
	{
		// Reads the key equal to the number of loaded levels, so it depends on ids running from 1
		// without gaps; with 120 levels it returns id 120.
		return itemsDict[itemsDict.Count] as LevelLibItem;
	}
}
