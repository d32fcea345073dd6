/*
 * Runs one level round from loading to the result screens. Start stores the level and applies its
 * conditions to the shared level data. A serial process then loads the data and views, builds the
 * main logic with its input, decision and boost parts, and starts play. Each frame feeds elapsed
 * real time into the main logic until it reports finished; OnFlowDone then logs the result,
 * updates user progress, shows the result windows and hands control to the level chain. Clear
 * detaches the frame callback, finishes the logic and empties the level data, so the next round
 * builds fresh logic.
 */
using System.Linq;
using UnityEngine;

public class LevelRoundFlow
{
    /// <summary>
    /// Single shared instance; every piece of round state lives in its fields, so one round is
    /// tracked at a time.
    /// </summary>
    public static readonly LevelRoundFlow Instance = new LevelRoundFlow();

    private LevelData _levelData;
    private LevelLibItem _levelLibItem;

    private MainLogic _mainLogic;

    /// <summary>
    /// Real-time milliseconds at the previous frame update; the start time below is subtracted from
    /// it to get the round duration.
    /// </summary>
    private int _timeStamp;
    private int _timeOfBegin;

    /// <summary>
    /// Set in OnFlowDone and not reset by Clear, so OnFailWindowDone can still branch on it after
    /// Clear has nulled _levelLibItem.
    /// </summary>
    private string _levelType;

    /// <summary>
    /// Raised with the finished level item: LevelComplete on the success path of OnFlowDone,
    /// LevelFailed on the ordinary fail path.
    /// </summary>
    public static event System.Action<LevelLibItem> LevelComplete;
    public static event System.Action<LevelLibItem> LevelFailed;

    /// <summary>
    /// Replaced each time LoadLogic builds a new main logic, which happens once per round because
    /// Clear nulls the main logic.
    /// </summary>
    public IBoostLogic BoostLogic { get; private set; }

    /// <summary>
    /// Must run before Start, since TryStartLevel and LoadCurrentLevel use the level data taken
    /// from the level screen here.
    /// </summary>
    public void Init()
    {
        _levelData = LevelScreen.Instance.Level;
    }

    public void Start(LevelLibItem level, bool forcedStart = false, bool isQuest = false)
    {
        _levelLibItem = level;

        TryStartLevel(forcedStart);
    }

    private void TryStartLevel(bool forced = false)
    {
        // Conditions are applied to the level data before the serial process loads it.
        _levelData.SetConditions(_levelLibItem);

        StartLevel();
    }

    private void StartLevel()
    {
        Debug.Log($"Level start #{_levelLibItem.id}");

        // Steps run in order: the async load must signal completion before LoadLogic runs, and
        // StartPlay runs only after both.
        SerialProcess process = new SerialProcess();
        // The process's own completion callback is passed as the first parameter; LoadCurrentLevel
        // invokes it as its last step to let the process continue.
        process.AddAsyncFunc(LoadCurrentLevel, new object[] { (System.Action)process.OnAsyncFuncDone });
        process.AddFunc(LoadLogic);
        process.Execute(StartPlay);
    }

    private void LoadCurrentLevel(params object[] param)
    {
        _levelData.Load(_levelLibItem);

        // Super levels log their start with the remaining turns and the pregenerated crystals of
        // the field.
        if (_levelLibItem.Type == "super")
        {
            LogManager.Instance.Table.AddSuperLevel(LogTable.ActionLogTable.ActionLogTableStatus.start, _levelData.LeftTurnCount, new int[3] {1,2,3}, _levelData.field.pregeneratedCtystals, 0, 0, 0, 0);
        }

        // Views are loaded here, before LoadLogic, because LoadLogic asks the level screen for the
        // field view and hit area.
        LevelScreen.Instance.LoadViews(_levelData);

        ((System.Action)param[0]).Invoke();
    }

