/*
 * Spawns fly cell elements as an actor added to the field's actor manager. Play rolls the spawn
 * chance against the limits and picks a target cell. Spawned flies report back through Register
 * and Unregister, which keep the alive and total counters. The target is chosen by the kind of
 * brick in the cell, in a priority order set by the level's luck, and OnSwatter blocks any further
 * spawning.
 */
using System;
using System.Collections.Generic;
using ZalmeNex;

public class FlyManager : BaseGenerator, IActor
{
    private const int INCOMING_TIME_MEAN = 900;
    private const int INCOMING_TIME_VARIANCE = 300;
    private const float LUCK_FACTOR = 0.3f;

    private FieldData _field;

    public FlyManager()
    {
    }

    public ActorManager Manager { get; set; }

    public void Init(FieldData field)
    {
        _field = field;
    }

    public void Load()
    {
        LoadParams(_field.level.LibItem.GetSpecialGeneratorById(7));
        // The actor manager drives Play. Clear removes this actor again.
        _field.actorManager.Add(this);
    }

    /// <summary>
    /// Types that are matched exactly, with no subclasses, to mark a cell or brick as buffed for
    /// target selection.
    /// </summary>
    private static readonly List<Type> BuffedCellElements = new List<Type>
    {
        typeof (ShellCED),
        typeof (ColorShellCED),
        typeof (ShellLeafCED),
    };

    private static readonly List<Type> BuffedBrickElemnets = new List<Type>
    {
        typeof (MarkerBrickElement),
    };

    private static readonly List<Type> BuffedStates = new List<Type>
    {
        typeof (LineBrickState),
        typeof (BombBrickState),
        typeof (ColorBombBrickState),
        typeof (FishBrickState),
    };

    public void Play()
    {
        // Both the alive limit and the total cap must allow another fly before the probability
        // roll is made.
        if (CanGenerate())
        {
            if (UnityEngine.Random.value < probability)
            {
                // Random.Range with int arguments excludes the upper bound, so the factor is -1, 0
                // or 1. The incoming time is therefore 600, 900 or 1200.
                var incomeTime = INCOMING_TIME_MEAN + UnityEngine.Random.Range(-1, 2) * INCOMING_TIME_VARIANCE;
                var destinationCell = GetDestinationCell();
                // When no cell qualifies, nothing is spawned and no counter changes.
                if (destinationCell == null)
                    return;

                var paramStruct = new CEDParamStruct
                {
                    id = 6,
                    incomingTime = incomeTime,
                    isPregenerated = false
                };
                // The counters are not touched here; they change when the spawned fly calls
                // Register.
                _field.SpawnCellElement(destinationCell, paramStruct);
            }
        }
    }

    public void Unregister(FlyCED fly)
    {
        currentAliveCount--;
    }


    public void Register(FlyCED fly)
    {
        currentAliveCount++;
        totalGenerated++;
    }

    public void Clear()
    {
        _field.actorManager.Remove(this);
        currentAliveCount = 0;
        totalGenerated = 0;
    }

    public bool CanGenerate()
    {
        // For example, with maxAliveCount 2, totalToGenerate 5 and 1 fly alive out of 3 spawned,
        // another fly is allowed.
        return currentAliveCount < maxAliveCount && totalGenerated < totalToGenerate;
    }

