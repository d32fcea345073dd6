/*
 * Hold settings for a gem-swap step: the two swap cells, the highlighted cell rectangles, a
 * pointer target and bubble options, with pointer, bubble, hider and input rectangle on by
 * default.
 */
using System.Collections.Generic;
using UnityEngine;

public class MatchGemsData
{
    public Cell upperLeftSwapCell;
    public Cell lowerRightSwapCell;
    /// <summary>
    /// Starts as an empty list, so callers can add areas without creating it first.
    /// </summary>
    public List<RectOfCells> cellAreas = new List<RectOfCells>();
    public Cell targetCell;
    public ObjectSide targetSide;
    public ObjectSide bubbleSide;
    public string bubbleText;
    public ObjectOrientation swapOrientation;
    public bool showBubble = true;
    public bool showPointer = true;
    public bool useInputRect = true;
    public bool showHider = true;
}

/// <summary>
/// Names a rectangle of cells by its upper-left and lower-right corners.
/// </summary>
public class RectOfCells
{
    public Cell upperLeftCell;
    public Cell lowerRightCell;

    public RectOfCells(Cell upperLeftCell, Cell lowerRightCell)
    {
        this.upperLeftCell = upperLeftCell;
        this.lowerRightCell = lowerRightCell;
    }
}