    private void LoadLogic(params object[] param)
    {
        // Logic is built only when none exists; after Clear it is null again, so each round gets
        // new logic bound to the current views.
        if (_mainLogic == null)
        {
            // Assigned before the parts are created because their constructors receive _mainLogic;
            // creating them first would hand them null.
            _mainLogic = new MainLogic(_levelData);

            var inputLogic = GetNewInputLogic();
            var decisionLogic = GetNewDecisionLogic();
            BoostLogic = GetNewBoostLogic();

            _mainLogic.SetLogic(inputLogic, decisionLogic, BoostLogic);
            _mainLogic.SetView(LevelScreen.Instance.GetFieldView());
        }
    }

    private IInputLogic GetNewInputLogic()
    {
        // User input is wired to the field hit area and to both highlighters of the field view.
        var inputLogic = new UserInputLogic(_mainLogic, 
                                _levelData, 
                                LevelScreen.Instance.GetFieldHitArea(),
                                LevelScreen.Instance.GetFieldView().highlighter,
                                LevelScreen.Instance.GetFieldView().brickHighlighter);
   

        return inputLogic;
    }

    private IDecisionLogic GetNewDecisionLogic()
    {
        return new UserDecisionLogic(_mainLogic);
    }

    private IBoostLogic GetNewBoostLogic()
    {
        return new BoostLogic(_levelData, _mainLogic, LevelScreen.Instance.GetFieldHitArea());
    }

    private void StartPlay(params object[] param)
    {
  
        _mainLogic.Start();

        // Both stamps come from one reading, so the measured duration starts at zero.
        _timeStamp = GetTimer();
        _timeOfBegin = _timeStamp;

        // The callback removes itself once the logic finishes; Clear also removes it.
        MainBehavior.Instance.updateDelegate += OnEnterFrame;
    }

    private void OnEnterFrame()
    {
        // Guards against a frame arriving after Clear has nulled the logic.
        if (_mainLogic == null)
        {
            return;
        }

        if (_mainLogic.isFinished)
        {
            MainBehavior.Instance.updateDelegate -= OnEnterFrame;

            // Success on a non-super level with the super-level event active takes priority over
            // the money box window; each window calls OnLevelDone when closed, and failures go
            // straight to OnLevelDone.
            if (_mainLogic.isSuccess && _levelLibItem.Type != "super"  &&  UserData.Instance.events.IsSuperLVLEventActive)
            {
                OpenSuperLevelTurnsWindow();
            }
            else if (_mainLogic.isSuccess && LevelScreen.Instance.MoneyBoxOfferActive)
            {
                OpenMoneyBoxTurnsWindow();
            }
            else
            {
                OnLevelDone();
            }
        }
        else
        {
            UpdateMainLogic();
        }
    }

    private void OnLevelDone()
    {
        OnFlowDone(_mainLogic.isSuccess);
    }
    private void OpenSuperLevelTurnsWindow()
    {
        WindowsManager.Instance.ShowSuperLevelTurnsWindow(OnLevelDone);
    }
    private void OpenMoneyBoxTurnsWindow()
    {
        WindowsManager.Instance.ShowMoneyBoxTurnsWindow(OnLevelDone);
    }
    
    private void UpdateMainLogic()
    {
              
       
        // The coefficient scales the frame delta before it is passed on.
        var coef = 1f;
        var time = GetTimer();

        if (_mainLogic != null)
        {
            if (coef > 0)
            {
                // Update receives milliseconds since the previous frame, capped at 80: a 16 ms
                // frame passes 16, while a 500 ms stall passes 80.
                _mainLogic.Update(Mathf.Min((int)(coef * (time - _timeStamp)), 80));
            }
        }

        // Stored every frame so the next delta is measured from here.
        _timeStamp = time;
    }

