using System;

[Serializable]
public class AchievementsLibItem : BaseLibItem
{
    public string title;
    public string complete;
    public string noComplete;
    public AchievementValue value;

    public override void Init()
    {
    }

    [Serializable]
    public class AchievementValue
    {
        /// <summary>
        /// The quest whose completion completes the achievement; 0 when it is a decor achievement.
        /// </summary>
        public int completeQuest;
        public AchieveDecorData[] decor;
        public PlatformId[] achiveId;
        public string previewId;
        public DropData[] drop;
    }

    /// <summary>
    /// The achievement's id on one platform's service ("and" is Play Games).
    /// </summary>
    [Serializable]
    public class PlatformId
    {
        public string platform;
        public string data;
    }
}
