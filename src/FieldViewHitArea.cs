/*
 * Turns Unity mouse events on this object's collider into field-space coordinates and forwards
 * them to the down, up and drag delegates. Each handler first drops the event while any Lock is
 * active or the pointer is off screen. It then converts the screen point into this transform's
 * local space and filters it through inputRect. Y is negated on the way out, so callers get a
 * downward-growing y.
 */
using UnityEngine;

public class FieldViewHitArea : MonoBehaviour {
    /// <summary>
    /// Left at Rect.zero, it accepts every point; otherwise it is expressed in the same flipped-y
    /// space the delegates receive.
    /// </summary>
    public Rect inputRect = Rect.zero;
    public MouseDownDelegate mouseDownDelegate;
    public MouseUpDelegate mouseUpDelegate;
    public MouseDragDelegate mouseDragDelegate;
    private int _locks;

    public delegate void MouseDownDelegate(int x, int y);
    public delegate void MouseUpDelegate(int x, int y);
    public delegate void MouseDragDelegate(int x, int y);

    private Vector2 GetTouchPosition(Vector3 mousePos) {
        // Takes the origin of the camera ray through the screen point and maps it into local
        // coordinates.
        return transform.InverseTransformPoint(Camera.main.ScreenPointToRay(mousePos).GetPoint(0));
    }

    private void OnMouseDown() {
        if (_locks > 0) return;

        Vector3 mousePos = Input.mousePosition;
        if (mousePos.x < 0 || mousePos.x >= Screen.width ||
            mousePos.y < 0 || mousePos.y >= Screen.height) {
            return;
        }

        Vector2 mouseWorldPos = GetTouchPosition(mousePos);

        if (!DoesClickFitInputRect(mouseWorldPos)) return;
        if (mouseDownDelegate != null) mouseDownDelegate((int)mouseWorldPos.x, -(int)mouseWorldPos.y);
    }

    private void OnMouseUp() {
        if (_locks > 0) return;

        Vector3 mousePos = Input.mousePosition;
        if (mousePos.x < 0 || mousePos.x >= Screen.width ||
            mousePos.y < 0 || mousePos.y >= Screen.height) {
            return;
        }

        Vector2 mouseWorldPos = GetTouchPosition(mousePos);

        if (!DoesClickFitInputRect(mouseWorldPos)) return;
        if (mouseUpDelegate != null) mouseUpDelegate((int)mouseWorldPos.x, -(int)mouseWorldPos.y);
    }

    private void OnMouseDrag() {
        if (_locks > 0) return;

        Vector3 mousePos = Input.mousePosition;
        if (mousePos.x < 0 || mousePos.x >= Screen.width ||
            mousePos.y < 0 || mousePos.y >= Screen.height) {
            return;
        }

        Vector2 mouseWorldPos = GetTouchPosition(mousePos);

        if (!DoesClickFitInputRect(mouseWorldPos)) return;
        if (mouseDragDelegate != null) mouseDragDelegate((int)mouseWorldPos.x, -(int)mouseWorldPos.y);
    }

    /// <summary>
    /// Locks nest: each Lock needs a matching Unlock before input flows again.
    /// </summary>
    public void Lock() {
        _locks++;
    }

    public void Unlock() {
        _locks--;
        // Extra Unlock calls are clamped so they cannot bank credit for later Locks.
        if (_locks < 0) _locks = 0;
    }

    private bool DoesClickFitInputRect(Vector2 touchPos) {
        if (inputRect == Rect.zero) {
            return true;
        }

        // Flips y to match the downward-y coordinates the delegates use, so inputRect lines up
        // with them.
        touchPos.y = -touchPos.y;

        bool result = inputRect.Contains(touchPos);
        return result;
    }
}
