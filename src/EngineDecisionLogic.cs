using System;

/// <summary>
/// Decision logic of a bot run (BotGameMainFlow): there is nobody to ask, so no window opens,
/// every boost request is declined and the stored callbacks are never called.
/// </summary>
public class EngineDecisionLogic : IDecisionLogic
{
    public void OnRestrictionFailed()
    {
    }

    public void ConfirmUseBoost(BoostLibItem boost, Action<bool> callback)
    {
        if (callback != null)
            callback(false);
    }

    public void SetBoostUsedCallback(Action<BoostLibItem> callback)
    {
    }

    public void SetBoostFromPetUsedCallback(Action<BoostLibItem> callback)
    {
    }

    public void SetCancelBoostCallback(Action<bool> callback)
    {
    }

    public void ClearCancelBoostCallback()
    {
    }

    public void OnAdditionalTurnClick()
    {
    }

    public void OnAdditionalTimeClick(Action callback = null)
    {
    }

    public void OnStrategyCheckFailed()
    {
    }

    public void CheckCanUseBoost(BoostLibItem boost, Action<bool> callback)
    {
        if (callback != null)
            callback(false);
    }

    public void CheckCanUseBoostFromPet(BoostLibItem boost, Action<bool> callback)
    {
        if (callback != null)
            callback(false);
    }
}
