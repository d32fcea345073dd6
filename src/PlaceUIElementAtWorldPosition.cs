/*
 * Places a UI element over a world-space target. The target's position plus offset is projected to
 * viewport coordinates through the main camera. The result is scaled by the current canvas size
 * and shifted so that the canvas centre is the origin.
 */
using UnityEngine;


[RequireComponent(typeof(RectTransform))]
public class PlaceUIElementAtWorldPosition : MonoBehaviour
{
    public Transform targetTransform;
    public Vector3 offset;

    private RectTransform _rectTransform;
    private Vector2 _uiOffset;
    private Canvas _canvas;
    private RectTransform _canvasRectTr;

    private bool _isInited = false;


    /// <summary>
    /// Runs once, with a cached RectTransform marking it done; the canvas is read at that moment,
    /// so a later canvas change is not picked up.
    /// </summary>
    private void Init()
    {
        if (_rectTransform != null)
            return;
        _rectTransform = GetComponent<RectTransform>();

        _canvas = WindowsManager.Instance.GetCurrentCanvas();
        _canvasRectTr = _canvas.GetComponent<RectTransform>();
        _uiOffset = new Vector2(_canvasRectTr.sizeDelta.x / 2f,
            _canvasRectTr.sizeDelta.y / 2f);
    }

    public void SetPosition()
    {
        Init();

        if (targetTransform == null)
            return;

        if (_rectTransform == null)
            return;
        _rectTransform.localPosition = GetUiPosition();
    }

    /// <summary>
    /// Needs Init to have run for the canvas size, as SetPosition ensures.
    /// </summary>
    public Vector2 GetUiPosition()
    {
        Vector3 wPos = targetTransform.position;
        wPos += offset;
        Vector2 viewportPosition = Camera.main.WorldToViewportPoint(wPos);
        Vector2 uiRelativePosition = new Vector2(viewportPosition.x * _canvasRectTr.sizeDelta.x,
            viewportPosition.y * _canvasRectTr.sizeDelta.y);

        // On a 1080×1920 canvas, viewport (0.5, 0.5) gives (540, 960) minus (540, 960), which is
        // (0, 0); viewport (0, 0) gives (-540, -960).
        return uiRelativePosition - _uiOffset;
    }
}