    public CellData GetDestinationCell(FlyCED fly = null)
    {
        // Three priority buckets: the first non-empty bucket wins, and a random cell is taken from
        // it.
        var listOfLists = new List<List<CellData>>
        {
            new List<CellData>(),
            new List<CellData>(),
            new List<CellData>()
        };

        var luck = _field.level.luckManager.GetLuck();

        // Negative luck can be dropped to neutral, with the chance given by the client settings.
        if (luck < 0 && UnityEngine.Random.value < SettingsLibrary.Instance.client.flyNegativeLuckIgnoreChance)
            luck = 0;

        if (luck == 0)
        {
            for (int i = 0; i < _field.cells.Length; i++)
            {
                if (CheckIsValid(_field.cells[i]))
                {
                    if (CheckIsSimple(_field.cells[i]) || CheckIsBuffed(_field.cells[i]))
                        listOfLists[0].Add(_field.cells[i]);
                    else if (CheckIsTimer(_field.cells[i]))
                        listOfLists[1].Add(_field.cells[i]);
                }
            }
        }
        else if (luck > 0)
        {
            // Positive luck ranks simple cells first, then buffed cells, then timer bombs.
            for (int i = 0; i < _field.cells.Length; i++)
            {
                if (CheckIsValid(_field.cells[i]))
                {
                    if (CheckIsSimple(_field.cells[i]))
                        listOfLists[0].Add(_field.cells[i]);
                    else if (CheckIsBuffed(_field.cells[i]))
                        listOfLists[1].Add(_field.cells[i]);
                    else if (CheckIsTimer(_field.cells[i]))
                        listOfLists[2].Add(_field.cells[i]);
                }
            }
        }
        else
        {
            // Negative luck ranks buffed cells ahead of simple cells, then timer bombs.
            for (int i = 0; i < _field.cells.Length; i++)
            {
                if (CheckIsValid(_field.cells[i]))
                {
                    if (CheckIsBuffed(_field.cells[i]))
                        listOfLists[0].Add(_field.cells[i]);
                    else if (CheckIsSimple(_field.cells[i]))
                        listOfLists[1].Add(_field.cells[i]);
                    else if (CheckIsTimer(_field.cells[i]))
                        listOfLists[2].Add(_field.cells[i]);
                }
            }
        }
        for (int i = 0; i < listOfLists.Count; i++)
        {
            if (listOfLists[i].Count > 0)
                return listOfLists[i].GetRandomElement();
        }

        // A cell whose brick is neither simple, buffed nor a timer bomb is never chosen, so this
        // is reached when no valid cell matches.
        return null;
    }

    private bool MatchState(BrickData brick, List<Type> states)
    {
        for (int i = 0; i < states.Count; i++)
        {
            if (brick.State.GetType() == states[i])
                return true;
        }
        return false;
    }

    private bool MatchBrickElements(BrickData brick, List<Type> states)
    {
        // A brick with no element never matches.
        if (brick.BrickElement == null)
            return false;

        for (int i = 0; i < states.Count; i++)
        {
            if (brick.BrickElement.GetType() == states[i])
                return true;
        }
        return false;
    }

    private bool MatchCellElements(CellData cell, List<Type> states)
    {
        for (int i = 0; i < cell.elements.Count; i++)
        {
            for (int j = 0; j < states.Count; j++)
            {
                if (cell.elements[i].GetType() == states[j])
                    return true;
            }
        }
        return false;
    }

    private bool CheckIsValid(CellData cell)
    {
        // A cell is skipped when it is fall-locked, already has a fly, web or spider leg, or has
        // no fixed brick. The later checks rely on that brick being present.
        return
                cell.fallLockCount == 0 &&
                !cell.hasFly &&
                !cell.hasWeb &&
                !cell.hasSpiderLeg &&
                cell.fixedBrick != null;
    }

    private bool CheckIsSimple(CellData cell)
    {
        // A simple brick counts as simple only when neither the cell nor the brick carries a
        // buffed element.
        return cell.fixedBrick.State is SimpleBrickState &&
        !MatchCellElements(cell, BuffedCellElements) &&
        !MatchBrickElements(cell.fixedBrick, BuffedBrickElemnets);
    }

    private bool CheckIsBuffed(CellData cell)
    {
        // Buffed means a special state from BuffedStates, or a simple brick carrying a buffed cell
        // or brick element, so it never overlaps with CheckIsSimple.
        return MatchState(cell.fixedBrick, BuffedStates) ||
        (cell.fixedBrick.State is SimpleBrickState &&
        (MatchCellElements(cell, BuffedCellElements) ||
         MatchBrickElements(cell.fixedBrick, BuffedBrickElemnets)));
    }

    private bool CheckIsTimer(CellData cell)
    {
        return cell.fixedBrick.State.GetType() == typeof(TimerBombBrickState);
    }

    public void OnSwatter()
    {
        // With the cap at 0, CanGenerate and CanPossiblyGenerate both return false until
        // LoadParams runs again.
        totalToGenerate = 0;
    }

    public bool CanPossiblyGenerate()
    {
        // Unlike CanGenerate, this ignores how many flies are currently alive.
        return totalGenerated < totalToGenerate && maxAliveCount > 0;
    }
}
