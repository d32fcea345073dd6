/*
 * Converts cell grid coordinates into world, screen and canvas positions. Cells are square and 60
 * units wide, with centers at x = col·60 and y = -row·60, so rows run downward. Corner methods
 * offset the center by half a cell, and screen methods pass those world points through the main
 * camera. The canvas size is measured between two neighbouring cell centers on the current canvas.
 */
using UnityEngine;
using UnityEngine.UI;

public class LevelUtility
{
    /// <summary>
    /// Example: row 2, col 3 gives (180, -120, 0).
    /// </summary>
    public Vector3 CalculateCellWorldPosition(int row, int col)
    {            
        int x = (col * 60);
        int y = -(row * 60);
        return new Vector3(x, y);
    }

    /// <summary>
    /// For row 2, col 3 this gives (150, -90); the lower-right counterpart gives (210, -150).
    /// </summary>
    public Vector3 CalculateCellUpperLeftCornerWorldPosition(int row, int col)
    {
        Vector3 pos = CalculateCellWorldPosition(row, col);
        pos.x -= 30;
        pos.y += 30;
        return pos;
    }

    public Vector3 CalculateCellLowerRightCornerWorldPosition(int row, int col)
    {
        Vector3 pos = CalculateCellWorldPosition(row, col);
        pos.x += 30;
        pos.y -= 30;
        return pos;
    }

    public Vector3 CalculateCellUpperLeftCornerScreenPosition(int row, int col)
    {
        Vector3 worldCoords = CalculateCellUpperLeftCornerWorldPosition(row, col);
        // Camera.main is looked up on each call and must exist.
        Vector3 screenCoords = Camera.main.WorldToScreenPoint(worldCoords);
        return screenCoords;
    }

    public Vector3 CalculateCellLowerRightCornerScreenPosition(int row, int col)
    {
        Vector3 worldCoords = CalculateCellLowerRightCornerWorldPosition(row, col);
        Vector3 screenCoords = Camera.main.WorldToScreenPoint(worldCoords);
        return screenCoords;
    }

    /// <summary>
    /// Maps the centers of cells (0,0) and (0,1) to canvas space and returns their x distance
    /// truncated to an int, which is one cell's width in canvas units.
    /// </summary>
    public int CalculateCellCanvasSize()
    {
        var cellWorldPos1 = CalculateCellWorldPosition(0, 0);
        var cellWorldPos2 = CalculateCellWorldPosition(0, 1);
        var cellCanvasPosition1 = UiCanvasHelper.WorldToCanvasPoint(CanvasRectTransform, cellWorldPos1);
        var cellCanvasPosition2 = UiCanvasHelper.WorldToCanvasPoint(CanvasRectTransform, cellWorldPos2);
        var size = cellCanvasPosition2.x - cellCanvasPosition1.x;
        return (int)size;
    }
    
    /// <summary>
    /// Fetched from the current window canvas on each access, so it follows canvas changes.
    /// </summary>
    private RectTransform CanvasRectTransform
    {
        get
        {
            var canvas = WindowsManager.Instance.GetCurrentCanvas();
            var rectTransform = canvas.GetComponent<RectTransform>();
            return rectTransform;
        }
    }
}
