/// <summary>
/// Moments for quest reminders: joining, quest completion, level win or fail.
/// </summary>
public enum QuestReminderType {
    JoinInGame,
    QuestComplete,
    LevelWon,
    LevelFail
}
