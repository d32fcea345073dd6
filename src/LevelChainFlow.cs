/*
 * Routes the player from a started level to the next scene. PlayFrom stores the level and hands it
 * to the round flow. The completion, retry, event and super-level handlers then choose what
 * SceneLoader loads. OnCancel, OnEndEventLevel and OnEndSuperLevel each clear the completed-level
 * list. OnLevelRetry reads the stored level, so PlayFrom has to run before it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class LevelChainFlow
{
    public static readonly LevelChainFlow Instance = new LevelChainFlow();
    
    private LevelLibItem               _level;
    private List<LevelLibItem>         _completedLevels = new List<LevelLibItem>();
    
    public LevelChainFlow()
    {
    }

    public void PlayFrom(LevelLibItem level, bool forced = false, bool isQuest = false)
    {
        _level = level;
        LevelRoundFlow.Instance.Start(level, forced, isQuest);
    }
    
    /// <summary>
    /// Whatever the outcome and arguments, a finished round takes the same route as a cancel.
    /// </summary>
    public void OnRoundComplete(bool success, bool isWin = false, bool hasUnlockedAdditionalLevels = false, string tutorial = null)
    {
        OnCancel();
    }

    public void OnLevelRetry()
    {
        Debug.Log("OnLevelRetry");
        // Handed to the start window. When it runs, an active event takes priority over the
        // level's own type. Both event cases end the event level as failed, and any other level
        // reloads the location.
        Action retyActivate = delegate()
        {
            if (ActiveEventData.Instance.IsLoaded)
            {
                OnEndEventLevel(false);
                return;
            }
			
            switch (_level.Type)
            {
                case "event":
                    OnEndEventLevel(false);
                    break;
                default:
                    SceneLoader.LoadLocation();
                    break;
            }
        };
        
        // Hard levels get their own start window; both windows receive the same level id and
        // callback.
        if (!_level.IsHardLevel)
        {
            WindowsManager.Instance.ShowLevelStartWindow(_level.id, retyActivate);
        }
        else
        {
            WindowsManager.Instance.ShowHardLevelStartWindow(_level.id, retyActivate);
        }
    }
    
    public void OnCancel()
    {
        QuestLibItem currentQuest = UserData.Instance.quest.GetCurrentQuest();
        // The quest branch is taken only when the player holds at least as many Pets as the
        // quest's paw price. A quest that is neither garden nor house then loads no scene here.
        if (currentQuest != null && UserData.Instance.money.GetCount(MoneyType.Pets) >= currentQuest.Price.GetPaws())
        {
            if (currentQuest.IsGarden())
            {
                SceneLoader.LoadLocationGarden();
            }
            else if (currentQuest.IsHouse())
            {
                SceneLoader.LoadLocationHouse();
            }
        }
        else
        {
            SceneLoader.LoadLocation();
        }
        _completedLevels.Clear();
    }

    public void OnEndEventLevel(bool success)
    {
        // Success records completion on the current event. Failure only marks it failed, and only
        // if an event is loaded. Without a current event the player goes back to the garden.
        if (success)
        {
            UserData.Instance.events.CompleteEventLevel(ActiveEventData.Instance.CurrentEvent);
        }
        else
        {
            if (ActiveEventData.Instance.CurrentEvent != null)
            {
                ActiveEventData.Instance.CurrentEvent.LevelFailed = true;
            }
        }
            
        if (ActiveEventData.Instance.CurrentEvent != null)
        {
            SceneLoader.LoadEvent(ActiveEventData.Instance.CurrentEvent);
        }
        else
        {
            SceneLoader.LoadLocationGarden();
        }
        _completedLevels.Clear();
    }
    
    public void OnEndSuperLevel(bool success)
    {
        SceneLoader.LoadLocation();
        _completedLevels.Clear();
    }
}
