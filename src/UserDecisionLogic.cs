/*
 * Decision logic for interactive play. It handles a failed restriction by pausing and showing a
 * window chosen by the failure type, then either continues the level or ends it as a loss. It
 * answers boost queries from the player's stock without prompting. Boost selection callbacks are
 * handed to LevelScreen, and the cancel, extra-turn, extra-time and strategy-failure hooks do
 * nothing.
 */
using System;

public class UserDecisionLogic : IDecisionLogic
{
    private MainLogic _mainLogic;
    
    public UserDecisionLogic(MainLogic mainLogic)
    {
        this._mainLogic = mainLogic;
    }
    
    public void OnRestrictionFailed()
    {
        // The windows report whether the player continued and how many extra turns to grant.
        // Continuing reverts the failed restrictions; declining ends the level.
        Action<bool, int> restorePlayCallback = (isSuccessPopup, additionalTurnsCount) =>
        {
            if (isSuccessPopup)
            {
                _mainLogic.RevertFailedRestrictions(additionalTurnsCount);
            }
            else
            {
                OnFailConfirmed();
            }

            _mainLogic.Resume();
        };

        void OnFailConfirmed()
        {
            _mainLogic.Resume();
            _mainLogic.Level.AbortPlaying(0);
            _mainLogic.isFinished = true;
            _mainLogic.isSuccess = false;
        }

        switch (_mainLogic.Level.FailedRestrictionType)
        {
            case 1: // bomb
            {
                _mainLogic.Pause();
                WindowsManager.Instance.ShowBombExplosionWindow(_mainLogic.Level, restorePlayCallback);
                break;
            }
            case 2:
            case 3:
            case 4:
            { // out of turns
                _mainLogic.Pause();
                WindowsManager.Instance.ShowOutTurnsWindow(_mainLogic.Level, restorePlayCallback);
                break;
            }
            case 0:
            { // locust fail
                _mainLogic.Pause();
                WindowsManager.Instance.ShowLocustFailWindow(_mainLogic.Level, restorePlayCallback);
                break;
            }
            // Unknown failure types end the level as a loss at once, without a window or a pause.
            default:
            {
                OnFailConfirmed();
                break;
            }
        }
    }

    /// <summary>
    /// Approves at once and calls back synchronously, so the caller's continuation runs inside this
    /// call.
    /// </summary>
    public void ConfirmUseBoost(BoostLibItem boost, Action<bool> callback)
    {
        callback(true);
    }

    public void SetBoostUsedCallback(Action<BoostLibItem> callback)
    {
        LevelScreen.Instance.OnBoostUsedCallback = callback;
    }
    
    public void SetBoostFromPetUsedCallback(Action<BoostLibItem> callback)
    {
        LevelScreen.Instance.OnBoostFromPetUsedCallback = callback;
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

    /// <summary>
    /// When the stock is empty, the callback is never invoked, so the caller's continuation does
    /// not run and no boost becomes active.
    /// </summary>
    public void CheckCanUseBoost(BoostLibItem boost, Action<bool> callback)
    {
        Action<bool> returnResult = (isEnoughMoney) =>
        {
            callback(isEnoughMoney);
        };

        bool isEnoughBoost = UserData.Instance.boost.GetCount(boost.id) > 0;
        if (isEnoughBoost)
        {
            returnResult(true);
        }
    }

    /// <summary>
    /// Unlike CheckCanUseBoost, this also reports false and accepts a null callback.
    /// </summary>
    public void CheckCanUseBoostFromPet(BoostLibItem boost, Action<bool> callback)
    {
        bool isEnoughBoost = UserData.Instance.boostsFromPets.GetCount(boost.id) > 0;
        if (callback != null) { callback(isEnoughBoost); }
    }
}
