/*
 * Turns the player's choice of a boost into an action on the level field. OnBoostActivated and
 * OnBoostFromPetActivated first check that the field and timeline are stable and that the boost is
 * available. They then look up a StrategyValue by boost id, and its prepare delegate picks how
 * input is gathered: one click, a press-drag-release pair, a confirmation with no click, or a
 * click with a fixed direction. It does this by attaching handlers to the hit area's mouse
 * delegates. The handlers convert pixels to cells, run the strategy's exec, record the use through
 * OnBoostUsed and finish with ClearActives, which detaches the handlers and resets the shared
 * state.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class BoostLogic : IBoostLogic
{ 
    private MainLogic _mainLogic = null;

    private FieldViewHitArea _fieldSpace = null;
    
    private LevelData _level = null;

    /// <summary>
    /// The glove's source and target cells, filled in during a press and drag and reset to null by
    /// ClearActives.
    /// </summary>
    private CellData _firstCell = null;
    private CellData _secondCell = null;

    /// <summary>
    /// prepare sets up input for the boost. exec performs it with arguments packed in an object
    /// array, and callers treat a true result as a completed use. check, when non-null, must pass
    /// before confirmation is requested. isVertical is read only by directed boosts.
    /// </summary>
    private class StrategyValue
    {
        public Action prepare;
        public Func<object[], bool> exec;
        public Func<bool> check;
        public bool isVertical;
    }

    /// <summary>
    /// The strategy of the boost currently awaiting input. Every input handler dereferences it, so
    /// the handlers must be detached whenever it goes back to null, as ClearActives does.
    /// </summary>
    private StrategyValue _strategy;

    /// <summary>
    /// Routes OnBoostUsed to the pet-stock path. ClearActives leaves it unchanged; only the two
    /// activation entry points set it.
    /// </summary>
    private bool _boostFromPetActivated = false;

    /// <summary>
    /// Keyed by boost id. A boost whose id has no entry here is made active and then cleared
    /// straight away.
    /// </summary>
    private Dictionary<int, StrategyValue> _strategies;

    public BoostLogic(LevelData level, MainLogic mainLogic, FieldViewHitArea fieldSpace)
    {
        _mainLogic = mainLogic;
        _fieldSpace = fieldSpace;
        _level = level;
        _strategies = new Dictionary<int, StrategyValue>();

        // The array layout passed to exec depends on the prepare mode: one cell for one-click
        // boosts, [first, second] for the glove, [direction, cell] for directed boosts, and null
        // for no-click boosts.
        _strategies[12] = new StrategyValue()
        {
            prepare = Process1ClickBoost, 
            exec = param => _level.boostManager.TryProcessSlingshot((CellData)param[0])
        };

        _strategies[7] = new StrategyValue()
        {
            prepare = ProcessGloveClickBoost, 
            exec = param  =>
            {
                _level.boostManager.ProcessGlove((CellData)param[0], (CellData)param[1]);
                return true;
            }
        };

        _strategies[10] = new StrategyValue()
        {
            prepare = Process1ClickBoost, 
            exec = param => _level.boostManager.TryProcessMachete((CellData)param[0])
        };
        _strategies[17] = new StrategyValue()
        {
            prepare = ProcessNoClickBoost, 
            exec = param  =>
            {
                _level.boostManager.ProcessShuffle();
                return true;
            }, 
            check = null
        };
        
        _strategies[9] = new StrategyValue()
        {
            prepare = ProcessNoClickBoost, 
            exec = param  =>
            {
                _level.boostManager.ProcessShovel();
                return true;
            }, 
            check = _level.boostManager.CanUseShovel
        };
        _strategies[29] = new StrategyValue()
        {
            prepare = ProcessNoClickBoost, 
            exec = param  =>
            {
                _level.boostManager.ProcessCutChains();
                return true;
            }, 
            check = _level.boostManager.CanUseCutChains
        };
        
        _strategies[11] = new StrategyValue()
        {
            prepare = ProcessDirectedBoost, 
            exec = param => _level.boostManager.TryProcessRocket((Vector2)param[0],(CellData)param[1]), 
            isVertical = true
        };
        _strategies[6] = new StrategyValue()
        {
            prepare = ProcessNoClickBoost, 
            exec     = param =>  _level.boostManager.ProcessFreezeTime(), 
            check    = _level.boostManager.CanFreezeTime 
        };

        _strategies[5] = new StrategyValue()
        {
            prepare = ProcessNoClickBoost, 
            exec    = param  =>
            {
                _level.boostManager.ProcessSwatter();
                return true;
            }, 
            check   = _level.boostManager.CanUseSwatter
        };

        _strategies[4] = new StrategyValue()
        {
            prepare = ProcessNoClickBoost, 
            exec = param =>
            {
                _level.boostManager.ProcessFan();
                return true;
            }, 
            check   = _level.boostManager.CanUseFan
        };

        _strategies[22] = new StrategyValue
        {
            prepare = ProcessDirectedBoost, 
            exec = param => _level.boostManager.ProcessSprawlLine((Vector2)param[0],(CellData)param[1]), 
            isVertical = false
        };

        _strategies[24] = new StrategyValue()
        {
            prepare = Process1ClickBoost, 
            exec = param => _level.boostManager.ProcessDistillation((CellData)param[0])
        };
        _strategies[25] = new StrategyValue
        {
            prepare = ProcessNoClickBoost, 
            exec     = param =>
            {
                _level.boostManager.ProcessRewind();
                return true;
            }, 
            check    = CanUseRewind
        };
        _strategies[26] = new StrategyValue()
        {
            prepare = ProcessNoClickBoost, 
            exec = param =>
            {
                _level.boostManager.ProcessDarts();
                return true;
            }
        };
        _strategies[27] = new StrategyValue()
        {
            prepare = Process1ClickBoost, 
            exec = param => _level.boostManager.TryProcessLantern((CellData)param[0]) 
        };
    }

    /// <summary>
    /// Static, so subscribers hear about uses from any BoostLogic instance. The events are raised
    /// by OnBoostUsed and OnBoostFromPetUsed with the active boost.
    /// </summary>
    public static event Action<BoostLibItem> OnBoostApplied;
    
    public static event Action<BoostLibItem> OnBoostFromPetApplied;

    /// <summary>
    /// Waits for a single release over the field. The cancel callback registered here clears state
    /// if the selection is cancelled.
    /// </summary>
    private void Process1ClickBoost()
    {
        _mainLogic.DecisionLogic.SetCancelBoostCallback(BoostCancelCallback);

        _fieldSpace.mouseUpDelegate += On1ClickFieldMouseClick;
    }

    /// <summary>
    /// Converts the release point to a cell, with y giving the row and x the column, as every
    /// handler here does.
    /// </summary>
    private void On1ClickFieldMouseClick(int x, int y)
    {
        int row = PixToCell(y);
        int col = PixToCell(x);
        
        UserLogicClickCallback(_level.field.GetCell(row, col));
    }

    /// <summary>
    /// A null cell is ignored and the handler stays attached. If exec returns false, the boost
    /// stays active so the player can try another cell. On true, the use is recorded before
    /// ClearActives, because OnBoostUsed reads _level.ActiveBoost, which ClearActives clears.
    /// </summary>
    private void UserLogicClickCallback(CellData cell)
    {
        if (cell == null)
        {
            return;
        }
        if ( _strategy.exec(new object[]{cell}) )
        {
            OnBoostUsed();
            ClearActives();
        }
    }

    private void BoostCancelCallback(bool isCanceled)
    {
        if (isCanceled)
        {
            ClearActives();
        }
    }

    /// <summary>
    /// Starts the glove sequence: press on a source cell, drag, then release on a target cell.
    /// </summary>
    private void ProcessGloveClickBoost()
    {
        _fieldSpace.mouseDownDelegate += OnGloveFieldMouseDown;
    }

    private void OnGloveFieldMouseDown(int x, int y)
    {
        int row = PixToCell(y);
        int col = PixToCell(x);
        
        _firstCell = _level.field.GetCell(row, col);
        
        // An invalid press leaves this handler attached so the player can press again.
        if (!_level.boostManager.IsValidGloveTarget(_firstCell))
            return;
        
        // cell is good

        _fieldSpace.mouseDragDelegate += OnGloveFieldMouseMove;
        
        _fieldSpace.mouseUpDelegate   += OnGloveFieldMouseUp;

        // Once a valid source is held, further presses are ignored until the release handler
        // restores this one.
        _fieldSpace.mouseDownDelegate -= OnGloveFieldMouseDown;
    }

    private void OnGloveFieldMouseMove(int x, int y)
    {
        int row =  PixToCell(y);
        int col = PixToCell(x);
        
        // Tracks the cell under the pointer while dragging; it is null whenever GetCell returns
        // null.
        _secondCell = _level.field.GetCell(row, col);
    }
    
    private void OnGloveFieldMouseUp(int x, int y)
    {
        // If there is no drag target, or the release lands back on the source, the drag and
        // release handlers are unhooked. The code then goes back to waiting for a fresh press, and
        // the boost stays active.
        if (_secondCell == null || _secondCell == _firstCell)
        {
            _fieldSpace.mouseDragDelegate -= OnGloveFieldMouseMove;
            _fieldSpace.mouseUpDelegate   -= OnGloveFieldMouseUp;
            _fieldSpace.mouseDownDelegate += OnGloveFieldMouseDown;
            _secondCell = null;
            return;
        }
        
        int row = PixToCell(y);
        int col = PixToCell(x);
        
        // The target is read again from the release point, so the final cell is where the pointer
        // was let go rather than the last drag sample.
        _secondCell = _level.field.GetCell(row, col);

        TryExecuteBoost();
    }

    private void TryExecuteBoost()
    {
        // An invalid target ends the whole boost without using it, unlike the retry in
        // OnGloveFieldMouseUp.
        if (_secondCell == null || _secondCell ==_firstCell || !_level.boostManager.IsValidGloveTarget(_secondCell))
        {
            ClearActives();
            return;
        }
      
        // The glove's exec always returns true, so its result is not checked.
        _strategy.exec.Invoke(new object[]{_firstCell, _secondCell});

        OnBoostUsed();
        
        ClearActives();
    }

    /// <summary>
    /// A null check counts as passing. A failing check cancels the boost; otherwise confirmation is
    /// requested for _level.ActiveBoost, and OnConfirmResult runs exec with a null argument. With
    /// UserDecisionLogic the confirmation arrives synchronously, inside this call.
    /// </summary>
    private void ProcessNoClickBoost()
    {
        if (_strategy.check == null || _strategy.check())
        {
            _mainLogic.DecisionLogic.ConfirmUseBoost(_level.ActiveBoost, OnConfirmResult);
        }
        else
        {
            ClearActives();
        }
    }

    private void OnConfirmResult(bool result)
    {
        if (!result)
        {
            ClearActives();
            return;
        }

        _strategy.exec.Invoke(null);
        
        OnBoostUsed();

        ClearActives();
    }

    /// <summary>
    /// Waits for one release on a cell; the direction comes from the strategy, not from the
    /// pointer.
    /// </summary>
    private void ProcessDirectedBoost()
    {
        _fieldSpace.mouseUpDelegate += OnDirectedFieldMouseClick;
    }

    private void OnDirectedFieldMouseClick(int x, int y)
    {
        int row = PixToCell(y);
        int col = PixToCell(x);

        var cell = _level.field.GetCell(row, col);
        
        // Clicks that find no cell, or a disabled one, are ignored and the handler stays attached.
        if (cell == null || !cell.isEnabled)
            return;

        // Example: id 11 is vertical and gets (0, 1); id 22 gets (1, 0).
        Vector2 direction = new Vector2(_strategy.isVertical ? 0 : 1, _strategy.isVertical ? 1 : 0);

        if (_strategy.exec.Invoke(new object[]{direction, cell}))
        {
            // Whatever exec returns, the state is cleared after this click; OnBoostUsed runs first
            // only on success.
            OnBoostUsed();
            ClearActives();
        }
        ClearActives();
    }

    /// <summary>
    /// Registers the two activation entry points with the decision logic; boosts cannot be chosen
    /// before this runs. MainLogic.SetLogic calls it.
    /// </summary>
    public void Init()
    {
        _mainLogic.DecisionLogic.SetBoostUsedCallback(OnBoostActivated);
        _mainLogic.DecisionLogic.SetBoostFromPetUsedCallback(OnBoostFromPetActivated);
    }

    public void OnBoostActivated(BoostLibItem boost)
    {
        // Selections are ignored while the field or timeline is still settling.
        if (!_mainLogic.Level.field.IsStable || !_mainLogic.Level.timeLineManager.IsStable)
        {
            return;
        }

        // Choosing the boost that is already active again deselects it.
        if (_level.ActiveBoost == boost)
        {
            ClearActives();
            return;
        }

        // Set before the availability check so that OnBoostUsed later draws from the regular boost
        // stock.
        _boostFromPetActivated = false;
        ClearActives();
        
        _mainLogic.DecisionLogic.CheckCanUseBoost(boost, (success) =>
        {
            if (success)
            {
                Debug.Log("Boost on level activated. BoostId: " + boost.title);
                // The boost is made active before the strategy lookup, so an unknown id still
                // passes through ClearActives, which resets it.
                _level.SetActiveBoost(boost);
                
                if (!_strategies.ContainsKey(boost.id))
                {
                    ClearActives();
                    return;
                }

                _strategy = _strategies[boost.id];
                _strategy.prepare();
            }
        });
    }

    /// <summary>
    /// Mirrors OnBoostActivated, but it marks the use for the pet stock and checks availability
    /// with CheckCanUseBoostFromPet.
    /// </summary>
    public void OnBoostFromPetActivated(BoostLibItem boost)
    {
        Debug.Log("Boost from pet activated. BoostID: " + boost.title);
        if (!_mainLogic.Level.field.IsStable || !_mainLogic.Level.timeLineManager.IsStable)
        {
            return;
        }

        if (_level.ActiveBoost == boost)
        {
            ClearActives();
            return;
        }

        _boostFromPetActivated = true;
        ClearActives();
        
        _mainLogic.DecisionLogic.CheckCanUseBoostFromPet(boost, (success) =>
        {
            if (success)
            {
                _level.SetActiveBoost(boost);
                
                if (!_strategies.ContainsKey(boost.id))
                {
                    ClearActives();
                    return;
                }

                _strategy = _strategies[boost.id];
                _strategy.prepare();
            }
        });
    }
    
    private void ClearActives()
    {
        // The brick highlight is cleared only when the input logic is the concrete UserInputLogic;
        // other IInputLogic implementations are skipped.
        UserInputLogic userInputLogic = _mainLogic.UserInputLogic as UserInputLogic;
        if (userInputLogic != null)
        {
            userInputLogic.ClearBrickHighlight();
        }
        
        _level.ClearActiveBoost();
        _strategy = null;
        _mainLogic.DecisionLogic.ClearCancelBoostCallback();
        _firstCell = null;
        _secondCell = null;
        // Every handler that any prepare mode may have attached is removed here. Removing one that
        // was never attached leaves the delegate unchanged, so this call is valid from any state.
        _fieldSpace.mouseDownDelegate -= OnGloveFieldMouseDown;
        _fieldSpace.mouseDragDelegate -= OnGloveFieldMouseMove;
        _fieldSpace.mouseUpDelegate   -= OnGloveFieldMouseUp;
        _fieldSpace.mouseUpDelegate   -= On1ClickFieldMouseClick;
        _fieldSpace.mouseUpDelegate   -= OnDirectedFieldMouseClick;
    }

    public LevelData Level { get; set; }

    public void Finish()
    {
        ClearActives();
    }

    public void ClearBoost()
    {
        ClearActives();
    }

    private bool CanUseRewind()
    {
        return _mainLogic.RewindPossible;
    }
    
    /// <summary>
    /// Reads _level.ActiveBoost throughout, so it must be called before ClearActives.
    /// </summary>
    public void OnBoostUsed()
    {
        if (_boostFromPetActivated)
        {
            OnBoostFromPetUsed();
            return;
        }
        
        UserData.Instance.boost.DecrementBoost(_level.ActiveBoost.id, true);
        var market = MarketLibrary.Instance.FindItemWithDropBoost(_level.ActiveBoost.id);
        // Per-unit crystal cost of the boost, taken from the market item that drops it and
        // computed with integer division. A 90-crystal item dropping 3 boosts gives 30; 100 for 3
        // gives 33.
        int cost = market.Price.GetCrystals() / market.GetDropBoostCount(_level.ActiveBoost.id);
        LogManager.Instance.Table.AddBoostSpend(_level.LibItem.id, _level.LibItem.order, _level.ActiveBoost.id,
            0, cost, _level.RealTurnsLeft, _level.conditionManager.GetIds(), _level.conditionManager.GetPercentages());
        
        // Counts uses per boost id for this level: the first use adds an entry of 1, and later
        // uses increment it.
        if (_level.boostSpend.ContainsKey(_level.ActiveBoost.id))
        {
            _level.boostSpend[_level.ActiveBoost.id]++;
        }
        else
        {
            _level.boostSpend.Add(_level.ActiveBoost.id, 1);
        }
        
        _mainLogic.UserInputLogic.NotifyUserIsActive();

        if (OnBoostApplied != null)
        {
            OnBoostApplied(_level.ActiveBoost);
        }
    }
    
    /// <summary>
    /// Pet boosts draw from a separate stock and skip the spend logging and per-level counting done
    /// for regular boosts.
    /// </summary>
    public void OnBoostFromPetUsed()
    {
        UserData.Instance.boostsFromPets.DecrementBoost(_level.ActiveBoost.id, false);
        _mainLogic.UserInputLogic.NotifyUserIsActive();

        if (OnBoostFromPetApplied != null)
        {
            OnBoostFromPetApplied(_level.ActiveBoost);
        }
    }

    /// <summary>
    /// Shifts by half of a 60-unit cell and then floors. For example, pix 45 gives 75/60, so 1; pix
    /// -30 gives 0; anything below -30 returns the negative sentinel -1000. The shift matches
    /// LevelUtility, where cell centers lie at multiples of 60 and cell edges at ±30.
    /// </summary>
    protected int PixToCell (int pix)
    {
        pix += 30;
        if (pix < 0)
        {
            return -1000;
        }
        return Mathf.FloorToInt(pix / 60f);
    }
}
