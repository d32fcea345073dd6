using UnityEngine;

/// <summary>
/// Keeps a UI element over a world point (a toy's reminder point) every frame, converting through
/// the main camera into canvas coordinates as PlaceUIElementAtWorldPosition does.
/// </summary>
[RequireComponent(typeof(RectTransform))]
public class TransformWorldPointToUI : MonoBehaviour
{
    private Transform _target;
    private RectTransform _rectTransform;
    private RectTransform _canvasRect;

    /// <summary>
    /// Callers pass mode 0, following the target every frame, the only behaviour there is.
    /// </summary>
    public void Setup(Transform target, int mode)
    {
        ChangeTarget(target);
    }

    public void ChangeTarget(Transform target)
    {
        _target = target;
        UpdatePosition();
    }

    private void LateUpdate()
    {
        UpdatePosition();
    }

    private void UpdatePosition()
    {
        if (_target == null || Camera.main == null)
            return;

        if (_rectTransform == null)
            _rectTransform = GetComponent<RectTransform>();
        if (_canvasRect == null)
        {
            Canvas canvas = WindowsManager.Instance.GetCurrentCanvas();
            if (canvas == null)
                return;
            _canvasRect = canvas.GetComponent<RectTransform>();
        }

        Vector2 viewport = Camera.main.WorldToViewportPoint(_target.position);
        Vector2 size = _canvasRect.sizeDelta;
        _rectTransform.localPosition = new Vector2(viewport.x * size.x - size.x / 2f, viewport.y * size.y - size.y / 2f);
    }
}