    private void OnFlowDone(bool success, bool canceled = false)
    {
        // A call after Clear returns here, since Clear nulls the level item.
        if (_levelLibItem == null)
        {
            return;
        }

        _levelType = _levelLibItem.Type;

        // Simple levels count as event levels while event data is loaded: Type "simple" with
        // loaded data yields "event".
        if (ActiveEventData.Instance.IsLoaded && _levelType == "simple")
        {
            _levelType = "event";
        }

        var id = _levelLibItem.id;
        // Result snapshot for the win windows; turns are taken before end-of-level effects.
        var levelResult = new LevelResultStruct() { turnsLeft = _levelData.leftTurnBeforeEffects, fxBrickLeft = 0, levelOrder = _levelLibItem.order, isEventActive = UserData.Instance.events.FirstWinEvent.IsActive };
        InputUtility.UnlockInput(WindowsManager.Instance.GetCurrentCanvas());

        RateManager.lastLevelEndedWin = success;

        // Integer division truncates to whole seconds: 65400 ms gives 65.
        var levelDuration = (_timeStamp - _timeOfBegin) / 1000;

        // A canceled round logs a failure, marks progress as failed and ends the round at once,
        // returning without calling Clear.
        if (canceled)
        {
            Debug.Log($"Level canceled #{id}");

            switch (_levelType)
            {
                case "event":
                    // Ordinary event logging is used when no event is loaded or the current event
                    // is usual; otherwise the auto-event log gets the saved order plus one.
                    if (!ActiveEventData.Instance.IsLoaded || ActiveEventData.Instance.CurrentEvent.IsUsual)
                    {

                        LogManager.Instance.Table.AddEventLevel(LogTable.ActionLogTable.ActionLogTableStatus.fail,
                            levelDuration,
                            0,
                            0, 
                            LevelData.RealTurnsLeft);
                    }
                    else
                    {
                        LogManager.Instance.Table.AddAutoEventLevel(LogTable.ActionLogTable.ActionLogTableStatus.fail,
                            ActiveEventData.Instance.CurrentEvent.CurrentEventSave.currentOrder + 1,
                            levelDuration,
                            0,
                            0,
                            LevelData.RealTurnsLeft);
                    }
                    break;
                default:

                    LogManager.Instance.Table.AddLevel(LogTable.ActionLogTable.ActionLogTableStatus.fail, levelDuration, 0, 0, LevelData.RealTurnsLeft, null, null, LevelData.totalHardSpend, LevelData.boostSpend.Keys.ToArray(), LevelData.boostSpend.Values.ToArray());
                    break;

            }

            UserData.Instance.levelProgress.LevelFail();
            if (ActiveEventData.Instance.CurrentEvent != null)
            {
                ActiveEventData.Instance.CurrentEvent.LevelFail();
            }
            

            LevelChainFlow.Instance.OnRoundComplete(false);
            
            FacebookEventManager.LogLevelFail(_levelLibItem.order, this.LevelData.RealTurnsLeft, this.LevelData.totalHardSpend);
            AppsFlyerHelper.LogLevelFail(_levelLibItem.order, this.LevelData.RealTurnsLeft, this.LevelData.totalHardSpend);
            return;
        }
        else if (success)
        {
            if (LevelComplete != null)
            {
                LevelComplete(_levelLibItem);
            }
            FacebookEventManager.LogLevelAchieved(_levelLibItem.order, this.LevelData.RealTurnsLeft, this.LevelData.totalHardSpend);
            AppsFlyerHelper.LogLevelAchieved(_levelLibItem.order, this.LevelData.RealTurnsLeft, this.LevelData.totalHardSpend);
            
            // Every non-super win adds one life.
            if (_levelLibItem.Type != "super")
            {
                UserData.Instance.lives.ChangeCount(1);
            }

            UserData.Instance.levelProgress.UpdateFailStreak(true);

            // True only when the event is active and the win streak is positive after the streak
            // update above.
            levelResult.isFirstWin = levelResult.isEventActive && UserData.Instance.levelProgress.WinStreak > 0;

            switch (_levelType)
            {
                case "event":

                    // Event win: crystals go to the money box, the drop is logged, and the chain
                    // is told the event level ended.
                    UserData.Instance.moneyBoxOffer.AddCrystalCount(_levelData.TotalCrystalCount);

                    TryLogEventLevel(levelDuration);


                    LevelChainFlow.Instance.OnEndEventLevel(true);

                    if (ActiveEventData.Instance.CurrentEvent != null)
                    {
                        ActiveEventData.Instance.CurrentEvent.LevelWin();
                    }
                    break;
                case "super":

                    // Super win: the result is logged, crystals are credited, and the chain
                    // continues only when the complete window closes.
                    LogManager.Instance.Table.AddSuperLevel(LogTable.ActionLogTable.ActionLogTableStatus.complete, _levelData.LeftTurnCount, new int[3] {1,2,3}, _levelData.field.pregeneratedCtystals, levelDuration, 0, LevelData.TotalCrystalCount, LevelData.RealTurnsLeft, _levelData.field.collectedCrystals);

                    UserData.Instance.moneyBoxOffer.AddCrystalCount(_levelData.TotalCrystalCount);
                    UserData.Instance.money.AddCountOnce(2, _levelData.TotalCrystalCount);
                    WindowsManager.Instance.ShowSuperLevelCompleteWindow(levelResult, _levelData.TotalCrystalCount, () =>
                    {
                        LevelChainFlow.Instance.OnEndSuperLevel(true);                       
                    });
                    break;
                default:

                    // Regular win: progress, event, log and drop are recorded before any window
                    // opens.
                    UserData.Instance.levelProgress.LevelComplete();

                    if (ActiveEventData.Instance.CurrentEvent != null) {
                        ActiveEventData.Instance.CurrentEvent.LevelWin();
                    }

                    
                    LogManager.Instance.Table.AddLevel(LogTable.ActionLogTable.ActionLogTableStatus.complete, levelDuration, SettingsLibrary.Instance.client.levelDropPawCurrency, LevelData.TotalCrystalCount, LevelData.RealTurnsLeft, null, null, LevelData.totalHardSpend, LevelData.boostSpend.Keys.ToArray(), LevelData.boostSpend.Values.ToArray());

                    SaveLevelDrop();

                    // Read now, before Clear at the end of this method, and captured by the window
                    // callbacks.
                    var crystal = _levelData.TotalCrystalCount;
                    
                    // Levels with boost drop data show the boost drop window first, then the win
                    // window.
                    if (_levelLibItem.GetBoostDropData() != null)
                    {
                        WindowsManager.Instance.ShowBoostDropWindow(_levelLibItem, () =>
                        {
                            WindowsManager.Instance.ShowLevelWinWindow(levelResult, crystal, OnCompleteWindowDone);
                        });
                    }
                    else
                    {
                        WindowsManager.Instance.ShowLevelWinWindow(levelResult, crystal, OnCompleteWindowDone);
                    }
                    break;
            }

            // The money box value is crystals times the offer multiplier: 30 crystals with
            // multiplier 2 logs 60.
            if (UserData.Instance.moneyBoxOffer.IsActive)
            {
                LogManager.Instance.Table.AddPig(UserData.Instance.moneyBoxOffer.GetStatus(), false, _levelData.TotalCrystalCount * UserData.Instance.moneyBoxOffer.OfferItem.GetPigData().multiplier);
            }

            Debug.Log($"Level finished successfully #{id}");
            QuestReminderController.AddAction(QuestReminderType.LevelWon);
        }
        else
        {
            // Non-event failures log the condition ids and completion percentages.
            if (_levelType != "event")
            {
                LogManager.Instance.Table.AddLevel(LogTable.ActionLogTable.ActionLogTableStatus.fail, 
                    levelDuration,
                    0,
                    0, 
                    LevelData.RealTurnsLeft,
                    _levelData.conditionManager.GetIds(),
                    _levelData.conditionManager.GetPercentages(), 
                    LevelData.totalHardSpend, 
                    LevelData.boostSpend.Keys.ToArray(), 
                    LevelData.boostSpend.Values.ToArray());
            }
            else
            {
                if (!ActiveEventData.Instance.IsLoaded || ActiveEventData.Instance.CurrentEvent.IsUsual)
                {
                    LogManager.Instance.Table.AddEventLevel(LogTable.ActionLogTable.ActionLogTableStatus.fail, 
                        levelDuration,
                        0,
                        0,
                        LevelData.RealTurnsLeft,
                        null,
                        null,
                        0,
                        _levelData.conditionManager.GetIds(),
                        _levelData.conditionManager.GetPercentages());
                }
                else
                {
                    LogManager.Instance.Table.AddAutoEventLevel(LogTable.ActionLogTable.ActionLogTableStatus.fail, 
                        ActiveEventData.Instance.CurrentEvent.CurrentEventSave.currentOrder + 1,
                        levelDuration,
                        0,
                        0,
                        LevelData.RealTurnsLeft, 
                        null, 
                        null, 
                        0, 
                        _levelData.conditionManager.GetIds(),
                        _levelData.conditionManager.GetPercentages());
                }
            }

            UserData.Instance.levelProgress.LevelFail();
            if (ActiveEventData.Instance.CurrentEvent != null)
            {
                ActiveEventData.Instance.CurrentEvent.LevelFail();
            }

            // Super levels skip the fail window and end the round directly through
            // OnFailWindowDone(false).
            if (_levelType == "super")
            {
                OnFailWindowDone(false);
            }
            else
            {
                WindowsManager.Instance.ShowLevelFailWindow(_levelData, OnFailWindowDone);
            }

            Debug.Log($"Level failed #{id}");
            if (LevelFailed != null)
            {
                LevelFailed(_levelLibItem);
            }
            QuestReminderController.AddAction(QuestReminderType.LevelFail);
            FacebookEventManager.LogLevelFail(_levelLibItem.order, this.LevelData.RealTurnsLeft, this.LevelData.totalHardSpend);
            AppsFlyerHelper.LogLevelFail(_levelLibItem.order, this.LevelData.RealTurnsLeft, this.LevelData.totalHardSpend);
        }

        // Runs after the result handling; windows opened above may still be showing and rely on
        // captured values and _levelType.
        Clear();
    }

