/*
 * Decides whether a turn can close after the player swaps or uses a boost, and raises the turn
 * events. OnUserMadeSwap and OnUserUsedBoost set flags that TryToEndTurn checks first.
 * TryToEndTurn then looks for available moves and reshuffles the board until moves exist or the
 * retry limit is reached, which fails the level on deadlock. Once moves exist, a swap runs the
 * end-of-turn steps on actors, fog, falls and the level, while a boost only reopens portals.
 */
using System;
using UnityEngine;

public class EndTurnManager
{
    public static event Action OnSwapMade;

    public static event Action OnTurnEndAfterSwap;

    public static event Action OnTurnEnd;

    /// <summary>
    /// Static, so the limit set by the latest Init is shared by every instance.
    /// </summary>
    private static int MAX_SHUFFLE_RETRY_COUNT;
    private LevelData _level;

    public bool userMadeSwap;
    private bool _userUsedBoost;
    public int boostsUsed;

    public int shufflesCount;

    public void Init(LevelData level)
    {
        _level = level;
        MAX_SHUFFLE_RETRY_COUNT = SettingsLibrary.Instance.client.reshufflesBeforeDeadLock;
    }

    public void Load()
    {
        userMadeSwap = false;
        _userUsedBoost = false;
        boostsUsed = 0;
        shufflesCount = 0;
    }

    public void TryToEndTurn(int retryCount = 0, bool fromHint = false)
    {
        if (userMadeSwap == false && _userUsedBoost == false && fromHint == false) return;

        _level.field.swapManager.swapSearchManager.RefreshMoves();
        if (_level.field.swapManager.swapSearchManager.HasAvailableMoves() == false)
        {
            // With a limit of 3, calls with retryCount 0, 1 and 2 each shuffle once and the call
            // with 3 fails the level, so one attempt makes at most three shuffles.
            if (retryCount >= MAX_SHUFFLE_RETRY_COUNT)
            {
                _level.SetFailedRestrictionType(LevelFailedRestrictionType.DeadLock);
            }
            else
            {
                shufflesCount++;
                _level.field.effectsManager.Shuffle(delegate (bool causeMatches)
                {
                    // A shuffle that produced matches does not recurse here; only a matchless
                    // shuffle re-checks moves with the count raised by one.
                    if (causeMatches == false)
                    {
                        TryToEndTurn(retryCount + 1, fromHint);
                    }
                });
            }
        }
        else
        {
            if (userMadeSwap == true)
            {
                EndTurn();

                if (OnTurnEndAfterSwap != null)
                {
                    OnTurnEndAfterSwap();
                }
            }
            else
            {
                _level.field.fallManager.OnAfterBoostUsed();

                _userUsedBoost = false;
            }

            if (OnTurnEnd != null)
            {
                OnTurnEnd();
            }
        }
    }

    private void EndTurn()
    {
        _level.field.actorManager.OnEndTurnAfterSwap();

        _level.field.fogManager.OnEndTurnAfterSwap();

        _level.field.fallManager.OnEndTurnAfterSwap();

        _level.OnEndTurnAfterSwap();

        userMadeSwap = false;
        _userUsedBoost = false;
        _level.turnsPassed++;
        _level.matchesDoneOnTurn = 0;
    }

    public void OnUserMadeSwap()
    {
        userMadeSwap = true;

		// Time-restricted levels do not spend a turn on each swap.
		if (_level.isTimeRestricted == false)
        {
            _level.DecrementTurnCount(1);
        }

        if (OnSwapMade != null)
        {
            OnSwapMade();
        }
    }

    public void OnUserUsedBoost()
    {
        _userUsedBoost = true;
        boostsUsed++;
    }

}
