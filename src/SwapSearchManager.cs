/*
 * Finds every swap on a fixed 8-by-10 grid that would make a match or trigger a special-brick
 * combo, and keeps those swaps as MoveData. RefreshMoves walks each cell that has a fixed brick.
 * It tests the cell against static offset tables for three-in-a-row and, when the level's rules
 * allow, 2-by-2 square patterns, then against its four neighbours for combos, and finally merges
 * duplicate swaps. The list is cached: AvailableMoves rebuilds it on every read, while
 * HasAvailableMoves, NumberOfAvailableMoves and FindAvailableSwapMove use whatever the last
 * refresh left. Init must run before any of them, and a refresh must follow each board change.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class SwapSearchManager
{
    private FieldData _field;
    private int       _rowCount;
    private int       _colCount;
    /// <summary>
    /// Jagged grid taken straight from the field, indexed [row][col]; every offset pair in the
    /// tables below is (row, col).
    /// </summary>
    private CellData[][] _matrix;
    private List<MoveData> _availableMoves;

    /// <summary>
    /// Each table reads relative to the scanned cell at (0,0): a same-coloured brick at mustHave,
    /// the gap to fill at swappingCell, and needOne listing the gap's other neighbours from which a
    /// same-coloured brick can be swapped in. Here (r,c) and (r,c+1) match, and a brick at (r,c-2),
    /// (r-1,c-1) or (r+1,c-1) moved into (r,c-1) completes three in a row.
    /// </summary>
    private static readonly TurnCombinationShift Shifts1 =
        new TurnCombinationShift(0, 1, 0, -1, new int[3][] {
            new int[2] {0, -2},
            new int[2] {-1, -1},
            new int[2] {1, -1}
        });
    /// <summary>
    /// Mirror of Shifts1: the partner is at (r,c-1) and the gap at (r,c+1).
    /// </summary>
    private static readonly TurnCombinationShift Shifts2 = 
        new TurnCombinationShift(0, -1, 0, 1, new int[3][] {
            new int[2] {0, 2}, 
            new int[2] {1, 1}, 
            new int[2] {-1, 1}
        });
    /// <summary>
    /// Column forms: the partner is at row r+1 and the gap at row r-1, filled from r-2 or from
    /// either side of the gap; Shifts4 mirrors it.
    /// </summary>
    private static readonly TurnCombinationShift Shifts3 = 
        new TurnCombinationShift(1, 0, -1, 0, new int[3][] {
            new int[2] {-1, 1}, 
            new int[2] {-2, 0}, 
            new int[2] {-1, -1}
        });
    private static readonly TurnCombinationShift Shifts4 = 
        new TurnCombinationShift(-1, 0, 1, 0, new int[3][] {
            new int[2] {1, 1}, 
            new int[2] {2, 0},  
            new int[2] {1, -1 }
        });
    /// <summary>
    /// Split forms: bricks at (r,c) and (r,c+2) with the gap between them, filled from row r-1 or
    /// r+1 at column c+1; Shifts6 is the same pattern down a column.
    /// </summary>
    private static readonly TurnCombinationShift Shifts5 = 
        new TurnCombinationShift(0, 2, 0, 1, new int[][] {
            new int[] {1, 1}, 
            new int[] {-1, 1}
        });
    private static readonly TurnCombinationShift Shifts6 =
        new TurnCombinationShift(2, 0, 1, 0, new int[][]{
            new int[] {1, 1}, 
            new int[] {1, -1}
        });
    
    private static readonly TurnCombinationShift[] TurnCombinationShifts = {
        Shifts1, Shifts2, Shifts3, Shifts4, Shifts5, Shifts6
    };

    /// <summary>
    /// Square tables name the two other same-coloured corners of a 2-by-2 block, the fourth corner
    /// to fill, and that corner's two neighbours outside the block. For example, corners (r+1,c)
    /// and (r+1,c+1) with gap (r,c+1), filled from (r-1,c+1) or (r,c+2).
    /// </summary>
    private static readonly TurnSquareCombinationShift SqShifts1 = 
        new TurnSquareCombinationShift(1, 0, 1, 1, 0, 1, new int[][] {
            new int[] {-1, 1}, 
            new int[] {0, 2}
        });
    private static readonly TurnSquareCombinationShift SqShifts2 =
        new TurnSquareCombinationShift(1, 0, 0, 1, 1, 1, new int[][] {
            new int[] {2, 1},
            new int[] {1, 2}
        });
    private static readonly TurnSquareCombinationShift SqShifts3 =
        new TurnSquareCombinationShift(0, 1, 1, 1, 1, 0, new int[][] {
            new int[] {1, -1},
            new int[] {2, 0}
        });
    /// <summary>
    /// SqShifts1 to 3 treat the scanned cell as the block's (r,c) corner with the gap at one of the
    /// other three corners. SqShifts4 treats it as the far corner with the gap at (r-1,c-1), so
    /// every gap corner is reachable from some scanned cell.
    /// </summary>
    private static readonly TurnSquareCombinationShift SqShifts4 =
        new TurnSquareCombinationShift(-1, 0, 0, -1, -1, -1, new int[][] {
            new int[] {-2, -1},
            new int[] {-1, -2}
        });   
    
    private static readonly TurnSquareCombinationShift[] TurnSquareCombinationShifts = {
        SqShifts1, SqShifts2, SqShifts3, SqShifts4
    };
    
    public SwapSearchManager()
    {
    }

    public void Init(FieldData field)
    {
        _field        = field;
        // Dimensions are fixed here rather than read from the field, so cellRows must hold at
        // least 8 rows of at least 10 cells or the lookups go out of range.
        _rowCount     = 8;
        _colCount     = 10;
        _matrix       = _field.cellRows;
        _availableMoves = new List<MoveData>();
    }

    public void RefreshMoves()
    {
        // A fresh list replaces the old one, so a reference taken before this call keeps the old
        // moves.
        _availableMoves = new List<MoveData>();
		
        for (int row = 0; row < _rowCount; row++)
        {
            for (int col = 0; col < _colCount; col++)
            {
                CellData cell = _matrix[row][col];
                if (cell.fixedBrick == null)
                {
                    continue;
                }
                // Match patterns need a coloured brick without a fly on the scanned cell; combo
                // patterns are tried for every brick.
                if (cell.fixedBrick.isColored && !cell.hasFly)
                {
                    AddFromMatchPatterns(cell);
                }
                AddFromComboPatterns(cell);
            }
        }

        MergeAvailableMoves();
    }

    /// <summary>
    /// Folds Swap moves that exchange the same primary and secondary cells into the first such
    /// move, keeping first-seen order; other move types pass through unmerged. Cells are compared
    /// by reference and in order, so (A,B) and (B,A) stay separate.
    /// </summary>
    private void MergeAvailableMoves()
    {
        if (_availableMoves.Count <= 1)
        {
            return;
        }

        var mm = new List<MoveData>();
        foreach (MoveData newMove in _availableMoves)
        {
            bool merged = false;
            if (newMove.type == MoveType.Swap)
            {
                foreach (MoveData existingMove in mm)
                {
                    if (existingMove.type == MoveType.Swap &&
                        existingMove.primarySwapCell == newMove.primarySwapCell &&
                        existingMove.secondarySwapCell == newMove.secondarySwapCell)
                    {
                        existingMove.Merge(newMove);
                        merged = true;
                        break;
                    }
                }
            }

            if (!merged)
            {
                mm.Add(newMove);
            }
        }

        _availableMoves = mm;
    }

    private void AddFromMatchPatterns(CellData cell)
    {
        foreach (var shifts in TurnCombinationShifts)
        {
            AddFromPattern(cell, shifts.mustHave, shifts.swappingCell, shifts.needOne);
        }
		
        if (_field.level.rulesManager.AllowSquareMatches)
        {
            foreach (var shifts in TurnSquareCombinationShifts)
            {
                AddFromSquarePattern(cell, shifts.mustHave1, shifts.mustHave2, shifts.swappingCell, shifts.needOne);
            }
        }
    }

    /// <summary>
    /// Returns early unless the gap is on the board and swappable and the mustHave brick shares the
    /// scanned brick's colour. None of the three cells may be unmatchable or carry a fly, and the
    /// gap's brick may not react to pre-swap. Each in-bounds, swappable needOne neighbour of the
    /// same colour then yields its own move, so one pattern can add up to three.
    /// </summary>
    private void AddFromPattern(CellData cell, Cell mustHaveShifts, Cell swappingCellShifts, int[][] needOne)
    {
        if (!IsWithinField(cell.row + swappingCellShifts.row, cell.col + swappingCellShifts.col))
        {
            return;
        }
        CellData swappingCell = _matrix[cell.row + swappingCellShifts.row][cell.col + swappingCellShifts.col];
        
        if (!_field.swapManager.IsAllowedToSwap(swappingCell))
        {
            return;
        }   
        
        if (!IsWithinField(cell.row + mustHaveShifts.row, cell.col + mustHaveShifts.col))
        {
            return;
        }
        CellData mustHaveCell = _matrix[cell.row + mustHaveShifts.row][cell.col + mustHaveShifts.col];
        
        if (mustHaveCell.fixedBrick == null || 
            !mustHaveCell.fixedBrick.isColored || 
            mustHaveCell.fixedBrick.color != cell.fixedBrick.color)
        {
            return;
        }           
		
        if (mustHaveCell.isUnmatchable || mustHaveCell.hasFly || 
            cell.isUnmatchable || cell.hasFly || 
            swappingCell.isUnmatchable || swappingCell.hasFly || 
            swappingCell.fixedBrick.reactsToPreswap)
        {
            return;
        }

        foreach (var need in needOne)
        {
            if (!IsWithinField(cell.row + need[0], cell.col + need[1]))
            {
                continue;
            }
            CellData anotherCell = _matrix[cell.row + need[0]][cell.col + need[1]];

            if (_field.swapManager.IsAllowedToSwap(anotherCell) && 
                anotherCell.fixedBrick.color == cell.fixedBrick.color)
            {
                // Entries 0 and 3 are the cells that would be exchanged (the neighbour and the
                // gap); entries 1 and 2 are the pair already in line.
                _availableMoves.Add(new MoveData(
                    new List<CellData> { anotherCell, cell, mustHaveCell, swappingCell }
                ));
            }
        }
    }
    
    /// <summary>
    /// Same flow as AddFromPattern, but both other corners must qualify. A corner off the board
    /// rejects the pattern outright, while needOne slots off the board are just skipped.
    /// </summary>
    private void AddFromSquarePattern(CellData cell, Cell mustHaveShifts1, Cell mustHaveShifts2, Cell swappingCellShifts, int[][] needOne)
    {
        if (!IsWithinField(cell.row + swappingCellShifts.row, cell.col + swappingCellShifts.col))
        {
            return;
        }
        CellData swappingCell = _matrix[cell.row + swappingCellShifts.row][cell.col + swappingCellShifts.col];
        
        if (!_field.swapManager.IsAllowedToSwap(swappingCell))
        {
            return;
        }   
		
        if (cell.isUnmatchable || cell.hasFly || 
            swappingCell.isUnmatchable || swappingCell.hasFly || 
            swappingCell.fixedBrick.reactsToPreswap)
        {
            return;
        }
        
        CellData mustHaveCell1;
        if (IsWithinField(cell.row + mustHaveShifts1.row, cell.col + mustHaveShifts1.col))
        {
            mustHaveCell1 = _matrix[cell.row + mustHaveShifts1.row][cell.col + mustHaveShifts1.col];
            if (mustHaveCell1.fixedBrick == null || 
                !mustHaveCell1.fixedBrick.isColored || 
                mustHaveCell1.fixedBrick.color != cell.fixedBrick.color ||
                mustHaveCell1.isUnmatchable || mustHaveCell1.hasFly)
            {
                return;
            }   			
        }
        else
        {
            return;
        }
        
        CellData mustHaveCell2;
        if (IsWithinField(cell.row + mustHaveShifts2.row, cell.col + mustHaveShifts2.col))
        {
            mustHaveCell2 = _matrix[cell.row + mustHaveShifts2.row][cell.col + mustHaveShifts2.col];
            if (mustHaveCell2.fixedBrick == null || 
                !mustHaveCell2.fixedBrick.isColored || 
                mustHaveCell2.fixedBrick.color != cell.fixedBrick.color ||
                mustHaveCell2.isUnmatchable || mustHaveCell2.hasFly)
            {
                return;
            }   			
        }
        else
        {
            return;
        }

        foreach (var need in needOne)
        {
            if (!IsWithinField(cell.row + need[0], cell.col + need[1]))
            {
                continue;
            }
            CellData anotherCell = _matrix[cell.row + need[0]][cell.col + need[1]];

            if (_field.swapManager.IsAllowedToSwap(anotherCell) && 
                anotherCell.fixedBrick.color == cell.fixedBrick.color)
            {
                // The second corner goes last, so the exchanged pair stays at entries 0 and 3.
                _availableMoves.Add(new MoveData(
                    new List<CellData> { anotherCell, cell, mustHaveCell1, swappingCell, mustHaveCell2 }
                ));
            }
        }
    }

    /// <summary>
    /// Only a swappable cell can start a combo, and its partner must be a swappable orthogonal
    /// neighbour.
    /// </summary>
    private void AddFromComboPatterns(CellData cell) 
    {
        if (!_field.swapManager.IsAllowedToSwap(cell))
        {
            return;
        }

        // shiftX moves along columns and shiftY along rows. Boomerang or pie bricks pair with any
        // destructible neighbour as Custom1 and stop there. Colour bombs with a coloured neighbour
        // and swiss knives with a simple brick add Custom2 in all four directions. Bomb, line and
        // colour-bomb pairs are only checked when checkSpecialCombos is set.
        var emerge = new Action<int, int, bool>((shiftX, shiftY, checkSpecialCombos) =>
        {
            if (IsWithinField(cell.row + shiftY, cell.col + shiftX))
            {
                CellData coupleCell = _matrix[cell.row + shiftY][cell.col + shiftX];
                if (_field.swapManager.IsAllowedToSwap(coupleCell))
                {
                    if (cell.fixedBrick.State is BoomerangBrickState || cell.fixedBrick.State is PieBrickState)
                    {
                        if (!coupleCell.fixedBrick.isIndestructible)
                        {
                            _availableMoves.Add(new MoveData(
                                new List<CellData> { cell, null, null, coupleCell }, MoveType.Custom1
                            ));
                            return;
                        }
                    }
                    if (cell.fixedBrick.State is ColorBombBrickState && coupleCell.fixedBrick.isColored)
                    {
                        _availableMoves.Add(new MoveData(
                            new List<CellData> { cell, null, null, coupleCell }, MoveType.Custom2
                        ));
                    }
                    else if (cell.fixedBrick.State is SwissknifeBrickState && coupleCell.fixedBrick.State is SimpleBrickState)
                    {
                        _availableMoves.Add(new MoveData(
                            new List<CellData> { cell, null, null, coupleCell }, MoveType.Custom2
                        ));
                    }
                    else if (checkSpecialCombos)
                    {
                        if ((cell.fixedBrick.State is ColorBombBrickState || 
                             cell.fixedBrick.State is BombBrickState || 
                             cell.fixedBrick.State is LineBrickState)
                            &&
                            (coupleCell.fixedBrick.State is ColorBombBrickState || 
                             coupleCell.fixedBrick.State is BombBrickState || 
                             coupleCell.fixedBrick.State is LineBrickState)
                          ) 
                        {
                            _availableMoves.Add(new MoveData(
                                new List<CellData> { cell, null, null, coupleCell }, MoveType.Custom2
                            ));
                        }
                    }
                }
            }
        });
        
        // Special pairs are checked only toward col+1 and row+1, so two adjacent bombs, lines or
        // colour bombs are added once, from the cell with the lower index, instead of twice.
        emerge(1, 0, true);
        emerge(0, 1, true);
        emerge(-1, 0, false);
        emerge(0, -1, false);
    }

    public bool HasAvailableMoves()
    {
        LogAvailableCells();
        return _availableMoves.Count > 0;
    }

    private void LogAvailableCells()
    {
        if (_availableMoves.Count < 1)
        {
            Debug.Log("No available moves");
            return;
        }
        // Positions are logged as (col, row). The loop stops after the first move with both cells
        // set, logging one line for each earlier move that has a missing cell.
        foreach (MoveData newMove in _availableMoves)
        {
            CellData primaryCell   = newMove.primarySwapCell;
            CellData secondaryCell = newMove.secondarySwapCell;
            if (primaryCell != null && secondaryCell != null)
            {
                Debug.LogFormat("Available move: ({0}, {1}) with ({2}, {3})",
                                      primaryCell.col, primaryCell.row,
                                      secondaryCell.col, secondaryCell.row
                               );
                break;
            }
            Debug.Log("Available move has null cells");
        }
    }

    public int NumberOfAvailableMoves => _availableMoves.Count;

    private bool IsWithinField(int row, int col)
    {
        return row >= 0 && row < _rowCount && col >= 0 && col < _colCount;
    }

    /// <summary>
    /// Each read rescans the whole board; a caller needing the same list twice can keep the
    /// returned reference.
    /// </summary>
    public List<MoveData> AvailableMoves
    {
        get
        {
            RefreshMoves();
            return _availableMoves;
        }
    }

    /// <summary>
    /// Matches the pair by reference and in order, so passing the cells swapped returns null even
    /// when the reverse-ordered move exists.
    /// </summary>
    public MoveData FindAvailableSwapMove(CellData primaryCell, CellData secondaryCell)
    {
        foreach (MoveData availableMove in _availableMoves)
        {
            if (availableMove.primarySwapCell == primaryCell && availableMove.secondarySwapCell == secondaryCell)
            {
                return availableMove;
            }
        }

        return null;
    }
}