    /// <summary>
    /// Finds the event containing this level and logs its drop; if no event has the level, nothing
    /// is logged.
    /// </summary>
    private void TryLogEventLevel(int levelDuration)
    {
        var eventData = EventLibrary.Instance.GetBuyLevelId(_levelData.LibItem.id);

        if (eventData == null)
        {
            return;
        }

        var level = eventData.GetLevelByLevelId(_levelData.LibItem.id);

        var boostIds = level.Drop.boosts.Keys.ToArray();
        var boostCounts = level.Drop.boosts.Values.ToArray();
        var hasKey = level.Drop.hasKey;

        if (!ActiveEventData.Instance.IsLoaded || ActiveEventData.Instance.CurrentEvent.IsUsual)
        {
            LogManager.Instance.Table.AddEventLevel(LogTable.ActionLogTable.ActionLogTableStatus.complete,
                levelDuration,
                level.Drop.currency.paw,
                level.Drop.currency.crystal,
                LevelData.RealTurnsLeft,
                boostIds,
                boostCounts,
                hasKey ? 1 : 0);
        }
        else
        {
            LogManager.Instance.Table.AddAutoEventLevel(LogTable.ActionLogTable.ActionLogTableStatus.complete,  
                ActiveEventData.Instance.CurrentEvent.CurrentEventSave.currentOrder + 1,
                levelDuration,
                level.Drop.currency.paw,
                level.Drop.currency.crystal,
                LevelData.RealTurnsLeft,
                boostIds,
                boostCounts,
                hasKey ? 1 : 0);
        }
    }

