using System;
using Lean;
using UnityEngine;

/// <summary>
/// Turns Lean Touch fingers into location input: the object under a short tap, and, every frame a
/// finger stays down, the object it went down on. Taps on the UI never reach the location.
/// </summary>
public class LocationInputManager : MonoBehaviour
{
    public static event Action<GameObject> OnLocationTap;
    public static event Action<LeanFinger, GameObject> OnFingerHeldSet;

    /// <summary>
    /// A press longer than this, or one that moved, is no tap.
    /// </summary>
    private const float TAP_MAX_AGE = 0.5f;
    private const float TAP_MAX_MOVE = 20f;

    private LeanFinger _heldFinger;
    private GameObject _heldObject;

    private void OnEnable()
    {
        LeanTouch.OnFingerDown += OnFingerDown;
        LeanTouch.OnFingerUp += OnFingerUp;
    }

    private void OnDisable()
    {
        LeanTouch.OnFingerDown -= OnFingerDown;
        LeanTouch.OnFingerUp -= OnFingerUp;
        _heldFinger = null;
        _heldObject = null;
    }

    private void Update()
    {
        if (_heldFinger == null || _heldObject == null)
        {
            return;
        }

        if (OnFingerHeldSet != null)
        {
            OnFingerHeldSet(_heldFinger, _heldObject);
        }
    }

    private void OnFingerDown(LeanFinger finger)
    {
        if (LeanTouch.GuiInUse)
        {
            _heldFinger = null;
            _heldObject = null;
            return;
        }

        _heldFinger = finger;
        _heldObject = RaycastLocation(finger);
    }

    private void OnFingerUp(LeanFinger finger)
    {
        if (finger != _heldFinger)
        {
            return;
        }

        GameObject downObject = _heldObject;
        _heldFinger = null;
        _heldObject = null;

        if (downObject == null || finger.Age > TAP_MAX_AGE || finger.SwipeDelta.magnitude > TAP_MAX_MOVE)
        {
            return;
        }

        GameObject upObject = RaycastLocation(finger);
        if (upObject != null && OnLocationTap != null)
        {
            OnLocationTap(upObject);
        }
    }

    private static GameObject RaycastLocation(LeanFinger finger)
    {
        Ray ray = finger.GetRay();
        RaycastHit hit = new RaycastHit();
        if (Physics.Raycast(ray, out hit, Mathf.Infinity) && hit.collider != null)
        {
            return hit.collider.gameObject;
        }
        return null;
    }
}
