using System;
using System.Collections.Generic;

/// <summary>
///  Инетерфейс для работы с системой вирусного маркетинга на платформах.
/// </summary>
public interface IViralityManager {

    //Free lives & boosts

    List<DropData> LoginRewardDrop { get; }
    bool IsViralityEnabled { get; }
    int LoginRewardCurrencyCount { get; }
    bool HasFreeBoosts { get; }
    bool HasFreeLives { get; }
    bool HasLoginRewards { get; }

    void AskFreeBoost(Action onSuccess);
    /// <summary>
    /// onFail and onLoginSuccess default to null, so implementations must check them before
    /// calling.
    /// </summary>
    void AskFreeLive(Action onSuccess, Action onFail = null, Action onLoginSuccess = null);
    void MarkRewardsAsReceived();
}
