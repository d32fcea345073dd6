using UnityEngine;

public static class UiCanvasHelper
{
    /// <summary>
    /// Where a world point seen by the main camera lies on a screen-space canvas, in canvas units
    /// from the canvas centre (the anchored position of a centred child).
    /// </summary>
    public static Vector2 WorldToCanvasPoint(RectTransform canvasRect, Vector3 worldPos)
    {
        Camera camera = Camera.main;
        if (camera == null || canvasRect == null)
        {
            return Vector2.zero;
        }

        Vector3 viewportPosition = camera.WorldToViewportPoint(worldPos);
        Vector2 canvasSize = canvasRect.sizeDelta;
        return new Vector2(viewportPosition.x * canvasSize.x - canvasSize.x * 0.5f,
                           viewportPosition.y * canvasSize.y - canvasSize.y * 0.5f);
    }
}
