using Lean;
using UnityEngine;

/// <summary>
/// Pans the main camera along x when a finger drags over the location, and keeps it within
/// [MinX, MaxX]. WindowsManager disables it while a finger is on the UI.
/// </summary>
public class SimplePanClamp : MonoBehaviour
{
    public float MinX;
    public float MaxX;

    /// <summary>
    /// Distance from the camera at which drags are measured.
    /// </summary>
    [SerializeField] private float _distance = 10f;

    private Vector3 _lastWorldPosition;
    private bool _isDragging;

    private void OnEnable()
    {
        LeanTouch.OnFingerDown += OnFingerDown;
        LeanTouch.OnFingerDrag += OnFingerDrag;
        LeanTouch.OnFingerUp += OnFingerUp;
    }

    private void OnDisable()
    {
        LeanTouch.OnFingerDown -= OnFingerDown;
        LeanTouch.OnFingerDrag -= OnFingerDrag;
        LeanTouch.OnFingerUp -= OnFingerUp;
        _isDragging = false;
    }

    private void OnFingerDown(LeanFinger finger)
    {
        _lastWorldPosition = finger.GetWorldPosition(_distance);
        _isDragging = true;
    }

    private void OnFingerDrag(LeanFinger finger)
    {
        Camera camera = Camera.main;
        if (!_isDragging || camera == null)
            return;

        // The point under the finger is kept under it: the camera moves by what the finger moved.
        Vector3 worldPosition = finger.GetWorldPosition(_distance);
        Vector3 position = camera.transform.position;
        position.x += _lastWorldPosition.x - worldPosition.x;
        camera.transform.position = position;
        Clamp();
        _lastWorldPosition = finger.GetWorldPosition(_distance);
    }

    private void OnFingerUp(LeanFinger finger)
    {
        _isDragging = false;
    }

    private void LateUpdate()
    {
        Clamp();
    }

    private void Clamp()
    {
        Camera camera = Camera.main;
        if (camera == null || MinX >= MaxX)
            return;

        Vector3 position = camera.transform.position;
        float x = Mathf.Clamp(position.x, MinX, MaxX);
        if (x != position.x)
        {
            position.x = x;
            camera.transform.position = position;
        }
    }
}
