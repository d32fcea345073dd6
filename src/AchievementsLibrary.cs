using System;
using System.Linq;

[Serializable]
public class AchievementsLibrary : BaseLibrary
{
    public static readonly AchievementsLibrary Instance = new AchievementsLibrary();

    public AchievementsLibItem GetItem(int id)
    {
        return (AchievementsLibItem)GetBaseItem(id);
    }

    /// <summary>
    /// The achievement that asks for this decor, or null.
    /// </summary>
    public AchievementsLibItem GetItemByDecorId(int decorId)
    {
        return GetItems<AchievementsLibItem>().Find(item => item.value != null && item.value.decor != null
            && item.value.decor.Any(decor => decor.id == decorId));
    }

    /// <summary>
    /// The achievement completed by this quest, or null.
    /// </summary>
    public AchievementsLibItem GetItemByQuestId(int questId)
    {
        return GetItems<AchievementsLibItem>().Find(item => item.value != null && item.value.completeQuest == questId);
    }
}
