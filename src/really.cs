/*
 * Defines trash, treasure, web and whale elements that sit on cells of a puzzle field. It also
 * defines a manager that resolves special-brick pairings on a swap, and level goal ("condition")
 * data with a factory that builds it. Each cell element sets flags on its parent cell in Init and
 * clears them in OnRemovedFromCell. It reports visual changes through its listener and writes its
 * state back into a CEDParamStruct in SaveToObject. Levelled elements lose one level per hit and
 * are removed at the last one, which adds score, plays a sound and may lock the cell against
 * falling. Conditions advance currentCount toward a target through CountBy… hooks that subclasses
 * override.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

/// <summary>
/// Blocking element with a hit level and a list of drop entries. It refuses swaps and any brick
/// falling in or out, and blocks bricks and crystal. It is destroyed by a hit at level 1 or by a
/// shovel hit at any level; both paths spawn its drop into the cell.
/// </summary>
public class TrashCED : BaseCellElementData, ICellFallModifier {
    /// <summary>
    /// Lock timeout given to SetCellLockTimeout after a normal destroying hit; the shovel path does
    /// not apply it.
    /// </summary>
    private const int DEATH_LOCK_DURATION = 400;
    public TrashCED() {
    }

    /// <summary>
    /// Entries spawned into the cell on destruction; each entry's isBrick chooses between a brick
    /// and an element. Never null after Init.
    /// </summary>
    private List<CEDParamStruct> _drop;
    /// <summary>
    /// Remaining hits: at least 1 after Init, and set to 0 by a shovel hit.
    /// </summary>
    public int level;

    public override void Init(CellData parentCell, FieldData field, CEDParamStruct param) {
        base.Init(parentCell, field, param);
        // Neighbouring trash elements read this flag in TakeHit to find a TrashCED through
        // GetElementData.
        _parentCell.hasTrash = true;
        level = param.level;
        // A missing, zero or negative level becomes 1, so one hit always destroys such trash; e.g.
        // level 0 gives 1.
        level = Math.Max(1, level);
        // A null drop list becomes an empty one, so the loops and AddDrop need no null check.
        _drop = param.drop != null ? param.drop : new List<CEDParamStruct>(1);
        blocksBricks = true;
        blocksCrystal = true;
        // Registers with runeManager once per entry with id 7, so two such entries register twice.
        for (int i = 0; i < _drop.Count; i++) {
            if (_drop[i].id == 7) {
                _field.runeManager.RegisterHide(this);
            }
        }
    }

    public override void OnRemovedFromCell() {
        _parentCell.hasTrash = false;
    }

    public override bool IsAllowSwap {
        get { return false; }
    }

    /// <summary>
    /// Both fall tests return false, so no brick moves into or out of a trash cell.
    /// </summary>
    public bool TestIsAllowsBrickFallOut(bool diagonalMode) {
        return false;
    }

    public bool TestIsAllowsBrickFallIn(bool diagonalMode) {
        return false;
    }

    /// <summary>
    /// The hit type and colour are ignored. Level 3 becomes 2 after one hit and the listener
    /// redraws it; at level 1 the trash is destroyed. The sound plays on every hit, and the result
    /// is always true.
    /// </summary>
    public override bool TakeHit(int hitType, ColorLibItem hitColor) {
        if (level > 1) {
            level--;
            if (listener != null) {
                listener.OnElementSpecificDataChanged();
            }
        } else {
            // Cleared before the neighbours' listeners are told to update, so any look at this
            // cell's hasTrash during those updates already reads false.
            _parentCell.hasTrash = false;
            if (listener != null) {
                listener.OnDestroyed();
            }

            // Each of the four neighbours that has trash gets OnUpdate. hasTrash is taken to mean
            // GetElementData finds a TrashCED there, since its result is used without a null
            // check.
            if (_parentCell.topCell != null && _parentCell.topCell.hasTrash) {
                var data = _parentCell.topCell.GetElementData(typeof(TrashCED));
                if (data.listener != null) {
                    data.listener.OnUpdate();
                }
            }

            if (_parentCell.bottomCell != null && _parentCell.bottomCell.hasTrash) {
                var data = _parentCell.bottomCell.GetElementData(typeof(TrashCED));
                if (data.listener != null) {
                    data.listener.OnUpdate();
                }
            }

            if (_parentCell.leftCell != null && _parentCell.leftCell.hasTrash) {
                var data = _parentCell.leftCell.GetElementData(typeof(TrashCED));
                if (data.listener != null) {
                    data.listener.OnUpdate();
                }
            }

            if (_parentCell.rightCell != null && _parentCell.rightCell.hasTrash) {
                var data = _parentCell.rightCell.GetElementData(typeof(TrashCED));
                if (data.listener != null) {
                    data.listener.OnUpdate();
                }
            }

            // The drop is spawned before the lock timeout and before the element leaves the cell.
            DropDrop();

            // Locks the emptied cell against falling for DEATH_LOCK_DURATION, then adds the
            // library item's points to the score.
            _parentCell.field.fallManager.SetCellLockTimeout(_parentCell, DEATH_LOCK_DURATION, "trash after blow lock");
            _field.level.ChangeScore(_libItem.points);
            _parentCell.RemoveElement(this);
        }
        AudioManager.Instance.PlaySound("earthBreak");
        return true;
    }

    /// <summary>
    /// Adds a fall lock so nothing drops into the cell while the drop spawns. DelayedDrop runs at
    /// once and removes that lock itself. A delayed effect is then queued to run MatchAtLanding on
    /// the cell. The field is copied to a local so the lambda captures it rather than this element.
    /// </summary>
    private void DropDrop() {
        _field.fallManager.AddCellFallLock(_parentCell);

        DelayedDrop(_parentCell, _drop);
        var field = _field;
        _field.delayedEffectManager.Add(new DelayedEffect((param) => {
            field.matchManager.MatchAtLanding((CellData) param[0]);
        }, _parentCell));
    }

    /// <summary>
    /// For each entry: isBrick spawns a hidden brick with its colour, id, level and count.
    /// Otherwise, an id the factory treats as a brick element is spawned on the cell's fixed brick.
    /// Anything else is spawned as a cell element. The fall lock from DropDrop is lifted only after
    /// every entry is spawned.
    /// </summary>
    private void DelayedDrop(CellData cell, List<CEDParamStruct> dropContent) {
        for (int i = 0; i < dropContent.Count; i++) {
            if (dropContent[i].isBrick) {
                cell.field.SpawnBrick(cell, new BrickParams() {
                    color = dropContent[i].color, id = dropContent[i].id, level = dropContent[i].level,
                    count = dropContent[i].count, isHidden = true
                });
            } else if (BrickElementFactory.IsBrickElement(dropContent[i].id)) {
                cell.field.SpawnBrickElement(cell.fixedBrick, new BrickParams() {id = dropContent[i].id});
            } else {
                cell.field.SpawnCellElement(cell, dropContent[i]);
            }
        }

        cell.field.fallManager.RemoveCellFallLock(cell);
    }

    /// <summary>
    /// Marks the entry as brick or element before storing it. Id 7 registers with runeManager just
    /// as in Init.
    /// </summary>
    public void AddDrop(CEDParamStruct drop, bool isBrick) {
        drop.isBrick = isBrick;
        _drop.Add(drop);
        if (drop.id == 7) {
            _field.runeManager.RegisterHide(this);
        }
    }

    /// <summary>
    /// Unlike TakeHit, destroys at any level, and skips neighbour updates, the lock timeout, the
    /// score and the sound.
    /// </summary>
    public void TakeShovelHit() {
        level = 0;
        _parentCell.hasTrash = false;
        if (listener != null) {
            listener.OnDestroyed();
        }

        DropDrop();
        _parentCell.RemoveElement(this);
    }

    /// <summary>
    /// Removes only the first entry matching both id and isBrick; with no match the list is
    /// unchanged.
    /// </summary>
    public void RemoveFromDrop(int elementId, bool isBrick) {
        for (int i = 0; i < _drop.Count; i++) {
            var drop = _drop[i];
            if (drop.id == elementId && drop.isBrick == isBrick) {
                _drop.Remove(_drop[i]);
                break;
            }
        }
    }

    /// <summary>
    /// isBrick defaults to false, so a query about a brick drop must pass true.
    /// </summary>
    public bool HasDrop(int elementId, bool isBrick = false) {
        for (int i = 0; i < _drop.Count; i++) {
            var drop = _drop[i];
            if (drop.id == elementId && drop.isBrick == isBrick) {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// An empty drop list is saved as null, which Init turns back into an empty list. Otherwise the
    /// live list itself is stored, not a copy.
    /// </summary>
    public override CEDParamStruct SaveToObject() {
        CEDParamStruct obj = new CEDParamStruct() {
            id = _libItem.id,
            level = level,
            drop = _drop.Count > 0 ? _drop : null
        };
        return obj;
    }
}

/// <summary>
/// Chest element that blocks bricks, refuses swaps and lets no brick fall in or out. It opens on
/// the hit taken at level 1. Opening schedules _count timed calls to CountByType on the condition
/// manager and hands the list of times to treasureListener.
/// </summary>
public class TreasureCED : BaseCellElementData, ICellFallModifier {
    /// <summary>
    /// FLYOUT_DELAY is the time of the first count. LOCK_DURATION holds the cell 100 beyond it.
    /// MIN_FLYOUT_DURATION scales the spread of the later counts, and TIME_VARIANCE jitters each
    /// one by up to ±10%.
    /// </summary>
    private const int FLYOUT_DELAY = 1600;
    private const int LOCK_DURATION = FLYOUT_DELAY + 100;
    private const int MIN_FLYOUT_DURATION = 900;
    private const float TIME_VARIANCE = 0.1f;

    public ITreasureListener treasureListener;

    private int _count;
    private int _level;

    public TreasureCED() {
    }

    public override void Init(CellData parentCell, FieldData field, CEDParamStruct param) {
        base.Init(parentCell, field, param);
        blocksBricks = true;
        // A zero count or level from the params becomes 1.
        _count = param.conditionCount != 0 ? param.conditionCount : 1;
        _level = param.level != 0 ? param.level : 1;
        _parentCell.hasTreasure = true;
    }

    public bool TestIsAllowsBrickFallOut(bool diagonalMode) {
        return false;
    }

    public bool TestIsAllowsBrickFallIn(bool diagonalMode) {
        return false;
    }

    public override bool IsAllowSwap {
        get { return false; }
    }

    public int Count {
        get { return _count; }
    }

    public int Level {
        get { return _level; }
    }

    /// <summary>
    /// Above level 1 a hit only lowers the level and plays a chain sound. At level 1 the chest
    /// opens: it schedules counts, locks the cell, scores, notifies treasureListener, leaves the
    /// cell and plays the open sound.
    /// </summary>
    public override bool TakeHit(int hitType, ColorLibItem hitColor) {
        if (_level > 1) {
            _level--;
            if (listener != null) {
                listener.OnElementSpecificDataChanged();
            }

            if (_level == 0) {
                AudioManager.Instance.PlaySound("chainBreak2");
            } else {
                AudioManager.Instance.PlaySound("chainBreak1");
            }
        } else {
            if (listener != null) {
                listener.OnDestroyed();
            }

            // Spread grows with the fifth root of the count, e.g. count 32 gives 900 × 2 = 1800.
            // Times are 1600 + 1800·i·r/32 with r in 0.9–1.1, truncated to int. So i = 0 gives
            // 1600 and i = 31 gives about 1600 + 1744·r.
            double dr = MIN_FLYOUT_DURATION * Math.Pow(_count, 0.2f);
            var times = new List<int>();
            for (int i = 0; i < _count; i++) {
                var time = FLYOUT_DELAY + (int) (dr * i * UnityEngine.Random.Range(1.0f - TIME_VARIANCE, 1.0f + TIME_VARIANCE) / _count);
                times.Add(time);
                var field = _field;
                // Each scheduled callback casts param[0] to int and counts it by type on
                // conditionManager; 8 is given to Add as the extra argument. The field is held in
                // a local for the lambda.
                _field.level.timeLineManager.Add(time, (param) => {
                    field.level.conditionManager.CountByType((int) param[0]);
                }, 8);
            }

            // The lock lasts LOCK_DURATION, 1700, from now.
            _field.fallManager.SetCellLockTimeout(_parentCell, LOCK_DURATION, "treasure is opening");

            _field.level.ChangeScore(_libItem.points);

            if (treasureListener != null) {
                treasureListener.OnTreasureRelease(times);
            }

            // Removed only after treasureListener has received the times.
            _parentCell.RemoveElement(this);

            AudioManager.Instance.PlaySound("chestOpen");
        }
        return true;
    }

    public override void OnRemovedFromCell() {
        _parentCell.hasTreasure = false;
    }

    /// <summary>
    /// Saves the current level and count, so a partly broken chest reloads at its remaining level.
    /// </summary>
    public override CEDParamStruct SaveToObject() {
        CEDParamStruct obj = new CEDParamStruct() {
            id = _libItem.id,
            level = Level,
            conditionCount = _count
        };
        return obj;
    }
}

/// <summary>
/// Web cover on a cell. It adds a brick cover of its level, blocks crystal, refuses swaps, and lets
/// bricks fall in but never out. Cut removes it at any level for points times level; TakeHit
/// ignores bombs and otherwise strips one level per hit.
/// </summary>
public class WebCED : BaseCellElementData, ICellFallModifier {
    public WebCED() {
    }

    public int level;

    public override void Init(CellData parentCell, FieldData field, CEDParamStruct param) {
        base.Init(parentCell, field, param);
        _parentCell.hasWeb = true;
        level = param.level;
        level = Math.Max(1, level);
        // The cover is added here and removed in OnRemovedFromCell, so the two stay paired.
        _parentCell.AddBrickCover(level);
        blocksCrystal = true;
    }

    public override void OnRemovedFromCell() {
        _parentCell.hasWeb = false;
        _parentCell.RemoveBrickCover();
    }

    public bool TestIsAllowsBrickFallOut(bool diagonalMode) {
        return false;
    }

    public bool TestIsAllowsBrickFallIn(bool diagonalMode) {
        // True: a brick may fall into a webbed cell but, per the method above, cannot fall out.
        return true;
    }

    public override bool IsAllowSwap {
        get { return false; }
    }

    /// <summary>
    /// After Init level is at least 1 and only drops while above 1, so the check passes. Score is
    /// points × level, e.g. a level-3 web worth 10 points gives 30.
    /// </summary>
    public void Cut() {
        if (level > 0) {
            if (listener != null) {
                listener.OnDestroyed();
            }

            _parentCell.field.level.ChangeScore(_libItem.points * level);
            _parentCell.RemoveElement(this);
        }
    }

    public override bool TakeHit(int hitType, ColorLibItem hitColor = null) {
        // Bomb hits change nothing yet still return true.
        if (hitType == HitType.BOMB) {
            return true;
        }

        if (level > 1) {
            level--;
            if (listener != null) {
                listener.OnElementSpecificDataChanged();
            }

            AudioManager.Instance.PlaySound("chainBreak1");
        } else {
            if (listener != null) {
                listener.OnDestroyed();
            }

            _parentCell.field.level.ChangeScore(_libItem.points);
            _parentCell.RemoveElement(this);
            AudioManager.Instance.PlaySound("chainBreak2");
        }

        return true;
    }

    public override CEDParamStruct SaveToObject() {
        CEDParamStruct obj = new CEDParamStruct() {
            id = _libItem.id,
            level = level
        };
        return obj;
    }
}

/// <summary>
/// One cell of a whale's 3×3 body. It is placed on the front layer, blocks bricks, refuses swaps
/// and bricks falling in or out. It marks its cell as transparent body and fall-through, clearing
/// both flags on removal.
/// </summary>
public class WhaleBodyCED : BaseCellElementData, ICellFallModifier {
    public WhaleBodyCED() {
    }

    public override void Init(CellData parentCell, FieldData field, CEDParamStruct param) {
        base.Init(parentCell, field, param);
        isFront = true;
        blocksBricks = true;
        parentCell.hasTransparentBody = true;
        parentCell.isFallThrough = true;
    }

    public override void OnRemovedFromCell() {
        _parentCell.hasTransparentBody = false;
        _parentCell.isFallThrough = false;
    }

    public bool TestIsAllowsBrickFallOut(bool diagonalMode) {
        return false;
    }

    public bool TestIsAllowsBrickFallIn(bool diagonalMode) {
        return false;
    }

    public override bool IsAllowSwap {
        get { return false; }
    }
}

/// <summary>
/// Whale anchored at its cell. Init spawns a 3×3 block of bodies and registers with whaleManager.
/// _count holds actual feedings, _promisedCount holds feedings including ones only promised, and
/// _targetCount is the goal.
/// </summary>
public class WhaleCED : BaseCellElementData {
    private List<WhaleBodyCED> _bodies;
    private int _count;
    private int _promisedCount;
    private int _targetCount;

    public WhaleCED() {
    }

    public override void Init(CellData parentCell, FieldData field, CEDParamStruct param) {
        base.Init(parentCell, field, param);

        _bodies = new List<WhaleBodyCED>();

        // A zero target becomes 1, so the fullness checks and FedRatio always have a positive
        // goal.
        _targetCount = param.conditionCount;
        _targetCount = _targetCount == 0 ? 1 : _targetCount;

        _count = param.count;
        // Promised count starts at the loaded count, so saved feedings count as promised too.
        _promisedCount = _count;

        // i runs 0–8: row offset i / 3, column offset i % 3. So i = 5 gives row + 1, col + 2, and
        // i = 0 covers the whale's own cell. Each spawned element with id 1004 is cast to
        // WhaleBodyCED.
        for (int i = 0; i < 9; i++) {
            int row = i / 3 + _parentCell.row;
            int col = i % 3 + _parentCell.col;
            var cell = _field.GetCell(row, col);
            var bodyElement = (WhaleBodyCED) _field.SpawnCellElement(cell, new CEDParamStruct() {id = 1004});
            _bodies.Add(bodyElement);
        }

        // The bodies just set isFallThrough on nine cells, so the fall links are rebuilt before
        // the whale registers.
        _field.fallManager.UpdateCellsFallLinks();
        _field.whaleManager.Register(this);
    }

    /// <summary>
    /// Raises only _count; _promisedCount grows only through PromiseFeed.
    /// </summary>
    public void Feed() {
        _count++;
        if (listener != null) {
            listener.OnElementSpecificDataChanged();
        }
    }

    public void PromiseFeed() {
        _promisedCount++;
    }

    public bool IsPromisedFull {
        get { return _promisedCount >= _targetCount; }
    }

    public bool IsFull {
        get { return _count >= _targetCount; }
    }

    /// <summary>
    /// Can exceed 1 when fed past the goal, e.g. 3 of 2 gives 1.5.
    /// </summary>
    public float FedRatio {
        get { return ((float) _count / (float) _targetCount); }
    }

    public CellData Cell {
        get { return _parentCell; }
    }

    /// <summary>
    /// The promised count is not saved; Init rebuilds it from count.
    /// </summary>
    public override CEDParamStruct SaveToObject() {
        CEDParamStruct obj = new CEDParamStruct() {
            id = _libItem.id,
            conditionCount = _targetCount,
            count = _count
        };
        return obj;
    }
}

/// <summary>
/// Handles swaps involving special bricks. _field is set only in Init, so Init must run before the
/// other methods.
/// </summary>
public class ComboManager {
    private FieldData _field;

    public ComboManager() {
    }

    public void Init(FieldData field) {
        _field = field;
    }

    /// <summary>
    /// Returns false at once if either brick is indestructible. Otherwise four independent checks
    /// run: pie at source, pie at target, boomerang at source, boomerang at target. Each fires its
    /// effect toward the other cell, pulls the other cell's brick into the special one's cell, then
    /// lets a brick fall into the emptied cell. The result is true if any fired.
    /// </summary>
    public bool OnPreSwap(CellData sourceCell, CellData targetCell) {
        if ((sourceCell.fixedBrick != null && sourceCell.fixedBrick.isIndestructible) ||
            (targetCell.fixedBrick != null && targetCell.fixedBrick.isIndestructible)) {
            return false;
        }

        bool combined = false;

        if (sourceCell.fixedBrick != null && sourceCell.fixedBrick.State is PieBrickState) {
            // The direction is the column and row difference, e.g. source (2,3) and target (2,4)
            // give Pie(source, 1, 0). The lock keeps bricks out of the source cell until the half
            // swap is done.
            _field.fallManager.AddCellFallLock(sourceCell);

            _field.effectsManager.Pie(sourceCell, targetCell.col - sourceCell.col, targetCell.row - sourceCell.row);

            // Moves the target cell's brick into the source cell.
            ImitateHalfSwap(targetCell, sourceCell);
            _field.fallManager.RemoveCellFallLock(sourceCell);

            // The lock is lifted first, then the target cell, now empty, is refilled.
            _field.fallManager.TryFallInBrickToCell(targetCell, true);

            combined = true;
        }

        // Reads the cells again, so it sees any change the source branch made.
        if (targetCell.fixedBrick != null && targetCell.fixedBrick.State is PieBrickState) {
            _field.fallManager.AddCellFallLock(targetCell);

            _field.effectsManager.Pie(targetCell, sourceCell.col - targetCell.col, sourceCell.row - targetCell.row);

            ImitateHalfSwap(sourceCell, targetCell);
            _field.fallManager.RemoveCellFallLock(targetCell);

            _field.fallManager.TryFallInBrickToCell(sourceCell, true);

            combined = true;
        }
        
        if (sourceCell.fixedBrick != null && sourceCell.fixedBrick.State is BoomerangBrickState) {
            _field.fallManager.AddCellFallLock(sourceCell);

            // The boomerang effect also receives the brick's PredictivePath.
            _field.effectsManager.Boomerang(sourceCell, targetCell.col - sourceCell.col, targetCell.row - sourceCell.row, (sourceCell.fixedBrick.State as BoomerangBrickState).PredictivePath);

            ImitateHalfSwap(targetCell, sourceCell);
            _field.fallManager.RemoveCellFallLock(sourceCell);

            _field.fallManager.TryFallInBrickToCell(targetCell, true);

            combined = true;
        }

        if (targetCell.fixedBrick != null && targetCell.fixedBrick.State is BoomerangBrickState) {
            _field.fallManager.AddCellFallLock(targetCell);

            _field.effectsManager.Boomerang(targetCell, sourceCell.col - targetCell.col, sourceCell.row - targetCell.row, (targetCell.fixedBrick.State as BoomerangBrickState).PredictivePath);

            ImitateHalfSwap(sourceCell, targetCell);
            _field.fallManager.RemoveCellFallLock(targetCell);

            _field.fallManager.TryFallInBrickToCell(sourceCell, true);

            combined = true;
        }

        return combined;
    }

    public bool OnSwap(CellData sourceCell, CellData targetCell) {
        if (TryToCombo(sourceCell, targetCell)) {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Both cells must hold a fixed brick, since every check reads fixedBrick without a null test.
    /// Checks run in order and the first match wins. The order is: colour bomb with a plain
    /// coloured brick, swissknife with a simple brick, line + line, line + bomb, line + colour
    /// bomb, sprawler + colour bomb, two colour bombs, bomb + colour bomb, two bombs.
    /// </summary>
    private bool TryToCombo(CellData sourceCell, CellData targetCell) {
        //----- ColorBomb
        if (sourceCell.fixedBrick.State is ColorBombBrickState && targetCell.fixedBrick.isColored &&
            !(targetCell.fixedBrick.State is BombBrickState) && !(targetCell.fixedBrick.State is LineBrickState) &&
            !(targetCell.fixedBrick.State is SprawlerBrickState)) {
            // The colour bomb's brick is hit-locked while its own cell takes a type-3 hit. It is
            // then unlocked and removed with SimpleBlowBrick.
            sourceCell.fixedBrick.AddHitLock();

            // The colour is read before the effect runs.
            var targetColor = targetCell.fixedBrick.color;

            _field.effectsManager.ColorBomb(targetColor, sourceCell);
            sourceCell.TakeHit(3);

            sourceCell.fixedBrick.RemoveHitLock();

            _field.SimpleBlowBrick(sourceCell.fixedBrick, false);
            return true;
        } else if (sourceCell.fixedBrick.isColored && !(sourceCell.fixedBrick.State is BombBrickState) &&
                   !(sourceCell.fixedBrick.State is LineBrickState) &&
                   !(sourceCell.fixedBrick.State is SprawlerBrickState) &&
                   targetCell.fixedBrick.State is ColorBombBrickState) {
            targetCell.fixedBrick.AddHitLock();

            var sourceColor = sourceCell.fixedBrick.color;

            _field.effectsManager.ColorBomb(sourceColor, targetCell);
            targetCell.TakeHit(3);

            targetCell.fixedBrick.RemoveHitLock();

            _field.SimpleBlowBrick(targetCell.fixedBrick, false);

            return true;
        }

        if (sourceCell.fixedBrick.State is SwissknifeBrickState && targetCell.fixedBrick.State is SimpleBrickState) {
            sourceCell.fixedBrick.AddHitLock();

            var targetColor = targetCell.fixedBrick.color;

            _field.effectsManager.Swissknife(targetColor, sourceCell);
            sourceCell.TakeHit(3);

            sourceCell.fixedBrick.RemoveHitLock();

            _field.SimpleBlowBrick(sourceCell.fixedBrick, false);

            // After a swissknife fires, a landing match is queued for the simple brick's cell.
            _field.delayedEffectManager.Add(new DelayedEffect((param) => {
                _field.matchManager.MatchAtLanding((CellData)param[0]);
            }, targetCell));

            return true;
        } else if (targetCell.fixedBrick.State is SwissknifeBrickState &&
                   sourceCell.fixedBrick.State is SimpleBrickState) {
            targetCell.fixedBrick.AddHitLock();

            var sourceColor = sourceCell.fixedBrick.color;

            _field.effectsManager.Swissknife(sourceColor, targetCell);
            targetCell.TakeHit(3);

            targetCell.fixedBrick.RemoveHitLock();

            _field.SimpleBlowBrick(targetCell.fixedBrick, false);

            _field.delayedEffectManager.Add(new DelayedEffect((param) => {
                _field.matchManager.MatchAtLanding((CellData)param[0]);
            }, sourceCell));

            return true;
        }

        //----- Combo's fist line
        if (sourceCell.fixedBrick.State is LineBrickState && targetCell.fixedBrick.State is LineBrickState) {
            // Cross hit centred on the target cell, with both cells passed as the effect's cells.
            _field.effectsManager.Crosshit(targetCell, new List<CellData>() {targetCell, sourceCell});
            return true;
        }

        //----- Combo's second
        if (sourceCell.fixedBrick.State is LineBrickState && targetCell.fixedBrick.State is BombBrickState ||
            sourceCell.fixedBrick.State is BombBrickState && targetCell.fixedBrick.State is LineBrickState) {
            // Line and bomb in either order give the large cross hit centred on the target cell.
            _field.effectsManager.LargeCrossHit(targetCell, new List<CellData>() {targetCell, sourceCell});
            return true;
        }

        // The line brick's colour is passed, with the colour bomb's cell as the centre.
        if (sourceCell.fixedBrick.State is LineBrickState && targetCell.fixedBrick.State is ColorBombBrickState) {
            _field.effectsManager.TransformingColorBomb(sourceCell.fixedBrick.color, targetCell,
                new List<CellData>() {sourceCell});
            return true;
        } else if (sourceCell.fixedBrick.State is ColorBombBrickState && targetCell.fixedBrick.State is LineBrickState) {
            _field.effectsManager.TransformingColorBomb(targetCell.fixedBrick.color, sourceCell,
                new List<CellData>() {targetCell});
            return true;
        }

        if (sourceCell.fixedBrick.State is SprawlerBrickState && targetCell.fixedBrick.State is ColorBombBrickState) {
            _field.effectsManager.SprawlingColorBomb(sourceCell.fixedBrick.color, targetCell,
                new List<CellData>() {sourceCell});
            return true;
        } else if (sourceCell.fixedBrick.State is ColorBombBrickState && targetCell.fixedBrick.State is SprawlerBrickState) {
            _field.effectsManager.SprawlingColorBomb(targetCell.fixedBrick.color, sourceCell,
                new List<CellData>() {targetCell});
            return true;
        }

        if (sourceCell.fixedBrick.State is ColorBombBrickState && targetCell.fixedBrick.State is ColorBombBrickState) {
            _field.effectsManager.HitEverything(sourceCell, targetCell);
            return true;
        }

        //----- Combo's third
        if (sourceCell.fixedBrick.State is BombBrickState && targetCell.fixedBrick.State is ColorBombBrickState) {
            // In both branches the random colour is requested with the source brick's colour as
            // the argument.
            var randColor = _field.level.GetRandomColor(sourceCell.fixedBrick.color);
            _field.effectsManager.BombColorBomb(sourceCell.fixedBrick.color, randColor, targetCell,
                new List<CellData>() {sourceCell});
            return true;
        } else if (sourceCell.fixedBrick.State is ColorBombBrickState && targetCell.fixedBrick.State is BombBrickState) {
            var randColor = _field.level.GetRandomColor(sourceCell.fixedBrick.color);
            _field.effectsManager.BombColorBomb(targetCell.fixedBrick.color, randColor, sourceCell,
                new List<CellData>() {targetCell});
            return true;
        }

        if (sourceCell.fixedBrick.State is BombBrickState && targetCell.fixedBrick.State is BombBrickState) {
            _field.effectsManager.DoubleBomb(targetCell, sourceCell);
            return true;
        }

        return false;
    }

    /// <summary>
    /// Moves the brick of `from` into `to` and empties `from`, then runs a simple match at `to`. If
    /// the moved brick is still in `to` afterwards, `to` takes a type-3 hit. Does nothing if either
    /// cell lacks a brick or the moving brick reacts to preswap.
    /// </summary>
    private void ImitateHalfSwap(CellData from, CellData to) {
        if (from.fixedBrick == null || to.fixedBrick == null || from.fixedBrick.reactsToPreswap) {
            return;
        }

        // Kept so the brick can be recognised after matching.
        var fromBrick = from.fixedBrick;

        // The brick is fixed to its new cell and set as that cell's brick before `from` loses it.
        from.fixedBrick.FixToCell(to);
        to.fixedBrick = from.fixedBrick;

        from.LoseBrick();

        _field.matchManager.MatchSimple(to);

        if (to.fixedBrick == fromBrick) {
            to.TakeHit(3);
        }
    }
}

/// <summary>
/// Base goal data: progress is currentCount toward _targetCount, and the CountBy… hooks do nothing
/// until overridden. Type 0 marks the score goal, set up through LoadScoreCondition.
/// </summary>
public class BaseConditionData {
    private int _type;
    protected int _targetCount;

    public int currentCount;

    private ConditionLibItem _conditionLibItem;
    private ColorLibItem _color;

    public IConditionItem listener;

    /// <summary>
    /// An id of 0 skips Load, leaving type 0 and the target unset until LoadScoreCondition. Any
    /// saved current count is restored here.
    /// </summary>
    public BaseConditionData(Condition item, ConditionItemSaveData? savedData = null, LevelLibItem levelLib = null) {
        if (item.id != 0) {
            Load(item);
        }

        if (savedData.HasValue) {
            var conditionSaveObj = savedData.Value;
            currentCount = conditionSaveObj.current;
        }
    }

    protected void Load(Condition source) {
        _type = source.id;
        _conditionLibItem = ConditionLibrary.Instance.GetItem(_type);

        // A zero count leaves the target at 0, which makes IsDone true from the start. A zero
        // colour leaves Color null.
        if (source.fields.count != 0) {
            _targetCount = source.fields.count;
        }

        if (source.fields.color != 0) {
            _color = ColorLibrary.Instance.GetItem(source.fields.color);
        }
    }

    public virtual bool IsDone {
        get { return currentCount >= _targetCount; }
    }

    public virtual float CompletePercentage {
        get { return (((float) currentCount) / ((float) _targetCount)); }
    }
    
    /// <summary>
    /// Truncates, e.g. 3 of 8 gives 0.375 and then 37.
    /// </summary>
    public int CompletePercentage100 => (int) (CompletePercentage * 100f);

    public virtual int TargetCount {
        get { return _targetCount; }
    }

    /// <summary>
    /// Forces type 0 and sets the target, then re-applies the saved current count.
    /// </summary>
    public void LoadScoreCondition(int targetCount, ConditionItemSaveData? savedData = null) {
        _type = 0;
        _targetCount = targetCount;

        if (savedData.HasValue) {
            var conditionSaveObj = savedData.Value;
            currentCount = conditionSaveObj.current;
        }
    }

    public virtual void CountByMatchBlow(BaseMatchData match) {
    }

    public virtual void CountByBrickBlow(BrickData brick) {
    }

    public virtual void CountByType(int typeId) {
    }

    public int Type {
        get { return _type; }
    }

    /// <summary>
    /// Defaults to the runtime class name.
    /// </summary>
    public virtual string GetName() {
        return GetType().Name;
    }

    public ColorLibItem Color {
        get { return _color; }
    }

    /// <summary>
    /// Only the current count is saved; targets come from level data on load.
    /// </summary>
    public virtual ConditionItemSaveData SaveToObject() {
        var obj = new ConditionItemSaveData() {
            current = currentCount,
        };
        return obj;
    }

    public ConditionLibItem ConditionLibItem => _conditionLibItem;
}

/// <summary>
/// Target is the level's ConditionElementsCount[30], raised to generator 14's totalCount when that
/// generator exists, e.g. 5 and 8 give 8. Counts only CountByType(10000).
/// </summary>
public class BelkaConditionData : BaseConditionData {
    public BelkaConditionData(Condition item, ConditionItemSaveData? savedData, LevelLibItem levelLib)
        : base(item, savedData, levelLib) {
        _targetCount = levelLib.ConditionElementsCount[30];

        LevelGeneratorStruct fish = levelLib.GetSpecialGeneratorById(14);
        _targetCount = Math.Max(_targetCount, fish != null ? fish.Props.totalCount : 0);
    }

    public override int TargetCount {
        get { return _targetCount; }
    }

    public override bool IsDone {
        get { return currentCount >= _targetCount; }
    }

    public override float CompletePercentage {
        get { return (((float) currentCount) / ((float) _targetCount)); }
    }

    public override void CountByType(int typeId) {
        base.CountByType(typeId);
        // No IsDone check here, so the count can pass the target.
        if (typeId == 10000) {
            currentCount++;

            if (listener != null) {
                listener.Reload();
            }
        }
    }

    public override string GetName() {
        return "Belka";
    }
}

/// <summary>
/// Target is ConditionElementsCount[25]; counts blown fish bricks.
/// </summary>
public class CatConditionData : BaseConditionData {
    public CatConditionData(Condition item, ConditionItemSaveData? savedData, LevelLibItem levelLib)
        : base(item, savedData, levelLib) {
        _targetCount = levelLib.ConditionElementsCount[25];
    }

    public override int TargetCount {
        get { return _targetCount; }
    }

    public override void CountByBrickBlow(BrickData brick) {
        // The IsDone check caps the count at the target, e.g. a target of 4 stops at 4.
        if (brick.State is FishBrickState && !IsDone) {
            currentCount++;

            if (listener != null) {
                listener.Reload();
            }
        }
    }

    public override bool IsDone {
        get { return currentCount >= _targetCount; }
    }

    public override float CompletePercentage {
        get { return (((float) currentCount) / ((float) _targetCount)); }
    }

    public override string GetName() {
        return "Cat";
    }
}

/// <summary>
/// Counts blown coloured bricks whose colour equals this goal's Color, and asks the brick's
/// listener to update the panel for that colour id.
/// </summary>
public class ColorConditionData : BaseConditionData {
    private int _partialCount;
    private int _totalPartialCount;

    public ColorConditionData(Condition item, ConditionItemSaveData? savedData) : base(item, savedData) {
    }

    public override void CountByBrickBlow(BrickData brick) {
        if (brick.isColored && brick.color == Color) {
            currentCount++;
            if (brick.listener != null) brick.listener.TryUpdateConditionPanel(brick.color.id);
        }
    }

    public override string GetName() {
        // Rich-text name tinted with the colour's rgb value.
        return "<color=#" + Color.rgb + ">Color</color>";
    }
}

/// <summary>
/// Builds one goal object per level condition.
/// </summary>
public sealed class ConditionDataFactory {
    public static List<BaseConditionData> CreateConditions(LevelLibItem levelLib,
        Dictionary<int, ConditionItemSaveData> savedData = null) {
        // The list is made on the first condition, so a level without conditions yields null
        // rather than an empty list.
        List<BaseConditionData> retVal = null;
        foreach (var c in levelLib.condition) {
            if (retVal == null) {
                retVal = new List<BaseConditionData>();
            }

            // When saved data is given, every condition id must be a key, since the dictionary
            // indexer throws on a missing one.
            retVal.Add(CreateCondition(levelLib, c, savedData != null ? savedData[c.id] : (ConditionItemSaveData?) null));
        }

        return retVal;
    }

    private static BaseConditionData CreateCondition(LevelLibItem levelLib, Condition item,
        ConditionItemSaveData? savedData = null) {
        // Maps a condition id to its class. An id not listed returns null, and that null is added
        // to the list.
        switch (item.id) {
            case 0:
                // The score goal's target is the level's first star threshold.
                var score = new ScoreConditionData(item, savedData, levelLib);
                score.LoadScoreCondition(levelLib.MinGradingPoints, savedData);
                return score;
            case 2:
                return new GuideHorizontalConditionData(item, savedData, levelLib);
            case 1:
                return new GuideVerticalConditionData(item, savedData);
            case 3:
                return new ShellConditionData(item, savedData, levelLib);
            case 10:
                return new ColorConditionData(item, savedData);
            case 5:
                return new FourComboConditionData(item, savedData);
            case 6:
                return new FiveComboConditionData(item, savedData);
            case 7:
                return new CrawlingUpConditionData(item, savedData);
            case 4:
                return new MarkConditionData(item, savedData, levelLib);
            case 8:
                return new TreasureConditionData(item, savedData, levelLib);
            case 9:
                return new SpiderConditionData(item, savedData, levelLib);
            case 11:
                return new CatConditionData(item, savedData, levelLib);
            case 12:
                return new SpiderCountableConditionData(item, savedData);
            case 13:
                return new SprawlerConditionData(item, savedData, levelLib);
            case 14:
                return new WhaleConditionData(item, savedData, levelLib);
            case 15:
                return new FountainConditionData(item, savedData, levelLib);
            case 16:
                return new TimerBombConditionData(item, savedData, levelLib);
            case 18:
                return new FlowerPotConditionData(item, savedData, levelLib);
            case 19:
                return new CrystalConditionData(item);
            case 10000:
                return new BelkaConditionData(item, savedData, levelLib);
        }

        return null;
    }
}
