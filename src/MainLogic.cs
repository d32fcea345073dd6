/*
 * Runs one level session. It holds the level data, the input, decision and boost logic and an
 * optional field view, and drives them through Start, a per-frame Update and Finish. SetLogic must
 * come before Start, since Start uses the input logic and SetLogic initialises the boost logic. A
 * pause counter gates Update, and a list of level snapshots built by Save backs Rewind; that list
 * exists only between Start and Finish. Continuing after a failed restriction or applying a
 * restriction boost empties the history, and these changes are reported through
 * onRewindAvailabilityChanged.
 */
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

public sealed class MainLogic
{
    private readonly LevelData _level;

    private IInputLogic _userInputLogic;
    private IDecisionLogic _decisionLogic;
    private IBoostLogic _boostLogic;

    /// <summary>
    /// Counts nested pauses; Update does nothing unless it is zero.
    /// </summary>
    private int _pauseCount = 0;

    public  bool isFinished      = false;
    public  bool isSuccess       = false;
    private bool _isStarted      = false;
    private bool _isAborted      = false;

    /// <summary>
    /// Index at which the next Save inserts its snapshot; AdvanceSaveSlot and Rewind move it.
    /// </summary>
    private int _nextSaveSlot    = 0;
    private List<LevelSaveData> _saveData;
    public  System.Action<bool> onRewindAvailabilityChanged;
    
    private BaseFieldView _fieldView;

    public MainLogic(LevelData level)
    {
        this._level = level;
    }

    public void SetLogic(IInputLogic userInputLogic, IDecisionLogic decisionLogic, IBoostLogic boostLogic)
    {
        _userInputLogic = userInputLogic;
        _decisionLogic  = decisionLogic;
        _boostLogic     = boostLogic;
        _boostLogic.Init();
    }

    public void SetView(BaseFieldView fieldView)
    {
        _fieldView  = fieldView;
    }

    public void Start()
    {
        this.isFinished = false;
        this.isSuccess  = false;
        _level.StartPlaying();
        _userInputLogic.Start();
        _isStarted      = true;
        
        _isAborted      = false;
        _saveData       = new List<LevelSaveData>();
        _nextSaveSlot   = 0;

        if (onRewindAvailabilityChanged != null) onRewindAvailabilityChanged(RewindPossible);
    }

    public void Finish()
    {
        _userInputLogic.Finish();
        _boostLogic.Finish();
        _isStarted = false;
        _saveData = null;
        _nextSaveSlot = 0;
    }

    public void Abort()
    {
        _level.AbortPlaying(0);
        this.isFinished = true;
        this.isSuccess  = false;
        _isAborted      = true;
    }

    /// <summary>
    /// The level simulation advances only while the level is active, but the input logic and the
    /// view still tick.
    /// </summary>
    public void Update(int timePassed)
    {
        if (_pauseCount > 0 || !_isStarted)
        {
            return;
        }
        if ( _level.isActive )
        {
            _level.Update( timePassed );
        }
        _userInputLogic.Update(timePassed);
        if ( _fieldView != null )
        {
            _fieldView.Tick( timePassed );
        }
    }

    /// <summary>
    /// Clears the history so Rewind cannot return to a snapshot taken before the effect.
    /// </summary>
    public void ApplyRestrictionBoost(int effectCount)
    {
        _level.AddRestrictionBoostEffect(effectCount);
        _saveData.Clear();
        _nextSaveSlot = 0;
        if (onRewindAvailabilityChanged != null) onRewindAvailabilityChanged(RewindPossible);
    }

    public void FinishLevelWithFail()
    {
        _level.AbortPlaying(0);
        this.isFinished = true;
        this.isSuccess = false;
    }

    public void Pause()
    {
        _pauseCount++;
        _userInputLogic.Pause();
    }

    public void Resume()
    {
        _pauseCount--;
        _userInputLogic.Resume();
    }

    public bool IsPaused()
    {
        return _pauseCount > 0;
    }

