/*
 * Gates a toy behind a quest: the pet reminder needs the quest completed, and so do taps unless
 * only the reminder is restricted.
 */
using UnityEngine;

public class ToyControllerWithQuestRestriction : ToyController
{
    [SerializeField]
    private int _restrictionQuestID;

    [SerializeField]
    private bool _onlyReminderRestriction;

    protected override void Interaction()
    {
        if (!_onlyReminderRestriction && _restrictionQuestID > UserData.Instance.quest.GetLastCompleted())
        {
            return;
        }

        base.Interaction();
    }

    public override bool CanShowPetReminder()
    {
        return _restrictionQuestID <= UserData.Instance.quest.GetLastCompleted();
    }
}