    /// <summary>
    /// Credits crystals to the money box, applies each drop entry of the level, then adds the
    /// configured level currency.
    /// </summary>
    private void SaveLevelDrop()
    {
        UserData.Instance.moneyBoxOffer.AddCrystalCount(LevelData.TotalCrystalCount);

        if (_levelLibItem.drop != null)
        {
            foreach (var dropData in _levelLibItem.drop)
            {
                UserData.Instance.ApplyDrop(dropData, true);
            }
        }
        UserData.Instance.money.AddCountOnce(1, SettingsLibrary.Instance.client.levelDropPawCurrency);
    }

    /// <summary>
    /// The rate window is offered first; the chain continues only after it, carrying the player's
    /// play-next choice.
    /// </summary>
    private void OnCompleteWindowDone(bool playNext)
    {
        RateManager.TryShowRateWindow(() =>
        {
            LevelChainFlow.Instance.OnRoundComplete(playNext, true);
        });
    }

    /// <summary>
    /// Retry restarts through the chain; otherwise event levels end through the event path and all
    /// others as a failed round.
    /// </summary>
    public void OnFailWindowDone(bool needAgain)
    {
        if (needAgain)
        {
            LevelChainFlow.Instance.OnLevelRetry();
        }
        else
        {
            switch (_levelType)
            {
                case "event":
                    LevelChainFlow.Instance.OnEndEventLevel(false);
                    break;
                default:
                    LevelChainFlow.Instance.OnRoundComplete(false);
                    break;
            }

        }
    }

