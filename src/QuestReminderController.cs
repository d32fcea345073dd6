using System.Collections.Generic;

/// <summary>
/// Reminder on the quest button. Actions (joining the game, a level won or lost, a quest done) are
/// queued statically, because most happen while no location is loaded. The mark shows while an
/// action is queued and the player can pay for the current quest; once the quest is out of reach
/// the queue is dropped. A tutorial can lock the mark off.
/// </summary>
public class QuestReminderController : ReminderControllerBase
{
    private static readonly List<QuestReminderType> _actions = new List<QuestReminderType>();

    private bool _isLocked;

    public static void AddAction(QuestReminderType action)
    {
        _actions.Add(action);
    }

    public void LockHint()
    {
        _isLocked = true;
        UpdateReminder();
    }

    public void UnlockHint()
    {
        _isLocked = false;
        UpdateReminder();
    }

    protected override bool CheckCondition()
    {
        QuestLibItem quest = UserData.Instance.quest.GetCurrentQuest();
        if (quest == null || !UserData.Instance.money.TestCovers(quest.Price))
        {
            _actions.Clear();
            return false;
        }

        return !_isLocked && _actions.Count > 0;
    }
}
