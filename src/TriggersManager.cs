using System;

/// <summary>
/// The source of pet phrase triggers: raises a trigger when a game event matches one of the
/// phrase trigger library's items. Level, quest, decor and payment triggers are urgent (priority
/// 2: they wait for the location); a pet entering a decor's area is not, and that pet speaks.
/// </summary>
public class TriggersManager
{
    public static readonly TriggersManager Instance = new TriggersManager();

    public event Action<TriggerInfo> OnTriggerActivate;

    private TriggersManager()
    {
        var library = PhraseTriggerLibrary.Instance;
        LevelRoundFlow.LevelComplete += level => Raise(library.FindItemForLevelCompleteEvent(), 2, 0);
        LevelRoundFlow.LevelFailed += level => Raise(library.FindItemForLevelFailedEvent(), 2, 0);
        QuestWindow.OnQuestComplete += questId => Raise(library.FindItemForQuestCompleteEvent(questId), 2, 0);
        ChangeDecorWindow.OnItemConfirmed += (decorId, style) => Raise(library.FindItemByDecorId(decorId) ?? library.FindItemForDecorBuyEvent(), 2, 0);
        ToyController.OnAreaEnter += (decorId, petId) => Raise(library.FindItemForDecorAreaEnterEvent(decorId), 1, petId);
        IAPManager.Instance.OnPurchaseProcessed += (bankId, productId, result) =>
        {
            if (result == PurchaseResult.success)
                Raise(library.FindItemForPurchaseDoneEvent(), 2, 0);
        };
    }

    /// <summary>
    /// Raises the trigger item (nothing when null) after the settings' phrase delay.
    /// </summary>
    public void Raise(PhraseTriggerLibItem item, int priority, int targetPetId)
    {
        if (item != null && OnTriggerActivate != null)
            OnTriggerActivate(new TriggerInfo { triggerId = item.id, priority = priority, targetPetId = targetPetId, delay = SettingsLibrary.Instance.client.petPhraseDelay });
    }
}
