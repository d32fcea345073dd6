/*
 * Declares level decisions: boost checks and confirmations answered through Action<bool>
 * callbacks, registration of boost-used and cancel handlers, and reactions to failed restrictions
 * or strategy checks and to extra turn or time clicks.
 */
using System;

public interface IDecisionLogic {
    void OnRestrictionFailed();
    void ConfirmUseBoost(BoostLibItem boost, Action<bool> callback);
    void SetBoostUsedCallback(Action<BoostLibItem> callback);
    void SetBoostFromPetUsedCallback(Action<BoostLibItem> callback);
    void SetCancelBoostCallback(Action<bool> callback);
    void ClearCancelBoostCallback();
    void OnAdditionalTurnClick();
    void OnAdditionalTimeClick(Action callback = null);
    void OnStrategyCheckFailed();
    void CheckCanUseBoost(BoostLibItem boost, Action<bool> callback);
    void CheckCanUseBoostFromPet(BoostLibItem boost, Action<bool> callback);
}