    public void RevertFailedRestrictions(int additionalTurnsCount = 0)
    {
        // A copy is iterated, so the loop is unaffected if ContinuePlayWithBoost alters
        // failedRestrictions. Codes without a case are skipped.
        var failedRestrictions = new List<int>(_level.failedRestrictions);

        for (int i = 0; i < failedRestrictions.Count; i++)
        {
            switch (failedRestrictions[i])
            {
                case 2:
                {
                    _level.ContinuePlayWithBoost(additionalTurnsCount, 2);
                    break;
                }
                case 3:
                {
                    _level.ContinuePlayWithBoost(BoostLibrary.Instance.GetItem(16).properties[0].value, 3);
                    break;
                }
                case 1:
                {
                    _level.ContinuePlayWithBoost(BoostLibrary.Instance.GetItem(18).properties[0].value, 1);
                    break;
                }
                case 0:
                {
                    _level.ContinuePlayWithBoost(1, 0);
                    break;
                }
                case 4:
                {
                    // Code 4 takes its amount from boost item 16 on time-restricted levels and
                    // from item 15 otherwise.
                    _level.ContinuePlayWithBoost(_level.isTimeRestricted ? 
                        BoostLibrary.Instance.GetItem(16).properties[0].value : 
                        BoostLibrary.Instance.GetItem(15).properties[0].value, 4);
                    break;
                }
            }
        }

        _saveData.Clear();
        _nextSaveSlot = 0;
        if (onRewindAvailabilityChanged != null) onRewindAvailabilityChanged(RewindPossible);
    }

    public bool IsAborted
    {
        get {
            return _isAborted;
        }
    }
    
    /// <summary>
    /// Zero on success; otherwise the completion percentage of the level's conditions.
    /// </summary>
    public float HotScore
    {
        get
        {
            if (this.isSuccess)
                return 0;
            
            return _level.conditionManager.CompletePercentage;
        }
    }
    
    public float CompletionScore
    {
        get
        {
            // The luck manager's score is used for failures, for levels prolonged by a boost and
            // for score-only levels; other wins use the level's own score.
            if(!this.isSuccess || _level.IsProlongedByBoost || _level.conditionManager.TestScoreOnlyCondition())
            {
                return _level.luckManager.GetCompletionScore(!this.isSuccess);
            }
            else
            {
                return _level.CompletionScore;
            }
        }
    }
    
    public bool RewindPossible
    {
        get
        {
            // Rewind loads the second-to-last snapshot, so at least two are needed. The property
            // is false before Start and after Finish.
            return _saveData != null && _saveData.Count > 1;
        }
    }
    
    public IBoostLogic BoostLogic
    {
        get
        {
            return _boostLogic;
        }
    }
    
    public LevelData Level
    {
        get
        {
            return _level;
        }
    }
    
    public IDecisionLogic DecisionLogic
    {
        get
        {
            return _decisionLogic;
        }
    }
    
    public IInputLogic UserInputLogic
    {
        get
        {
            return _userInputLogic;
        }
    }
        
    /// <summary>
    /// Makes the next Save append instead of inserting ahead of existing entries.
    /// </summary>
    public void AdvanceSaveSlot()
    {
        _nextSaveSlot = _saveData.Count;
    }

    public int HistoryLength { 
        get {
            return _saveData.Count;
        }
    }

    /// <summary>
    /// Requires Start, which creates the list. Example: after Start, Save gives [A]. Without
    /// AdvanceSaveSlot, a second Save inserts at 0 and gives [B, A]; after AdvanceSaveSlot it gives
    /// [A, B].
    /// </summary>
    public void Save (bool needsTurnIncrement = false)
    {
        var snapshot = _level.SaveToObject();
        snapshot.needsTurnIncrement = needsTurnIncrement;
        _saveData.Insert(_nextSaveSlot, snapshot);
        if (onRewindAvailabilityChanged != null) onRewindAvailabilityChanged(RewindPossible);
    }

    public void ReloadView ()
    {
        if (_fieldView != null) _fieldView.Load();
    }

    public void ClearView ()
    {
        if (_fieldView != null) _fieldView.Clear();
    }

    /// <summary>
    /// Precondition: RewindPossible. With [A, B, C], it loads B, removes C and leaves the slot at
    /// 1. needsTurnIncrement is read from C, the snapshot being undone, and gives back one turn on
    /// levels that are not time-restricted.
    /// </summary>
    public void Rewind()
    {
        // The view is cleared before loading and reloaded afterwards, so it is rebuilt from the
        // restored level data.
        ClearView();
        _level.LoadFromObject(_saveData[_saveData.Count - 2]);

        if (!_level.isTimeRestricted)
        {
            if (_saveData[_saveData.Count - 1].needsTurnIncrement)
            {
                _level.AddTurnsCount(1);
            }     
        }

        _saveData.RemoveAt(_saveData.Count - 1);
        _nextSaveSlot = _saveData.Count - 1;

        LevelScreen.Instance.OnRewind();

        ReloadView();
        if (onRewindAvailabilityChanged != null) onRewindAvailabilityChanged(RewindPossible);
    }

}