    /// <summary>
    /// Real time since startup in whole milliseconds, unaffected by the time scale.
    /// </summary>
    private static int GetTimer()
    {
        return (int)(Time.realtimeSinceStartup * 1000f);
    }

    /// <summary>
    /// The frame callback is removed before views are cleared and logic finished, so no update runs
    /// against a torn-down round.
    /// </summary>
    public void Clear()
    {
        if (MainBehavior.Instance.updateDelegate != null)
        {
            MainBehavior.Instance.updateDelegate -= OnEnterFrame;
        }

        LevelScreen.Instance.ClearViews();

        // Finished, then nulled so the next LoadLogic builds new logic.
        if (_mainLogic != null)
        {
            _mainLogic.Finish();
        }
        _mainLogic = null;

        _levelData.Clear();
        _levelLibItem = null;
    }



    /// <summary>
    /// Same object as _levelData; OnFlowDone reads through both.
    /// </summary>
    public LevelData LevelData
    {
        get { return _levelData; }
    }

   

    /// <summary>
    /// Pauses logic and data, then shows the level menu; continuing resumes both, otherwise the
    /// exit window either calls Abort on the logic or resumes play.
    /// </summary>
    public void TryExitLevel()
    {
        // Does nothing when no round is running.
        if (_mainLogic == null)
        {
            return;
        }
        _mainLogic.Pause();
        _levelData.PausePlaying();




        WindowsManager.Instance.ShowLevelMenu((bool continuePlay) =>
        {
            if (continuePlay)
            {
                _mainLogic.Resume();
                _levelData.ResumePlaying();
            }
            else
            {
                WindowsManager.Instance.ShowLevelExitWindow(_levelData, (bool exitLevel) =>
                {
                    if (exitLevel)
                    {
                        _mainLogic.Abort();
                    }
                    else
                    {
                        _mainLogic.Resume();
                        _levelData.ResumePlaying();
                    }
                });
            }
        });
    }

    /// <summary>
    /// Requires a running round: unlike TryExitLevel, there is no null check on _mainLogic.
    /// </summary>
    public void Pause()
    {
        _mainLogic.Pause();
        _levelData.PausePlaying();
    }

    public void Resume()
    {

        _mainLogic.Resume();
        _levelData.ResumePlaying();
    }

    public void ForceResume()
    {
        _mainLogic.Resume();
        _levelData.ResumePlaying();
    }

    /// <summary>
    /// Runs the success path directly without waiting for the logic to finish; the frame callback
    /// stays attached until Clear at the end of OnFlowDone removes it.
    /// </summary>
    public void ForceCompleteLevel()
    {
        OnFlowDone(true);
    }
}
