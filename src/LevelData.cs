/*
 * Holds the state of one level session, including its turn or time budget, score, start and active
 * boosts, and failure flags, and drives the per-frame update of the managers it owns. Init builds
 * the managers once. Load configures them from a LevelLibItem, StartPlaying lets Update run, and
 * Clear resets the state between levels. On each frame where the field and timeline are stable,
 * Update calls the mode delegate held in _processUpdateMode. Normal mode switches that delegate to
 * the final-effect mode once the main conditions are met, and that mode turns leftover turns or
 * seconds into special bricks through timeline events before the full condition check finishes the
 * level. Failures are recorded as numeric types, and ContinuePlayWithBoost clears them and
 * restores a playing mode.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using ZalmeNex;

public sealed class LevelData
{
    /// <summary>
    /// Total milliseconds spread across the leftover-spend steps: with 5 turns left, delayStep is
    /// 1500 / 5 = 300 ms between steps.
    /// </summary>
    private const int RESTRICTION_SPEND_TIME = 1500;
    /// <summary>
    /// The three mode names are stored in lastActiveMode, and Update compares it with
    /// MODE_FINAL_EFFECTS to decide whether the level timer keeps running.
    /// </summary>
    private const string MODE_NORMAL = "Normal";
    private const string MODE_FINAL_EFFECTS = "FinalEffects";
    private const string MODE_SIMPLE = "Simple";
    
    public FieldData field;
    public RulesManager rulesManager;  // менеджер собыитй по определенным ситуациям
    public LuckManager luckManager;
    public TimeLineManager timeLineManager;
	public ConditionDataManager conditionManager;
    public EndTurnManager endTurnManager;
    public BoostManager boostManager;

    public readonly List<int> failedRestrictions = new List<int>();  // список всех провалов
    /// <summary>
    /// Values are summed by TotalBrickBlow and emptied by Clear; keys are not read in this class.
    /// </summary>
    public readonly Dictionary<int, int> brickBlows = new Dictionary<int, int>();
    
    public bool isPaused;
    public bool isFinished;
    public bool isActive;
    public bool isTimeRestricted;
    
    /// <summary>
    /// Filled through BufferSuperLVLTurnCount in Load while the event is active, raised by leftover
    /// turns in SpendLeftRestrictionToSpecialBrick, then passed by ref to
    /// RestoreCollectedSuperLVLTurns.
    /// </summary>
    private int _bufferedSuperLVLTurnCount;
    
	public bool isConditionsComplete;
    public bool isMainConditionsComplete;
    public bool isFinalEffectDone;
    public int turnsPassed;
    public int turnsWin;
    public string lastActiveMode;
    /// <summary>
    /// Milliseconds during which the level timer is held; UpdateTimeCount drains this before
    /// _leftTime, and the spend phase zeroes it.
    /// </summary>
    public int frozenTimeLeft;
    public int fxBrickCount;
    /// <summary>
    /// Snapshot of the live turn count when the main conditions complete; once
    /// _leftTurnBeforeEffectsSet is true, TurnsLeft reports this value while the spend phase counts
    /// the live turns down.
    /// </summary>
    public int leftTurnBeforeEffects;

    public IBoostListener boostListener;
    public System.Action restrictionCountChangeHandler;
    public System.Action<int> scoreChangeHandler;
    public int matchesDoneOnTurn;

    private LevelLibItem _libItem;
    private int _leftTurnCount;
    /// <summary>
    /// Kept in milliseconds; LeftTime converts it to whole seconds, while LeftRestrictionTime
    /// exposes the raw value.
    /// </summary>
    private int _leftTime;
    private bool _isProlongedByBoost;
    private float _completionScore;
    private int _failedRestrictionType;
    private List<ColorLibItem> _colors;
    private int _score;
    private bool _isStarted;
    private int _scoreMultiplier;
    private readonly List<BoostLibItem> _startBoostList = new List<BoostLibItem>();
    /// <summary>
    /// Chosen in Load, replaced by CheckMainCondition and ContinuePlayWithBoost, and invoked only
    /// from Update and ProcessFinalEffectMode.
    /// </summary>
    private System.Action _processUpdateMode;
	private BoostLibItem _activeBoost;
    private int _pointsThisTurn;
    private int _matchesThisTurn;
    private List<ColorLibItem> _levelOriginColors;
    /// <summary>
    /// Set when the final-effect phase marks itself done and cleared by the spend-finished
    /// callback; while it is set, Update can stop the timer.
    /// </summary>
    private bool _isInTimelessPhaseOfFinalEffects;
    private bool _infinitePlay;
    private bool _isAlreadyAskHelp;
    private bool _isAlreadyAskHelpBomb;
    private bool _rewindEnqueued;
    private bool _leftTurnBeforeEffectsSet;
    private int _bonusCrystalCount;
    public LevelResultStruct FinalResult;

    public int totalHardSpend;

    public Dictionary<int, int> boostSpend = new Dictionary<int, int>();
    
    public int TotalCrystalCount
    {
        get
        {
            // Hard levels double both bonus and collected crystals: 3 bonus plus 4 collected gives
            // 14.
            var multipleK = _libItem.IsHardLevel ? 2 : 1;
            return multipleK * (_bonusCrystalCount + field.CrystalsCollected);
        }
    }

    public int RealTurnsLeft
    {
        get
        {
            // Reports 999 while a continue boost is active, whatever the real count is; TurnsLeft
            // gives the count without that override.
            return _isProlongedByBoost ? 999 : 
                _leftTurnBeforeEffectsSet ?  leftTurnBeforeEffects : _leftTurnCount;
        }
    }

    public int TurnsLeft
    {
        get
        {
            return _leftTurnBeforeEffectsSet ?  leftTurnBeforeEffects : _leftTurnCount;
        }
    }

    public int TotalBrickBlow
    {
        get
        {
            int count = 0;
            foreach (var num in brickBlows.Values)
            {
                count += num;
            }
            return count;
        }
    }

    public int TurnsBoughtInAddition
    {
        get; set;
    }
    
	/// <summary>
	/// Must run before Load, which calls Load on each of these managers; the field is created last.
	/// </summary>
	public void Init()
	{
        timeLineManager = new TimeLineManager();
        endTurnManager = new EndTurnManager();
        endTurnManager.Init(this);
        conditionManager = new ConditionDataManager(this);
        boostManager = new BoostManager(this);
        rulesManager = new RulesManager();
        rulesManager.Init(this);
        luckManager = new LuckManager();
        luckManager.Init(this);
        field = new FieldData();
        field.Init(this);
	}
	
    public void Load(LevelLibItem libItem)
    {
        _libItem = libItem;
		
        isTimeRestricted = _libItem.IsTimeRestricted;

        // The library count is in seconds and is stored in milliseconds, so 60 becomes 60000; the
        // turn count is left as Clear set it.
        if (isTimeRestricted)
	    {
            _leftTime = _libItem.RestrictionCount * 1000;
        }
	    else if (libItem.Type == "super")
	    {
	        // A super level takes the event's move count when it is positive, otherwise the
	        // library count.
	        var i = UserData.Instance.events.SuperLevelEvent.MoveCount;
	        _leftTurnCount = i > 0 ? i : _libItem.RestrictionCount;
			
        }
	    else
	    {
            _leftTurnCount = _libItem.RestrictionCount;
        }
	    
	    if (UserData.Instance.events.IsSuperLVLEventActive)
	    {
	        UserData.Instance.events.BufferSuperLVLTurnCount(ref _bufferedSuperLVLTurnCount);
	    }
        
        _failedRestrictionType = -1;
        _colors = _libItem.Colors;
        _score = 0;
        _isStarted = false;
        isFinished = false;
        isConditionsComplete = false;
        IsAlreadyAskHelp = false;
        isActive = true;
        // Clear sets the multiplier to 0, so this yields 1 unless the multiplier is already
        // higher; start boosts applied below may overwrite it.
        _scoreMultiplier = Mathf.Max(1, _scoreMultiplier);
		conditionManager.Load();
		timeLineManager.Load();
        rulesManager.Load();
        field.Load();
        endTurnManager.Load();
        TurnsBoughtInAddition = 0;
        // Non-super levels whose only condition is score use simple mode, other non-super levels
        // use normal mode, and super levels use super mode.
        if (libItem.Type != "super")
        {
            _processUpdateMode = conditionManager.TestScoreOnlyCondition()
                ? (System.Action)ProcessSimpleMode
                : ProcessNormalMode;
        }
        else
        {
            _processUpdateMode = ProcessSuperMode;
        }

        // Applied after the budget and the multiplier are set, so boosts add turns or time on top
        // of the base count.
        foreach (BoostLibItem boost in _startBoostList)
        {
            ApplyStartBoost(boost);
        }

        failedRestrictions.Clear();
        luckManager.Load();
        _pointsThisTurn = 0;
        _matchesThisTurn = 0;
        _completionScore = 0;
    }

    /// <summary>
    /// Copies the list, so later changes by the caller have no effect; null leaves no start boosts.
    /// The list is used at the next Load.
    /// </summary>
    public void SetStartBoost(List<BoostLibItem> startBoostList)
    {
        _startBoostList.Clear();
        if (startBoostList != null)
            _startBoostList.AddRange(startBoostList);
    }

    /// <summary>
    /// The current colours are always saved for ResetTutorialAllowedColors, but they are replaced
    /// only when more than two tutorial colours are given.
    /// </summary>
    public void SetTutorialAllowedColors(List<ColorLibItem> tutorialColors)
    {
        _levelOriginColors = _colors;
        if (tutorialColors != null && tutorialColors.Count > 2)
            _colors = tutorialColors;
    }

    public void SetConditions(LevelLibItem libItem)
    {
        conditionManager.SetConditions(libItem, null);
    }

    public void ResetTutorialAllowedColors()
    {
        if (_levelOriginColors != null)
            _colors = _levelOriginColors;
        _levelOriginColors = null;
    }

    public bool HasStartBoost(BoostLibItem targetBoost)
    {
        foreach (BoostLibItem boost in _startBoostList)
        {
            if (boost.id == targetBoost.id)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Until this sets _isStarted, Update returns at once.
    /// </summary>
    public void StartPlaying()
    {
        _isStarted = true;
        field.Start();
        field.matchManager.MatchEverything();
    }

    public void PausePlaying()
    {
        isPaused = true;
    }

    public void ResumePlaying()
    {
        isPaused = false;
    }

    public void AbortPlaying(int stamp = 0)
    {
        isPaused = false;
        isFinished = true;
        isActive = false;
    }

    /// <summary>
    /// Score, the started flag and the failure type are not reset here; Load resets them.
    /// </summary>
    public void Clear()
    {
        field.Clear();
        _scoreMultiplier = 0;
        _leftTurnCount = 0;
        _leftTime = 0;
        isFinalEffectDone = false;
        _isInTimelessPhaseOfFinalEffects = false;
        isMainConditionsComplete = false;
        isConditionsComplete = false;
        isTimeRestricted = false;
        timeLineManager.Clear();
        conditionManager.Clear();
        _colors = null;
        turnsPassed = 0;
        _isProlongedByBoost = false;
        _infinitePlay = false;
        IsAlreadyAskHelp = false;
        fxBrickCount = 0;
        leftTurnBeforeEffects = 0;
        _leftTurnBeforeEffectsSet = false;
        rulesManager.Clear();
        luckManager.Clear();
        failedRestrictions.Clear();
        brickBlows.Clear();
        _bonusCrystalCount = 0;
        
        totalHardSpend = 0;
    }

    public void Cleanup()
    {
        field.Cleanup();
        field = null;
    }

    /// <summary>
    /// Time is in milliseconds. The managers advance first, then the mode delegate runs only on a
    /// frame where both the field and the timeline are stable.
    /// </summary>
    public void Update(int timePassed)
    {
        if (isPaused || !_isStarted)
        {
            return;
        }

        rulesManager.Update(timePassed);
        timeLineManager.Update(timePassed);
        luckManager.Update(timePassed);
        field.Update(timePassed);
        
        if (field.IsStable && timeLineManager.IsStable)
        {
            _processUpdateMode();
            // Stability is checked again because the mode may have added timeline events or
            // finished the level; a turn is ended only if neither happened.
            if (field.IsStable && timeLineManager.IsStable && !isFinished)
            {
                endTurnManager.TryToEndTurn(0, false);
            }
        }

        if (isTimeRestricted)
        {
            // The timer stops only while in final-effect mode, with no continue boost, the score
            // condition done, and the timeless phase on; otherwise time keeps running even while
            // the field moves.
            var needToStopTimer =
                lastActiveMode == MODE_FINAL_EFFECTS &&
                !_isProlongedByBoost &&
                conditionManager.Score.IsDone &&
                _isInTimelessPhaseOfFinalEffects;

            if (!needToStopTimer)
            {
                UpdateTimeCount(timePassed);
            }
        }
    }

    /// <summary>
    /// Frozen time absorbs the elapsed time first and any excess carries over: with 50 frozen and
    /// 200 passed, frozen reaches -150, is set to 0, the listener is told, and the recursive call
    /// takes 150 from _leftTime. Infinite play stops only the main timer.
    /// </summary>
    public void UpdateTimeCount(int timePassed)
    {
        if (frozenTimeLeft > 0)
        {
            frozenTimeLeft -= timePassed;
            if (frozenTimeLeft < 0)
            {
                int extraTimePassed = -frozenTimeLeft;
                frozenTimeLeft = 0;

                if (boostListener != null)
                {
                    boostListener.OnFrozenStatusChanged();
                }

                UpdateTimeCount(extraTimePassed);
            }
        }
        else
        {
            if (_infinitePlay)
            {
                return;
            }

            _leftTime -= timePassed;

            if (_leftTime < 0)
            {
                _leftTime = 0;
            }

            if (restrictionCountChangeHandler != null)
            {
                restrictionCountChangeHandler();
            }
        }
    }

    /// <summary>
    /// Reaching exactly zero does not finish the level here; only going below zero sets isFinished,
    /// and a count of zero is handled by CheckRestrictions.
    /// </summary>
    public void DecrementTurnCount(int delta = 1)
    {
        if (_infinitePlay)
        {
            return;
        }

        _leftTurnCount -= delta;

        if (_leftTurnCount < 0)
        {
            _leftTurnCount = 0;
            isFinished = true;
        }

        if (restrictionCountChangeHandler != null)
        {
            restrictionCountChangeHandler();
        }
    }

    /// <summary>
    /// Both totals use the multiplier: delta 50 with multiplier 2 adds 100. The conditions and the
    /// handler receive the running total.
    /// </summary>
    public void ChangeScore(int delta)
    {
        _pointsThisTurn+= delta * _scoreMultiplier;
        _score += delta * _scoreMultiplier;

        conditionManager.SetCurrentScore(_score);

        if (scoreChangeHandler != null)
        {
            scoreChangeHandler(_score);
        }
    }

    public void TryToCollectCrystals()
    {
        if (LibItem.Type != "super") return; // для всех остальных типов ивента нет монеток.
        field.TryToCollectCrystals();
    }

    public void AddTurnsCount(int effectCount)
    {
        _leftTurnCount += effectCount;
        if (restrictionCountChangeHandler != null)
        {
            restrictionCountChangeHandler();
        }
    }

    /// <summary>
    /// The count is in seconds: 5 adds 5000 ms.
    /// </summary>
    public void AddTimeCount(int effectCount)
    {
        _leftTime += (effectCount * 1000);
        if (restrictionCountChangeHandler != null)
        {
            restrictionCountChangeHandler();
        }
    }

    /// <summary>
    /// Chooses time or turns from the library item's flag, and also tells the end-turn manager that
    /// a boost was used.
    /// </summary>
    public void AddRestrictionBoostEffect(int effectCount)
    {
        if (_libItem.IsTimeRestricted)
        {
            _leftTime += (effectCount * 1000);
        }
        else
        {
            _leftTurnCount += effectCount;
        }
        
        if (restrictionCountChangeHandler != null)
        {
            restrictionCountChangeHandler();
        }
        endTurnManager.OnUserUsedBoost();
    }

    public bool IsProlongedByBoost
    {
        get
        {
            return _isProlongedByBoost;
        }
    }

    public float CompletionScore
    {
        get
        {
            return _completionScore;
        }
    }
    
    public int StartBoostCount
    {
        get
        {
            return (_startBoostList != null) ? _startBoostList.Count : 0;
        }
    }

    public int LeftTime
    {
        get
        {
            // Rounds down: 2999 ms reads as 2.
            return Mathf.FloorToInt(_leftTime / 1000.0f);
        }
    }

    public int LeftRestrictionTime
    {
        get { return _leftTime; }
    }

    public bool InfinitePlay
    {
        set { _infinitePlay = value; }
    }

    public LevelLibItem LibItem
    {
        get
        {
            return _libItem;
        }
    }

    public int Score
    {
        get
        {
            return _score;
        }
    }

    public int FailedRestrictionType
    {
        get
        {
            return _failedRestrictionType;
        }
    }

    public List<BoostLibItem> StartBoostList
    {
        get
        {
            return _startBoostList;
        }
    }

    public bool ConditionsCompleteLevelUnfinished
    {
        get
        {
            return conditionManager.IsComplete();
        }
    }

    public bool IsStarted
    {
        get
        {
            return _isStarted;
        }
    }

    public int ScoreMultiplier
    {
        get
        {
            return _scoreMultiplier;
        }
    }

    public List<BaseConditionData> ConditionList
    {
        get
        {
            return conditionManager.ConditionList;
        }
    }

	/// <summary>
	/// Called from outside to reset the per-turn counters; _pointsThisTurn is read through
	/// PointsThisTurn.
	/// </summary>
	public void OnEndTurnAfterSwap()
	{
        _matchesThisTurn = 0;
        _pointsThisTurn = 0;
    }

    public void OnMatchBlose()
    {
        _matchesThisTurn++;
    }

    public int PointsThisTurn
    {
        get
        {
            return _pointsThisTurn;
        }
    }

    public bool IsAlreadyAskHelp
    {
        get
        {
            return _isAlreadyAskHelp;
        }
        set
        {
            _isAlreadyAskHelp = value;
        }
    }

    public bool IsAlreadyAskHelpBomb
    {
        get
        {
            return _isAlreadyAskHelpBomb;
        }
        set
        {
            _isAlreadyAskHelpBomb = value;
        }
    }

    public int LeftTurnCount
    {
        get
        {
            return _leftTurnCount;
        }
    }

    /// <summary>
    /// The star count comes from the library item's thresholds applied to the current score.
    /// </summary>
    public int GetStarCount()
    {
        return _libItem.GetCompleteStarsCount(_score);
    }

    public void ResetLeftTurnCount()
    {
        _leftTurnCount = 0;
    }

    /// <summary>
    /// _failedRestrictionType starts at -1, so the check runs on almost every stable frame; it is
    /// skipped only for failure type 1 while budget remains.
    /// </summary>
    private void ProcessSimpleMode()
    {
        lastActiveMode = MODE_SIMPLE;
        var needToCheck = (isTimeRestricted ? _leftTime <= 0 : _leftTurnCount <= 0) ||
                          _failedRestrictionType != 1;
        if (needToCheck)
        {
            CheckAllConditions();
        }
    }

    /// <summary>
    /// When all crystals are collected or the turns are gone, it marks everything complete,
    /// including isFinalEffectDone, so the final-effect mode goes straight to CheckAllConditions
    /// and skips the spend phase.
    /// </summary>
    private void ProcessSuperMode()
    {
        var noTurnsLeft = _leftTurnCount <= 0;
        var allCrystalsCollected = field.AllCrystalsCollected;
        if (allCrystalsCollected || noTurnsLeft)
        {
            isMainConditionsComplete = true;
            isConditionsComplete = true;
            isFinalEffectDone = true;
            ProcessFinalEffectMode();
        }
    }

    private void ProcessNormalMode()
    {
        lastActiveMode = MODE_NORMAL;
        CheckMainCondition();
    }

    /// <summary>
    /// Works in two passes. While isFinalEffectDone is false, it occupies the timeline with a 10 s
    /// block event, asks the screen to show storage containers, and if the field is stable marks
    /// the pass done, stores the completion score and recurses. The done pass then checks
    /// conditions for super levels, or when HitRandomSpecialBrick returns false.
    /// </summary>
    private void ProcessFinalEffectMode()
    {
        InputUtility.LockInput(WindowsManager.Instance.GetCurrentCanvas());
        lastActiveMode = MODE_FINAL_EFFECTS;

        if (isFinalEffectDone)
        {
            if (_libItem.Type == "super" || !field.effectsManager.HitRandomSpecialBrick())
            {
                CheckAllConditions();
            }
        }
        else
        {
            var bagBlockEvent = AddBlockEvent(10000);
            // The container callback ends the long block, adds a short 100 ms one, and starts the
            // spend phase only when the screen asks for the comet effect.
            System.Action<bool> onContainersShown = needCometEffect =>
            {
                if (bagBlockEvent != null)
                {
                    bagBlockEvent.End();
                }

                AddBlockEvent(100);

                if (needCometEffect)
                {
                    SpendLeftRestrictionToSpecialBrick();
                }
            };

            if (LevelScreen.boostPanel != null)
            {
                LevelScreen.Instance.ShowStorageContainers(onContainersShown);
            }
        }

        if (field.IsStable && !isFinalEffectDone)
        {
            _isInTimelessPhaseOfFinalEffects = true;
            isFinalEffectDone = true;
            _completionScore = luckManager.GetCompletionScore(false);
            ProcessFinalEffectMode();
        }
    }

    private void SpendLeftRestrictionToSpecialBrick()
    {
        if (_infinitePlay)
        {
            return;
        }

        // Schedules one timeline event per remaining turn or second, starting at 125 ms and spaced
        // by delayStep. With 4 turns, delayStep is 375, the steps fire at 125, 500, 875 and 1250,
        // the finish fires at 1625, and a block event holds until 2250.
        int delay = 125;
        // A time-restricted level spends its whole seconds left, one second a step.
        int restrictionCount = isTimeRestricted ? LeftTime : _leftTurnCount;
        frozenTimeLeft = 0;
        int delayStep = RESTRICTION_SPEND_TIME / (restrictionCount > 0 ? restrictionCount : 1);
        // Each time step removes one second through UpdateTimeCount; frozenTimeLeft was zeroed, so
        // the full second comes off _leftTime.
        int timeElapsed = 1000;
        bool needComet = true;
        // One shuffled copy is shared by every step, and field.cells keeps its order.
        var cells = field.cells.ToList();
        cells.Shuffle();

        // For non-super turn levels with the event active, the leftover turns are added to the
        // buffer before it is handed back to the event data.
        if (LibItem.Type != "super")
        {
            if (!isTimeRestricted && UserData.Instance.events.IsSuperLVLEventActive)
            {
                _bufferedSuperLVLTurnCount += _leftTurnCount;
            }
            UserData.Instance.events.RestoreCollectedSuperLVLTurns(ref _bufferedSuperLVLTurnCount);
        }

        System.Action<object[]> onSpendRestriction = param =>
        {
            if (isTimeRestricted)
            {
                UpdateTimeCount(timeElapsed);
            }
            else
            {
                if (_libItem.Type != "super" && UserData.Instance.events.IsSuperLVLEventActive)
                {
                    LevelScreen.Instance.PerformAddTurnsToSuperCounterAnim();
                }
                DecrementTurnCount(1);
            }

            field.effectsManager.TransformRandomBrickToSpecial(cells, null, needComet);

            // With more than six steps, the comet alternates so about half the transforms use it;
            // with six or fewer, every transform uses it.
            if (restrictionCount > 6)
            {
                needComet = !needComet;
            }
        };

        System.Action<object[]> onSpendFinished = param =>
        {
            _isInTimelessPhaseOfFinalEffects = false;
            // Brings back the full colour library, replacing any tutorial colour set.
            _colors = ColorLibrary.Instance.GetColorLibItems();
        };

        for (int i = 0; i < restrictionCount; i++)
        {
            timeLineManager.Add(delay, onSpendRestriction, null);
            LevelScreen.turnsPanel.StartFlaskEffect(delay / 1000f);
            delay += delayStep;
        }

        timeLineManager.Add(delay, onSpendFinished, null);
        AddBlockEvent(delay + 625);
    }

    /// <summary>
    /// The scheduled callback does nothing; the event's stay on the timeline for delay ms is its
    /// whole effect. It is returned so callers can End it early.
    /// </summary>
    public TimeLineEvent AddBlockEvent(int delay)
    {
        return timeLineManager.Add(delay, OnBlockEvent, null);
    }

    private void OnBlockEvent(object[] param)
    {
    }

    /// <summary>
    /// On completion it snapshots the turns and the special brick count, sets the settings' bonus
    /// crystals, queues one crystal per bonus and random crystals per leftover turn, then switches
    /// to the final-effect mode and runs it at once.
    /// </summary>
    private void CheckMainCondition()
    {
        if (conditionManager.IsCompleteMainConditions())
        {
            leftTurnBeforeEffects = _leftTurnCount;
            _leftTurnBeforeEffectsSet = true;
            fxBrickCount = field.effectsManager.GetSpecialBrickCount();
            isMainConditionsComplete = true;
            FinalResult = new LevelResultStruct
            {
                turnsLeft = leftTurnBeforeEffects,
                fxBrickLeft = 0
            };
            _bonusCrystalCount = SettingsLibrary.Instance.client.levelDropCrystalCurrency;

            if (LevelScreen.boostPanel != null)
            {
                for (int i = 0; i < _bonusCrystalCount; i++)
                {
                    LevelScreen.boostPanel.AddInQueueOfTextBag(1);
                }
                if (LevelScreen.MoneyBoxTurnPanel != null)
                {
                    for (int i = 0; i < _bonusCrystalCount; i++)
                    {
                        LevelScreen.MoneyBoxTurnPanel.AddInQueueOfTextBag(1);
                    }
                }
            }

            // Event levels without an active money-box offer set the done flag here, so the
            // final-effect mode skips the containers and the spend phase.
            if (_libItem.Type == "event" && !LevelScreen.Instance.MoneyBoxOfferActive)
            {
                isFinalEffectDone = true;
            }

            CalculateCrystalsCountByParameter(FinalResult.turnsLeft);
            CalculateCrystalsCountByParameter(FinalResult.fxBrickLeft);
            _processUpdateMode = ProcessFinalEffectMode;
            _processUpdateMode();
        }
        else
        {
            CheckRestrictions();
        }
    }

    private void CalculateCrystalsCountByParameter(int param)
    {
        for (int i = 0; i < param; i++)
        {
            // The integer overload excludes the upper bound, so each turn yields 1 or 2 crystals.
            int crystals = Random.Range(1, 3);
            _bonusCrystalCount += crystals;

            if (LevelScreen.boostPanel != null)
            {
                LevelScreen.boostPanel.AddInQueueOfTextBag(crystals);
            }

            if (LevelScreen.MoneyBoxTurnPanel != null)
            {
                LevelScreen.MoneyBoxTurnPanel.AddInQueueOfTextBag(crystals);
            }
            else
            {
                Debug.LogWarning("null");
            }
        }
    }

    /// <summary>
    /// On a win, turnsWin takes the live count, which after a spend phase can be 0.
    /// </summary>
    private void CheckAllConditions()
    {
        if (conditionManager.IsComplete())
        {
            isConditionsComplete = true;
            isFinished = true;
            turnsWin = _leftTurnCount;
        }
        else
        {
            CheckRestrictions();
        }
    }

    /// <summary>
    /// Running out of time sets type 3 and running out of turns sets type 2; once final effects are
    /// done, either one sets type 4.
    /// </summary>
    private void CheckRestrictions()
    {
        if (isTimeRestricted)
        {
            if (_leftTime <= 0)
            {
                SetFailedRestrictionType(isFinalEffectDone ? 4 : 3);
            }
        }
        else if (_leftTurnCount <= 0)
        {
            SetFailedRestrictionType(isFinalEffectDone ? 4 : 2);
        }
    }

    /// <summary>
    /// Id 13 replaces the multiplier rather than multiplying it, ids 1 and 14 add turns or seconds,
    /// and other ids change nothing here.
    /// </summary>
    private void ApplyStartBoost(BoostLibItem boost)
    {
        switch (boost.id)
        {
            case 13:
                _scoreMultiplier = BoostLibrary.Instance.StarElixirItem.properties[0].value;
                break;
            case 1:
                _leftTurnCount += BoostLibrary.Instance.AdditionalTurnsAtStart.properties[0].value;
                break;
            case 14:
                _leftTime += BoostLibrary.Instance.AdditionalTimeAtStart.properties[0].value * 1000;
                break;
        }
    }

    /// <summary>
    /// Each type is recorded once. Only a type above the current one raises it and finishes the
    /// level: with current 2, setting 2 only records it, and setting 4 finishes the level.
    /// </summary>
    public void SetFailedRestrictionType(int type)
    {
        if (failedRestrictions.IndexOf(type) == -1)
        {
            failedRestrictions.Add(type);
        }

        if (type <= _failedRestrictionType)
        {
            return;
        }

        _failedRestrictionType = type;
        isFinished = true;
    }

    /// <summary>
    /// Failure type 0 with infinite play stops both turn and time counting; the level is unfinished
    /// again and a turn end is tried at once.
    /// </summary>
    public void SetBotInfiniteMode()
    {
        _failedRestrictionType = 0;
        _infinitePlay = true;
        isFinished = false;
        endTurnManager.TryToEndTurn(0, false);
    }

    /// <summary>
    /// Sets the score directly, with no multiplier and no change to PointsThisTurn; used when
    /// restoring a save.
    /// </summary>
    public void ChangeScoreTo(int value)
    {
        _score = value;

        conditionManager.SetCurrentScore(_score);

        if (scoreChangeHandler != null)
        {
            scoreChangeHandler(_score);
        }
    }

    /// <summary>
    /// Only score, field and conditions are saved; the turn and time budget, boosts and failures
    /// are not included.
    /// </summary>
    public LevelSaveData SaveToObject()
    {
        return new LevelSaveData
        {
            score = _score,
            field = field.SaveToObject(),
            conditions = conditionManager.SaveToObject(),
        };
    }

    /// <summary>
    /// The rewind flag is cleared first, the score goes through ChangeScoreTo so listeners see it,
    /// and the boost listener is told last.
    /// </summary>
    public void LoadFromObject(LevelSaveData file)
    {
        _rewindEnqueued = false;
        ChangeScoreTo(file.score);
        field.LoadFromObject(file.field);
        conditionManager.LoadFromObject(file.conditions);

        if (boostListener != null)
        {
            boostListener.OnRewind();
        }
    }

    public BoostLibItem ActiveBoost
    {
        get
        {
            return _activeBoost;
        }
    }

    /// <summary>
    /// Compares references and notifies the listener only when the boost actually changes.
    /// </summary>
    public void SetActiveBoost(BoostLibItem value)
    {
        if (_activeBoost == value)
        {
            return;
        }

        _activeBoost = value;

        if (boostListener != null)
        {
            boostListener.OnBoostChanged();
        }
    }

    public void ClearActiveBoost()
    {
        if (_activeBoost == null)
        {
            return;
        }

        _activeBoost = null;

        if (boostListener != null)
        {
            boostListener.OnBoostChanged();
        }
    }

    public void EnqueueRewind()
    {
        _rewindEnqueued = true;
    }

    public bool RewindEnqueued
    {
        get { return _rewindEnqueued; }
    }

    public int BufferedSuperLVLTurnCount { get { return _bufferedSuperLVLTurnCount; } }

    /// <summary>
    /// The restriction type decides what is extended: 3 adds time, 2 adds turns, 4 follows the
    /// level's time flag, 1 resets timer bombs, and 0 removes locust.
    /// </summary>
    public void ContinuePlayWithBoost(int effectCount, int restrictionType)
    {
        if (restrictionType == 3 || (restrictionType == 4 && _libItem.IsTimeRestricted))
        {
            _leftTime += (effectCount * 1000);
            _isProlongedByBoost = true;
        }
        else if (restrictionType == 2 || (restrictionType == 4 && !_libItem.IsTimeRestricted))
        {
            _leftTurnCount += effectCount;
            _isProlongedByBoost = true;
        }
        else if (restrictionType == 1)
        {
            field.timerBombManager.ResetTimerBombs(effectCount);
        }
        else if (restrictionType == 0)
        {
            field.effectsManager.KillLocust();
        }
        
		endTurnManager.OnUserUsedBoost();
        // Resumes in simple mode once final effects are done, so the container and spend pass does
        // not run again; otherwise it resumes in normal mode.
        _processUpdateMode = isFinalEffectDone ? (System.Action)ProcessSimpleMode : ProcessNormalMode;
        _failedRestrictionType = -1;
        failedRestrictions.Clear();
		isFinished = false;
        if (restrictionCountChangeHandler != null)
        {
            restrictionCountChangeHandler();
        }
    }

    /// <summary>
    /// Ids 2, 3 and 8 transform the chosen brick and return true; other ids, or no free brick,
    /// return false with nothing changed.
    /// </summary>
    public bool TransformRandomBrick(int boostId)
    {
        var simpleBrickState = GetFreeCellToTransform();
        if (simpleBrickState != null)
        {
            switch (boostId)
            {
                case 2:
                    simpleBrickState.TransformToBoomerang();
                    return true;
                case 3:
                    simpleBrickState.TransformToPie();
                    return true;
                case 8:
                    simpleBrickState.TransformToColorBomb();
                    return true;
            }
        }

        return false;
    }
    
    public SimpleBrickState GetFreeCellToTransform()
    {
        // Picks from a shuffled copy of this level's cells, so field.cells keeps its order. Skips
        // bricks with mechanics or with colours named in the conditions, and returns null when
        // none qualify.
        var puzzleCells = field.cells.ToList();
        puzzleCells.Shuffle();
        foreach (var cellData in puzzleCells)
        {
            if (cellData.fixedBrick != null &&
                cellData.fixedBrick.State is SimpleBrickState &&
                !cellData.HasAnyMechanic &&
                !conditionManager.IsColorInConditions((cellData.fixedBrick.State as SimpleBrickState).Color))
            {
                return (cellData.fixedBrick.State as SimpleBrickState);
            }
        }

        return null;
    }

    /// <summary>
    /// If the pick equals exceptColor, the next colour is returned, wrapping round: with 4 colours,
    /// index 3 gives index 0. A single-colour list can still return exceptColor, and an empty list
    /// fails at the index.
    /// </summary>
    public ColorLibItem GetRandomColor(ColorLibItem exceptColor = null)
    {
        var index = Random.Range(0, _colors.Count);
        var color = _colors[index];

        if (color != exceptColor)
        {
            return color;
        }

        return _colors[(index + 1) % _colors.Count];
    }

    public void OnMatchBlown()
    {
        _matchesThisTurn++;
    }

    /// <summary>
    /// Returns a new list, so callers can change it without touching _colors.
    /// </summary>
    public List<ColorLibItem> CopyColors()
    {
        return new List<ColorLibItem>(_colors);
    }
}
