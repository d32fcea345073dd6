/*
 * Generates timer bomb bricks up to an alive limit and tracks the bombs on the field. Register and
 * Trigger keep the list and counter in step and recompute whether any bomb is one turn from going
 * off. OnTimerBombUpdateComplete tells the effects listener only when that state changes, or when
 * forced.
 */
using System.Collections.Generic;

public class TimerBombBrickGenerator : BaseGenerator, IBrickGenerator
{
    private BrickLibItem _libItem;
    private FieldData _field;
    private int _timerCount;

    /// <summary>
    /// Bombs currently on the field, in registration order; used for the one-turn check and for
    /// resets.
    /// </summary>
    private LinkedList<TimerBombBrickState> _bombOnFieldList;

    /// <summary>
    /// The last state reported to the listener, so repeated updates with no change send nothing.
    /// </summary>
    private bool _previousReadyForBlowBombFlag;

    public TimerBombBrickGenerator()
    {
    }

    public BrickData TryGenerateBrick(GeneratorCED generatorElement)
    {
        if (!CanGenerate())
            return null;

        var brick = new BrickData();
        var state = new TimerBombBrickState();
        // Unlike the antiline and garbage generators, the brick is loaded before its state, and
        // the state receives the timer count and whether the user made a swap.
        brick.LoadManual(_libItem, state, _field);
        ColorLibItem color = (generatorElement.HasPredefinedColors) ? generatorElement.GetNextPredefinedColor() : GenerationManager.GetProperColor(generatorElement, _field);
        state.LoadManual(brick, color, _timerCount, _field.level.endTurnManager.userMadeSwap);
        return brick;
    }

    private bool CanGenerate()
    {
        // There is no total cap here, only the number of bombs alive at once.
        return currentAliveCount < maxAliveCount;
    }

    public void Init(FieldData field)
    {
        _field = field;
        _libItem = BrickLibrary.Instance.GetItem(3);
        _bombOnFieldList = new LinkedList<TimerBombBrickState>();
    }

    public void Load()
    {
        LoadParams(_field.level.LibItem.GetSpecialGeneratorById(1));
    }

    protected override void LoadParams(LevelGeneratorStruct struc)
    {
        base.LoadParams(struc);
        // The count is taken as it is, including zero or negative values; a missing struct gives
        // 0.
        _timerCount = struc != null ? struc.Props.count : 0;
    }

    protected override void ClearParams()
    {
        base.ClearParams();
        _timerCount = 0;
    }

    public void Clear()
    {
        _bombOnFieldList.Clear();
    }

    public void Trigger(BrickData brick)
    {
        if (brick.isTimerBomb)
        {
            currentAliveCount--;
            _bombOnFieldList.Remove(brick.State as TimerBombBrickState);
            OnTimerBombUpdateComplete();
        }
    }

    public void OnTimerBombUpdateComplete(bool isForced = false)
    {
        bool flag = false;
        for (LinkedListNode<TimerBombBrickState> node = _bombOnFieldList.First; node != null; node = node.Next)
        {
            var bomb = node.Value;
            // The flag is set as soon as any bomb has exactly one turn left.
            if (bomb != null && bomb.TurnsLeft == 1)
            {
                flag = true;
                break;
            }
        }

        // For example, if a bomb reaching one turn left flips the flag from false to true, the
        // listener hears true. A second such bomb causes no further call.
        if (_previousReadyForBlowBombFlag != flag || isForced)
        {
            _previousReadyForBlowBombFlag = flag;
            if (_field.effectsManager.listener != null)
                _field.effectsManager.listener.OnBombStateChange(flag);
        }
    }

    public bool HasReadyToBlowBomb
    {
        get { return _previousReadyForBlowBombFlag; }
    }

    public int TimerCount
    {
        get { return _timerCount; }
    }

    public void Register(TimerBombBrickState brickState)
    {
        totalGenerated++;
        currentAliveCount++;
        _bombOnFieldList.AddLast(brickState);
        // The listener is updated immediately when a bomb arrives, so a new bomb with one turn
        // left changes the ready state at once.
        OnTimerBombUpdateComplete();
    }

    public void ResetTimerBombs(int effectCount)
    {
        for (var node = _bombOnFieldList.First; node != null; node = node.Next)
        {
            var bomb = node.Value;
            // HasReadyToBlowBomb is not recomputed here after the turns are reset.
            if (bomb != null)
                bomb.ResetTurns(effectCount);
        }
    }
}
